using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using Syncfusion.WinForms.DataGrid;
using Syncfusion.Windows.Forms.Tools;
using Tests.Cli;
using Xunit;

namespace Tests.Desktop;

/// <summary>The main window's jobs (D1-D7), on the DataHub stand-in over legacy TCP.</summary>
public class MainWindowTests
{
    private const string LocalDataHub = """{"TCPServer":true,"IPaddress":"127.0.0.1","PortNo":16000}""";

    [Fact]
    public void Start_shows_version_and_servers_and_adds_the_local_datahub_once()
    {
        var settings = CliRunner.MockSettings;
        for (int run = 0; run < 2; run++)
        {
            using var app = new DesktopApp(settings, LocalDataHub);

            Assert.StartsWith("PELTENOR DataHub Client", app.Ui(() => app.Form.Text));
            var combo = app.Field<ComboBox>("_cmbDataHub");
            Assert.Equal(["Mock1", "Other", "Local PELTENOR DataHub Server"], app.Ui(() => combo.Items.Cast<string>().ToArray()));
            Assert.Equal("Mock1", app.Ui(() => combo.SelectedItem));
            settings = File.ReadAllText(CliRunner.SettingsPath);
            Assert.Single(settings.Split('\n'), l => l.Contains("tcp://127.0.0.1:16000"));
        }
    }

    [Fact]
    public void Selecting_a_server_shows_its_status_and_groups()
    {
        using var app = DesktopApp.OnStandIn();
        Assert.Equal("Running", app.Ui(() => app.Field<Label>("_labelDataHubStatus").Text));
        Assert.Equal("Loaded 3 groups from Plant 1.", app.Status);
        var grid = app.Field<SfDataGrid>("_dataGrid");
        Func<object?[]> servers = () => app.Ui(() => ((System.Collections.IList)grid.DataSource!).Cast<object>().Select(g => DesktopApp.Prop(g, "Server")).ToArray());
        Assert.Equal(["PLC1", "PLC2", "PLC3"], servers());

        app.Ui(() => app.Field<ComboBox>("_cmbDataHub").SelectedIndex = 1);

        app.WaitFor(() => app.Status == "Loaded 2 groups from Mock1.");
        Assert.Equal(["local", "local"], servers());

        // A server selected while the previous one is still loading is loaded after it.
        var combo = app.Field<ComboBox>("_cmbDataHub");
        app.Ui(() =>
        {
            combo.SelectedIndex = 0;
            combo.SelectedIndex = 1;
        });
        app.WaitFor(() => app.Status == "Loaded 2 groups from Mock1.");
        Assert.Equal(["local", "local"], servers());
    }

    [Fact]
    public void Expanding_a_group_shows_its_tags_with_quality_colours()
    {
        using var app = DesktopApp.OnStandIn();
        var grid = app.Field<SfDataGrid>("_dataGrid");

        app.Ui(() => grid.ExpandDetailsViewAt(2));
        app.WaitFor(() => app.Status == "Loaded 1 tags for group 'Utilities'.");
        app.Ui(() => grid.ExpandDetailsViewAt(0));
        app.WaitFor(() => app.Status == "Loaded 3 tags for group 'Boiler'.");

        var colours = app.Ui(() =>
        {
            using var bitmap = new Bitmap(grid.Width, grid.Height);
            grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
            var found = new HashSet<int>();
            for (int x = 0; x < bitmap.Width; x += 4)
                for (int y = 0; y < bitmap.Height; y += 4)
                    found.Add(bitmap.GetPixel(x, y).ToArgb());
            return found;
        });
        Assert.Contains(Color.PaleGreen.ToArgb(), colours);
        Assert.Contains(Color.LightCoral.ToArgb(), colours);
    }

    [Fact]
    public void Double_clicking_a_tag_copies_its_datahub_address()
    {
        using var app = DesktopApp.OnStandIn();
        var grid = app.Field<SfDataGrid>("_dataGrid");
        app.Ui(() => grid.ExpandDetailsViewAt(0));
        app.WaitFor(() => app.Status == "Loaded 3 tags for group 'Boiler'.");

        // Lines: header, Boiler, the stacked "Tags" header, the tag header, then Temperature.
        int rowHeight = app.Ui(() => grid.Font.Height + 8);
        app.Ui(() => DesktopApp.Call(grid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 60, rowHeight * 4 + rowHeight / 2, 0)));

