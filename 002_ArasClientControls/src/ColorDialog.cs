/*
 * Exposes a color picker to COM callers. GetColor parses the incoming color text, opens a
 * full-open Windows color dialog and returns the pick as "#rrggbb" or as one of a few named
 * colors. When asked, the dialog subclass reparents a combo box into the native dialog from its
 * hook procedure. It keeps item 0 of that combo in step with the live color by sampling a pixel of
 * the color field. The user either takes that hex entry or picks a named entry. Custom colors are
 * kept in a static array, so they carry over between calls in one process.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
    [ComVisible(true),
    Guid("1256C51F-372D-48cf-8AB1-3AE37E0609D7"),
    ClassInterface(ClassInterfaceType.None)]
    public class ColorDialog : System.Windows.Forms.UserControl, IColorDialogComIncoming
    {
        /// <summary>
        /// Sixteen custom-color slots, all white, matching the dialog's sixteen custom boxes;
        /// static, so every instance shares and overwrites them.
        /// </summary>
        private static int[] SavedCustomColors =
        {
            0xffffff, 0xffffff, 0xffffff, 0xffffff,
            0xffffff, 0xffffff, 0xffffff, 0xffffff,
            0xffffff, 0xffffff, 0xffffff, 0xffffff,
            0xffffff, 0xffffff, 0xffffff, 0xffffff
        };

        /// <summary>
        /// On Cancel the input string comes back unchanged; on OK the dialog's returnValue is
        /// returned.
        /// </summary>
        public string GetColor(string color, [Optional] object useCustomCombo)
        {
            bool showCustomCombo = false;
            // Only a boxed bool turns the combo on; a missing argument or any other type leaves it
            // off.
            if (useCustomCombo is bool)
            {
                showCustomCombo = (bool)useCustomCombo;
            }
            ArasColorDialog colorDialog = new ArasColorDialog(showCustomCombo)
            {
                FullOpen = true,
                CustomColors = SavedCustomColors,
                Color = StringToColor(color),
                ColorString = color
            };
            string result = color;

            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                result = colorDialog.returnValue;
            }

            // Written back whether or not the user pressed OK, so colors added before cancelling
            // are still kept.
            SavedCustomColors = colorDialog.CustomColors;

            return result;
        }

        /// <summary>
        /// Falls back in this order: null becomes black, a listed name comes from the custom map,
        /// six hex digits are parsed, and anything else goes to Color.FromName.
        /// </summary>
        private static Color StringToColor(string paramValue)
        {
            if (paramValue == null)
            {
                return Color.FromName("Black");
            }
            else if (paramValue.Length == 7 && paramValue.StartsWith("#"))
            {
                // Only exactly "#" plus six characters is stripped; a seven-character string
                // without "#" goes to the custom-name check instead.
                paramValue = paramValue.Substring(1);
            }
            else
            {
                // check map of custom colors
                System.Drawing.Color color = ArasColorDialog.mapColorStr2Color(paramValue); 
                // An empty result means the text is not a listed name, so parsing continues with
                // the original text.
                if (!color.IsEmpty) {
                    return color;
                }
            }

            Color resultColor;
            // Six hex digits become an opaque RGB color, e.g. "ff8000" gives R 255, G 128, B
            // 0; non-hex text falls through to a known-color name lookup.
            if (paramValue.Length == 6)
            {
                try
                {
                    int red = int.Parse(paramValue.Substring(0, 2), NumberStyles.HexNumber);
                    int green = int.Parse(paramValue.Substring(2, 2), NumberStyles.HexNumber);
                    int blue = int.Parse(paramValue.Substring(4, 2), NumberStyles.HexNumber);
                    resultColor = Color.FromArgb(red, green, blue);
                }
                catch (FormatException)
                {
                     // Digits such as "ffzz00" throw here and are then tried as a color name.
                     resultColor = Color.FromName(paramValue);
                }
            }
            else
            {
                resultColor = Color.FromName(paramValue);
            }
            return resultColor;
        }
    }

    /// <summary>
    /// Extends the standard color dialog with an optional combo that offers non-hex color names,
    /// tracking the live selection through its hook procedure.
    /// </summary>
    internal class ArasColorDialog : System.Windows.Forms.ColorDialog
    {
        /// <summary>
        /// Dialog item ids passed to GetDlgItem; the combo is placed between the Cancel and
        /// add-to-custom-colors buttons.
        /// </summary>
        private const int _COLOR_FIELD_ID = 709;
        private const int _CANCEL_BUTTON_ID = 2;
        private const int _ADD_TO_CUSTOM_COLORS_BUTTON_ID = 712;

        /// <summary>
        /// Returns Color.Empty unless the text exactly matches the first entry (case-sensitive), in
        /// which case the system control face color is returned.
        /// </summary>
        internal static System.Drawing.Color mapColorStr2Color(string customColorStr) { // for custom colors we need a mapping
            System.Drawing.Color color = System.Drawing.Color.Empty;
            if (customColorStr == customColorsArr[0]) {
                color = ((System.Drawing.SolidBrush)System.Drawing.SystemBrushes.Control).Color; // see http://msdn.microsoft.com/en-us/library/4b7zetca.aspx
            }
            return color;
        }

        /// <summary>
        /// Names offered in the combo; entry i appears at combo index i + 1, after the hex item at
        /// index 0.
        /// </summary>
        internal static string[] customColorsArr = new string[] { "btnface" };
        private System.Windows.Forms.Control _userControl;
        private System.Windows.Forms.ComboBox _colorCombo;
        /// <summary>
        /// Set when a named entry is chosen (or preselected); while non-null it overrides the hex
        /// value in returnValue.
        /// </summary>
        private string _colorFromCombo = null;
        private System.Drawing.Color _prevSelectedColor;
        private bool _dialogInitFinished;
        private bool _isCursorInsideWindow;
        internal string ColorString;
        /// <summary>
        /// Refreshes combo item 0 with the new color's hex text; it does nothing when the color is
        /// unchanged or no combo exists.
        /// </summary>
        private System.Drawing.Color _newSelectedColor
        {
            set
            {
                if (this._prevSelectedColor == value || this._userControl == null)
                    return;

                if (this._isCursorInsideWindow)
                {
                    // Cursor activity in the dialog means the user is picking in the color grid,
                    // so an earlier combo choice no longer wins.
                    this._colorFromCombo = null; //if color was changed from combo(for example) and then was moued cursor inside windows
                }

                string hexColorStr = getHexString(value);
                // Inserting at 1 and then removing 0 replaces the first item while keeping the
                // count and the later indices unchanged.
                this._colorCombo.Items.Insert(1, hexColorStr);
                this._colorCombo.Items.RemoveAt(0);

                // check color equivalence
                if (this._colorCombo.SelectedIndex != 0 && this._colorFromCombo == null)
                    this._colorCombo.SelectedIndex = 0;

                this._prevSelectedColor = value;
            }
        }

        public ArasColorDialog(bool showCustomCombo)
        {
            // Without the combo, _userControl stays null and HookProc passes every message
            // straight to the base dialog.
            if (showCustomCombo)
            {
                System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
                panel.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this._colorCombo = new System.Windows.Forms.ComboBox();
                panel.Controls.Add(this._colorCombo);

                this._colorCombo.Dock = System.Windows.Forms.DockStyle.Fill;
                this._colorCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

                // Placeholder for index 0; it is replaced by the current color's hex text during
                // WM_INITDIALOG.
                this._colorCombo.Items.Add("#000000");
                for (int i = 0; i < ArasColorDialog.customColorsArr.Length; i++)
                {
                    this._colorCombo.Items.Add(ArasColorDialog.customColorsArr[i]);
                }
                this._colorCombo.SelectedIndex = 0;
                this._colorCombo.SelectionChangeCommitted += new System.EventHandler(this._colorCombo_SelectionChangeCommitted);
                System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();
                toolTip.AutoPopDelay = 2500;
                toolTip.InitialDelay = 500;
                toolTip.ReshowDelay = 500;
                toolTip.ShowAlways = true;
                toolTip.SetToolTip(this._colorCombo, "Select non hex supported color");
                this._userControl = panel;
            }
        }

        internal string returnValue
        {
            // Without a combo choice it formats the dialog's final color, e.g. R 10, G 255, B 0
            // gives "#0aff00".
            get{ if (this._colorFromCombo != null) 
                    return this._colorFromCombo;
                return getHexString(base.Color);
            }
        }

        protected override IntPtr HookProc(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            if (this._userControl == null || hWnd == IntPtr.Zero)
                return base.HookProc(hWnd, msg, wparam, lparam);

            const ushort WM_INITDIALOG = 0x0110; //110h = 272
            const ushort WM_SETCURSOR = 0x0020; // 20h  = 32
            const ushort WM_CTLCOLORMSGBOX = 0x0132; // 132h = 306
            const ushort WM_CTLCOLORSTATIC = 0x0138;  // 138h = 312

            // Control-color messages arrive while the dialog repaints, so each one after init
            // re-reads the current color.
            if (msg >= WM_CTLCOLORMSGBOX && msg <= WM_CTLCOLORSTATIC && this._dialogInitFinished)
            {
                IntPtr hColorPanel = NativeMethods.GetDlgItem(hWnd, ArasColorDialog._COLOR_FIELD_ID);
                if (hColorPanel != IntPtr.Zero)
                {
                    IntPtr hdc = NativeMethods.GetDC(hColorPanel);
                    // Samples a pixel just inside the color field's border; GetPixel's failure
                    // value reads as -1 here, so it is skipped.
                    int colorInteger = NativeMethods.GetPixel(hdc, 3, 3);
                    if (colorInteger > -1)
                    {
                        this._newSelectedColor = System.Drawing.ColorTranslator.FromWin32(colorInteger);
                    }
                    NativeMethods.ReleaseDC(hColorPanel, hdc);
                }
            }

            switch (msg)
            {
                case WM_SETCURSOR:
                    this._isCursorInsideWindow = true;
                    break;

                case WM_INITDIALOG:
                    // Guarded so that a repeated WM_INITDIALOG does not reparent or reposition the
                    // panel twice.
                    if (!this._dialogInitFinished) {
                        //////////////////////////////
                        // get hwnd handles for elements of form
                        ////////////////////////////

                        //Attach my control to the window by setting the owner
                        NativeMethods.SetParent(this._userControl.Handle, hWnd);

                        // Both rectangles are in screen coordinates; the math below converts them
                        // relative to the dialog.
                        IntPtr hCancelBtn = NativeMethods.GetDlgItem(hWnd, _CANCEL_BUTTON_ID);
                        IntPtr hAddToCustomBtn = NativeMethods.GetDlgItem(hWnd, _ADD_TO_CUSTOM_COLORS_BUTTON_ID);

                        const int distanceBetweenCancelAndCombo = 2;
                        const int leftEdgeExpansionForCombo = 3; //make control a little bit wider

                        RECT dialogRC = new RECT();
                        NativeMethods.GetWindowRect(hWnd, ref dialogRC);

                        RECT dialogClientRC = new RECT();
                        int resultGCR = NativeMethods.GetClientRect(hWnd, ref dialogClientRC);

                        RECT cancelRC = new RECT();
                        // Example: dialog left 100 and Cancel right 250 give x = 150 + 2 - 3 =
                        // 149.
                        int resultGWR1 = NativeMethods.GetWindowRect(hCancelBtn, ref cancelRC);

                        RECT addToCustomRC = new RECT();
                        // With client bottom 400, window bottom 500 and button bottom 470, the
                        // bottom row is 400 - 30 = 370.
                        int resultGWR2 = NativeMethods.GetWindowRect(hAddToCustomBtn, ref addToCustomRC);

                        //set x-coord
                        int x = cancelRC.right - dialogRC.left + distanceBetweenCancelAndCombo - leftEdgeExpansionForCombo;

                        // get y-coord
                        int bottomRowInParent = dialogClientRC.bottom - (dialogRC.bottom - addToCustomRC.bottom);

                        // calculate width
                        int width = addToCustomRC.left - cancelRC.right - (2 * distanceBetweenCancelAndCombo);

                        //get height
                        int height = cancelRC.bottom - cancelRC.top;

                        //correct Y
                        int y = bottomRowInParent - height + leftEdgeExpansionForCombo;

                        // set position and size for control
                        this._userControl.Left = x;
                        this._userControl.Top = y;
                        this._userControl.Width = width;
                        this._userControl.Height = height;

                        // A starting value that names a combo entry is preselected and becomes the
                        // return value even if the user presses OK without changes.
                        int addToCustomColorsIndex = 0;

                        for (int i = 0; i < ArasColorDialog.customColorsArr.Length; i++)
                        {
                            if (ArasColorDialog.customColorsArr[i] == ColorString)
                            {
                                addToCustomColorsIndex = i + 1;
                            }
                        }

                        if (addToCustomColorsIndex > 0) {
                            this._colorCombo.SelectedIndex = addToCustomColorsIndex;
                            this._colorFromCombo = ColorString;
                        }

                        // set first color
                        this._newSelectedColor = this.Color;

                        // dialog completely init
                        this._dialogInitFinished = true;
                    }
                    break;
            }

            return base.HookProc(hWnd, msg, wparam, lparam);
        }

        /// <summary>
        /// The alpha channel is dropped, and the digits are lowercase and zero-padded to two per
        /// channel.
        /// </summary>
        internal static string getHexString(System.Drawing.Color clr)
        {
            return "#" + ConvertByteToString(clr.R) + ConvertByteToString(clr.G) + ConvertByteToString(clr.B);
        }

        private static string ConvertByteToString(byte b)
        {
            return b.ToString("x").PadLeft(2,'0');
        }

        private void _colorCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            // Choosing item 0 stores its hex text too, which then freezes the return value until
            // the cursor moves inside the dialog again.
            this._colorFromCombo = this._colorCombo.SelectedItem.ToString();
        }
    }
}
