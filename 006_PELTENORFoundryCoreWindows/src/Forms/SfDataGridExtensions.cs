/*
 * Outlines selected SfDataGrid rows with thick blue borders from the cell-style query. Every
 * selected cell gets top and bottom borders, and the cells at the first and last visible column
 * also get a left or right edge. Those edge indices come from scanning the visible columns and
 * shift by one when details views are defined. The three border sets are built once and shared by
 * every cell that uses them.
 */
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Events;
using Syncfusion.WinForms.DataGrid.Styles;
using System.Drawing;

namespace PELTENOR.Foundry.Core.Windows.Forms;

public static class SfDataGridExtensions
{
    #region 选中项样式（静态缓存）

    /// <summary>
    /// Each border set is built on first use and then reused, so a style query does not allocate a
    /// new one.
    /// </summary>
    private static GridBordersInfo SelectedBorderMiddleCells
    {
        get
        {
            _selectedBorderMiddle ??= new GridBordersInfo()
            {
                Top = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
                Bottom = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
            };
            return _selectedBorderMiddle;
        }
    }

    private static GridBordersInfo SelectedBorderFirstCell
    {
        get
        {
            _selectedBorderFirst ??= new GridBordersInfo()
            {
                Top = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
                Bottom = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
                Left = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
            };
            return _selectedBorderFirst;
        }
    }

    private static GridBordersInfo SelectedBorderLastCell
    {
        get
        {
            _selectedBorderLast ??= new GridBordersInfo()
            {
                Top = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
                Bottom = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
                Right = new GridBorder(Color.DodgerBlue, GridBorderWeight.ExtraThick),
            };
            return _selectedBorderLast;
        }
    }

    private static GridBordersInfo? _selectedBorderMiddle;
    private static GridBordersInfo? _selectedBorderFirst;
    private static GridBordersInfo? _selectedBorderLast;

    #endregion


    /// <summary>
    /// Takes the grid's QueryCellStyle arguments and leaves the style untouched when the grid is
    /// null or the row is not selected.
    /// </summary>
    public static void SetSelectedRowBorders(this SfDataGrid dataGrid, QueryCellStyleEventArgs e)
    {
        if (dataGrid is null)
        {
            return;
        }

        if (e.DataRow is null || !e.DataRow.IsSelectedRow)
        {
            return;
        }


        // Both edge indices are recomputed on every cell query, so shown or hidden columns take
        // effect on the next query.
        int firstIndex = GetFirstVisibleColumnIndex(dataGrid);
        int lastIndex = GetLastVisibleColumnIndex(dataGrid);

        int colIndex = e.ColumnIndex;

        bool isFirst = colIndex == firstIndex;
        bool isLast = colIndex == lastIndex;

        GridBordersInfo border;

        // When one column is both first and last, the first-cell style wins, so only the left edge
        // is drawn.
        if (isFirst)
        {
            border = SelectedBorderFirstCell;
        }
        else if (isLast)
        {
            border = SelectedBorderLastCell;
        }
        else
        {
            border = SelectedBorderMiddleCells;
        }

        e.Style.Borders = border;
    }

    /// <summary>
    /// With details views defined this returns 0; otherwise it returns the first visible column, or
    /// -1 so no cell matches.
    /// </summary>
    public static int GetFirstVisibleColumnIndex(this SfDataGrid grid)
    {
        if (grid.DetailsViewDefinitions is not null && grid.DetailsViewDefinitions.Count > 0)
        {
            return 0;
        }
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            if (grid.Columns[i].Visible)
            {
                return i;
            }
        }

        return -1;
    }

    public static int GetLastVisibleColumnIndex(this SfDataGrid grid)
    {
        // With details views defined, the result is one higher than the column's position in
        // Columns.
        bool hasDetailsView = grid.DetailsViewDefinitions is not null && grid.DetailsViewDefinitions.Count > 0;
        for (int i = grid.Columns.Count - 1; i >= 0; i--)
        {
            if (grid.Columns[i].Visible)
            {
                if (!hasDetailsView)
                {
                    return i;
                }
                else
                {
                    // Example: four columns, the last hidden, with a details view gives 2 + 1 = 3.
                    return i + 1;
                }
            }
        }

        return -1;
    }

}