        Assert.Equal("DataHub tag address copied to the clipboard.", app.Status);
        Assert.Equal("Boiler.Temperature", app.Ui(() => Clipboard.GetText()));
    }

    [Fact]
    public void Activity_tab_shows_the_activity_log()
    {
        using var app = DesktopApp.OnStandIn();

        app.Ui(() => app.Field<TabControlAdv>("_tabs").SelectedTab = app.Field<TabPageAdv>("_tabPageDataHubActivity"));

        app.WaitFor(() => app.Status == "Activity log loaded.");
        var log = app.Ui(() => ((System.Collections.IList)app.Field<SfDataGrid>("_gridDataHubActivity").DataSource!).Cast<object>().ToList());
        Assert.Contains(log, e => (string)DesktopApp.Prop(e, "Command")! == "GROUPS");
        Assert.Contains(log, e => (string)DesktopApp.Prop(e, "Command")! == "STATUS");
        Assert.All(log, e => Assert.Equal("TCP", DesktopApp.Prop(e, "Source")));
    }

    [Fact]
    public void Client_logs_tab_shows_status_lines_and_the_last_info_message()
    {
        using var app = DesktopApp.OnStandIn();
        var messages = () => app.Ui(() => app.Field<System.Collections.IList>("_statusLog").Cast<object>().Select(e => (string)DesktopApp.Prop(e, "Message")!).ToList());

        app.Ui(() =>
        {
            app.Field<TabControlAdv>("_tabs").SelectedTab = app.Field<TabPageAdv>("_tabPageClientLogs");
            app.Field<NumericUpDown>("RefreshSeconds").Value = 1;
        });

        app.WaitFor(() => messages().Any(m => m.StartsWith("Last information message from Plant 1: DataHub stand-in started at")));
        Assert.Equal(["Loading from Plant 1...", "Loaded 3 groups from Plant 1."], messages().Take(2));
        Assert.Same(app.Field<object>("_statusLog"), app.Ui(() => app.Field<SfDataGrid>("_dataGridLogs").DataSource));
    }

    [Fact]
    public void Auto_refresh_merges_changed_tags_caps_fast_intervals_and_reloads_when_running_again()
    {
        using var app = DesktopApp.OnStandIn();
        var grid = app.Field<SfDataGrid>("_dataGrid");
        app.Ui(() => grid.ExpandDetailsViewAt(0));
        app.WaitFor(() => app.Status == "Loaded 3 tags for group 'Boiler'.");
        var groups = app.Ui(() => grid.DataSource);
        var tags = app.Ui(() => (System.Collections.IList)app.Field<System.Collections.IDictionary>("_tagCache")["Boiler"]!);
        var temperature = () => app.Ui(() => (string)DesktopApp.Prop(tags[0]!, "Value")!);
        var first = temperature();

        // A one-second interval; the temperature drifts every second.
        app.Ui(() => app.Field<NumericUpDown>("RefreshSeconds").Value = 1);
        app.WaitFor(() => temperature() != first);
        Assert.Same(groups, app.Ui(() => grid.DataSource));
        Assert.Same(tags, app.Ui(() => app.Field<System.Collections.IDictionary>("_tagCache")["Boiler"]));

        // Sixty seconds later the next tick goes back to five seconds.
        Assert.Equal(1000, app.Ui(() => app.Field<System.Windows.Forms.Timer>("TimerRefresh").Interval));
        app.Ui(() => typeof(PELTENOR.Foundry.Desktop.DataHub.Forms.MainForm).GetField("_lastFastRefresh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .SetValue(app.Form, DateTime.Now.AddSeconds(-61)));
        app.WaitFor(() => app.Ui(() => app.Field<NumericUpDown>("RefreshSeconds").Value) == 5);
        Assert.Equal(5000, app.Ui(() => app.Field<System.Windows.Forms.Timer>("TimerRefresh").Interval));

        // A DataHub seen as stopped that runs again is loaded anew.
        app.Ui(() => DesktopApp.Call(app.Form, "SetDataHubStatus", PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models.DataHubStatus.Stopped));
        app.WaitFor(() => !ReferenceEquals(groups, app.Ui(() => grid.DataSource)) && app.Status == "Loaded 3 groups from Plant 1.", 15);
        Assert.Equal("Running", app.Ui(() => app.Field<Label>("_labelDataHubStatus").Text));
    }

    [Fact]
    public void Updated_tags_merge_into_cached_groups_only()
    {
        using var app = new DesktopApp(CliRunner.MockSettings);
        app.Ui(() => app.Field<SfDataGrid>("_dataGrid").ExpandDetailsViewAt(0));
        app.WaitFor(() => app.Status == "Loaded 3 tags for group 'Boiler'.");
        var tags = app.Ui(() => (System.Collections.IList)app.Field<System.Collections.IDictionary>("_tagCache")["Boiler"]!);
        var changes = 0;
        ((IBindingList)tags).ListChanged += (_, _) => changes++;

        IReadOnlyList<DataHubTagDTO> updates =
        [
            new("boiler", "TEMPERATURE", "40001", "Temperature [C]", "-1", QualityLevel.Bad, DateTime.Now, "Boiler.Temperature"),
            new("Boiler", "Flow", "40004", "Flow [l/s]", "7", QualityLevel.Good, DateTime.Now, "Boiler.Flow"),
            new("Line1", "Speed", "40101", "Conveyor speed", "9", QualityLevel.Good, DateTime.Now, "Line1.Speed"),
            // Of two updates of one alias, the later is applied.
            new("Boiler", "PRESSURE", "40002", "Pressure [bar]", "2", QualityLevel.Good, DateTime.Now, "Boiler.Pressure"),
            new("Boiler", "Pressure", "40002", "Pressure [bar]", "3", QualityLevel.Good, DateTime.Now, "Boiler.Pressure"),
        ];
        app.Ui(() => DesktopApp.Call(app.Form, "ApplyUpdatedTagsToCache", updates));

        Assert.Equal(["-1", "Bad"], new[] { DesktopApp.Prop(tags[0]!, "Value"), DesktopApp.Prop(tags[0]!, "QualityText") });
        Assert.Equal("3", DesktopApp.Prop(tags[1]!, "Value"));
        Assert.Equal(["TEMPERATURE", "Pressure", "Level", "Flow"], tags.Cast<object>().Select(t => DesktopApp.Prop(t, "Alias")));
        Assert.Equal(1, changes);
        Assert.False(app.Field<System.Collections.IDictionary>("_tagCache").Contains("Line1"));
    }
}
