using System.Windows.Forms;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Desktop.DataHub;
using PELTENOR.Foundry.Desktop.DataHub.Forms;
using Syncfusion.Windows.Forms.Tools;
using Tests.Cli;
using Xunit;

namespace Tests.Desktop;

/// <summary>Add, edit, remove and export (D8-D11) through the main window and its dialogs.</summary>
public class ServerSettingsTests
{
    private const string WithPlant2 =
        """{"DataHubConnectionOptions":{"Endpoints":[{"Name":"Mock1","Address":"mock://local"},{"Name":"Plant 2","Address":"tcp://127.0.0.1:16001","EncodingName":"windows-1252"}]}}""";

    private static string[] Servers(DesktopApp app) => app.Ui(() => app.Field<ComboBox>("_cmbDataHub").Items.Cast<string>().ToArray());

    private static void Fill(DesktopApp app, AddEditServerForm dialog, string name, string host, int port) => app.Ui(() =>
    {
        DesktopApp.Get<TextBox>(dialog, "_txtName").Text = name;
        DesktopApp.Get<TextBox>(dialog, "_txtHost").Text = host;
        DesktopApp.Get<NumericUpDown>(dialog, "_portNumber").Value = port;
    });

    private static void Save(DesktopApp app, AddEditServerForm dialog) => UiThread.Click(DesktopApp.Get<Button>(dialog, "_btnConnect"));

    [Fact]
    public void Add_validates_then_saves_lists_and_selects_the_server()
    {
        using var app = new DesktopApp(CliRunner.MockSettings);
        UiThread.Click(app.Field<Button>("BtnAddServer"));
        var dialog = UiThread.WaitForForm<AddEditServerForm>();

        Fill(app, dialog, " ", "127.0.0.1", 16001);
        Save(app, dialog);
        Assert.Equal("A DataHub name is required.", UiThread.AnswerMessageBox());
        Fill(app, dialog, "Plant 2", "", 16001);
        Save(app, dialog);
        Assert.Equal("The host and port must form a valid address.", UiThread.AnswerMessageBox());
        Assert.True(app.Ui(() => dialog.Visible && DesktopApp.Get<TextBox>(dialog, "_txtName").Text == "Plant 2"));

        Fill(app, dialog, "Plant 2", "127.0.0.1", 16001);
        Save(app, dialog);
        Assert.Equal("Server connection added.", UiThread.AnswerMessageBox());

        app.WaitFor(() => app.Ui(() => app.Field<ComboBox>("_cmbDataHub").SelectedItem as string) == "Plant 2");
        Assert.Equal(["Mock1", "Other", "Plant 2"], Servers(app));
        using var cli = new CliRunner(File.ReadAllText(CliRunner.SettingsPath));
        var (exitCode, output) = cli.Run("list", "-f", "json");
        Assert.Equal(0, exitCode);
        Assert.Contains("\"address\": \"tcp://127.0.0.1:16001\"", output);
    }

    [Fact]
    public void Edit_renames_the_server_and_changes_its_port()
    {
        using var app = new DesktopApp(WithPlant2);
        app.Ui(() => app.Field<ComboBox>("_cmbDataHub").SelectedIndex = 1);
        UiThread.Click(app.Field<Button>("BtnEditServer"));
        var dialog = UiThread.WaitForForm<AddEditServerForm>();
        Assert.Equal(16001, app.Ui(() => DesktopApp.Get<NumericUpDown>(dialog, "_portNumber").Value));

        Fill(app, dialog, "Plant 3", "127.0.0.1", 16002);
        Save(app, dialog);
        Assert.Equal("Server connection saved.", UiThread.AnswerMessageBox());

        Assert.Equal(["Mock1", "Plant 3"], Servers(app));
        var file = File.ReadAllText(CliRunner.SettingsPath);
        Assert.Contains("tcp://127.0.0.1:16002", file);
        Assert.DoesNotContain("Plant 2", file);
    }

    [Fact]
    public void Edit_of_the_first_server_loads_it_again()
    {
        using var app = DesktopApp.OnStandIn();
        UiThread.Click(app.Field<Button>("BtnEditServer"));
        var dialog = UiThread.WaitForForm<AddEditServerForm>();
        var port = app.Ui(() => (int)DesktopApp.Get<NumericUpDown>(dialog, "_portNumber").Value);

        Fill(app, dialog, "Plant 9", "127.0.0.1", port);
        Save(app, dialog);
        Assert.Equal("Server connection saved.", UiThread.AnswerMessageBox());

        app.WaitFor(() => app.Status == "Loaded 3 groups from Plant 9.");
    }

