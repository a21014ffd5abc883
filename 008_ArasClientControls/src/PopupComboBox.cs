/*
 * Replaces a combo box's own list with a ToolStripDropDown that hosts any control. When the box
 * drops down, the native list is closed and the popup opens just below the box, sized by
 * DropDownSize, with focus on the hosted control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Combo box whose drop-down shows another control (DropDownControl) in a popup of
    /// DropDownSize instead of the list.
    /// </summary>
    public class PopupComboBox : ComboBox
    {
        private readonly ToolStripDropDown popup = new ToolStripDropDown();
        private ToolStripControlHost host;

        public PopupComboBox()
        {
            popup.Padding = Padding.Empty;
        }

        public Control DropDownControl
        {
            get { return host == null ? null : host.Control; }
            set
            {
                popup.Items.Clear();
                host = new ToolStripControlHost(value);
                // With AutoSize off, the host keeps the size DropDownSize gives it; a new control
                // starts from the default size, so set DropDownSize after DropDownControl.
                host.AutoSize = false;
                host.Margin = Padding.Empty;
                host.Padding = Padding.Empty;
                popup.Items.Add(host);
            }
        }

        public Size DropDownSize
        {
            get { return host == null ? Size.Empty : host.Size; }
            set
            {
                if (host == null)
                    return;
                host.Size = value;
                host.Control.Size = value;
            }
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            if (host != null)
                BeginInvoke((MethodInvoker)ShowDropDown);
        }

        public void ShowDropDown()
        {
            DroppedDown = false;
            popup.Show(this, 0, Height);
            host.Control.Focus();
        }

        public void HideDropDown()
        {
            popup.Close();
        }
    }
}
