namespace Host
{
    static partial class Program
    {
        /// <summary>`color colour`: opens the colour dialog on that colour and prints what GetColor returns.
        /// Lower case, so that it does not hide System.Drawing.Color from the other cases.</summary>
        static void color(string[] args)
        {
            Aras.Client.Controls.ColorDialog dialog = new Aras.Client.Controls.ColorDialog();
            Show(dialog, delegate { Print("GetColor", dialog.GetColor(args.Length > 0 ? args[0] : null)); });
        }
    }
}
