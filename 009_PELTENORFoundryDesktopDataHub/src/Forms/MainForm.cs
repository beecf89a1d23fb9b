/*
 * Shows one hub server, picked from the configured endpoints, in three tabs: a master grid of
 * groups whose rows expand into tag detail grids, the server's activity log, and a client log that
 * records every status message. RefreshAsync reloads the groups in full. It is guarded by the
 * _refreshStatus flag, and a second call while it runs cancels it and makes it run again. On each
 * timer tick, UpdateDataHubDataAsync polls the server status and then only the data for the
 * visible tab; it stands aside while a refresh holds the flag. Tag lists are fetched per group on
 * first expand and kept in _tagCache, which polling updates in place and which full refreshes,
 * server changes, endpoint removals and failed polls empty. The endpoint dialogs and the export
 * button change the settings and the in-memory options, or run an external command-line tool.
 */
using PELTENOR.Foundry.Core;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Queries;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Queries;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Queries;
using PELTENOR.Foundry.Core.Shared.Diagnostics.Logging;
using PELTENOR.Foundry.Core.Shared.Primitives;
using PELTENOR.Foundry.Core.Windows.Forms;
using Syncfusion.WinForms.Controls;
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Enums;
using Syncfusion.WinForms.DataGrid.Events;
using Syncfusion.WinForms.DataGrid.Styles;
using Syncfusion.Windows.Forms.Tools;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace PELTENOR.Foundry.Desktop.DataHub.Forms;

/// <summary>
/// Main application form for displaying PELTENOR.FOUNDRY DataHub server information.
/// </summary>
public class MainForm : SfForm
{
   /// <summary>
   /// Read-only adapter over one group DTO, so the master grid's column MappingNames bind to these
   /// property names; it carries no tag list, so detail rows come only from the expanding handler.
   /// </summary>
   private sealed class GroupRow
   {
      private readonly DataHubGroupDTO _dto;

      public GroupRow(DataHubGroupDTO dto)
      {
         // Every row must have a backing DTO, because each property below reads it without a null
         // check.
         _dto = dto ?? throw new ArgumentNullException(nameof(dto));
      }

      public string GroupName => _dto.GroupName;

      public string GroupType => _dto.GroupType;

      public string Server => _dto.Server;

      public string TopicName => _dto.TopicName;

      public int Count => _dto.Count;

      public int DeadBand => _dto.DeadBand;

      public int UpdateRate => _dto.UpdateRate;

      public bool Enabled => _dto.Enabled;
   }

   /// <summary>
   /// One detail-grid row per tag. Its DTO can be swapped, so a cached row keeps its position in
   /// the bound list while its values change. The display properties turn blank text into the
   /// not-available abbreviation.
   /// </summary>
   private sealed class TagRow
   {
      /// <summary>
      /// Not readonly, because UpdateFrom replaces it when a poll brings a newer version of the
      /// same tag.
      /// </summary>
      private DataHubTagDTO _dto;

      public TagRow(DataHubTagDTO dto)
      {
         _dto = dto ?? throw new ArgumentNullException(nameof(dto));
      }

      /// <summary>
      /// The alias exactly as received, used as the matching key in ApplyUpdatedTagsToCache; Alias
      /// would turn a blank alias into the display abbreviation.
      /// </summary>
      internal string RawAlias => _dto.Alias;

      /// <summary>
      /// Raises no change notification itself; ApplyUpdatedTagsToCache resets the list's bindings
      /// after all swaps so the grid redraws once.
      /// </summary>
      internal void UpdateFrom(DataHubTagDTO newDto)
      {
         ArgumentNullException.ThrowIfNull(newDto);
         _dto = newDto;
      }

      public string GroupName => _dto.GroupName;

      public string Description => _dto.Description;

      public string Address => _dto.Address;

      public QualityLevel Quality => _dto.Quality;

      public string DataHubTagAddress => _dto.DataHubTagAddress;

      /// <summary>
      /// A null, empty or whitespace alias, such as the loading placeholder's "", shows the
      /// abbreviation instead.
      /// </summary>
      public string Alias => !string.IsNullOrWhiteSpace(_dto.Alias) ? _dto.Alias : ApplicationStrings.NotAvailableAbbreviation;

      /// <summary>
      /// Unknown and any value outside the four named levels both map to the unknown text.
      /// </summary>
      public string QualityText => _dto.Quality switch
      {
         QualityLevel.Good => ApplicationStrings.QualityGood,
         QualityLevel.Warning => ApplicationStrings.QualityWarning,
         QualityLevel.Bad => ApplicationStrings.QualityBad,
         QualityLevel.Unknown => ApplicationStrings.QualityUnknown,
         _ => ApplicationStrings.QualityUnknown,
      };

      public string Value => !string.IsNullOrWhiteSpace(_dto.Value) ? _dto.Value : ApplicationStrings.NotAvailableAbbreviation;

      public string LastUpdatedAt
      {
         // default(DateTime) equals DateTime.MinValue, which the loading placeholder uses, so that
         // row shows the abbreviation; other values use the current culture's default format.
         get => _dto.LastUpdatedAt != default ? _dto.LastUpdatedAt.ToString() : ApplicationStrings.NotAvailableAbbreviation;
      }
   }

   /// <summary>
   /// One entry of the client-log grid; the grid binds TimeStamp and Message by name.
   /// </summary>
   private sealed class StatusInfoLog
   {
      private readonly string _message;

      public StatusInfoLog(string message)
      {
         _message = message ?? throw new ArgumentNullException(nameof(message));
         // Local time taken when the entry is created, that is, when the message is logged, not
         // when the server produced it.
         TimeStamp = DateTime.Now;
      }

      public DateTime TimeStamp { get; }

      public string Message => _message;
   }

   /// <summary>
   /// Null when nothing is selected, because the as-cast turns a null SelectedItem into null;
   /// callers check it with IsNullOrEmpty.
   /// </summary>
   private string? SelectedDataHub => _cmbDataHub.SelectedItem as string;

   /// <summary>
   /// Intervals below this many seconds count as fast polling. It is also the interval that fast
   /// polling falls back to once it has run for too long.
   /// </summary>
   private const int FAST_REFRESH_THRESHOLD_SECONDS = 5;
   /// <summary>
   /// How long a fast interval may run before the tick handler raises it. For example, an interval
   /// of 2 s set at 10:00:00 becomes 5 s at the first tick after 10:01:00.
   /// </summary>
   private const int MAX_FAST_REFRESH_DURATION_SECONDS = 60;
   private readonly GetStatusQuery _statusQuery;
   private readonly GetLastInfoMessageQuery _lastInfoQuery;
   private readonly GetGroupsQuery _groupsQuery;
   private readonly GetTagsQuery _tagsQuery;
   private readonly GetUpdatedTagsQuery _updatedTagsQuery;
   private readonly GetActivityLogQuery _activityLogQuery;
   /// <summary>
   /// Backing list of the client-log grid, bound in SetupGrid; AddToStatusLog keeps it at 500
   /// entries or fewer.
   /// </summary>
   private readonly BindingList<StatusInfoLog> _statusLog = [];
   /// <summary>
   /// Keyed by group name with the default case-sensitive comparer. Each value is the same list
   /// object bound to that group's detail view, so changes made in place show without rebinding.
   /// </summary>
   private readonly Dictionary<string, BindingList<TagRow>> _tagCache = [];

   private readonly ILogger<MainForm> _logger;
   private readonly IOptions<DataHubConnectionOptions> _connectionOptions;
   /// <summary>
   /// Replaced on every full refresh. Cancelling it stops tag loads and activity-log loads that
   /// were started with its token.
   /// </summary>
   private CancellationTokenSource _cts = new();
   /// <summary>
   /// Used only by the timer poll, so a full refresh never cancels polling. It is cancelled in
   /// Dispose, after which the tick handler no longer restarts the timer.
   /// </summary>
   private readonly CancellationTokenSource _statusPollCts = new();
   /// <summary>
   /// 0 or 1, switched with Interlocked, so only one poll runs at a time even when a tick overlaps
   /// a slow poll.
   /// </summary>
   private int _updatingStatus;
   /// <summary>
   /// Start of the window sent to the updated-tags query. It is reset on each full refresh and
   /// advanced only after a successful poll.
   /// </summary>
   private DateTime _lastTagPollTime = DateTime.MinValue;
   /// <summary>
   /// 0 or 1, set by RefreshAsync through CompareExchange and read by IsRefreshing from the poll.
   /// </summary>
   private int _refreshStatus;
   /// <summary>
   /// This is set when a refresh is asked for while one is running. That one is cancelled and
   /// RefreshAsync runs again when it ends.
   /// </summary>
   private bool _refreshAgain;
   /// <summary>
   /// Moment the current fast interval began; null while the interval is at least
   /// FAST_REFRESH_THRESHOLD_SECONDS.
   /// </summary>
   private DateTime? _lastFastRefresh;
   /// <summary>
   /// Last status shown in the label; UpdateDataHubDataAsync compares it with each polled status to
   /// detect a change into Running.
   /// </summary>
   private DataHubStatus _lastDataHubStatus;

   /// <summary>
   /// Owns the timer and the image list, so disposing it in Dispose also disposes them.
   /// </summary>
   private System.ComponentModel.IContainer? components = null;
   private System.Windows.Forms.TableLayoutPanel _tlpOuter;
   private System.Windows.Forms.TableLayoutPanel _tlpHeader;
   private System.Windows.Forms.ComboBox _cmbDataHub;
   private System.Windows.Forms.Button BtnAddServer;
   private System.Windows.Forms.Button BtnRemoveServer;
   private Syncfusion.WinForms.DataGrid.SfDataGrid _dataGrid;
   private System.Windows.Forms.StatusStrip _statusStrip;
   private System.Windows.Forms.ToolStripStatusLabel _tsslStatus;
   private System.Windows.Forms.Label label1;
   private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
   private System.Windows.Forms.Label _labelDataHubStatus;
   private Syncfusion.Windows.Forms.Tools.TabControlAdv _tabs;
   private Syncfusion.Windows.Forms.Tools.TabPageAdv _tabPageDataHubGroupsTags;
   private Syncfusion.Windows.Forms.Tools.TabPageAdv _tabPageDataHubActivity;
   private Syncfusion.Windows.Forms.Tools.TabPageAdv _tabPageClientLogs;
   private Syncfusion.WinForms.DataGrid.SfDataGrid _dataGridLogs;
   private Syncfusion.WinForms.DataGrid.SfDataGrid _gridDataHubActivity;
   private Syncfusion.Windows.Forms.Tools.StatusStripButton BtnExport;
   private System.Windows.Forms.Button BtnEditServer;
   private System.Windows.Forms.ImageList images;
   private System.Windows.Forms.Timer TimerRefresh;
   private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
   private System.Windows.Forms.CheckBox ChkAutoRefresh;
   private System.Windows.Forms.NumericUpDown RefreshSeconds;
   private System.Windows.Forms.Label LblSeconds;

