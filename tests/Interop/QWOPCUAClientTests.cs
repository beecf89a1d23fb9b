using System.Globalization;
using System.Windows.Forms;
using Opc.Ua;
using PELTENOR.DataHub.Interop.OPCUA;
using PELTENOR.DataHub.OPCUA;
using Tests.DataHubOpcUa;
using Xunit;

namespace Tests.Interop;

// The COM library (004) as a macro calls it: QWOPCUAClient, beginning behind the licence gate (the
// session cache holds a UAManager from behind it) against a stand-in server, and its connections
// dialog (needs an X display: xvfb-run). The saved connection settings are set aside while they run.
public class QWOPCUAClientTests : IDisposable
{
    const string Url = "opc.tcp://localhost:48431/Interop";
    const string Level = "ns=2;s=Tank.Level", Count = "ns=2;s=Tank.Count";
    readonly StandInServer server = StandInServer.Register(Url);
    readonly QWOPCUAClient client = new();
    readonly byte[]? savedSettings = File.Exists(OPCUAConfigurationManager.ConfigurationFilePath) ? File.ReadAllBytes(OPCUAConfigurationManager.ConfigurationFilePath) : null;

    public QWOPCUAClientTests()
    {
        OPCUAClientTests.CacheManagerBehindTheGate();
        File.Delete(OPCUAConfigurationManager.ConfigurationFilePath);
        server.AddObject("ns=2;s=Tank", "Tank");
        server.AddVariable(Level, "Level", 12.5, "ns=2;s=Tank");
        server.AddVariable(Count, "Count", 7, "ns=2;s=Tank");
    }

    public void Dispose()
    {
        client.Shutdown();
        server.Dispose();
        File.Delete(OPCUAConfigurationManager.ConfigurationFilePath);
        if (savedSettings != null) File.WriteAllBytes(OPCUAConfigurationManager.ConfigurationFilePath, savedSettings);
    }

    static QWOPCUATagCollection Tags(params (string path, int handle)[] tags)
    {
        var collection = new QWOPCUATagCollection();
        foreach (var (path, handle) in tags) collection.Add(new QWOPCUATag { TagPath = path, ClientHandle = handle });
        return collection;
    }

    [Fact]
    public void Connect_ReportsTheSessionOrTheConnectionFailure_IsConnectedFollows_AndShutdownClosesAll()
    {
        IQWOPCUAResult connected = client.Connect(Url);
        Assert.True(connected.Success);
        Assert.Equal(Url, connected.Result);
        Assert.True(client.IsConnected(Url));

        IQWOPCUAResult failed = client.Connect("opc.tcp://localhost:48439/Nowhere");
        Assert.False(failed.Success);
        Assert.Contains($"Status code:{StatusCodes.BadCommunicationError} ", failed.ErrorMessage);
        Assert.False(client.IsConnected("opc.tcp://localhost:48439/Nowhere"));

        Assert.True(client.Shutdown().Success);
        Assert.False(client.IsConnected(Url));
    }

    [Fact]
    public void ReadValue_AndWriteValue_GoToTheServer_OrFailInTheResult()
    {
        Assert.Equal("Session not found for " + Url, client.ReadValue(Url, Level).ErrorMessage);
        client.Connect(Url);

        IQWOPCUAResult written = client.WriteValue(Url, Level, "14.5");
        Assert.True(written.Success);
        Assert.Equal("14.5", client.ReadValue(Url, Level).Result);
        server.SetValue(Level, 15.25);
        Assert.Equal("15.25", client.ReadValue(Url, Level).Result);
        IQWOPCUAResult refused = client.WriteValue(Url, "ns=2;s=Tank.Missing", "1");
        Assert.Equal((false, "Failed to write value."), (refused.Success, refused.ErrorMessage));
    }

    [Fact]
    public void Browse_ConfiguredAndDiscoveredServers_AreListed()
    {
        client.Connect(Url);
        IQWOPCUANode tank = Assert.Single(client.Browse(Url, null), node => node.DisplayName == "Tank");
        Assert.Equal(("ns=2;s=Tank", "Object"), (tank.NodeId, tank.Class));
        Assert.Equal(new[] { "Level Variable " + Level, "Count Variable " + Count }, client.Browse(Url, tank.NodeId).Select(node => $"{node.DisplayName} {node.Class} {node.NodeId}"));
        Assert.Empty(client.Browse("opc.tcp://localhost:48439/Nowhere", null));

        Assert.Empty(client.GetConfiguredServers());
        OPCUAClientTests.Save(new OPCUAConnectionConfiguration { ServerName = Url }, new OPCUAConnectionConfiguration { ServerName = "opc.tcp://localhost:48432/Other" });
        Assert.Equal(new[] { Url, "opc.tcp://localhost:48432/Other" }, client.GetConfiguredServers());
        using StandInServer found = StandInServer.Register(Found);
        Assert.Equal(new[] { Url, Found }.OrderBy(url => url), client.DiscoverServers().OrderBy(url => url));
    }

