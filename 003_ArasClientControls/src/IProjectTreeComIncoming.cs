using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    /// <summary>
    /// the object is defined to work with the ProjectTree object via COM
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("787E2794-408F-4a7b-9AEC-BD526EA9B3D6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IProjectTreeComIncoming
    {
        /// <summary>
        /// To set the XML document as an input of the project tree 
        /// </summary>
        /// <param name="xml"> A xml string which will be parsed of the project tree</param>
        void Load(string xml);
        /// <summary>
        /// Takes a string, while ITaskComIncoming.GetDelta returns the Times_Fields enum.
        /// </summary>
        void SetDelta(string value);
        /// <summary>
        /// Expands all the tasks
        /// </summary>
        void ExpandAll();

        /// <summary>
        /// Collapses all the tasks
        /// </summary>
        void CollapseAll();
    }
}