   /// <summary>
   /// Every dependency is required and checked for null before any field is set.
   /// InitializeComponent must run before SetupGrid, because SetupGrid copies styles from
   /// _dataGrid. Load is subscribed last, so the first data load waits until the form loads.
   /// </summary>
   public MainForm(GetStatusQuery statusQuery,
                   GetLastInfoMessageQuery lastInfoQuery,
                   GetGroupsQuery groupsQuery,
                   GetTagsQuery tagsQuery,
                   GetActivityLogQuery activityLogQuery,
                   GetUpdatedTagsQuery updatedTagsQuery,
                   IOptions<DataHubConnectionOptions> connectionOptions,
                   ILogger<MainForm> logger)
   {
      ArgumentNullException.ThrowIfNull(statusQuery);
      ArgumentNullException.ThrowIfNull(lastInfoQuery);
      ArgumentNullException.ThrowIfNull(groupsQuery);
      ArgumentNullException.ThrowIfNull(activityLogQuery);
      ArgumentNullException.ThrowIfNull(tagsQuery);
      ArgumentNullException.ThrowIfNull(updatedTagsQuery);
      ArgumentNullException.ThrowIfNull(connectionOptions);
      ArgumentNullException.ThrowIfNull(logger);

      _connectionOptions = connectionOptions;
      _statusQuery = statusQuery;
      _lastInfoQuery = lastInfoQuery;
      _groupsQuery = groupsQuery;
      _tagsQuery = tagsQuery;
      _updatedTagsQuery = updatedTagsQuery;
      _activityLogQuery = activityLogQuery;
      _logger = logger;

      // Creates and wires the designer controls; every statement after this one uses them.
      InitializeComponent();

      #region Set form title with version information

      // GetEntryAssembly can return null, and then the title stays as the designer set it.
      var version = Assembly.GetEntryAssembly()?.GetName().Version;
      if (version != null)
      {
         Text = version == null
             ? Text + " (Version unavailable)"
             : $"{Text} ({version.Major}.{version.Minor}.{version.Build})";
      }

      #endregion

      // Starts with Unknown, so the first poll that sees Running counts as a change into Running.
      SetDataHubStatus(DataHubStatus.Unknown);
      // The detail template copies header, selection and filter settings from _dataGrid, so they
      // follow whatever the designer set there.
      SetupGrid();
      this.SetFormRuntimeStyle();

      Load += MainForm_Load;
   }

   /// <summary>
   /// Configures the Syncfusion DataGrid columns, layout, and styling for displaying
   /// DataHub group (parent) rows and their associated tag (child) rows.
   /// </summary>
   private void SetupGrid()
   {
      // "Tags" is the key that DataGrid_DetailsViewExpanding fills through DetailsViewDataSource;
      // GroupRow has no such property, so without that handler the detail view has no rows.
      var viewDefinition = new GridViewDefinition
      {
         RelationalColumn = "Tags"
      };

      // Template grid: its columns, styles and handlers apply to every detail grid created when a
      // group expands.
      var viewGrid = viewDefinition.DataGrid;

      #region Grid definition, column generation, and cell/row styling

      // One stacked header row spans all seven tag columns; DetailGrid_DrawCell therefore treats
      // row indexes up to StackedHeaderRows.Count as header rows.
      viewGrid.StackedHeaderRows.Add(new StackedHeaderRow()
      {
         Name = "TagsStackedHeader",
         StackedColumns = [
            new StackedColumn()
            {
               // The names must match the MappingNames of the columns added below.
               ChildColumns = "Alias,Value,LastUpdatedAt,Address,QualityText,Description,DataHubTagAddress",
               HeaderText = "Tags"
            }
         ]
      });

      viewGrid.SelectionMode = GridSelectionMode.Single;
      viewGrid.SelectionUnit = SelectionUnit.Row;
      viewGrid.ShowToolTip = _dataGrid.ShowToolTip;
      viewGrid.ToolTipOption.ToolTipMode = ToolTipMode.Record;

      viewGrid.Style.HeaderStyle.Font.Bold = _dataGrid.Style.HeaderStyle.Font.Bold;
      viewGrid.Style.HeaderStyle.BackColor = _dataGrid.Style.HeaderStyle.BackColor;

      viewGrid.AllowFiltering = _dataGrid.AllowFiltering;
      viewGrid.AllowEditing = _dataGrid.AllowEditing;
      // Only the listed columns appear. RawAlias and the Quality enum are not shown, and the enum
      // appears through QualityText instead.
      viewGrid.AutoGenerateColumns = false;
      viewGrid.AutoSizeColumnsMode = AutoSizeColumnsMode.Fill;

      // Each MappingName names a TagRow property.
      viewGrid.Columns.Add(new GridTextColumn()
      {
         MappingName = "Alias",
         HeaderText = PELTENOR.Foundry.Desktop.DataHub.Properties.Resources.TagGrid_Column_TagAlias
      });

      viewGrid.Columns.Add(new GridTextColumn()
      {
         MappingName = "Value",
         HeaderText = PELTENOR.Foundry.Desktop.DataHub.Properties.Resources.TagGrid_Column_Value,
         MinimumWidth = 150
      });

      viewGrid.Columns.Add(new GridTextColumn()
      {
         MappingName = "Address",
         HeaderText = PELTENOR.Foundry.Desktop.DataHub.Properties.Resources.TagGrid_Column_Address,
         MinimumWidth = 150
      });

      viewGrid.Columns.Add(new GridTextColumn()
      {
         MappingName = "LastUpdatedAt",
         HeaderText = PELTENOR.Foundry.Desktop.DataHub.Properties.Resources.TagGrid_Column_LastUpdated,
         MinimumWidth = 150
      });

      // Binds the display text; DetailGrid_QueryCellStyle finds this column by its mapping name to
      // colour it by the underlying Quality value.
      viewGrid.Columns.Add(new GridTextColumn()
      {
         MappingName = "QualityText",
         HeaderText = PELTENOR.Foundry.Desktop.DataHub.Properties.Resources.TagGrid_Column_Quality
      });

      viewGrid.Columns.Add(new GridTextColumn()
      {
         MappingName = "Description",
         HeaderText = PELTENOR.Foundry.Desktop.DataHub.Properties.Resources.TagGrid_Column_Description,
         MinimumWidth = 250,
         MaximumWidth = 400
      });

      viewGrid.Columns.Add(new GridTextColumn()
      {
         MappingName = "DataHubTagAddress",
         HeaderText = PELTENOR.Foundry.Desktop.DataHub.Properties.Resources.TagGrid_Column_DataHubTagAddress,
         MinimumWidth = 200
      });

      viewGrid.Style.SelectionStyle.BackColor = _dataGrid.Style.SelectionStyle.BackColor;
      // Handlers are attached to the template, so they run for every expanded detail grid, with
      // that grid as the sender.
      viewGrid.QueryRowStyle += DetailGrid_QueryRowStyle;
      viewGrid.DrawCell += DetailGrid_DrawCell;
      viewGrid.QueryCellStyle += DetailGrid_QueryCellStyle;
      viewGrid.CellDoubleClick += DetailGrid_CellDoubleClick;

      // Added after the template is fully configured, so the first expand already uses all of
      // these settings.
      _dataGrid.DetailsViewDefinitions.Add(viewDefinition);

      // The log grid binds the BindingList directly, so entries from AddToStatusLog appear as they
      // are added and disappear as the cap trims them.
      _dataGridLogs.DataSource = _statusLog;

      #endregion
   }

