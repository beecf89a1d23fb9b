// Stand-in for Syncfusion's SfDataGrid support types (the product is not served here): columns,
// view definitions, stacked headers, styles, enums and event arguments that this suite uses.
using Syncfusion.WinForms.DataGrid.Enums;
using Syncfusion.WinForms.DataGrid.Styles;

namespace Syncfusion.WinForms.DataGrid
{
    public abstract class GridColumn
    {
        public string MappingName { get; set; } = string.Empty;

        public string HeaderText { get; set; } = string.Empty;

        public bool AllowEditing { get; set; }

        public bool AllowFiltering { get; set; }

        public bool AllowResizing { get; set; }

        public bool ShowToolTip { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>None uses the grid's mode.</summary>
        public AutoSizeColumnsMode AutoSizeColumnsMode { get; set; }

        public double MinimumWidth { get; set; }

        public double MaximumWidth { get; set; } = double.NaN;

        internal virtual string FormatValue(object? value) => value?.ToString() ?? string.Empty;

        internal virtual bool AlignRight => false;
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GridNumericColumn : GridColumn
    {
        public string Format { get; set; } = string.Empty;

        internal override string FormatValue(object? value)
            => value is IFormattable formattable ? formattable.ToString(Format, null) : base.FormatValue(value);

        internal override bool AlignRight => true;
    }

    /// <summary>A details view: <see cref="DataGrid"/> is the template whose columns, styles and events every expanded record's details use.</summary>
    public class GridViewDefinition
    {
        public string RelationalColumn { get; set; } = string.Empty;

        public SfDataGrid DataGrid { get; } = new();
    }

    public class StackedHeaderRow
    {
        public string Name { get; set; } = string.Empty;

        public List<StackedColumn> StackedColumns { get; set; } = [];
    }

    public class StackedColumn
    {
        /// <summary>Comma-separated mapping names of the columns this header spans.</summary>
        public string ChildColumns { get; set; } = string.Empty;

        public string HeaderText { get; set; } = string.Empty;
    }

    public class ToolTipOption
    {
        public ToolTipMode ToolTipMode { get; set; }
    }

    /// <summary>Hands a grid's row layout to <see cref="DataGridIndexResolver"/>.</summary>
    public class TableControl
    {
        internal TableControl(SfDataGrid grid) => Grid = grid;

        internal SfDataGrid Grid { get; }
    }

    /// <summary>Row 0 is the header; each record row is followed by one details row per view definition.</summary>
    public static class DataGridIndexResolver
    {
        public static int ResolveToRowIndex(TableControl tableControl, object record)
            => tableControl.Grid.ResolveToRowIndex(record);

        public static int ResolveToRecordIndex(TableControl tableControl, int rowIndex)
            => tableControl.Grid.ResolveToRecordIndex(rowIndex);
    }

    public class DataRowBase
    {
        internal DataRowBase(object? rowData, bool isSelectedRow)
        {
            RowData = rowData;
            IsSelectedRow = isSelectedRow;
        }

        public object? RowData { get; }

        public bool IsSelectedRow { get; }
    }

    public class DataColumnBase
    {
        internal DataColumnBase()
        {
        }
    }
}

namespace Syncfusion.WinForms.DataGrid.Enums
{
    public enum AutoSizeColumnsMode
    {
        None,
        Fill,
        AllCells,
    }

    public enum NavigationMode
    {
        Row,
    }

    public enum ToolTipMode
    {
        Cell,
        Record,
    }

    public enum GridSelectionMode
    {
        Single,
    }

    public enum SelectionUnit
    {
        Row,
    }

    public enum RowType
    {
        DefaultRow,
    }
}

namespace Syncfusion.WinForms.DataGrid.Styles
{
    public class GridFontInfo
    {
        public bool Bold { get; set; }
    }

    public class CellStyleInfo
    {
        public Color BackColor { get; set; }

        public GridFontInfo Font { get; private set; } = new();

        public GridBordersInfo? Borders { get; set; }

        internal CellStyleInfo Clone() => new() { BackColor = BackColor, Font = new() { Bold = Font.Bold }, Borders = Borders };
    }

    public class DragPreviewRowStyleInfo
    {
        public Font? Font { get; set; }

        public Color RowCountIndicatorTextColor { get; set; }
    }

    public class DataGridStyle
    {
        public CellStyleInfo HeaderStyle { get; } = new() { BackColor = SystemColors.Control };

        public CellStyleInfo SelectionStyle { get; } = new() { BackColor = Color.LightSteelBlue };

        public DragPreviewRowStyleInfo DragPreviewRowStyle { get; } = new();

        public Color BorderColor { get; set; } = Color.Gainsboro;
    }

    public class GridBordersInfo
    {
        public GridBorder? Top { get; set; }

        public GridBorder? Bottom { get; set; }

        public GridBorder? Left { get; set; }

        public GridBorder? Right { get; set; }
    }

    public class GridBorder
    {
        public GridBorder(Color color, GridBorderWeight weight)
        {
            Color = color;
            Weight = weight;
        }

        public Color Color { get; }

        public GridBorderWeight Weight { get; }
    }

    /// <summary>The value is the line width in pixels.</summary>
    public enum GridBorderWeight
    {
        ExtraThick = 3,
    }
}

namespace Syncfusion.WinForms.DataGrid.Events
{
    using System.Collections;

    public class QueryCellStyleEventArgs : EventArgs
    {
        internal QueryCellStyleEventArgs(int rowIndex, int columnIndex, GridColumn column, DataRowBase dataRow, CellStyleInfo style)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Column = column;
            DataRow = dataRow;
            Style = style;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }

        public GridColumn Column { get; }

        public DataRowBase DataRow { get; }

        public CellStyleInfo Style { get; }
    }

    public class QueryRowStyleEventArgs : EventArgs
    {
        internal QueryRowStyleEventArgs(RowType rowType, int rowIndex, CellStyleInfo style)
        {
            RowType = rowType;
            RowIndex = rowIndex;
            Style = style;
        }

        public RowType RowType { get; }

        public int RowIndex { get; }

        public CellStyleInfo Style { get; }
    }

    public class DrawCellEventArgs : EventArgs
    {
        internal DrawCellEventArgs(int rowIndex, CellStyleInfo style)
        {
            RowIndex = rowIndex;
            Style = style;
        }

        public int RowIndex { get; }

        public CellStyleInfo Style { get; }
    }

    public class CellClickEventArgs : EventArgs
    {
        internal CellClickEventArgs(DataRowBase dataRow, DataColumnBase? dataColumn)
        {
            DataRow = dataRow;
            DataColumn = dataColumn;
        }

        public DataRowBase? DataRow { get; }

        public DataColumnBase? DataColumn { get; }
    }

    /// <summary>Handlers put each view definition's list into <see cref="DetailsViewDataSource"/> under its relational column.</summary>
    public class DetailsViewExpandingEventArgs : EventArgs
    {
        internal DetailsViewExpandingEventArgs(object record) => Record = record;

        public object Record { get; }

        public Dictionary<string, IEnumerable> DetailsViewDataSource { get; } = [];
    }
}
