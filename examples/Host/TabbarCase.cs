/*
 * Fills a SimpleTabbar from "id=label" arguments once the form is shown, printing OnStart and
 * OnClick.
 */
using Aras.Client.Controls;

namespace Host
{
    static partial class Program
    {
        /// <summary>`tabbar id=label...`: adds the tabs and prints OnStart and OnClick.</summary>
        static void Tabbar(string[] args)
        {
            SimpleTabbar tabbar = new SimpleTabbar();
            tabbar.OnStart += delegate { Print("OnStart"); };
            tabbar.OnClick += delegate(string tabId) { Print("OnClick", tabId); };
            Show(tabbar, delegate
            {
                // Splits at the first '=', so "a=b=c" gives id "a" and label "b=c".
                foreach (string arg in args)
                    tabbar.AddTab(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
            });
        }
    }
}
