/*
 * Declares the members COM clients call on one grid cell: value and text, colors, font, alignment,
 * checkbox, editability, combo lists and input helper, plus IsEdited and WasChanged.
 */
using System;

using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Dispatch-only binding means clients reach these members by name through IDispatch.
	/// </summary>
	[ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("7A3EA463-A079-4ca2-8797-C6DE6285CF65")]
    public interface ICellComIncoming
    {
        string GetBgColor();
        IRectangleWrapperComIncoming GetBounds();
        int GetColumnIndex();
        string GetFont();
        string GetHorAlign();
        string GetRowId();
        int GetRowSpan();
        string GetTextColor();
        string GetValue();
        string GetText();
        bool IsChecked();
        bool IsCheckbox();
        bool IsEditable();
        bool IsEdited();
        void SetBgColor(string c);
        /// <summary>
        /// SetChecked and SetValue take object, so they accept any VARIANT, while the matching
        /// getters return bool and string.
        /// </summary>
        void SetChecked(object value);
        void SetCombo(string labels, string values);
        void SetEditable(bool value);
        void SetListId(int id);
        /// <summary>
        /// comboType is object-typed and optional; a COM caller may leave it out, and it then
        /// arrives as Missing.
        /// </summary>
        void SetEditType(int value, [Optional] object comboType);
        void SetFont(string value);
        void SetHorAlign(string value);
        void SetLink(string value);
        void SetTextColor(string c);
        void SetValue(object value);
        bool WasChanged();
        void InitXml(string xml);
        void SetInputHelperIcon(string iurl);
        bool InputHelperEnabled { get;set; }
    }
}
