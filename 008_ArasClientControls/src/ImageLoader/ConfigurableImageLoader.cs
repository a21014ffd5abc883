/*
 * Downloads one image URL through ImageLoaderBase for a given control, then leaves the assignment
 * to a caller-supplied Action rather than a fixed target. The handler takes no arguments, so it
 * must reach the image and its destination through its own captured state.
 */
using System;
using System.Windows.Forms;

namespace Aras.Client.Controls.ImageLoader
{
    /// <summary>
    /// Image loader that assigns the loaded images through a supplied handler
    /// </summary>
    /// <remarks>Client code:</remarks>
    /// <example>new ConfigurableImageLoader(.....).Load(httpClient)</example>
    internal class ConfigurableImageLoader : ImageLoaderBase
    {
        private string imageUrl;
        private Control invokeControl;
        /// <summary>
        /// Called once from AssignImages; it must not be null, or the call fails after layout has
        /// been suspended.
        /// </summary>
        private Action assingImagesHandler;


        internal ConfigurableImageLoader(Control invokeControl, String imageUrl, Action assingImagesHandler)
            : base(invokeControl, new string[] { imageUrl })
        {
            this.invokeControl = invokeControl;
            this.imageUrl = imageUrl;
            this.assingImagesHandler = assingImagesHandler;
        }

        override public void AssignImages()
        {
            // Layout of the invoke control is suspended around the handler; if the handler throws,
            // ResumeLayout is not reached and the control stays suspended.
            this.invokeControl.SuspendLayout();
            assingImagesHandler();                                
            this.invokeControl.ResumeLayout();
        }
    }
}