    [Fact]
    public void GetListOfItemChangeInfo_ReturnsTheLastChangePerNodeAndHandle_InLocalTime_Once()
    {
        client.Connect(Url);
        IQWOPCUAResult subscribed = client.CreateSubscription(Url, "Tank", 0, 100, Tags((Level, 7), (Level, 9), (Count, 8)));
        Assert.True(subscribed.Success);
        Assert.NotEmpty(subscribed.Result);
        client.GetListOfItemChangeInfo();

        client.WriteValue(Url, Level, "15.5");
        client.WriteValue(Url, Level, "16.5");
        client.WriteValue(Url, Count, "9");
        IQWOPCUAItemChangeInfo[] changes = client.GetListOfItemChangeInfo();

        Assert.Equal(new[] { $"{Count}|8|9|192", $"{Level}|7|16.5|192", $"{Level}|9|16.5|192" },
            changes.Select(c => $"{c.NodeId}|{c.ClientHandle}|{c.Value}|{c.Quality}").OrderBy(c => c));
        foreach (IQWOPCUAItemChangeInfo change in changes)
        {
            DateTime local = DateTime.ParseExact(change.Timestamp, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(local, DateTime.Now.AddSeconds(-10), DateTime.Now.AddSeconds(1));
        }
        Assert.Empty(client.GetListOfItemChangeInfo());
    }

    [Fact]
    public void CreateSubscription_FailsInTheResult_WithoutTags_Session_OrWithANegativeHandle()
    {
        Assert.Equal("No tags provided.", client.CreateSubscription(Url, "Tank", 0, 100, Tags()).ErrorMessage);
        Assert.Equal("Session not found for " + Url, client.CreateSubscription(Url, "Tank", 0, 100, Tags((Level, 1))).ErrorMessage);
        client.Connect(Url);
        IQWOPCUAResult negative = client.CreateSubscription(Url, "Tank", 0, 100, Tags((Level, -1)));
        Assert.False(negative.Success);
        Assert.Contains(nameof(OverflowException), negative.ErrorMessage);
    }

    const string First = "opc.tcp://localhost:48432/First", Second = "opc.tcp://localhost:48433/Second", Edited = "opc.tcp://localhost:48434/Edited",
        New = "https://localhost:48435/New";
    // On this machine's host name, which the Netapi32 stand-in lists as the network's one host.
    static readonly string Found = $"opc.tcp://{System.Net.Dns.GetHostName()}:48436/Found";

    [Fact]
    public void ConfigureConnections_ListsAddsEditsRemovesAndDiscovers_AndSavesThem()
    {
        OPCUAClientTests.Save(new OPCUAConnectionConfiguration { ServerName = First }, new OPCUAConnectionConfiguration { ServerName = Second });
        ConfigureConnections(dialog =>
        {
            Assert.Equal(new[] { First, Second }, Listed(dialog));
            Fill(dialog, ("ListConnections", 0), ("TextServerName", Edited), ("ComboConnectionType", OPCUAConnnectionTypes.Certificate), ("TextCertificatePath", "user.pfx"),
                ("TextCertificatePassword", "secret"), ("ComboSecurityMode", OPCUASecurityModes.SignAndEncrypt), ("ComboSecurityPolicy", OPCUASecurityPolicies.Basic256Sha256));
            UiThread.Click(Get<Button>(dialog, "BtnUpdate"));
            Fill(dialog, ("ListConnections", 1));
            UiThread.Click(Get<Button>(dialog, "BtnRemove"));

            Fill(dialog, ("TextServerName", "opc.tcp://localhost/NoPort"));
            UiThread.Click(Get<Button>(dialog, "BtnAdd"));
            Assert.StartsWith("Enter the server's endpoint URL with its port", UiThread.AnswerMessageBox());
            Fill(dialog, ("TextServerName", Edited.ToUpperInvariant()));
            UiThread.Click(Get<Button>(dialog, "BtnAdd"));
            Assert.Equal(Edited.ToUpperInvariant() + " is already configured.", UiThread.AnswerMessageBox());
            Fill(dialog, ("TextServerName", New), ("ComboConnectionType", OPCUAConnnectionTypes.UsernamePassword), ("TextUserName", "op"), ("TextPassword", "pw"),
                ("ComboSecurityMode", OPCUASecurityModes.None), ("ComboSecurityPolicy", OPCUASecurityPolicies.None));
            UiThread.Click(Get<Button>(dialog, "BtnAdd"));

            // Discovery finds the servers of this host that are not saved, one of them listed above.
            using StandInServer found = StandInServer.Register(Found), listed = StandInServer.Register(New);
            UiThread.Click(Get<Button>(dialog, "BtnDiscover"));
            Form discovery = UiThread.WaitForForm<Form>(f => f.GetType().Name == "QWOPCUADiscoverServerDialog");
            Assert.Equal("Found 3 servers.", UiThread.AnswerMessageBox());
            UiThread.WaitUntil(() => UiThread.Invoke(() => Get<Button>(discovery, "BtnAdd").Enabled), () => "the discovered servers were not listed");
            Assert.Equal(new[] { Url, New, Found }.OrderBy(url => url), UiThread.Invoke(() =>
            {
                var servers = Get<CheckedListBox>(discovery, "ListFoundServers");
                servers.SetItemChecked(servers.Items.IndexOf(Found), true);
                servers.SetItemChecked(servers.Items.IndexOf(New), true);
                return servers.Items.Cast<string>().OrderBy(url => url).ToArray();
            }));
            UiThread.Click(Get<Button>(discovery, "BtnAdd"));
            UiThread.WaitUntil(() => UiThread.Invoke(() => discovery.IsDisposed), () => "the discovery dialog did not close");
            Assert.Equal(new[] { Edited, New, Found }, Listed(dialog));
            UiThread.Click(Get<Button>(dialog, "BtnSave"));
        });

        Assert.Equal(new[] { $"{Edited} Certificate   user.pfx secret SignAndEncrypt Basic256Sha256", $"{New} UsernamePassword op pw   None None", $"{Found} Anonymous     None None" },
            OPCUAConfigurationManager.LoadConfigurations().ConnectionConfigurations.Select(c =>
                $"{c.ServerName} {c.ConnectionType} {c.UserName} {c.Password} {c.CertificatePath} {c.CertificatePassword} {c.SecurityMode} {c.SecurityPolicy}"));
    }

    [Fact]
    public void ConfigureConnections_Cancel_KeepsTheSavedConnections()
    {
        OPCUAClientTests.Save(new OPCUAConnectionConfiguration { ServerName = First });
        ConfigureConnections(dialog =>
        {
            Fill(dialog, ("ListConnections", 0));
            UiThread.Click(Get<Button>(dialog, "BtnRemove"));
            Fill(dialog, ("TextServerName", New));
            UiThread.Click(Get<Button>(dialog, "BtnAdd"));
            Assert.Equal(new[] { New }, Listed(dialog));
            UiThread.Click(Get<Button>(dialog, "BtnCancel"));
        });

        Assert.Equal(new[] { First }, client.GetConfiguredServers());
    }

    [Fact]
    public void ConfigureConnections_UnreadableSavedConnections_StartEmpty_AndDiscoveryReportsItsFailure()
    {
        File.WriteAllText(OPCUAConfigurationManager.ConfigurationFilePath, "saved on another machine");
        ConfigureConnections(dialog =>
        {
            Assert.StartsWith("The saved connections cannot be read: ", UiThread.AnswerMessageBox("Yes"));
            Assert.Empty(Listed(dialog));
            UiThread.Click(Get<Button>(dialog, "BtnDiscover"));
            Form discovery = UiThread.WaitForForm<Form>(f => f.GetType().Name == "QWOPCUADiscoverServerDialog");
            Assert.StartsWith("Server discovery failed: ", UiThread.AnswerMessageBox());
            UiThread.WaitUntil(() => UiThread.Invoke(() => discovery.IsDisposed), () => "the discovery dialog did not close");
            UiThread.Click(Get<Button>(dialog, "BtnCancel"));
        });
    }

    // Opens the connections dialog as a macro does, on the UI thread, and lets drive work it from
    // here; returns once it has closed.
    static void ConfigureConnections(Action<Form> drive)
    {
        Exception? error = null;
        using var closed = new ManualResetEventSlim();
        UiThread.Control.BeginInvoke(new Action(() =>
        {
            try { new QWOPCUAClient().ConfigureConnections(); }
            catch (Exception e) { error = e; }
            finally { closed.Set(); }
        }));
        try
        {
            drive(UiThread.WaitForForm<Form>(f => f.GetType().Name == "QWOPCUAConfigurationDialog"));
        }
        finally
        {
            if (!closed.Wait(TimeSpan.FromSeconds(20)))
                UiThread.Invoke(() => { foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList()) form.Close(); return 0; });
            closed.Wait(TimeSpan.FromSeconds(20));
        }
        if (error != null) throw error;
    }

    static T Get<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    // Sets text boxes' text, combo boxes' item and list boxes' selected index, in order.
    static void Fill(Form form, params (string control, object value)[] values) => UiThread.Invoke(() =>
    {
        foreach (var (name, value) in values)
        {
            Control control = Get<Control>(form, name);
            if (control is ComboBox combo) combo.SelectedItem = value;
            else if (control is ListBox list) list.SelectedIndex = (int)value;
            else control.Text = (string)value;
        }
        return 0;
    });

    static string[] Listed(Form dialog) =>
        UiThread.Invoke(() => Get<ListBox>(dialog, "ListConnections").Items.Cast<OPCUAConnectionConfiguration>().Select(c => c.ServerName).ToArray());
}