   /// <summary>
   /// A double-click on a tag row copies that tag's hub address to the clipboard and reports the
   /// outcome in the status bar.
   /// </summary>
   private void DetailGrid_CellDoubleClick(object? sender, CellClickEventArgs e)
   {
      if (e.DataRow == null || e.DataColumn == null)
      {
         return;
      }

      if (e.DataRow.RowData is not TagRow tag)
      {
         return;
      }

      var dataHubTagAddress = tag.DataHubTagAddress;

      // The loading placeholder has an empty address, so double-clicking it does nothing.
      if (string.IsNullOrWhiteSpace(dataHubTagAddress))
      {
         return;
      }

      try
      {
         // The clipboard can throw when another process holds it; the catch logs the error and
         // shows a failure status instead.
         Clipboard.SetText(dataHubTagAddress);
         SetStatus(ApplicationStrings.DataHubTagAddressCopied);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while copying tag address to clipboard: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.FailedToCopyDataHubTagAddress);
      }
   }

   /// <summary>
   /// Resets DrawCell styling for header rows within tag/detail grids.
   /// </summary>
   private void DetailGrid_DrawCell(object? sender, DrawCellEventArgs e)
   {
      try
      {
         // Indexes 0 through StackedHeaderRows.Count cover the stacked header and the column
         // header. With one stacked row, that is rows 0 and 1, which get the master grid's header
         // font and colour.
         if (sender is SfDataGrid detail && detail.StackedHeaderRows.Count > 0 && e.RowIndex <= detail.StackedHeaderRows.Count)
         {
            e.Style.Font.Bold = _dataGrid.Style.HeaderStyle.Font.Bold;
            e.Style.BackColor = _dataGrid.Style.HeaderStyle.BackColor;
         }
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while drawing detail grid cell: {error}", ex, [ex.Message]);
      }
   }

   /// <summary>
   /// Applies the Syncfusion cell styles for tag detail rows.
   /// Adjusts font and background colors based on tag quality and selection state.
   /// </summary>
   private void DetailGrid_QueryCellStyle(object? sender, QueryCellStyleEventArgs e)
   {
      if (sender is not SfDataGrid detail)
      {
         return;
      }

      // Row 0 is skipped at once; any other non-data row falls out at the TagRow check below.
      if (e.RowIndex < 1)
      {
         return;
      }

      if (e.DataRow.RowData is not TagRow tag)
      {
         return;
      }

      try
      {
         if (e.Column.MappingName.Equals("QualityText", StringComparison.OrdinalIgnoreCase))
         {
            // Known quality levels are shown in bold, so unknown ones, including the loading
            // placeholder, look lighter.
            e.Style.Font.Bold = tag.Quality != QualityLevel.Unknown;
            // The default arm keeps the current colour for enum values outside the four named
            // levels.
            e.Style.BackColor = tag.Quality switch
            {
               QualityLevel.Good => Color.PaleGreen,
               QualityLevel.Warning => Color.LightYellow,
               QualityLevel.Bad => Color.LightCoral,
               QualityLevel.Unknown => Color.WhiteSmoke,
               _ => e.Style.BackColor,
            };
         }

         // Runs for every column of tag rows, not only the quality column.
         detail.SetSelectedRowBorders(e);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while setting detail grid cell style: {error}", ex, [ex.Message]);
      }
   }

   /// <summary>
   /// Handles the Syncfusion details expanding event to populate detail rows.
   /// Uses cached data when available; otherwise performs async fetch.
   /// </summary>
   private async void DataGrid_DetailsViewExpanding(object? sender, DetailsViewExpandingEventArgs e)
   {
      try
      {
         if (sender is not SfDataGrid grid)
         {
            return;
         }

         if (e.Record is not GroupRow groupRow)
         {
            return;
         }

         string groupName = groupRow.GroupName;

         // A cached list, including one still loading from an earlier expand, is bound directly,
         // so the same group is never fetched twice at the same time.
         if (_tagCache.TryGetValue(groupName, out var cachedTags))
         {
            e.DetailsViewDataSource["Tags"] = cachedTags;
            return;
         }

         // With no server selected nothing is fetched, and the detail view gets no "Tags" source.
         if (string.IsNullOrEmpty(SelectedDataHub))
         {
            return;
         }

         // The list is cached before the await, so an expand of the same group during the load
         // binds this same list and sees it fill.
         var bindingTags = new BindingList<TagRow>();
         _tagCache[groupName] = bindingTags;

         // Placeholder row whose Description carries the loading text; its blank fields and
         // MinValue time show the abbreviation in the other columns.
         bindingTags.Add(new TagRow(new DataHubTagDTO(group: "", alias: "", dataHubTagAddress: "", description: ApplicationStrings.LoadingTags, value: "", quality: QualityLevel.Unknown, lastUpdatedAt: DateTime.MinValue, address: "")));
         e.DetailsViewDataSource["Tags"] = bindingTags;

         try
         {
            SetStatus(ApplicationStrings.LoadingTagsForGroups(groupName));
            // Uses _cts.Token, so a full refresh cancels the load. A failed query does not throw
            // here; it comes back as an empty list.
            var tags = await GetTagsForGroupAsync(groupName, _cts.Token);

            // Notifications stay off while the list is cleared and refilled, so the grid sees one
            // reset in the finally block instead of one event per row.
            bindingTags.RaiseListChangedEvents = false;
            bindingTags.Clear();

            if (tags is { Count: > 0 })
            {
               foreach (var tag in tags)
               {
                  bindingTags.Add(new TagRow(tag));
               }

               SetStatus(ApplicationStrings.LoadedTagsForGroup(bindingTags.Count, groupName));
            }
            else
            {
               // An empty or failed load is not kept, so the next expand asks again.
               _tagCache.Remove(groupName);
            }
         }
         catch (OperationCanceledException)
         {
            // A cancelled load leaves no cache entry, so the next expand after the refresh fetches
            // again.
            bindingTags.Clear();
            _tagCache.Remove(groupName);

            SetStatus(ApplicationStrings.LoadingTagsForGroupCancelled(groupName));
            return;
         }
         finally
         {
            // The finally block also runs on the cancel path's return, so the bound list never
            // stays with notifications off.
            bindingTags.RaiseListChangedEvents = true;
            bindingTags.ResetBindings();
         }

         // Posted to the grid's message queue after the load. It collapses and re-expands the
         // group so the detail view is rebuilt from the filled list; when tags were loaded, that
         // second expand is answered from the cache.
         grid.BeginInvoke(new Action(() =>
         {
            // The record's position may have shifted while loading, so it is resolved again now. A
            // negative record index skips the re-expand.
            int masterRowIndex = Syncfusion.WinForms.DataGrid.DataGridIndexResolver.ResolveToRowIndex(grid.TableControl, e.Record);
            int masterRecordIndex = Syncfusion.WinForms.DataGrid.DataGridIndexResolver.ResolveToRecordIndex(grid.TableControl, masterRowIndex);

            if (masterRecordIndex >= 0)
            {
               grid.CollapseDetailsViewAt(masterRecordIndex);
               grid.ExpandDetailsViewAt(masterRecordIndex);
            }
         }));
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error expanding detail: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorExpandingDetail(ex.Message));
      }
   }

   /// <summary>
   /// Applies the Syncfusion selected-row borders to master group rows.
   /// </summary>
   private void MasterGrid_QueryCellStyle(object? sender, QueryCellStyleEventArgs e)
   {
      if (sender is not SfDataGrid master)
      {
         return;
      }

      try
      {
         master.SetSelectedRowBorders(e);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while setting master grid cell style: {error}", ex, [ex.Message]);
      }
   }

   private void GridDataHubActivity_QueryCellStyle(object? sender, QueryCellStyleEventArgs e)
   {
      if (sender is not SfDataGrid grid)
      {
         return;
      }

      try
      {
         grid.SetSelectedRowBorders(e);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while setting datahub activity grid cell style: {error}", ex, [ex.Message]);
      }
   }

   private void LogsDataGrid_QueryCellStyle(object? sender, QueryCellStyleEventArgs e)
   {
      if (sender is not SfDataGrid grid)
      {
         return;
      }

      try
      {
         grid.SetSelectedRowBorders(e);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while setting logs grid cell style: {error}", ex, [ex.Message]);
      }
   }

   /// <summary>
   /// Applies alternating row coloring for master-level rows in the Syncfusion grid.
   /// Skips styling for detail view header rows to maintain visual consistency.
   /// </summary>
   private void MasterGrid_QueryRowStyle(object? sender, QueryRowStyleEventArgs e)
   {
      // Only record rows are tinted; header rows and details-view rows keep their own styling.
      if (e.RowType != Syncfusion.WinForms.DataGrid.Enums.RowType.DefaultRow)
      {
         return;
      }

      try
      {
         // Each record is counted as its own row plus one row per details definition, here 1 + 1 =
         // 2. Records at rows 1, 3 and 5 give 0, 1 and 2, so they show White, WhiteSmoke and
         // White.
         int unitSize = _dataGrid.DetailsViewDefinitions.Count + 1;
         bool isAlternate = (e.RowIndex / unitSize) % 2 != 0;
         e.Style.BackColor = GetRowBackColor(isAlternate);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while setting master grid row style: {error}", ex, [ex.Message]);
      }
   }

   private void GridDataHubActivity_QueryRowStyle(object? sender, QueryRowStyleEventArgs e)
   {
      ApplyAlternateRowColor(e);
   }

   private void DetailGrid_QueryRowStyle(object? sender, QueryRowStyleEventArgs e)
   {
      ApplyAlternateRowColor(e);
   }

   private void LogsDataGrid_QueryRowStyle(object? sender, QueryRowStyleEventArgs e)
   {
      try
      {
         ApplyAlternateRowColor(e);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while setting logs grid row style: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorLoading(ex.Message));
      }
   }

   /// <summary>
   /// Prepares the server list on initial form display.
   /// Retrieves available servers and refreshes the grid.
   /// </summary>
   private async void MainForm_Load(object? sender, EventArgs e)
   {
      // Order matters. The local endpoint is added before the dropdown is filled so it can appear
      // there. The dropdown is filled before RefreshAsync reads the selection. The timer starts
      // only after the first load has finished. Filling the dropdown raises no selection event, so
      // only this call refreshes.
      try
      {
         _logger.LogInformationWithCaller("Application started.");
         EnsureLocalDataHubInConfigurationFile();
         PopulateDataHubDropdown();
         await RefreshAsync();
         ResetAutomaticRefresh();
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error loading: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorLoading(ex.Message));
      }
   }

   /// <summary>
   /// Handles DataHub server selection change and refreshes data for the new DataHub server.
   /// </summary>
   private async void CmbDataHub_SelectedIndexChanged(object? sender, EventArgs e)
   {
      try
      {
         // Cleared here as well as in RefreshAsync, because RefreshAsync only flags a rerun while
         // another refresh runs, and returns early when nothing is selected.
         _tagCache.Clear();
         await RefreshAsync();
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error changing datahub: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorSelectingDataHub(ex.Message));
      }
   }

   /// <summary>
   /// Handles the Add button click event on the main user interface.
   /// This method opens a modal dialog to add a new server connection to the datahub configuration file.
   /// </summary>
   /// <param name="sender">The source of the event, normally the button that was clicked.</param>
   /// <param name="e">Event data for the click event.</param>
   private async void BtnAddServer_Click(object? sender, EventArgs e)
   {
      try
      {
         // The dialog runs modally; exceptions from it or from saving land in the catch below.
         ShowAddServerForm();
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error adding server: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorAddingServer(ex.Message));
      }
   }

   /// <summary>
   /// Handles the Edit button click event on the user interface.
   /// This method opens an edit server connection modal form dialog to change the configuration for the selected datahub.
   /// </summary>
   /// <param name="sender">The source of the event, normally the button that was clicked.</param>
   /// <param name="e">Event data for the click event.</param>
   private void BtnEditServer_Click(object? sender, EventArgs e)
   {
      try
      {
         ShowEditServerForm();
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error editing server: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorEditingServer(ex.Message));
      }
   }

   /// <summary>
   /// Handles the Remove button click event on the main user interface.
   /// This method removes the selected server connection from the datahub configuration file.
   /// </summary>
   /// <param name="sender">The source of the event, normally the button that was clicked.</param>
   /// <param name="e">Event data for the click event.</param>
   private async void BtnRemoveServer_Click(object? sender, EventArgs e)
   {
      try
      {
         var selectedEndpoint = SelectedDataHub;

         if (string.IsNullOrEmpty(selectedEndpoint))
         {
            return;
         }

         // Nothing is changed unless the user answers Yes.
         var result = MessageBox.Show(ApplicationStrings.AreYouSureRemoveServerConnection(selectedEndpoint), ApplicationStrings.TitleConfirmRemove, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

         if (result != DialogResult.Yes)
         {
            return;
         }

         // The settings file is changed first, and the in-memory list only when that succeeds, so
         // the two stay matched on failure.
         var removeResult = ApplicationSettings.RemoveEndpointFromSettings(selectedEndpoint);

         if (!removeResult.IsSuccess)
         {
            MessageBox.Show(ApplicationStrings.ErrorRemovingServer(removeResult.Error ?? string.Empty),
               ApplicationStrings.TitleErrorSavingServerConnection,
               MessageBoxButtons.OK,
               MessageBoxIcon.Error);

            SetStatus(ApplicationStrings.FailedToRemoveServerConnection(selectedEndpoint));

            return;
         }

         // Rebuilding the dropdown selects the first entry, or none, without raising the change
         // event; so the cache is cleared and RefreshAsync is called explicitly below.
         ReloadConnectionOptionsAfterRemove(selectedEndpoint);
         PopulateDataHubDropdown();

         _tagCache.Clear();

         MessageBox.Show(ApplicationStrings.SuccessfullyRemovedConnection, ApplicationStrings.TitleConfirmRemove, MessageBoxButtons.OK, MessageBoxIcon.Information);
         await RefreshAsync();
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error removing server: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorRemovingServer(ex.Message));
      }
   }

   /// <summary>
   /// Handles tab selection changes in the user interface.
   /// Updates the content of the selected tab based on the currently selected datahub server.
   /// </summary>
   /// <param name="sender">The source of the event, normally the TabControl instance; see <see cref="TabControlAdv"/>.</param>
   /// <param name="e">Event data for the SelectedIndexChanged event.</param>
   private async void Tabs_SelectedIndexChanged(object? sender, EventArgs e)
   {
      try
      {
         if (sender is not TabControlAdv tabControl)
         {
            return;
         }

         // Only the activity tab loads on switching. The group grid keeps its data, and the
         // client-log grid is bound to the local list. The load uses _cts.Token, so a full refresh
         // cancels it.
         if (tabControl.SelectedTab == _tabPageDataHubActivity)
         {
            _gridDataHubActivity.DataSource = await LoadActivityLogAsync(_cts.Token);
         }
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error changing tab: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorChangingTab(ex.Message));
         MessageBox.Show(ApplicationStrings.ErrorChangingTab(ex.Message), ApplicationStrings.TitleError, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
   }

   /// <summary>
   /// Exports the tags of the selected server (datahub configuration file) to a file in CSV or JSON format.
   /// </summary>
   /// <param name="sender">The source of the event, normally the button that was clicked.</param>
   /// <param name="e">Event data for the click event.</param>
   private async void BtnExport_Click(object? sender, EventArgs e)
   {
      try
      {
         var selectedEndpoint = SelectedDataHub;

         if (string.IsNullOrEmpty(selectedEndpoint))
         {
            MessageBox.Show(ApplicationStrings.NoDataHubSelected, ApplicationStrings.TitleExport, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
         }

         string filePath;
         // The dialog is disposed right after the user picks a path; only the path is kept.
         using (SaveFileDialog saveDialog = new()
         {
            Title = ApplicationStrings.TitleExport,
            Filter = ApplicationStrings.ExportSaveFileFilter,
            FileName = ApplicationStrings.ExportDefaultFilename,
            DefaultExt = "csv",
            FilterIndex = 1
         })
         {
            if (saveDialog.ShowDialog(this) != DialogResult.OK)
            {
               return;
            }

            filePath = saveDialog.FileName;
         }

         // The format comes from the extension: "tags.JSON" gives json, and any other name,
         // including one with no extension, gives csv.
         var format = filePath.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "json" : "csv";
         SetStatus(ApplicationStrings.ExportExportingTags);

         // The tool is expected in the application's own folder; the check below reports where it
         // was looked for.
         var cliExecutable = Path.Combine(AppContext.BaseDirectory, "QWDataHub.CLI.exe");

         if (!File.Exists(cliExecutable))
         {
            var notFoundMessage = ApplicationStrings.ErrorExportingTags("CLI executable not found: " + cliExecutable);
            _logger.LogErrorWithCaller("Export failed: CLI executable not found at {path}", [cliExecutable]);
            SetStatus(notFoundMessage);
            MessageBox.Show(notFoundMessage, ApplicationStrings.TitleExportError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
         }

         using var process = new Process();
         // UseShellExecute must be false to redirect a stream; only standard error is captured, to
         // build the failure message.
         var startInfo = new ProcessStartInfo
         {
            FileName = cliExecutable,
            WorkingDirectory = AppContext.BaseDirectory,
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardError = true,
         };

         // ArgumentList passes each item as one argument, so a server name or path with spaces
         // needs no manual quoting.
         startInfo.ArgumentList.Add("get-tags");
         startInfo.ArgumentList.Add("-d");
         startInfo.ArgumentList.Add(selectedEndpoint);
         startInfo.ArgumentList.Add("-f");
         startInfo.ArgumentList.Add(format);
         startInfo.ArgumentList.Add("-o");
         startInfo.ArgumentList.Add(filePath);

         process.StartInfo = startInfo;
         process.Start();

         // Standard error is read to its end before waiting for exit, so the child cannot block on
         // a full error pipe while this code waits for it to exit.
         var stderr = await process.StandardError.ReadToEndAsync();
         await process.WaitForExitAsync();

         if (process.ExitCode == 0)
         {
            SetStatus(ApplicationStrings.ExportTagsExportedSuccessfully(filePath));
         }
         else
         {
            // With empty error output, the message falls back to the exit code text, such as "2".
            var processErrorMessage = string.IsNullOrWhiteSpace(stderr) ? process.ExitCode.ToString() : stderr.Trim();
            _logger.LogErrorWithCaller("Export failed with exit code {code}: {error}", [process.ExitCode, processErrorMessage]);
            SetStatus(ApplicationStrings.ErrorExportingTags(processErrorMessage));
            MessageBox.Show(ApplicationStrings.ErrorExportingTags(processErrorMessage), ApplicationStrings.TitleExportError, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error exporting tags: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorExportingTags(ex.Message));
         MessageBox.Show(ApplicationStrings.ErrorExportingTags(ex.Message), ApplicationStrings.TitleExportError, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
   }

   /// <summary>
   /// Triggered by the automatic refresh timer to refresh DataHub status and trigger refresh
   /// when a transition into Running is detected.
   /// </summary>
   private async void TimerRefresh_Tick(object? sender, EventArgs e)
   {
      // Stopped for the whole tick, so a slow poll never overlaps the next tick; the finally block
      // restarts it.
      TimerRefresh.Stop();
      try
      {
         // Fast polling ends after MAX_FAST_REFRESH_DURATION_SECONDS. The control is set to 5 with
         // its handler detached, because that handler would call ResetAutomaticRefresh and start
         // the timer during this tick. The interval is then set directly.
         if (_lastFastRefresh.HasValue && (DateTime.Now - _lastFastRefresh.Value) > TimeSpan.FromSeconds(MAX_FAST_REFRESH_DURATION_SECONDS))
         {
            RefreshSeconds.ValueChanged -= RefreshSeconds_ValueChanged;
            RefreshSeconds.Value = FAST_REFRESH_THRESHOLD_SECONDS;
            RefreshSeconds.ValueChanged += RefreshSeconds_ValueChanged;
            TimerRefresh.Interval = FAST_REFRESH_THRESHOLD_SECONDS * 1000;
            _lastFastRefresh = null;
         }

         // Runs with _statusPollCts, which only Dispose cancels; that cancellation is swallowed
         // below.
         await UpdateDataHubDataAsync(_statusPollCts.Token);
      }
      catch (OperationCanceledException)
      {
         // Ignore
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error during automatic refresh: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorRefreshing(ex.Message));
      }
      finally
      {
         // The timer restarts only while auto-refresh is on and the form is alive. After Dispose
         // cancels the poll source, no further ticks happen.
         if (ChkAutoRefresh.Checked && !IsDisposed && !Disposing && !_statusPollCts.IsCancellationRequested)
         {
            TimerRefresh.Start();
         }
      }
   }

   private void ChkAutoRefresh_CheckedChanged(object? sender, EventArgs e)
   {
      try
      {
         // Turning auto-refresh on restarts the timer from the current seconds value. Turning it
         // off stops the timer, and a tick already running will not restart it because it checks
         // Checked.
         if (ChkAutoRefresh.Checked)
         {
            ResetAutomaticRefresh();
            return;
         }

         TimerRefresh.Stop();
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while changing auto-refresh setting: {error}", ex, [ex.Message]);
      }
   }

   private void RefreshSeconds_ValueChanged(object? sender, EventArgs e)
   {
      ResetAutomaticRefresh();
   }

   /// <summary>
   /// Shows the form to add a new server connection to the datahub configuration file.
   /// </summary>
   private void ShowAddServerForm()
   {
      using var form = new AddEditServerForm();
      ShowAddEditServerForm(form);
   }

   /// <summary>
   /// Shows the form to edit an existing server connection.
   /// </summary>
   private void ShowEditServerForm()
   {
      if (string.IsNullOrWhiteSpace(SelectedDataHub))
      {
         // The same message is shown for no selection and for a selected name with no matching
         // endpoint below.
         MessageBox.Show(ApplicationStrings.NoDataHubSelected, ApplicationStrings.TitleEditServerConnection, MessageBoxButtons.OK, MessageBoxIcon.Error);
         return;
      }

      // Matches the selected name without regard to case.
      var endpoint = _connectionOptions.Value.Endpoints.FirstOrDefault(ep => ep.Name.Equals(SelectedDataHub, StringComparison.OrdinalIgnoreCase));

      if (endpoint == null)
      {
         MessageBox.Show(ApplicationStrings.NoDataHubSelected, ApplicationStrings.TitleEditServerConnection, MessageBoxButtons.OK, MessageBoxIcon.Error);
         return;
      }

      // The stored address must parse as an absolute URI, because its host and port fill the
      // dialog.
      if (!Uri.TryCreate(endpoint.Address, UriKind.Absolute, out var uri))
      {
         MessageBox.Show(ApplicationStrings.ConnectionStringMustBeValidUri, ApplicationStrings.TitleEditServerConnection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
         return;
      }

      var serverHost = uri.Host;
      var serverPort = uri.Port < 1 || uri.Port > 65535 ? 6000 : uri.Port;

      using var form = new AddEditServerForm(SelectedDataHub, serverHost, serverPort);
      ShowAddEditServerForm(form);
   }

   private void ShowAddEditServerForm(AddEditServerForm form)
   {
      // A cancelled dialog, or one with no result, changes nothing.
      if (form.ShowDialog(this) != DialogResult.OK || form.Result == null)
      {
         return;
      }

      // In update mode, the entry is found by its name before the edit, so a rename changes that
      // entry instead of adding a new one.
      if (form.UpdateMode)
      {
         UpdateConnectionOptions(form.Result, form.InitialName!);
      }
      else
      {
         AddConnectionOptions(form.Result);
      }

      // The rebuild selects the first entry with the handler detached; the selection step below is
      // what loads a server.
      PopulateDataHubDropdown();

      MessageBox.Show(
          form.UpdateMode ? ApplicationStrings.SuccessfullyEditedConnection : ApplicationStrings.SuccessfullyAddedConnection,
          form.UpdateMode ? ApplicationStrings.TitleEditServerConnection : ApplicationStrings.TitleAddServerConnection,
          MessageBoxButtons.OK,
          MessageBoxIcon.Information);

      // Selecting the saved entry here raises the reattached handler, so the edited or added
      // server is loaded. The rebuild has already selected index 0, which raises nothing again,
      // so the handler is called for it directly.
      var endpointIndex = _cmbDataHub.Items.IndexOf(form.Result.Name);

      if (endpointIndex == _cmbDataHub.SelectedIndex)
      {
         CmbDataHub_SelectedIndexChanged(_cmbDataHub, EventArgs.Empty);
      }
      else if (endpointIndex >= 0)
      {
         _cmbDataHub.SelectedIndex = endpointIndex;
      }
   }

   /// <summary>
   /// Applies alternating background colors to grid rows for improved readability.
   /// Uses a light gray tint for odd-indexed rows and white for even-indexed rows.
   /// </summary>
   private void ApplyAlternateRowColor(QueryRowStyleEventArgs e)
   {
      if (e.RowType != Syncfusion.WinForms.DataGrid.Enums.RowType.DefaultRow)
      {
         return;
      }

      try
      {
         // Odd row indexes get the tint. Row 3, for example, is WhiteSmoke and row 4 is White.
         bool isAlternateRow = e.RowIndex % 2 != 0;
         e.Style.BackColor = GetRowBackColor(isAlternateRow);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error occurred while setting alternate row color: {error}", ex, [ex.Message]);
      }
   }

   /// <summary>
   /// Shared by all four grids, so every grid uses the same pair of row colours.
   /// </summary>
   private static Color GetRowBackColor(bool isAlternate)
      => isAlternate ? Color.WhiteSmoke : Color.White;

   private void ResetAutomaticRefresh()
   {
      // Stopped first, so unchecking auto-refresh leaves no timer running, and a change of value
      // restarts the count from zero.
      TimerRefresh.Stop();
      if (!ChkAutoRefresh.Checked)
      {
         return;
      }

      // Math.Max keeps the interval at least 1000 ms, and the int cast drops fractions: 2.7 gives
      // 2000 ms.
      int intervalMs = Math.Max(1, (int)RefreshSeconds.Value) * 1000;
      // 3 s gives 3000 < 5000, which starts fast mode now. Any interval of 5 s or more clears it,
      // so TimerRefresh_Tick never shortens it.
      _lastFastRefresh = intervalMs < FAST_REFRESH_THRESHOLD_SECONDS * 1000
         ? DateTime.Now
         : null;

      TimerRefresh.Interval = intervalMs;
      TimerRefresh.Start();
   }

   /// <summary>
   /// Volatile read, because polls check the flag from pool threads after ConfigureAwait(false).
   /// </summary>
   private bool IsRefreshing() => Volatile.Read(ref _refreshStatus) != 0;

   private async Task UpdateDataHubDataAsync(CancellationToken ct)
   {
      // A cheap check before claiming the poll flag; it is repeated after the claim, because a
      // refresh may start in between.
      if (IsRefreshing())
      {
         return;
      }

      if (Interlocked.CompareExchange(ref _updatingStatus, 1, 0) != 0)
      {
         return;
      }

      try
      {
         if (IsRefreshing())
         {
            return;
         }

         // The selection is read on the UI thread, because after ConfigureAwait(false) this method
         // may be running on a pool thread.
         var hubName = await InvokeAsync(() => SelectedDataHub, ct);

         if (string.IsNullOrEmpty(hubName))
         {
            return;
         }

         // From here on the code may run off the UI thread, so every control access below goes
         // through InvokeAsync.
         var status = await _statusQuery
             .GetStatusAsync(new GetStatusQuery.Options(hubName), ct)
             .ConfigureAwait(false);

         // A failed status query shows not-available, empties the grid and the cache, and returns
         // to the groups tab. _lastDataHubStatus is no longer Running, so the next Running poll
         // causes a full refresh.
         if (!status.IsSuccess)
         {
            await InvokeAsync(() =>
            {
               SetDataHubStatus(DataHubStatus.DataHubNotAvailable);
               SetStatus(ApplicationStrings.ErrorRefreshing(status.Error ?? string.Empty));
               ClearTagsDatasource();
               _tabs.SelectedTab = _tabPageDataHubGroupsTags;
            }, ct).ConfigureAwait(false);

            return;
         }

         // A change into Running, for example from Stopped or not-available, reloads everything
         // rather than polling tags. The refresh is started on the UI thread and not awaited, and
         // it sets the status label itself.
         if (status.Value == DataHubStatus.Running && _lastDataHubStatus != DataHubStatus.Running)
         {
            await InvokeAsync(() =>
            {
               _ = RefreshAsync();
            }, ct).ConfigureAwait(false);

            return;
         }
         else
         {
            // Recording the polled status here keeps the next change test comparing against what
            // was last seen.
            await InvokeAsync(() => SetDataHubStatus(status.Value), ct).ConfigureAwait(false);
         }

         // While the server is not running, only its status name is reported, and no tab data is
         // fetched.
         if (status.Value != DataHubStatus.Running)
         {
            await InvokeAsync(() =>
            {
               SetStatus(status.Value.ToString());
            }, ct).ConfigureAwait(false);
            return;
         }

         var selectedTab = await InvokeAsync(() => _tabs.SelectedTab, ct);

         if (selectedTab == _tabPageDataHubGroupsTags)
         {
            if (IsRefreshing())
            {
               return;
            }

            // Fetched off the UI thread. The refresh flag is checked again on the UI thread,
            // because a refresh that started during the fetch has cleared the cache the updates
            // would go into.
            var updatedTags = await GetUpdatedTagsAsync(ct).ConfigureAwait(false);
            await InvokeAsync(() =>
            {
               if (updatedTags.Count > 0 && !IsRefreshing())
               {
                  ApplyUpdatedTagsToCache(updatedTags);
               }
            }, ct);
            return;
         }

         if (selectedTab == _tabPageDataHubActivity)
         {
            // The activity log is replaced as a whole on each tick while its tab is shown.
            var activityLog = await LoadActivityLogAsync(ct).ConfigureAwait(false);
            await InvokeAsync(() =>
            {
               _gridDataHubActivity.DataSource = activityLog;
            }, ct);
            return;
         }

         if (selectedTab == _tabPageClientLogs)
         {
            // On the client-log tab, the server's last info message, or the query error text, is
            // added to the local log.
            var infoMessage = await _lastInfoQuery
                .GetLastInfoMessageAsync(new GetLastInfoMessageQuery.Options(hubName), ct)
                .ConfigureAwait(false);

            await InvokeAsync(() =>
            {
               SetLastInfoMessage(infoMessage.IsSuccess ? infoMessage.Value : infoMessage.Error);
            }, ct).ConfigureAwait(false);
            return;
         }
      }
      finally
      {
         // Released on every path, including the early returns above, so the next tick can poll.
         _ = Interlocked.Exchange(ref _updatingStatus, 0);
      }
   }

   /// <summary>
   /// Populates the DataHub server selection dropdown with available servers.
   /// </summary>
   private void PopulateDataHubDropdown()
   {
      // Detached so that clearing the items and selecting index 0 load nothing; callers start the
      // load they need themselves.
      _cmbDataHub.SelectedIndexChanged -= CmbDataHub_SelectedIndexChanged;

      try
      {
         _cmbDataHub.Items.Clear();

         foreach (var connection in _connectionOptions.Value.Endpoints)
         {
            _ = _cmbDataHub.Items.Add(connection.Name);
         }

         if (_cmbDataHub.Items.Count > 0)
         {
            _cmbDataHub.SelectedIndex = 0;
            // The edit button needs a selection, so it follows whether any endpoint exists.
            BtnEditServer.Enabled = true;
         }
         else
         {
            _cmbDataHub.SelectedIndex = -1;
            BtnEditServer.Enabled = false;
         }
      }
      finally
      {
         _cmbDataHub.SelectedIndexChanged += CmbDataHub_SelectedIndexChanged;
      }
   }

   private void EnsureLocalDataHubInConfigurationFile()
   {
      // Each guard below returns with the endpoint list unchanged when the local server's own
      // configuration is missing, not on TCP, has no IP, or has a port outside 1 to 65535.
      if (!QWDataHubConfigLoader.TryLoad(out var settings))
      {
         _logger.LogInformationWithCaller("No local PELTENOR DataHub server configured.");
         return;
      }

      if (!settings.TCPServer)
      {
         _logger.LogInformationWithCaller("Local PELTENOR DataHub server is not configured to use TCP.");
         return;
      }

      if (string.IsNullOrWhiteSpace(settings.IPaddress))
      {
         _logger.LogInformationWithCaller("Local PELTENOR DataHub server configuration is missing a valid IP address; skipping automatic endpoint configuration.");
         return;
      }

      if (settings.PortNo <= 0 || settings.PortNo > 65535)
      {
         _logger.LogInformationWithCaller("Local PELTENOR DataHub server configuration has an invalid port number ({port}); skipping automatic endpoint configuration.", [settings.PortNo]);
         return;
      }

      // The local entry is recognised only by this fixed name, compared without regard to case.
      var localEndpoint = _connectionOptions.Value.Endpoints.FirstOrDefault(ep => ep.Name.Equals("Local PELTENOR DataHub Server", StringComparison.OrdinalIgnoreCase));

      if (localEndpoint != null)
      {
         if (!localEndpoint.Address.Equals($"tcp://{settings.IPaddress}:{settings.PortNo}", StringComparison.OrdinalIgnoreCase))
         {
            _logger.LogInformationWithCaller("Updating local PELTENOR DataHub server to configuration: {ip}:{port}", [settings.IPaddress, settings.PortNo]);
            localEndpoint.Address = $"tcp://{settings.IPaddress}:{settings.PortNo}";
            var result = ApplicationSettings.SaveToAppSettings(localEndpoint);

            if (!result.IsSuccess)
            {
               _logger.LogErrorWithCaller("Failed to save local PELTENOR DataHub server configuration: {error}", [result.Error]);
               return;
            }

            AddConnectionOptions(localEndpoint);
         }
      }

      // An entry is added only when no endpoint, under any name, already has this address. After
      // the update above the address matches, so this step is skipped.
      if (!_connectionOptions.Value.Endpoints.Any(ep => ep.Address.Equals($"tcp://{settings.IPaddress}:{settings.PortNo}", StringComparison.OrdinalIgnoreCase)))
      {
         _logger.LogInformationWithCaller("Adding local PELTENOR DataHub server to configuration: {ip}:{port}", [settings.IPaddress, settings.PortNo]);
         // A new local entry gets the fixed name and the windows-1252 encoding, and is saved
         // before it is added in memory.
         localEndpoint = new DataHubEndpointOptions
         {
            Name = "Local PELTENOR DataHub Server",
            Address = $"tcp://{settings.IPaddress}:{settings.PortNo}",
            EncodingName = "windows-1252"
         };

         var result = ApplicationSettings.SaveToAppSettings(localEndpoint);

         if (!result.IsSuccess)
         {
            _logger.LogErrorWithCaller("Failed to save local PELTENOR DataHub server configuration: {error}", [result.Error]);
            return;
         }

         AddConnectionOptions(localEndpoint);
      }
   }

   private void ClearTagsDatasource()
   {
      // The grid is unbound and the cached tag lists are dropped together, because the cached
      // lists belong to the groups being unbound.
      _dataGrid.DataSource = null;
      _tagCache.Clear();
   }

   private async Task RefreshAsync()
   {
      // This is the single-entry guard for full refreshes. Only the caller that swaps the flag
      // from 0 to 1 continues. A later call cancels the running refresh, which may be for a server
      // no longer selected, and has it run again from the finally block. UpdateDataHubDataAsync
      // reads the same flag, so polling stands aside while a refresh is running.
      if (Interlocked.CompareExchange(ref _refreshStatus, 1, 0) != 0)
      {
         _refreshAgain = true;
         _cts.Cancel();
         return;
      }

      try
      {
         // The label shows Unknown until the fresh status below replaces it.
         SetDataHubStatus(DataHubStatus.Unknown);

         var hubName = SelectedDataHub;

         // Returns before replacing _cts, so work started with the old token keeps running.
         if (string.IsNullOrEmpty(hubName))
         {
            _dataGrid.DataSource = null;
            SetStatus(ApplicationStrings.NoDataHubSelected);
            return;
         }

         // Cancels tag and activity loads started with the old token. The source is replaced so
         // that the work below, and later expands, get an uncancelled token.
         await _cts.CancelAsync();
         _cts.Dispose();
         _cts = new();
         var ct = _cts.Token;

         SetStatus(ApplicationStrings.LoadingFromDataHub(hubName));
         _dataGrid.ShowBusyIndicator = true;
         // Old groups and tag lists disappear before loading, so data from a previously selected
         // server never shows beside the new one.
         ClearTagsDatasource();
         _tabs.SelectedTab = _tabPageDataHubGroupsTags;
         // Baseline for incremental polling: later polls ask only for tags changed after this
         // moment, and first expands fetch each group's full list.
         _lastTagPollTime = DateTime.Now;

         // Both queries run at the same time. A throw or cancellation from either one reaches the
         // catch blocks through WhenAll.
         var statusTask = _statusQuery.GetStatusAsync(new GetStatusQuery.Options(hubName), ct);
         var groupsTask = _groupsQuery.GetGroupsAsync(new GetGroupsQuery.Options(hubName), ct);
         await Task.WhenAll(statusTask, groupsTask);

         // Result does not block here, because WhenAll has already completed both tasks.
         var status = statusTask.Result;
         var result = groupsTask.Result;
         // A failed status call shows not-available, but the groups are still shown if their query
         // succeeded.
         SetDataHubStatus(status.IsSuccess ? status.Value : DataHubStatus.DataHubNotAvailable);

         if (result.IsSuccess)
         {
            var gridData = result.Value.Select(g => new GroupRow(g)).ToList();
            _dataGrid.DataSource = gridData;
            SetStatus(ApplicationStrings.LoadedGroupsFromServer(gridData.Count, hubName));
         }
         else
         {
            SetStatus(ApplicationStrings.ErrorLoadingGroups(result.Error ?? "Unknown error"));
         }
      }
      catch (OperationCanceledException ce)
      {
         _logger.LogInformationWithCaller("Refresh cancelled: {error}", [ce.Message]);
         SetStatus(ApplicationStrings.RefreshCancelled);
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error refreshing: {error}", ex, [ex.Message]);
         SetStatus(ApplicationStrings.ErrorRefreshing(ex.Message));
      }
      finally
      {
         // Cleared before the rerun check, so the rerun below can claim the guard itself.
         _ = Interlocked.Exchange(ref _refreshStatus, 0);
         _dataGrid.ShowBusyIndicator = false;

         // The rerun is not awaited, and it reads whatever server is selected at that moment.
         if (_refreshAgain)
         {
            _refreshAgain = false;
            _ = RefreshAsync();
         }
      }
   }

   /// <summary>
   /// Sets the last informational message received from the DataHub.
   /// </summary>
   /// <param name="message">The informational message.</param>
   private void SetLastInfoMessage(string? message)
   {
      if (string.IsNullOrWhiteSpace(message))
      {
         return;
      }

      // When nothing is selected, the abbreviation stands in for the server name.
      var hubName = string.IsNullOrWhiteSpace(SelectedDataHub) ? ApplicationStrings.NotAvailableAbbreviation : SelectedDataHub;
      message = string.IsNullOrWhiteSpace(message) ? ApplicationStrings.NotAvailableAbbreviation : message;
      var logMessage = ApplicationStrings.LastInformationMessageFromServer(hubName, message);
      AddToStatusLog(logMessage);
   }

   private void SetDataHubStatus(DataHubStatus status)
   {
      // Recorded on every call, including the Unknown set at the start of each refresh, so the
      // poll's test for a change into Running uses the latest value.
      _lastDataHubStatus = status;
      _labelDataHubStatus.Text = status.ToString();
      // Orange for the transitional states, green for Running, red for Stopped or not-available,
      // and black for Unknown or any other value.
      _labelDataHubStatus.ForeColor = status switch
      {
         DataHubStatus.Starting => Color.DarkOrange,
         DataHubStatus.Running => Color.DarkGreen,
         DataHubStatus.Stopping => Color.DarkOrange,
         DataHubStatus.Stopped => Color.DarkRed,
         DataHubStatus.DataHubNotAvailable => Color.DarkRed,
         _ => Color.Black,
      };
   }

   private void AddToStatusLog(string message)
   {
      if (string.IsNullOrWhiteSpace(message))
      {
         return;
      }

      _statusLog.Add(new StatusInfoLog(message));

      // The oldest entries go first. The 501st message removes index 0, so the log holds the
      // latest 500.
      while (_statusLog.Count > 500)
      {
         _statusLog.RemoveAt(0);
      }
   }

   private void SetStatus(string message)
   {
      if (string.IsNullOrWhiteSpace(message))
      {
         return;
      }

      try
      {
         // Every status message also goes to the client log, and blank messages go nowhere.
         // Refreshing the strip repaints the text even while the UI thread stays busy.
         AddToStatusLog(message);
         _tsslStatus.Text = message;
         _tsslStatus.Owner?.Refresh();
      }
      catch (Exception ex)
      {
         _logger.LogErrorWithCaller("Error setting status message: {error}", ex, [ex.Message]);
      }
   }

   private void ApplyUpdatedTagsToCache(IReadOnlyList<DataHubTagDTO> updatedTags)
   {
      // Groups and aliases are matched without regard to case. Of two updates with the same alias
      // in one group, the later one is applied.
      var updatesByGroup = updatedTags
          .GroupBy(t => t.GroupName, StringComparer.OrdinalIgnoreCase)
          .ToDictionary(g => g.Key, g => g.GroupBy(t => t.Alias, StringComparer.OrdinalIgnoreCase).ToDictionary(a => a.Key, a => a.Last(), StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);

      // Only groups that have been expanded are in the cache; updates for other groups are dropped
      // and appear in the full fetch at their first expand.
      foreach (var (groupName, cachedBindingTags) in _tagCache)
      {
         if (!updatesByGroup.TryGetValue(groupName, out var updatedByTag))
         {
            continue;
         }

         cachedBindingTags.RaiseListChangedEvents = false;
         try
         {
            // Records the aliases already in the list, so updates that match no row are appended
            // below instead of being lost.
            var existingAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var existingTag in cachedBindingTags)
            {
               existingAliases.Add(existingTag.RawAlias);

               if (updatedByTag.TryGetValue(existingTag.RawAlias, out var updatedDto))
               {
                  existingTag.UpdateFrom(updatedDto);
               }
            }

            foreach (var (alias, updatedDto) in updatedByTag)
            {
               if (!existingAliases.Contains(alias))
               {
                  // A tag new to this group is appended at the end of its list.
                  cachedBindingTags.Add(new TagRow(updatedDto));
               }
            }
         }
         finally
         {
            // Notifications are restored and one reset is raised per group, even if applying an
            // update throws.
            cachedBindingTags.RaiseListChangedEvents = true;
            cachedBindingTags.ResetBindings();
         }
      }
   }

   private void UpdateConnectionOptions(DataHubEndpointOptions updatedEndpoint, string originalName)
   {
      // Found by the name before the edit, without regard to case; if no entry matches, nothing
      // changes. The entry is edited in place, so other references to the same object see the
      // change.
      var existingEndpoint = _connectionOptions.Value.Endpoints.FirstOrDefault(e => e.Name.Equals(originalName, StringComparison.OrdinalIgnoreCase));

      if (existingEndpoint != null)
      {
         existingEndpoint.Name = updatedEndpoint.Name;
         existingEndpoint.Address = updatedEndpoint.Address;
         existingEndpoint.EncodingName = updatedEndpoint.EncodingName;
      }
   }

   private void AddConnectionOptions(DataHubEndpointOptions newEndpoint)
   {
      // Matched by exact, case-sensitive name: a match gets the new address and encoding, and
      // otherwise the endpoint is appended.
      var existingEndpoint = _connectionOptions.Value.Endpoints.FirstOrDefault(e => e.Name == newEndpoint.Name);

      if (existingEndpoint != null)
      {
         existingEndpoint.Address = newEndpoint.Address;
         existingEndpoint.EncodingName = newEndpoint.EncodingName;
      }
      else
      {
         _connectionOptions.Value.Endpoints.Add(newEndpoint);
      }
   }

   private void ReloadConnectionOptionsAfterRemove(string name)
   {
      // Removes the first entry with exactly this name from the in-memory list only; the settings
      // file was changed by the caller.
      var existingEndpoint = _connectionOptions.Value.Endpoints.FirstOrDefault(e => e.Name == name);

      if (existingEndpoint != null)
      {
         _connectionOptions.Value.Endpoints.Remove(existingEndpoint);
      }
   }

   /// <summary>
   /// Retrieves updated tags since last poll using GetUpdatedTagsQuery.
   /// </summary>
   /// <param name="ct">Cancellation token.</param>
   /// <returns>Collection of updated tags, or empty if no updates or error occurs.</returns>
   private async Task<IReadOnlyList<DataHubTagDTO>> GetUpdatedTagsAsync(CancellationToken ct = default)
   {
      var hubName = await InvokeAsync(() => SelectedDataHub, ct);

      if (string.IsNullOrEmpty(hubName))
      {
         return [];
      }

      await InvokeAsync(() =>
      {
         SetStatus(ApplicationStrings.CheckForUpdatedTags);
      }, ct);

      // Taken before the request, so changes made while the request runs fall into the next
      // window. A request started at 10:00:05 makes the next poll ask from 10:00:05.
      DateTime pollTime = DateTime.Now;
      var result = await _updatedTagsQuery.GetTagsAsync(new GetUpdatedTagsQuery.Options(hubName, _lastTagPollTime), ct);

      if (result.IsSuccess)
      {
         // A successful result with no value counts as no updates.
         var updatedTags = result.Value ?? [];
         // Advanced only on success, so after a failed poll the next one asks again from the same
         // start.
         _lastTagPollTime = pollTime;

         await InvokeAsync(() =>
         {
            SetStatus(ApplicationStrings.ReceivedUpdatedTags(updatedTags.Count));
         }, ct);

         return updatedTags;
      }

      _logger.LogErrorWithCaller("Error loading updated tags: {error}", [result.Error]);

      await InvokeAsync(() =>
      {
         SetStatus(ApplicationStrings.ErrorLoadingUpdatedTags(result.Error ?? ApplicationStrings.UnknownError));
      }, ct);

      return [];
   }

   private async Task<IReadOnlyList<DataHubTagDTO>> GetTagsForGroupAsync(string groupName, CancellationToken ct = default)
   {
      var hubName = await InvokeAsync(() => SelectedDataHub, ct);

      if (string.IsNullOrEmpty(hubName))
      {
         return [];
      }

      var result = await _tagsQuery.GetTagsAsync(new GetTagsQuery.Options(hubName, groupName), ct);

      // On failure the error is reported and an empty list is returned, which the expanding
      // handler treats as nothing to cache.
      if (!result.IsSuccess)
      {
         _logger.LogErrorWithCaller("Error loading tags for group '{group}': {error}", [groupName, result.Error]);
         await InvokeAsync(() =>
         {
            SetStatus(ApplicationStrings.ErrorLoadingTagsForGroup(groupName, result.Error ?? ApplicationStrings.UnknownError));
         }, ct);

         return [];
      }

      return result.Value ?? [];
   }

   private async Task<IReadOnlyList<DataHubActivityLogDTO>> LoadActivityLogAsync(CancellationToken ct = default)
   {
      var hubName = await InvokeAsync(() => SelectedDataHub, ct);

      // With no server selected, or after a failed query, an empty list is returned, so the grid
      // is emptied instead of keeping the old log.
      if (string.IsNullOrEmpty(hubName))
      {
         await InvokeAsync(() =>
         {
            SetStatus(ApplicationStrings.NoDataHubSelected);
         }, ct);

         return [];
      }

      await InvokeAsync(() =>
      {
         SetStatus(ApplicationStrings.LoadingActivityLog);
      }, ct);

      var result = await _activityLogQuery.GetActivityLogAsync(new GetActivityLogQuery.Options(hubName), ct);

      if (result.IsSuccess)
      {
         await InvokeAsync(() =>
         {
            SetStatus(ApplicationStrings.LoadedActivityLog);
         }, ct);

         return result.Value ?? [];
      }

      _logger.LogErrorWithCaller("Error loading activity log: {error}", [result.Error]);

      await InvokeAsync(() =>
      {
         SetStatus(ApplicationStrings.ErrorLoadingActivityLog(result.Error ?? ApplicationStrings.UnknownError));
      }, ct);

      return [];
   }

   protected override void Dispose(bool disposing)
   {
      // Mono disposes the form a second time on exit. The poll source is then already disposed.
      if (disposing && !IsDisposed)
      {
         // Cancelled before disposal, so a poll in progress sees cancellation and the tick's
         // finally block does not restart the timer.
         _statusPollCts.Cancel();
         _statusPollCts.Dispose();
         // Disposes the container that owns the refresh timer and the image list, which stops the
         // timer.
         components?.Dispose();
      }
      base.Dispose(disposing);
   }

   /// <summary>
   /// Creates the controls, lays them out and wires every handler except Load. Master grid mapping
   /// names match GroupRow properties, and log grid names match StatusInfoLog. RefreshSeconds
   /// ranges from 1 to 3600 and starts at 5, and auto-refresh starts checked, but the timer runs
   /// only after ResetAutomaticRefresh starts it.
   /// </summary>
   private void InitializeComponent()
   {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn1 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn22 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn36 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn37 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridNumericColumn gridNumericColumn1 = new Syncfusion.WinForms.DataGrid.GridNumericColumn();
      Syncfusion.WinForms.DataGrid.GridNumericColumn gridNumericColumn2 = new Syncfusion.WinForms.DataGrid.GridNumericColumn();
      Syncfusion.WinForms.DataGrid.GridNumericColumn gridNumericColumn3 = new Syncfusion.WinForms.DataGrid.GridNumericColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn2 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn3 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn4 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn5 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn6 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn7 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn8 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      Syncfusion.WinForms.DataGrid.GridTextColumn gridTextColumn9 = new Syncfusion.WinForms.DataGrid.GridTextColumn();
      _tlpOuter = new System.Windows.Forms.TableLayoutPanel();
      _tlpHeader = new System.Windows.Forms.TableLayoutPanel();
      _cmbDataHub = new System.Windows.Forms.ComboBox();
      BtnAddServer = new System.Windows.Forms.Button();
      images = new System.Windows.Forms.ImageList(components);
      BtnRemoveServer = new System.Windows.Forms.Button();
      tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      ChkAutoRefresh = new System.Windows.Forms.CheckBox();
      RefreshSeconds = new System.Windows.Forms.NumericUpDown();
      LblSeconds = new System.Windows.Forms.Label();
      label1 = new System.Windows.Forms.Label();
      _labelDataHubStatus = new System.Windows.Forms.Label();
      BtnEditServer = new System.Windows.Forms.Button();
      _tabs = new Syncfusion.Windows.Forms.Tools.TabControlAdv();
      _tabPageDataHubGroupsTags = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
      _dataGrid = new Syncfusion.WinForms.DataGrid.SfDataGrid();
      _tabPageDataHubActivity = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
      _gridDataHubActivity = new Syncfusion.WinForms.DataGrid.SfDataGrid();
      _tabPageClientLogs = new Syncfusion.Windows.Forms.Tools.TabPageAdv();
      _dataGridLogs = new Syncfusion.WinForms.DataGrid.SfDataGrid();
      _statusStrip = new System.Windows.Forms.StatusStrip();
      _tsslStatus = new System.Windows.Forms.ToolStripStatusLabel();
      BtnExport = new Syncfusion.Windows.Forms.Tools.StatusStripButton();
      TimerRefresh = new System.Windows.Forms.Timer(components);
      _tlpOuter.SuspendLayout();
      _tlpHeader.SuspendLayout();
      tableLayoutPanel1.SuspendLayout();
      flowLayoutPanel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(RefreshSeconds)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(_tabs)).BeginInit();
      _tabs.SuspendLayout();
      _tabPageDataHubGroupsTags.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(_dataGrid)).BeginInit();
      _tabPageDataHubActivity.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(_gridDataHubActivity)).BeginInit();
      _tabPageClientLogs.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(_dataGridLogs)).BeginInit();
      _statusStrip.SuspendLayout();
      SuspendLayout();
      // 
      // _tlpOuter
      // 
      resources.ApplyResources(_tlpOuter, "_tlpOuter");
      _tlpOuter.Controls.Add(_tlpHeader, 0, 0);
      _tlpOuter.Controls.Add(_tabs, 0, 2);
      _tlpOuter.Name = "_tlpOuter";
      // 
      // _tlpHeader
      // 
      resources.ApplyResources(_tlpHeader, "_tlpHeader");
      _tlpHeader.Controls.Add(_cmbDataHub, 0, 0);
      _tlpHeader.Controls.Add(BtnAddServer, 1, 0);
      _tlpHeader.Controls.Add(BtnRemoveServer, 2, 0);
      _tlpHeader.Controls.Add(tableLayoutPanel1, 0, 2);
      _tlpHeader.Controls.Add(BtnEditServer, 3, 0);
      _tlpHeader.Name = "_tlpHeader";
      // 
      // _cmbDataHub
      // 
      resources.ApplyResources(_cmbDataHub, "_cmbDataHub");
      _cmbDataHub.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      _cmbDataHub.Name = "_cmbDataHub";
      _cmbDataHub.SelectedIndexChanged += CmbDataHub_SelectedIndexChanged;
      // 
      // BtnAddServer
      // 
      resources.ApplyResources(BtnAddServer, "BtnAddServer");
      BtnAddServer.ImageList = images;
      BtnAddServer.Name = "BtnAddServer";
      BtnAddServer.Click += BtnAddServer_Click;
      // 
      // images
      // 
      images.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
      images.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("images.ImageStream");
      images.TransparentColor = System.Drawing.Color.Transparent;
      images.Images.SetKeyName(0, "add-1-16x16.png");
      images.Images.SetKeyName(1, "cancel-1-16x16.png");
      images.Images.SetKeyName(2, "edit-1-16x16.png");
      // 
      // BtnRemoveServer
      // 
      resources.ApplyResources(BtnRemoveServer, "BtnRemoveServer");
      BtnRemoveServer.ImageList = images;
      BtnRemoveServer.Name = "BtnRemoveServer";
      BtnRemoveServer.Click += BtnRemoveServer_Click;
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
      _tlpHeader.SetColumnSpan(tableLayoutPanel1, 4);
      tableLayoutPanel1.Controls.Add(flowLayoutPanel1, 2, 0);
      tableLayoutPanel1.Controls.Add(label1, 0, 0);
      tableLayoutPanel1.Controls.Add(_labelDataHubStatus, 1, 0);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // flowLayoutPanel1
      // 
      resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
      flowLayoutPanel1.Controls.Add(ChkAutoRefresh);
      flowLayoutPanel1.Controls.Add(RefreshSeconds);
      flowLayoutPanel1.Controls.Add(LblSeconds);
      flowLayoutPanel1.Name = "flowLayoutPanel1";
      // 
      // ChkAutoRefresh
      // 
      resources.ApplyResources(ChkAutoRefresh, "ChkAutoRefresh");
      ChkAutoRefresh.Checked = true;
      ChkAutoRefresh.CheckState = System.Windows.Forms.CheckState.Checked;
      ChkAutoRefresh.Name = "ChkAutoRefresh";
      ChkAutoRefresh.UseVisualStyleBackColor = true;
      ChkAutoRefresh.CheckedChanged += ChkAutoRefresh_CheckedChanged;
      // 
      // RefreshSeconds
      // 
      resources.ApplyResources(RefreshSeconds, "RefreshSeconds");
      RefreshSeconds.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
      RefreshSeconds.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      RefreshSeconds.Name = "RefreshSeconds";
      RefreshSeconds.Value = new decimal(new int[] { 5, 0, 0, 0 });
      RefreshSeconds.ValueChanged += RefreshSeconds_ValueChanged;
      // 
      // LblSeconds
      // 
      resources.ApplyResources(LblSeconds, "LblSeconds");
      LblSeconds.Name = "LblSeconds";
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
      // 
      // _labelDataHubStatus
      // 
      resources.ApplyResources(_labelDataHubStatus, "_labelDataHubStatus");
      _labelDataHubStatus.Name = "_labelDataHubStatus";
      // 
      // BtnEditServer
      // 
      resources.ApplyResources(BtnEditServer, "BtnEditServer");
      BtnEditServer.ImageList = images;
      BtnEditServer.Name = "BtnEditServer";
      BtnEditServer.UseVisualStyleBackColor = true;
      BtnEditServer.Click += BtnEditServer_Click;
      // 
      // _tabs
      // 
      _tabs.BeforeTouchSize = new System.Drawing.Size(1228, 428);
      _tabs.Controls.Add(_tabPageDataHubGroupsTags);
      _tabs.Controls.Add(_tabPageDataHubActivity);
      _tabs.Controls.Add(_tabPageClientLogs);
      resources.ApplyResources(_tabs, "_tabs");
      _tabs.FocusOnTabClick = false;
      _tabs.Name = "_tabs";
      _tabs.ThemeName = "TabRenderer3D";
      _tabs.ThemesEnabled = true;
      _tabs.ThemeStyle.BorderColor = System.Drawing.Color.White;
      _tabs.ThemeStyle.BorderFillColor = System.Drawing.Color.White;
      _tabs.ThemeStyle.DisabledBackColor = System.Drawing.Color.White;
      _tabs.ThemeStyle.PrimitiveButtonStyle.DisabledNextPageImage = null;
      _tabs.SelectedIndexChanged += Tabs_SelectedIndexChanged;
      // 
      // _tabPageDataHubGroupsTags
      // 
      _tabPageDataHubGroupsTags.Controls.Add(_dataGrid);
      _tabPageDataHubGroupsTags.Image = null;
      _tabPageDataHubGroupsTags.ImageSize = new System.Drawing.Size(16, 16);
      resources.ApplyResources(_tabPageDataHubGroupsTags, "_tabPageDataHubGroupsTags");
      _tabPageDataHubGroupsTags.Name = "_tabPageDataHubGroupsTags";
      _tabPageDataHubGroupsTags.ShowCloseButton = false;
      _tabPageDataHubGroupsTags.ThemesEnabled = false;
      // 
      // _dataGrid
      // 
      resources.ApplyResources(_dataGrid, "_dataGrid");
      this._dataGrid.AllowEditing = false;
      this._dataGrid.AllowFiltering = true;
      this._dataGrid.AutoGenerateColumns = false;
      this._dataGrid.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.Fill;
      gridTextColumn1.AllowEditing = false;
      gridTextColumn1.AllowFiltering = true;
      gridTextColumn1.HeaderText = "Group Name";
      gridTextColumn1.MappingName = "GroupName";
      gridTextColumn1.ShowToolTip = true;
      gridTextColumn22.AllowEditing = false;
      gridTextColumn22.AllowFiltering = true;
      gridTextColumn22.HeaderText = "Group Type";
      gridTextColumn22.MappingName = "GroupType";
      gridTextColumn22.ShowToolTip = true;
      gridTextColumn36.AllowEditing = false;
      gridTextColumn36.AllowFiltering = true;
      gridTextColumn36.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.AllCells;
      gridTextColumn36.HeaderText = "Server";
      gridTextColumn36.MappingName = "Server";
      gridTextColumn36.MinimumWidth = 200D;
      gridTextColumn36.ShowToolTip = true;
      gridTextColumn37.AllowEditing = false;
      gridTextColumn37.AllowFiltering = true;
      gridTextColumn37.HeaderText = "Topic Name";
      gridTextColumn37.MappingName = "TopicName";
      gridTextColumn37.ShowToolTip = true;
      gridNumericColumn1.AllowEditing = false;
      gridNumericColumn1.AllowFiltering = true;
      gridNumericColumn1.Format = "N0";
      gridNumericColumn1.HeaderText = "# of Tags";
      gridNumericColumn1.MappingName = "Count";
      gridNumericColumn1.ShowToolTip = true;
      gridNumericColumn2.AllowEditing = false;
      gridNumericColumn2.AllowFiltering = true;
      gridNumericColumn2.HeaderText = "Dead Band";
      gridNumericColumn2.MappingName = "DeadBand";
      gridNumericColumn2.ShowToolTip = true;
      gridNumericColumn3.AllowEditing = false;
      gridNumericColumn3.AllowFiltering = true;
      gridNumericColumn3.Format = "N0";
      gridNumericColumn3.HeaderText = "Update Rate (ms)";
      gridNumericColumn3.MappingName = "UpdateRate";
      gridNumericColumn3.ShowToolTip = true;
      this._dataGrid.Columns.Add(gridTextColumn1);
      this._dataGrid.Columns.Add(gridTextColumn22);
      this._dataGrid.Columns.Add(gridTextColumn36);
      this._dataGrid.Columns.Add(gridTextColumn37);
      this._dataGrid.Columns.Add(gridNumericColumn1);
      this._dataGrid.Columns.Add(gridNumericColumn2);
      this._dataGrid.Columns.Add(gridNumericColumn3);
      this._dataGrid.Name = "_dataGrid";
      this._dataGrid.NavigationMode = Syncfusion.WinForms.DataGrid.Enums.NavigationMode.Row;
      this._dataGrid.ShowToolTip = true;
      this._dataGrid.Style.DragPreviewRowStyle.Font = new System.Drawing.Font("Segoe UI", 9F);
      this._dataGrid.Style.HeaderStyle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(84)))), ((int)(((byte)(196)))), ((int)(((byte)(196)))));
      this._dataGrid.Style.HeaderStyle.Font.Bold = true;
      this._dataGrid.Style.SelectionStyle.BackColor = System.Drawing.Color.Transparent;
      this._dataGrid.ToolTipOption.ToolTipMode = Syncfusion.WinForms.DataGrid.Enums.ToolTipMode.Cell;
      this._dataGrid.QueryCellStyle += MasterGrid_QueryCellStyle;
      this._dataGrid.QueryRowStyle += MasterGrid_QueryRowStyle;
      this._dataGrid.DetailsViewExpanding += DataGrid_DetailsViewExpanding;
      // 
      // _tabPageDataHubActivity
      // 
      _tabPageDataHubActivity.Controls.Add(_gridDataHubActivity);
      _tabPageDataHubActivity.Image = null;
      _tabPageDataHubActivity.ImageSize = new System.Drawing.Size(16, 16);
      resources.ApplyResources(_tabPageDataHubActivity, "_tabPageDataHubActivity");
      _tabPageDataHubActivity.Name = "_tabPageDataHubActivity";
      _tabPageDataHubActivity.ShowCloseButton = false;
      _tabPageDataHubActivity.ThemesEnabled = false;
      // 
      // _gridDataHubActivity
      // 
      resources.ApplyResources(_gridDataHubActivity, "_gridDataHubActivity");
      this._gridDataHubActivity.AllowFiltering = true;
      this._gridDataHubActivity.AutoGenerateColumns = false;
      this._gridDataHubActivity.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.Fill;
      gridTextColumn2.AllowFiltering = true;
      gridTextColumn2.HeaderText = "Time Stamp";
      gridTextColumn2.MappingName = "TimeStamp";
      gridTextColumn2.MinimumWidth = 150D;
      gridTextColumn3.AllowFiltering = true;
      gridTextColumn3.HeaderText = "IP Address";
      gridTextColumn3.MappingName = "IPAddress";
      gridTextColumn3.MinimumWidth = 150D;
      gridTextColumn4.AllowFiltering = true;
      gridTextColumn4.HeaderText = "Source";
      gridTextColumn4.MappingName = "Source";
      gridTextColumn4.MinimumWidth = 150D;
      gridTextColumn5.AllowFiltering = true;
      gridTextColumn5.HeaderText = "Command";
      gridTextColumn5.MappingName = "Command";
      gridTextColumn5.MinimumWidth = 150D;
      gridTextColumn6.AllowFiltering = true;
      gridTextColumn6.HeaderText = "Parameter";
      gridTextColumn6.MappingName = "Parameter";
      gridTextColumn6.MinimumWidth = 150D;
      gridTextColumn7.AllowFiltering = true;
      gridTextColumn7.AllowResizing = true;
      gridTextColumn7.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.AllCells;
      gridTextColumn7.HeaderText = "Result";
      gridTextColumn7.MappingName = "Result";
      this._gridDataHubActivity.Columns.Add(gridTextColumn2);
      this._gridDataHubActivity.Columns.Add(gridTextColumn3);
      this._gridDataHubActivity.Columns.Add(gridTextColumn4);
      this._gridDataHubActivity.Columns.Add(gridTextColumn5);
      this._gridDataHubActivity.Columns.Add(gridTextColumn6);
      this._gridDataHubActivity.Columns.Add(gridTextColumn7);
      this._gridDataHubActivity.Name = "_gridDataHubActivity";
      this._gridDataHubActivity.NavigationMode = Syncfusion.WinForms.DataGrid.Enums.NavigationMode.Row;
      this._gridDataHubActivity.Style.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(100)))), ((int)(((byte)(100)))));
      this._gridDataHubActivity.Style.DragPreviewRowStyle.Font = new System.Drawing.Font("Segoe UI", 9F);
      this._gridDataHubActivity.Style.DragPreviewRowStyle.RowCountIndicatorTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
      this._gridDataHubActivity.Style.HeaderStyle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(84)))), ((int)(((byte)(196)))), ((int)(((byte)(196)))));
      this._gridDataHubActivity.Style.HeaderStyle.Font.Bold = true;
      this._gridDataHubActivity.Style.SelectionStyle.BackColor = System.Drawing.Color.Transparent;
      this._gridDataHubActivity.QueryCellStyle += GridDataHubActivity_QueryCellStyle;
      this._gridDataHubActivity.QueryRowStyle += GridDataHubActivity_QueryRowStyle;
      // 
      // _tabPageClientLogs
      // 
      _tabPageClientLogs.Controls.Add(_dataGridLogs);
      _tabPageClientLogs.Image = null;
      _tabPageClientLogs.ImageSize = new System.Drawing.Size(16, 16);
      resources.ApplyResources(_tabPageClientLogs, "_tabPageClientLogs");
      _tabPageClientLogs.Name = "_tabPageClientLogs";
      _tabPageClientLogs.ShowCloseButton = false;
      _tabPageClientLogs.ThemesEnabled = false;
      // 
      // _dataGridLogs
      // 
      resources.ApplyResources(_dataGridLogs, "_dataGridLogs");
      this._dataGridLogs.AllowEditing = false;
      this._dataGridLogs.AllowFiltering = true;
      this._dataGridLogs.AutoGenerateColumns = false;
      this._dataGridLogs.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.Fill;
      gridTextColumn8.AllowEditing = false;
      gridTextColumn8.AllowFiltering = true;
      gridTextColumn8.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.Fill;
      gridTextColumn8.HeaderText = "TimeStamp";
      gridTextColumn8.MappingName = "TimeStamp";
      gridTextColumn8.MinimumWidth = 200D;
      gridTextColumn9.AllowEditing = false;
      gridTextColumn9.AllowFiltering = true;
      gridTextColumn9.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.AllCells;
      gridTextColumn9.HeaderText = "Message";
      gridTextColumn9.MappingName = "Message";
      this._dataGridLogs.Columns.Add(gridTextColumn8);
      this._dataGridLogs.Columns.Add(gridTextColumn9);
      this._dataGridLogs.Name = "_dataGridLogs";
      this._dataGridLogs.NavigationMode = Syncfusion.WinForms.DataGrid.Enums.NavigationMode.Row;
      this._dataGridLogs.Style.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(100)))), ((int)(((byte)(100)))));
      this._dataGridLogs.Style.DragPreviewRowStyle.Font = new System.Drawing.Font("Segoe UI", 9F);
      this._dataGridLogs.Style.DragPreviewRowStyle.RowCountIndicatorTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
      this._dataGridLogs.Style.HeaderStyle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(84)))), ((int)(((byte)(196)))), ((int)(((byte)(196)))));
      this._dataGridLogs.Style.HeaderStyle.Font.Bold = true;
      this._dataGridLogs.Style.SelectionStyle.BackColor = System.Drawing.Color.Transparent;
      this._dataGridLogs.QueryCellStyle += LogsDataGrid_QueryCellStyle;
      this._dataGridLogs.QueryRowStyle += LogsDataGrid_QueryRowStyle;
      // 
      // _statusStrip
      // 
      _statusStrip.BackColor = System.Drawing.Color.White;
      _statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { _tsslStatus, BtnExport });
      resources.ApplyResources(_statusStrip, "_statusStrip");
      _statusStrip.Name = "_statusStrip";
      _statusStrip.SizingGrip = false;
      // 
      // _tsslStatus
      // 
      resources.ApplyResources(_tsslStatus, "_tsslStatus");
      _tsslStatus.Name = "_tsslStatus";
      _tsslStatus.Spring = true;
      // 
      // BtnExport
      // 
      BtnExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      resources.ApplyResources(BtnExport, "BtnExport");
      BtnExport.Name = "BtnExport";
      BtnExport.Click += BtnExport_Click;
      // 
      // TimerRefresh
      // 
      TimerRefresh.Tick += TimerRefresh_Tick;
      // 
      // MainForm
      // 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      Controls.Add(_tlpOuter);
      Controls.Add(_statusStrip);
      IconSize = new System.Drawing.Size(20, 20);
      Name = "MainForm";
      Style.MdiChild.IconHorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Right;
      Style.MdiChild.IconVerticalAlignment = System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom;
      _tlpOuter.ResumeLayout(false);
      _tlpOuter.PerformLayout();
      _tlpHeader.ResumeLayout(false);
      tableLayoutPanel1.ResumeLayout(false);
      tableLayoutPanel1.PerformLayout();
      flowLayoutPanel1.ResumeLayout(false);
      flowLayoutPanel1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(RefreshSeconds)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(_tabs)).EndInit();
      _tabs.ResumeLayout(false);
      _tabPageDataHubGroupsTags.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(_dataGrid)).EndInit();
      _tabPageDataHubActivity.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(_gridDataHubActivity)).EndInit();
      _tabPageClientLogs.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(_dataGridLogs)).EndInit();
      _statusStrip.ResumeLayout(false);
      _statusStrip.PerformLayout();
      ResumeLayout(false);
      PerformLayout();

   }
}
