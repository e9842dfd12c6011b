/*
 * Helpers for a WPF DataGrid cell bound to a DataTable: they read its displayed text, its (column,
 * row) location, and the values in its row and column. NeighborsColumnLabel and
 * GetColumnLabelOffset combine these to test whether a cell lies on a label row or below a label
 * in its column. SupportsNewColumnLabel decides whether a cell's text can become a new label. The
 * location and value helpers cast the cell's item to DataRowView, so they need a grid bound to a
 * DataView.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Extensions
{
    public static class DataGridExtensions
    {
        public static string GetCellText(this DataGridCellInfo cell)
        {
            // Returns null when the generated content is not a TextBlock.
            return (cell.Column.GetCellContent(cell.Item) as TextBlock)?.Text;
        }

        public static Point GetCellLocation(this DataGridCellInfo cell)
        {
            // X is the column's display position, which changes if the user reorders columns; Y is
            // the row's index in the underlying DataTable, not its place in a sorted or filtered
            // view.
            int columnIndex = cell.Column.DisplayIndex;
            DataRow r = ((DataRowView)cell.Item).Row;
            int rowIndex = r.Table.Rows.IndexOf(r);
            return new Point(columnIndex, rowIndex);
        }

        public static IEnumerable<object> GetRowValues(this DataGridCellInfo cell)
        {
            return ((DataRowView)cell.Item).Row.ItemArray;
        }

        public static IEnumerable<object> GetColumnValues(this DataGridCellInfo cell)
        {
            int column = cell.Column.DisplayIndex;
            return ((DataRowView)cell.Item).Row.Table.Rows.Cast<DataRow>().Select(r => r[column]);
        }

        public static bool RowIncludes(this DataGridCellInfo cell, IEnumerable<object> requiredValues)
        {
            // Intersect yields distinct values, so the counts match only when every required value
            // is in the row and the required list has no repeats; for example, row [Name, Age,
            // City] with required [Name, Age] gives 2 == 2, so true.
            return cell.GetRowValues().Intersect(requiredValues).Count() == requiredValues.Count();
        }

        public static bool NeighborsColumnLabel(this DataGridCellInfo cell, string columnLabel, int columnLabelRow)
        {
            Point p = cell.GetCellLocation();
            bool neighbor = false;
            if (columnLabelRow >= 0)
            {
                if (p.Y == columnLabelRow)
                {
                    neighbor = cell.GetRowValues().Contains(columnLabel);
                }
                else
                {
                    // Off the label row, this compares the label with the value in this cell's
                    // column at the label row; ElementAt throws when columnLabelRow is past the
                    // last table row.
                    neighbor = cell.GetColumnValues().ElementAt(columnLabelRow).ToString().Equals(columnLabel, System.StringComparison.CurrentCulture);
                }
            }
            else
	        {
                Log.Instance.WriteError($"Bad columnLabelRaw = {columnLabelRow} ");
            }
            
            return neighbor;
        }

        public static Point GetColumnLabelOffset(this DataGridCellInfo cell, string columnLabel, int columnLabelRow)
        {
            Point p = cell.GetCellLocation();
            int columnLabelOffset = 0;
            int rowLabelOffset = 0;
            if (columnLabelRow >= 0)
            {
                if (p.Y == columnLabelRow)
                {
                    columnLabelOffset = cell.GetRowValues().Select(v => v.ToString()).ToList().IndexOf(columnLabel);
                    if (columnLabelOffset >= 0)
                    {
                        // The offset is measured from the label's column: a label at index 1 and a
                        // cell at X 3 give (2, 0).
                        columnLabelOffset = p.X - columnLabelOffset;
                    }
                    else
                    {
                        throw new System.ArgumentException("Value not found.", nameof(columnLabel));
                    }
                }
                else
                {
                    if (cell.GetColumnValues().ElementAt(columnLabelRow).ToString().Equals(columnLabel, System.StringComparison.CurrentCulture))
                    {
                        // A cell below a matching label gives a row offset: label row 0 and cell
                        // row 4 give (0, 4).
                        rowLabelOffset = p.Y - columnLabelRow;
                    }
                    else
                    {
                        throw new System.ArgumentException("Value not found.", nameof(columnLabel));
                    }
                    
                }
            }
            else
	        {
                 // A negative row is only logged, and the method then returns (0, 0) instead of
                 // throwing.
                 Log.Instance.WriteError($"Bad columnLabelRaw = {columnLabelRow} ");
            }
             
            
            return new Point(columnLabelOffset, rowLabelOffset);

        }

        /// <summary>
        /// Indicates whether the current cell can be created as a unique column label for the source table.
        /// </summary>
        public static bool SupportsNewColumnLabel(this DataGridCellInfo cell, IEnumerable<string> existingLabels)
        {
            string text = cell.GetCellText();
            // The text must be non-blank and not already a label, and once labels exist its row
            // must hold every existing label, so all labels stay on one row.
            return !string.IsNullOrWhiteSpace(text) &&
                !existingLabels.Contains(text) &&
                (!existingLabels.Any() || cell.RowIncludes(existingLabels));
        }
    }
}
