/*
 * Gives COM callers read-only access to the X and Y of a point fixed when the wrapper is built.
 * Both getters use the same report-and-rethrow pattern as the other wrappers.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7FCBA14D-20B7-4dbf-BD9F-46BC03F4088A")]
    [ComVisible(true)]
    public class PointWrapper : IPointWrapperComIncoming
    {
        /// <summary>
        /// Point is a struct, so this field holds a copy: later changes to the caller's point do
        /// not show through here, and nothing in the class changes it.
        /// </summary>
        private System.Drawing.Point point;
        internal PointWrapper(System.Drawing.Point point)
        {
            this.point = point;
        }

        public int X
        {
            get
            {
                try
                {
                    return this.point.X;
                }
                catch (System.Exception exception)
                {
                    Aras.Diagnostics.UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
        }

        public int Y
        {
            get
            {
                try
                {
                    return this.point.Y;
                }
                catch (System.Exception exception)
                {
                    Aras.Diagnostics.UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
        }
    }
}
