/*
 * Holds a snapshot of a grid's rows as a comparable table. The grid constructor rebuilds each row
 * under its row_id with clones of its cells, so the snapshot keeps its own cell objects.
 */
using System.Collections.Generic;

namespace Aras.Client.Controls
{
    internal class GridSaver : IComparableTable 
    {
        List<Row> _rows = new List<Row>();

        public GridSaver() { }

        public GridSaver(Grid grid)
        {
            foreach (Row row in grid.rows.ToArray())
            {
                Row cloned_row = new Row(grid, row.row_id);
                foreach (Cell cell in row.contents.ToArray())
                {
                    Cell cloned_cell = (Cell)cell.Clone();
                    cloned_row.contents.Add(cloned_cell);
                }
                _rows.Add(cloned_row);
            }
        }

        public void AddRow(Row row)
        {
            _rows.Add(row);
        }

        public IComparableRow[] GetRowsArray()
        {
            return _rows.ToArray();
        }

        public void AddRow(IComparableRow row)
        {
            // Only Row instances are accepted; any other implementation fails the cast.
            _rows.Add((Row)row);
        }

        public void Clear()
        {
            _rows.Clear();
        }
    }
}
