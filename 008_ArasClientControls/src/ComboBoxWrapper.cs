/*
 * Exposes a Windows Forms ComboBox to COM callers. Callers can get or set the selected index, read
 * the selected item as text, and clear all items. Each member forwards to the wrapped combo box.
 * If that call throws, the member reports the exception to UnhandledErrorHandler and rethrows it
 * unchanged, so the caller still sees the failure.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through
    /// IComboBoxWrapperComIncoming; the Guid fixes its class identity.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("06921102-339E-41d6-9FCE-2779A19C335B")]
    [ComVisible(true)]
    public class ComboBoxWrapper : IComboBoxWrapperComIncoming
    {
        private ComboBox comboBox;

        internal ComboBoxWrapper(ComboBox comboBox)
        {
            this.comboBox = comboBox;
        }

        public int SelectedIndex
        {
            get
            {
                try
                {
                    return comboBox.SelectedIndex;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
            set
            {
                try
                {
                    comboBox.SelectedIndex = value;
                }
                catch (Exception exception)
                {
                    UnhandledErrorHandler.HandleException(exception);
                    throw;
                }
            }
        }

        public string GetSelectedItem()
        {
            try
            {
                // Returns the selected object's ToString text; when nothing is selected,
                // SelectedItem is null and the call ends in the catch below.
                return comboBox.SelectedItem.ToString();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }

        public void RemoveAll()
        {
            try
            {
                comboBox.Items.Clear();
            }
            catch (Exception exception)
            {
                UnhandledErrorHandler.HandleException(exception);
                throw;
            }
        }
    }
}
