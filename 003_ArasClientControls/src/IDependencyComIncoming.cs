using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    /// <summary>
    /// an object to work with dependency via COM 
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("D091170D-D553-4cdd-88E6-5FDEFDBA88C7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDependencyComIncoming
    {
        /// <summary>
        /// Set up dependency line thickness
        /// </summary>
        /// <param name="value">dependency line thickness</param>
        void SetThickness(int value);

        /// <summary>
        /// Get dependency line thickness
        /// </summary>
        /// <returns>dependency line thickness</returns>
        int GetThickness();
    }
}
