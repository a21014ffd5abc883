/*
 * Computes how two tables of rows differ and merges them into one result with a state per row. Row
 * distance is the count of unequal cells, taken over the first columns or over a chosen set of
 * columns. CompareTables matches base rows to current rows greedily, first at distance 0 and then
 * at growing distances. It places matched and new rows at their current-table positions and puts
 * leftover base rows, marked deleted, into the remaining gaps.
 */
using System;

namespace Aras.Client.Controls
{
    internal class TableDistance
    {
        /// <summary>
        /// Counts unequal cells over the first columnsCount columns, so cells (a, b, c) against (a,
        /// x, c) give 1. Both rows need at least that many cells, or indexing throws.
        /// </summary>
        public static int RowDistance(IComparableRow r1, IComparableRow r2, int columnsCount)
        {
            IEquatable<object>[] c1 = r1.GetCellsArray();
            IEquatable<object>[] c2 = r2.GetCellsArray();
            int res = 0;
            for (int i = 0; i < columnsCount; i++)
            {
                res += c1[i].Equals(c2[i])? 0: 1;
            }
            return res;
        }

        /// <summary>
        /// Counts unequal cells only in the listed columns and stops at the first listed index not
        /// below the shorter row's cell count. So with rows of 3 cells and columns {0, 5, 1}, only
        /// column 0 is counted.
        /// </summary>
        public static int RowDistance(IComparableRow r1, IComparableRow r2, int[] checkedColumns)
        {

            IEquatable<object>[] c1 = r1.GetCellsArray();
            IEquatable<object>[] c2 = r2.GetCellsArray();
            int res = 0;
            int minLength = Math.Min(c1.Length, c2.Length);
            foreach (int i in checkedColumns)
            {
                if (i >= minLength)
                {
                    break;
                }
                res += c1[i].Equals(c2[i]) ? 0 : 1;
            }
            return res;
        }

        public static IComparableRow[] ReCompareTables(IComparableTable baseTb, IComparableTable currentTb, int indexChangedRow, int[] checkedColumns)
        {
            IComparableRow[] baseTbRows = baseTb.GetRowsArray();
            IComparableRow[] currentTbRows = currentTb.GetRowsArray();
            IComparableRow[] res = new IComparableRow[baseTbRows.Length + currentTbRows.Length];
            return res;
        }

        public static IComparableRow[] CompareTables(IComparableTable baseTb, IComparableTable currentTb, int[] checkedColumns, int columnsCount)
        {
            IComparableRow[] baseTbRows = baseTb.GetRowsArray();
            IComparableRow[] currentTbRows = currentTb.GetRowsArray();
            IComparableRow[] res = new IComparableRow[baseTbRows.Length+currentTbRows.Length];
            int resCount = 0;
            int removedRows = 0;
            // Caches the distance for each base/current pair, so later passes reuse it instead of
            // comparing cells again.
            int[][] rowsDistance = new int[baseTbRows.Length][];
            for(int i = 0; i < baseTbRows.Length; i++)
            {
                rowsDistance[i] = new int[currentTbRows.Length];
            }

            //Due to the structural feature of the comparison criterion, it is not expected to have equal columns distant more then n/2+1 columns.
            int speedSetting = 5;
            // The pass count is columnsCount / 2 + 1, capped at speedSetting: 4 columns give 3
            // passes (distances 0 to 2), and 20 columns give 5 (0 to 4).
            int maximumStepCount = columnsCount / 2 + 1 > speedSetting ? speedSetting : columnsCount/2 + 1;
            for (int maxDisctance = 0; maxDisctance < maximumStepCount; maxDisctance++)
            {
                for (int i = 0; i < baseTbRows.Length; i++) {
                    if (baseTbRows[i] != null)
                    {
                        for (int j = 0; j < currentTbRows.Length; j++)
                        {
                            if (currentTbRows[j] != null)
                            {
                                int thisDistance = rowsDistance[i][j];
                                // Pass 0 computes each distance it reaches. A cached 0 in a later
                                // pass is recomputed, which covers pairs that pass 0 skipped after
                                // an earlier match.
                                if (maxDisctance == 0 || thisDistance == 0)
                                {
                                    if (checkedColumns == null)
                                    {
                                        thisDistance = RowDistance(baseTbRows[i], currentTbRows[j], columnsCount);
                                    }
                                    else
                                    {
                                        thisDistance = RowDistance(baseTbRows[i], currentTbRows[j], checkedColumns);
                                    }
                                    rowsDistance[i][j] = thisDistance;
                                }

                                // Each base row takes the first still-unmatched current row at
                                // exactly this distance and is stored at that row's index, so the
                                // result keeps the current table's order; its State is set on the
                                // row object itself.
                                if (thisDistance == maxDisctance)
                                {
                                    res[j] = baseTbRows[i];
                                    if (maxDisctance == 0)
                                    {
                                        //No changes for unedited rows (by ID)
                                        res[j].State = RowState.NoChange;
                                    }
                                    else
                                    {
                                        //IDs don't correspond to each other, but some rows exist in both tables. We must treat them as edited (typesafe).
                                        res[j].State = RowState.Edit;
                                    }
                                    // Nulling both entries removes the pair from every later pass
                                    // and from the New and Delete sweeps below.
                                    currentTbRows[j] = null;
                                    baseTbRows[i] = null;
                                    resCount++;
                                    removedRows++;
                                    // Once every current row or every base row is matched, the
                                    // indices are pushed to their ends and maxDisctance is raised
                                    // to columnsCount, so all three loops finish.
                                    if (resCount == currentTbRows.Length)
                                    {
                                        //We don't need to inspect the rest of tables, since the result is formed from current table data - no rows remain.
                                        j = currentTbRows.Length - 1;
                                        i = baseTbRows.Length - 1;
                                        maxDisctance = columnsCount;
                                        break;
                                    }
                                    if (removedRows == baseTbRows.Length)
                                    {
                                        //We don't need to search more, since no rows remain in basic table.
                                        j = currentTbRows.Length - 1;
                                        i = baseTbRows.Length - 1;
                                        maxDisctance = columnsCount;
                                        break;
                                    }
                                    // Leaves the current-row loop because this base row is now
                                    // matched.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Current rows still unmatched after all passes keep their own index and are marked
            // New.
            for (int j = 0; j < currentTbRows.Length; j++)
            {
                if (currentTbRows[j] != null)
                {
                    //The row has not been matched with anything at this step, so it is new.
                    res[j] = currentTbRows[j];
                    res[j].State = RowState.New;
                }
            }
            int k = 0;
            // Unmatched base rows are marked Delete and placed in the first null slots, and k only
            // moves forward because filled slots stay filled. With 3 base rows, 2 current rows and
            // 2 matches, the third base row lands in slot 2, and slots 3 and 4 stay null.
            for (int i = 0; i < baseTbRows.Length; i++)
            {
                if (baseTbRows[i] != null)
                {
                    while (k < res.Length)
                    {
                        if (res[k] == null)
                        {
                            //We have to find the gap in new comparison table for an insertion of removed row.
                            break;
                        }
                        k++;
                    }
                    res[k] = baseTbRows[i];
                    res[k].State = RowState.Delete;
                }
            }
            return res;
        }
    }
}
