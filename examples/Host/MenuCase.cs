using Aras.Client.Controls;

namespace Host
{
    static partial class Program
    {
        /// <summary>`menu &lt;xml&gt; [path...]`: shows the menu file (relative to the control's assembly) and
        /// prints its events; each path ("file->open") is then clicked from script, after printing the
        /// centre of its first element.</summary>
        static void Menu(string[] args)
        {
            Aras.Client.Controls.MainMenu menu = new Aras.Client.Controls.MainMenu();
            menu.Onload += delegate { Print("Onload"); };
            menu.OnShow += delegate { Print("OnShow"); };
            menu.OnSelect += delegate(IMenuElementBaseComIncoming me) { Print("OnSelect", me.GetId()); };
            menu.OnCheck += delegate(IMenuElementBaseComIncoming me) { Print("OnCheck", me.GetId(), ((IMenuCheckedElementComIncoming)me).GetCheck()); };
            menu.XML = args[0];
            Show(menu, delegate
            {
                for (int i = 1; i < args.Length; i++)
                {
                    string first = args[i].Split(new[] { "->" }, System.StringSplitOptions.None)[0];
                    Print("GetButtonXY", first, menu.GetButtonXY(first));
                    Print("ClickAtPath", args[i]);
                    menu.ClickAtPath(args[i]);
                }
            });
        }
    }
}
