/*
 * DataObjectWrapper implements this contract; GetData, GetDataPresent, GetFormats and SetData
 * match methods of the inherited WinForms DataObject, while RowId and Column are its own
 * drop-position lookups.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    [ComVisible(true)]
    [Guid("77FC8DBD-C783-43d6-B27B-DF7E90767567")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataObjectWrapperComIncoming
    {
        object GetData(string stringFormat);
        bool GetDataPresent(string stringFormat);
        string[] GetFormats();
        void SetData(object data);
        string RowId { get; }
        int Column { get; }
    }
}
