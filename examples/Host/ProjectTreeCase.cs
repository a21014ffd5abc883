using Aras.Client.Controls;

namespace Host
{
    static partial class Program
    {
        /// <summary>`projecttree &lt;plan.xml&gt; [delta]`: shows the plan (path relative to the application's folder)
        /// as task grid and Gantt chart and prints OnStart, OnTaskChanged and the grid events; a delta
        /// (day, week, month, quarter, year) is then set from script.</summary>
        static void ProjectTree(string[] args)
        {
            Aras.Client.Controls.ProjectTree tree = new Aras.Client.Controls.ProjectTree();
            tree.OnStart += delegate { Print("OnStart", tree.GetVisibleItemsIds()); };
            tree.OnTaskChanged += delegate(Task t) { Print("OnTaskChanged", t.GetId()); };
            tree.GridClick += delegate(string rowId, int column) { Print("GridClick", rowId, column); };
            tree.GridEditCell += delegate(int type, string rowId, int column) { Print("GridEditCell", type, rowId, column); return true; };
            tree.GridMenuInit += delegate(string rowId, int column, IPointWrapperComIncoming p) { Print("GridMenuInit", rowId, column); return true; };
            tree.GridMenuClick += delegate(string item, string rowId, int column) { Print("GridMenuClick", item, rowId, column); };
            tree.XML = args[0];
            Show(tree, delegate
            {
                if (args.Length > 1)
                {
                    Print("SetDelta", args[1]);
                    tree.SetDelta(args[1]);
                }
            });
        }
    }
}
