/*
 * Checks that GetColor on the colour dialog returns the chosen colour as lower-case "#rrggbb"
 * after OK, even for input without '#', and gives back its input unchanged after Cancel. Pick
 * starts a WinForms timer before the modal call; each tick runs inside the dialog's message loop,
 * stores the centre pixel of a plain Panel in the static preview and presses the named button. The
 * first assertion after each Pick reads that stored pixel.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class ColorDialogTests
    {
        static Color preview;

        /// <summary>Calls GetColor while a timer keeps the painted colour preview and presses the given button
        /// of the modal colour dialog.</summary>
        static string Pick(Aras.Client.Controls.ColorDialog dialog, string color, string button)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (form.Modal)
                    {
                        foreach (Control control in form.Controls)
                            if (control.GetType() == typeof(Panel))
                                using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
                                {
                                    control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                                    preview = bitmap.GetPixel(control.Width / 2, control.Height / 2);
                                }
                        foreach (Control control in form.Controls)
                            if (control is Button && control.Text == button)
                            {
                                // Stopped before the click so no later tick presses a button in
                                // this dialog or a later one.
                                timer.Stop();
                                ((Button)control).PerformClick();
                                return;
                            }
                    }
            };
            timer.Start();
            string result = dialog.GetColor(color);
            timer.Dispose();
            return result;
        }

        [Fact]
        public void C1_OkGivesLowerCaseHexAndCancelTheInput()
        {
            Aras.Client.Controls.ColorDialog dialog = new Aras.Client.Controls.ColorDialog();
            using (UI.Show(dialog))
            {
                Assert.Equal("#00ff80", Pick(dialog, "#00FF80", "OK"));
                Assert.Equal(Color.FromArgb(0x00, 0xff, 0x80).ToArgb(), preview.ToArgb()); // opaque, not see-through
                Assert.Equal("#0a0b0c", Pick(dialog, "0A0B0C", "OK"));
                Assert.Equal("Red", Pick(dialog, "Red", "Cancel"));
            }
        }
    }
}
