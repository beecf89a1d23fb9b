// Stand-in for Syncfusion's SfDataGrid (the product is not served here): an owner-drawn grid on
// plain Windows Forms. It shows and follows its bound list under a header row (and any stacked
// header rows), raises the style and click events, and shows under each expanded record the
// details views that DetailsViewExpanding fills.
using System.Collections;
using System.ComponentModel;
using Syncfusion.WinForms.DataGrid.Enums;
using Syncfusion.WinForms.DataGrid.Events;
using Syncfusion.WinForms.DataGrid.Styles;

namespace Syncfusion.WinForms.DataGrid;

public class SfDataGrid : ScrollableControl, ISupportInitialize
{
    private const int ExpanderWidth = 20;
    private const int CellPadding = 12;
    private static readonly GridColumn ExpanderColumn = new GridTextColumn();
    /// <summary>Expanded records and their details lists, one per view definition.</summary>
    private readonly Dictionary<object, IList[]> _details = [];
    private readonly List<Line> _lines = [];
    private object? _dataSource;
    private IList _records = Array.Empty<object>();
    private object? _selectedRecord;
    private Font? _boldFont;
    private bool _initializing;
    private bool _layoutDirty = true;

    public SfDataGrid()
    {
        AutoScroll = true;
        DoubleBuffered = true;
        ResizeRedraw = true;
        BackColor = Color.White;
        TableControl = new TableControl(this);
    }

    public event EventHandler<QueryCellStyleEventArgs>? QueryCellStyle;

    public event EventHandler<QueryRowStyleEventArgs>? QueryRowStyle;

    public event EventHandler<DrawCellEventArgs>? DrawCell;

    public event EventHandler<CellClickEventArgs>? CellDoubleClick;

    public event EventHandler<DetailsViewExpandingEventArgs>? DetailsViewExpanding;

    public List<GridColumn> Columns { get; } = [];

    public List<GridViewDefinition> DetailsViewDefinitions { get; } = [];

    public List<StackedHeaderRow> StackedHeaderRows { get; } = [];

    public DataGridStyle Style { get; } = new();

    public ToolTipOption ToolTipOption { get; } = new();

    public TableControl TableControl { get; }

    public bool AllowEditing { get; set; } = true;

    public bool AllowFiltering { get; set; }

    public bool AutoGenerateColumns { get; set; } = true;

    public AutoSizeColumnsMode AutoSizeColumnsMode { get; set; }

    public GridSelectionMode SelectionMode { get; set; }

    public SelectionUnit SelectionUnit { get; set; }

    public NavigationMode NavigationMode { get; set; }

    public bool ShowToolTip { get; set; }

    public bool ShowBusyIndicator { get; set; }

    /// <summary>Any list of records; an <see cref="IBindingList"/> is followed as it changes.</summary>
    public object? DataSource
    {
        get => _dataSource;
        set
        {
            if (_dataSource is IBindingList oldList)
            {
                oldList.ListChanged -= OnListChanged;
            }

            foreach (var record in _details.Keys.ToList())
            {
                RemoveDetails(record);
            }

            _dataSource = value;
            _selectedRecord = null;
            _records = value as IList ?? (value as IEnumerable)?.Cast<object>().ToList() ?? (IList)Array.Empty<object>();
            if (value is IBindingList newList)
            {
                newList.ListChanged += OnListChanged;
            }

            Relayout();
        }
    }

    private int RowHeight => Font.Height + 8;

    private int HeaderRowCount => StackedHeaderRows.Count + 1;

    private int RowsPerRecord => DetailsViewDefinitions.Count + 1;

    private int ExpanderSpace => DetailsViewDefinitions.Count > 0 ? ExpanderWidth : 0;

    private Font BoldFont => _boldFont ??= new Font(Font, FontStyle.Bold);

    public void BeginInit() => _initializing = true;

    public void EndInit()
    {
        _initializing = false;
        Relayout();
    }

    /// <summary>Raises DetailsViewExpanding for the record and shows the lists its handlers hand back.</summary>
    public void ExpandDetailsViewAt(int recordIndex)
    {
        if (recordIndex < 0 || recordIndex >= _records.Count || DetailsViewDefinitions.Count == 0 || _records[recordIndex] is not { } record || _details.ContainsKey(record))
        {
            return;
        }

        var args = new DetailsViewExpandingEventArgs(record);
        DetailsViewExpanding?.Invoke(this, args);
        var lists = DetailsViewDefinitions
            .Select(definition => args.DetailsViewDataSource.TryGetValue(definition.RelationalColumn, out var source)
                ? source as IList ?? source.Cast<object>().ToList()
                : new List<object>())
            .ToArray();
        foreach (var list in lists.OfType<IBindingList>())
        {
            list.ListChanged += OnListChanged;
        }

        _details[record] = lists;
        Relayout();
    }

