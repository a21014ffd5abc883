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

        /// <summary>Prints the events every grid control shares (GridContainer and those built on it).</summary>
        static void PrintGridContainerEvents(GridContainer grid)
        {
            grid.GridStart += ok => Print("GridStart", ok);
            grid.GridXmlLoaded += ok => Print("GridXmlLoaded", ok);
            grid.GridClick += (row, col) => Print("GridClick", row, col);
            grid.GridDoubleClick += (row, col) => Print("GridDoubleClick", row, col);
            grid.GridRowSelect += (row, multi) => Print("GridRowSelect", row, multi);
            grid.GridSelectionChange += ids => Print("GridSelectionChange", ids);
            grid.GridSelectCell += cell => Print("GridSelectCell", cell.GetValue());
            grid.GridLinkClick += link => Print("GridLinkClick", link);
            grid.GridInputHelperClick += (row, col) => Print("GridInputHelperClick", row, col);
            grid.GridEditCell += (type, row, col) => { Print("GridEditCell", type, row, col); return true; };
            grid.GridKeyPress += e => { Print("GridKeyPress", e.keyCode); return true; };
            grid.GridMenuInit += (row, col, p) => { Print("GridMenuInit", row, col, p.X + "," + p.Y); return true; };
            grid.GridMenuClick += (item, row, col) => Print("GridMenuClick", item, row, col);
            grid.GridSort += (col, asc, saved) => { Print("GridSort", col, asc, saved); return false; };
            grid.GridGetOrder += () => { Print("GridGetOrder"); return true; };
            grid.GridDrag += (type, row, col, p) => Print("GridDrag", type, row, col, p.X + "," + p.Y);
            grid.DragStart += (row, p) => Print("DragStart", row, p.X + "," + p.Y);
            grid.GridVScroll += y => Print("GridVScroll", y);
        }
    }
}
