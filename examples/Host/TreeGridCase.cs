using System.IO;
using Aras.Client.Controls;

namespace Host
{
    static partial class Program
    {
        /// <summary>`treegrid tree.xml [id | check:id ...]`: a TreeGridContainer as the page creates it, loaded with InitXML;
        /// every event printed. The veto events (GridEditCell, GridKeyPress, GridMenuInit) are answered true, as a page
        /// does. Then each id is opened by OpenItem; check:id gives the node checkbox icons (as the page's IconCheckBox0/1)
        /// and checks the node with its subtree.</summary>
        static void TreeGrid(string[] args)
        {
            string xml = File.ReadAllText(args.Length > 0 ? args[0] : "data/tree.xml");
            TreeGridContainer tree = new TreeGridContainer();
            PrintGridContainerEvents(tree);
            tree.TreeGridOpenNode += id => Print("TreeGridOpenNode", id);
            tree.TreeGridCloseNode += id => Print("TreeGridCloseNode", id);
            tree.TreeGridClick += (id, action, pos) => Print("TreeGridClick", id, action, pos);
            Show(tree, () =>
            {
                tree.InitXML(xml);
                Print("roots", tree.GetRootItemsCount(), "shown", tree.GetVisibleItemIDs(","), "opened", tree.GetOpenedItems(","));
                for (int i = 1; i < args.Length; i++)
                {
                    if (args[i].StartsWith("check:"))
                    {
                        ((ITreeGridComIncoming)tree).IconCheckBox0 = "icons/item_chk0.gif";
                        ((ITreeGridComIncoming)tree).IconCheckBox1 = "icons/item_chk1.gif";
                        tree.SetChecked(args[i].Substring(6), true, 1);
                        Print("checked", tree.GetCheckedItemIds(","));
                    }
                    else
                        tree.OpenItem(args[i]);
                }
            });
        }
    }
}