    public void CollapseDetailsViewAt(int recordIndex)
    {
        if (recordIndex >= 0 && recordIndex < _records.Count && _records[recordIndex] is { } record && RemoveDetails(record))
        {
            Relayout();
        }
    }

    internal int ResolveToRowIndex(object record)
    {
        int recordIndex = _records.IndexOf(record);
        return recordIndex < 0 ? -1 : HeaderRowCount + recordIndex * RowsPerRecord;
    }

    internal int ResolveToRecordIndex(int rowIndex)
    {
        int offset = rowIndex - HeaderRowCount;
        return offset < 0 || offset % RowsPerRecord != 0 || offset / RowsPerRecord >= _records.Count ? -1 : offset / RowsPerRecord;
    }

    protected override void OnFontChanged(EventArgs e)
    {
        _boldFont = null;
        base.OnFontChanged(e);
        Relayout();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        Relayout();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (!HitTest(e.Location, out var line, out var onExpander, out _) || line.Record is null)
        {
            return;
        }

        if (onExpander)
        {
            int recordIndex = _records.IndexOf(line.Record);
            if (_details.ContainsKey(line.Record))
            {
                CollapseDetailsViewAt(recordIndex);
            }
            else
            {
                ExpandDetailsViewAt(recordIndex);
            }

            return;
        }

        _selectedRecord = line.Record;
        Invalidate();
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        if (HitTest(e.Location, out var line, out var onExpander, out var column) && line.Record is not null && !onExpander)
        {
            var dataRow = new DataRowBase(line.Record, ReferenceEquals(line.Record, _selectedRecord));
            line.Grid.CellDoubleClick?.Invoke(line.Grid, new CellClickEventArgs(dataRow, column is null ? null : new DataColumnBase()));
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        EnsureLayout();
        int first = Math.Max(0, -AutoScrollPosition.Y / RowHeight);
        int last = Math.Min(_lines.Count, first + ClientSize.Height / RowHeight + 2);
        for (int i = first; i < last; i++)
        {
            PaintLine(e.Graphics, _lines[i], AutoScrollPosition.Y + i * RowHeight);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _boldFont?.Dispose();
        }

        base.Dispose(disposing);
    }

    private bool RemoveDetails(object record)
    {
        if (!_details.TryGetValue(record, out var lists))
        {
            return false;
        }

        foreach (var list in lists.OfType<IBindingList>())
        {
            list.ListChanged -= OnListChanged;
        }

        return _details.Remove(record);
    }

    private void OnListChanged(object? sender, ListChangedEventArgs e)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(Relayout));
            return;
        }

        Relayout();
    }

    private void Relayout()
    {
        _layoutDirty = true;
        Invalidate();
    }

    /// <summary>Lays the records out as lines: headers, records and the details views of expanded records.</summary>
    private void EnsureLayout()
    {
        if (!_layoutDirty || _initializing)
        {
            return;
        }

        _layoutDirty = false;
        _lines.Clear();
        AddLines(this, 0, _records);
        int width = _lines.Count == 0 ? 0 : _lines.Max(line => line.Indent + line.Grid.ExpanderSpace + line.Widths.Sum());
        AutoScrollMinSize = new Size(width, _lines.Count * RowHeight);
    }

    private void AddLines(SfDataGrid grid, int indent, IList records)
    {
        var widths = grid.ColumnWidths(records, ClientSize.Width - indent - grid.ExpanderSpace, Font, BoldFont);
        int rowIndex = 0;
        foreach (var stacked in grid.StackedHeaderRows)
        {
            _lines.Add(new Line(grid, indent, rowIndex++, null, stacked, widths));
        }

        _lines.Add(new Line(grid, indent, rowIndex++, null, null, widths));
        foreach (var record in records)
        {
            _lines.Add(new Line(grid, indent, rowIndex, record, null, widths));
            rowIndex += grid.RowsPerRecord;
            if (record is not null && _details.TryGetValue(record, out var lists))
            {
                for (int i = 0; i < lists.Length; i++)
                {
                    AddLines(grid.DetailsViewDefinitions[i].DataGrid, indent + ExpanderWidth, lists[i]);
                }
            }
        }
    }

    /// <summary>
    /// Sizes each visible column to its header (AllCells: and its values), within its minimum and
    /// maximum; Fill columns then share the width that is left.
    /// </summary>
    private int[] ColumnWidths(IList records, int available, Font font, Font headerFont)
    {
        var widths = new int[Columns.Count];
        var fillColumns = new List<int>();
        for (int i = 0; i < Columns.Count; i++)
        {
            var column = Columns[i];
            if (!column.Visible)
            {
                continue;
            }

            var mode = column.AutoSizeColumnsMode == AutoSizeColumnsMode.None ? AutoSizeColumnsMode : column.AutoSizeColumnsMode;
            int width = TextRenderer.MeasureText(column.HeaderText, headerFont).Width + CellPadding;
            if (mode == AutoSizeColumnsMode.AllCells)
            {
                foreach (var record in records)
                {
                    width = Math.Max(width, TextRenderer.MeasureText(CellText(column, record), font).Width + CellPadding);
                }
            }
            else if (mode == AutoSizeColumnsMode.Fill)
            {
                fillColumns.Add(i);
            }

            widths[i] = Clamp(column, width);
        }

        int spare = available - widths.Sum();
        while (spare > 0 && fillColumns.Count > 0)
        {
            int share = Math.Max(1, spare / fillColumns.Count);
            foreach (var i in fillColumns.ToList())
            {
                int width = Clamp(Columns[i], widths[i] + share);
                if (width < widths[i] + share)
                {
                    fillColumns.Remove(i);
                }

                spare -= width - widths[i];
                widths[i] = width;
                if (spare <= 0)
                {
                    break;
                }
            }
        }

        return widths;
    }

    private static int Clamp(GridColumn column, int width)
        => (int)Math.Max(column.MinimumWidth, double.IsNaN(column.MaximumWidth) ? width : Math.Min(column.MaximumWidth, width));

    private static string CellText(GridColumn column, object? record)
        => record is null ? string.Empty : column.FormatValue(TypeDescriptor.GetProperties(record)[column.MappingName]?.GetValue(record));

    private void PaintLine(Graphics graphics, Line line, int top)
    {
        var grid = line.Grid;
        int x = AutoScrollPosition.X + line.Indent;
        if (line.Indent > 0)
        {
            graphics.FillRectangle(SystemBrushes.ControlLight, AutoScrollPosition.X, top, line.Indent, RowHeight);
        }

        var rowStyle = line.Record is null ? grid.Style.HeaderStyle.Clone() : new CellStyleInfo { BackColor = BackColor };
        bool selected = line.Record is not null && ReferenceEquals(line.Record, _selectedRecord);
        if (line.Record is not null)
        {
            grid.QueryRowStyle?.Invoke(grid, new QueryRowStyleEventArgs(RowType.DefaultRow, line.RowIndex, rowStyle));
            if (selected && grid.Style.SelectionStyle.BackColor.A > 0)
            {
                rowStyle.BackColor = grid.Style.SelectionStyle.BackColor;
            }
        }

        var dataRow = new DataRowBase(line.Record, selected);
        int cellOffset = 0;
        if (grid.ExpanderSpace > 0)
        {
            string glyph = line.Record is null ? string.Empty : _details.ContainsKey(line.Record) ? "-" : "+";
            PaintCell(graphics, line, new Rectangle(x, top, ExpanderWidth, RowHeight), ExpanderColumn, 0, glyph, rowStyle, dataRow);
            x += ExpanderWidth;
            cellOffset = 1;
        }

        if (line.Stacked is not null)
        {
            PaintStackedHeader(graphics, line, x, top);
            return;
        }

        for (int i = 0; i < grid.Columns.Count; i++)
        {
            var column = grid.Columns[i];
            if (!column.Visible)
            {
                continue;
            }

            string text = line.Record is null ? column.HeaderText : CellText(column, line.Record);
            PaintCell(graphics, line, new Rectangle(x, top, line.Widths[i], RowHeight), column, i + cellOffset, text, rowStyle, dataRow);
            x += line.Widths[i];
        }
    }

    private void PaintCell(Graphics graphics, Line line, Rectangle bounds, GridColumn column, int columnIndex, string text, CellStyleInfo rowStyle, DataRowBase dataRow)
    {
        var grid = line.Grid;
        var style = rowStyle.Clone();
        if (line.Record is not null)
        {
            grid.QueryCellStyle?.Invoke(grid, new QueryCellStyleEventArgs(line.RowIndex, columnIndex, column, dataRow, style));
        }

        grid.DrawCell?.Invoke(grid, new DrawCellEventArgs(line.RowIndex, style));
        bool expander = column == ExpanderColumn;
        var alignment = expander ? TextFormatFlags.HorizontalCenter : column.AlignRight && line.Record is not null ? TextFormatFlags.Right : TextFormatFlags.Left;
        FillCell(graphics, grid, bounds, style.BackColor);
        TextRenderer.DrawText(graphics, text, style.Font.Bold ? BoldFont : Font, expander ? bounds : Rectangle.Inflate(bounds, -CellPadding / 2, 0), ForeColor,
            alignment | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        if (style.Borders is { } borders)
        {
            DrawBorder(graphics, borders.Top, bounds.Left, bounds.Top + 1, bounds.Right, bounds.Top + 1);
            DrawBorder(graphics, borders.Bottom, bounds.Left, bounds.Bottom - 2, bounds.Right, bounds.Bottom - 2);
            DrawBorder(graphics, borders.Left, bounds.Left + 1, bounds.Top, bounds.Left + 1, bounds.Bottom);
            DrawBorder(graphics, borders.Right, bounds.Right - 2, bounds.Top, bounds.Right - 2, bounds.Bottom);
        }
    }

    /// <summary>Each stacked column is drawn once across the columns it names.</summary>
    private void PaintStackedHeader(Graphics graphics, Line line, int x, int top)
    {
        var grid = line.Grid;
        var style = grid.Style.HeaderStyle.Clone();
        grid.DrawCell?.Invoke(grid, new DrawCellEventArgs(line.RowIndex, style));
        FillCell(graphics, grid, new Rectangle(x, top, line.Widths.Sum(), RowHeight), style.BackColor);
        foreach (var stacked in line.Stacked!.StackedColumns)
        {
            var names = stacked.ChildColumns.Split(',').Select(name => name.Trim()).ToList();
            int left = int.MaxValue, right = int.MinValue, cellLeft = x;
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                if (grid.Columns[i].Visible && names.Contains(grid.Columns[i].MappingName))
                {
                    left = Math.Min(left, cellLeft);
                    right = Math.Max(right, cellLeft + line.Widths[i]);
                }

                cellLeft += grid.Columns[i].Visible ? line.Widths[i] : 0;
            }

            if (left < right)
            {
                var bounds = new Rectangle(left, top, right - left, RowHeight);
                FillCell(graphics, grid, bounds, style.BackColor);
                TextRenderer.DrawText(graphics, stacked.HeaderText, style.Font.Bold ? BoldFont : Font, bounds, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
    }

    private static void FillCell(Graphics graphics, SfDataGrid grid, Rectangle bounds, Color backColor)
    {
        using (var brush = new SolidBrush(backColor))
        {
            graphics.FillRectangle(brush, bounds);
        }

        using var pen = new Pen(grid.Style.BorderColor);
        graphics.DrawLine(pen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
        graphics.DrawLine(pen, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
    }

    private static void DrawBorder(Graphics graphics, GridBorder? border, int x1, int y1, int x2, int y2)
    {
        if (border is null)
        {
            return;
        }

        using var pen = new Pen(border.Color, (int)border.Weight);
        graphics.DrawLine(pen, x1, y1, x2, y2);
    }

    private bool HitTest(Point point, out Line line, out bool onExpander, out GridColumn? column)
    {
        EnsureLayout();
        int index = (point.Y - AutoScrollPosition.Y) / RowHeight;
        line = null!;
        onExpander = false;
        column = null;
        if (point.Y < 0 || index >= _lines.Count)
        {
            return false;
        }

        line = _lines[index];
        int offset = point.X - AutoScrollPosition.X - line.Indent;
        onExpander = offset >= 0 && offset < line.Grid.ExpanderSpace;
        offset -= line.Grid.ExpanderSpace;
        for (int i = 0; i < line.Grid.Columns.Count && offset >= 0; i++)
        {
            if (!line.Grid.Columns[i].Visible)
            {
                continue;
            }

            if (offset < line.Widths[i])
            {
                column = line.Grid.Columns[i];
                break;
            }

            offset -= line.Widths[i];
        }

        return true;
    }

    /// <summary>One drawn row: a stacked header, the column header (no record) or a record of <see cref="Grid"/>.</summary>
    private sealed class Line
    {
        public Line(SfDataGrid grid, int indent, int rowIndex, object? record, StackedHeaderRow? stacked, int[] widths)
        {
            Grid = grid;
            Indent = indent;
            RowIndex = rowIndex;
            Record = record;
            Stacked = stacked;
            Widths = widths;
        }

        public SfDataGrid Grid { get; }

        public int Indent { get; }

        public int RowIndex { get; }

        public object? Record { get; }

        public StackedHeaderRow? Stacked { get; }

        public int[] Widths { get; }
    }
}