    [Fact]
    public void Remove_after_yes_deletes_the_server()
    {
        using var app = new DesktopApp(WithPlant2);
        app.Ui(() => app.Field<ComboBox>("_cmbDataHub").SelectedIndex = 1);
        UiThread.Click(app.Field<Button>("BtnRemoveServer"));

        Assert.Equal("Are you sure you want to remove the server connection 'Plant 2'?", UiThread.AnswerMessageBox("Yes"));
        Assert.Equal("Server connection removed.", UiThread.AnswerMessageBox());

        Assert.Equal(["Mock1"], Servers(app));
        Assert.DoesNotContain("Plant 2", File.ReadAllText(CliRunner.SettingsPath));
    }

    [Fact]
    public void Export_writes_csv_and_json_through_the_cli_and_reports_its_error()
    {
        using var app = DesktopApp.OnStandIn();
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            foreach (var file in new[] { "tags.csv", "tags.json" })
            {
                Export(app, Path.Combine(folder, file));
                app.WaitFor(() => app.Status == "Tags exported successfully to " + Path.Combine(folder, file), 60);
            }

            Assert.Equal(7, File.ReadAllLines(Path.Combine(folder, "tags.csv")).Length);
            Assert.Contains("\"dataHubTagAddress\": \"Utilities.Water\"", File.ReadAllText(Path.Combine(folder, "tags.json")));

            // The window still lists "Mock1" after it left the settings file.
            CliRunner.WriteSettings("""{"DataHubConnectionOptions":{"Endpoints":[]}}""");
            app.Ui(() => app.Field<ComboBox>("_cmbDataHub").SelectedIndex = 1);
            Export(app, Path.Combine(folder, "other.csv"));
            Assert.Contains("Unknown DataHub endpoint 'Mock1'.", UiThread.AnswerMessageBox());
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>Clicks Export and saves to <paramref name="path"/> in the file dialog.</summary>
    private static void Export(DesktopApp app, string path)
    {
        app.Begin(app.Field<StatusStripButton>("BtnExport").PerformClick);
        var dialog = UiThread.WaitForForm<Form>(f => UiThread.All(f).OfType<ComboBox>().Any(c => c.Text == "DataHubTags.csv"));
        app.Begin(() =>
        {
            UiThread.All(dialog).OfType<ComboBox>().First(c => c.Text == "DataHubTags.csv").Text = path;
            UiThread.All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick();
        });
    }

    [Fact]
    public void Settings_file_rules_rename_duplicate_names_and_missing_file()
    {
        using var cli = new CliRunner(null);
        var plant = new DataHubEndpointOptions { Name = "Plant", Address = "tcp://10.0.0.1:6000", EncodingName = "windows-1252" };

        Assert.False(ApplicationSettings.RemoveEndpointFromSettings("Plant").IsSuccess);
        Assert.True(ApplicationSettings.SaveToAppSettings(plant).IsSuccess);
        Assert.True(ApplicationSettings.SaveToAppSettings(new DataHubEndpointOptions { Name = "Line", Address = "mock://line" }).IsSuccess);

        // Same name, other case: replaced, not added twice.
        Assert.True(ApplicationSettings.SaveToAppSettings(new DataHubEndpointOptions { Name = "PLANT", Address = "tcp://10.0.0.2:6000" }).IsSuccess);
        // A rename keeps the entry's place; a rename onto another entry's name is refused.
        Assert.True(ApplicationSettings.SaveToAppSettings(new DataHubEndpointOptions { Name = "Plant A", Address = "tcp://10.0.0.3:6000" }, "plant").IsSuccess);
        var duplicate = ApplicationSettings.SaveToAppSettings(new DataHubEndpointOptions { Name = "line", Address = "mock://x" }, "Plant A");
        Assert.Equal("A DataHub named 'line' already exists.", duplicate.Error);

        var (_, output) = cli.Run("list", "-f", "json");
        Assert.Equal(["Plant A", "Line"], System.Text.Json.JsonDocument.Parse(output).RootElement.EnumerateArray().Select(e => e.GetProperty("name").GetString()));
        Assert.Contains("tcp://10.0.0.3:6000", output);

        Assert.True(ApplicationSettings.RemoveEndpointFromSettings("plant a").IsSuccess);
        Assert.DoesNotContain("Plant A", File.ReadAllText(CliRunner.SettingsPath));
    }
}
