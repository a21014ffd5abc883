using System.IO;
using Aras.Client.Controls;

namespace Host
{
    static partial class Program
    {
        /// <summary>`grid table.xml [state.xml]`: a GridContainer as the page creates it, loaded with InitXML; every event printed.
        /// The veto events (GridEditCell, GridKeyPress, GridMenuInit) are answered true, as a page does. With the server
        /// stand-in's state file, the session is signed in to it (vault:/// pictures).</summary>
        static void Grid(string[] args)
        {
            string xml = File.ReadAllText(args.Length > 0 ? args[0] : "data/table.xml");
            if (args.Length > 1)
                InnovatorUser.Current = new InnovatorUser { ISConnection = new Stubs.Server.InnovatorServer(args[1]), UserName = "admin" };
            GridContainer grid = new GridContainer();
            PrintGridContainerEvents(grid);
            Show(grid, () =>
            {
                grid.InitXML(xml);
                Print("rows", grid.GetRowCount(), "columns", grid.GetColumnCount());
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
