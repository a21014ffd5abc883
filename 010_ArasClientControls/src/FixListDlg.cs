/*
 * Shows a read-only list of fix descriptions above OK and Cancel buttons. ShowDialog returns OK
 * for OK or Enter, and Cancel for Cancel or Esc.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Lists the repairs that the error fix will make; OK applies them.
	/// </summary>
	internal class FixListDlg : Form
	{
		private ListBox listBox_fixes = new ListBox();

		public FixListDlg()
		{
			Button ok = new Button();
			Button cancel = new Button();
			Panel buttons = new Panel();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(8, 8);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(92, 8);
			buttons.Controls.AddRange(new Control[] { ok, cancel });
			buttons.Height = 40;
			buttons.Dock = DockStyle.Bottom;
			listBox_fixes.Dock = DockStyle.Fill;
			listBox_fixes.SelectionMode = SelectionMode.None;
			// The list is added before the panel because docking lays out the last-added control
			// first: the panel takes its 40 pixels at the bottom, and the list fills the rest.
			Controls.Add(listBox_fixes);
			Controls.Add(buttons);
			Text = "Fix configuration";
			ClientSize = new Size(480, 240);
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string[] FixStringList
		{
			set
			{
				listBox_fixes.Items.Clear();
				listBox_fixes.Items.AddRange(value);
			}
		}
	}
}
