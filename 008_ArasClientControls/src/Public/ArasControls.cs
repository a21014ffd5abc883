using System.Windows.Forms;

namespace Aras.Client.Controls.Public
{
    /// <summary>Combo box that the grid's editors derive from.</summary>
    public class ArasComboBox : ComboBox
    {
    }

    /// <summary>Text box that the grid's editors derive from.</summary>
    public class ArasTextBox : TextBox
    {
    }
}
