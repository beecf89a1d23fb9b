using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using Microsoft.CSharp;
using Opc.Ua;
using PELTENOR.DataHub.OPCUA;
using SolriTia.Opc.Ua.Client;
using Tests.OpcUa;
using Xunit;

namespace Tests.DataHubOpcUa;

// The DataHub OPC UA library (003) through OPCUAClient, as the COM library calls it. UAManager's
// constructors refuse without License.dll (the last test shows that in a child process); the
// others begin behind that gate: the session cache holds a UAManager filled the way its
// constructor fills it once the licence is accepted, and a stand-in server listens on a loopback
// port. The saved connection settings are set aside while they run.
public class OPCUAClientTests : IDisposable
{
    const string Url = "opc.tcp://localhost:48421/DataHub";
    const string Level = "ns=2;s=Tank.Level";
    readonly StandInServer server = StandInServer.Register(Url);
    readonly OPCUAClient client = new();
    readonly byte[]? savedSettings = File.Exists(OPCUAConfigurationManager.ConfigurationFilePath) ? File.ReadAllBytes(OPCUAConfigurationManager.ConfigurationFilePath) : null;

    public OPCUAClientTests()
    {
        CacheManagerBehindTheGate();
        File.Delete(OPCUAConfigurationManager.ConfigurationFilePath);
        server.AddObject("ns=2;s=Tank", "Tank");
        server.AddVariable(Level, "Level", 12.5, "ns=2;s=Tank");
        server.AddVariable("ns=2;s=Tank.Count", "Count", 7, "ns=2;s=Tank");
    }

    public void Dispose()
    {
        client.Shutdown();
        server.Dispose();
        File.Delete(OPCUAConfigurationManager.ConfigurationFilePath);
        if (savedSettings != null) File.WriteAllBytes(OPCUAConfigurationManager.ConfigurationFilePath, savedSettings);
    }

    // The session cache's UAManager, once: one filled the way its constructor fills it behind the licence gate.
    internal static void CacheManagerBehindTheGate()
    {
        var cache = typeof(OPCUASessionCache).GetField("_uaManager", BindingFlags.Instance | BindingFlags.NonPublic)!;
        if (cache.GetValue(OPCUASessionCache.Instance) == null) cache.SetValue(OPCUASessionCache.Instance, UAManagerTests.BehindTheGate());
    }

    internal static void Save(params OPCUAConnectionConfiguration[] configurations) =>
        OPCUAConfigurationManager.SaveConfigurations(new OPCUAConnectionConfigurations { ConnectionConfigurations = configurations.ToList() });

    static OPCUAConnectionConfiguration User(string url, string password) =>
        new() { ServerName = url, ConnectionType = OPCUAConnnectionTypes.UsernamePassword, UserName = "op", Password = password };

    [Fact]
    public void Connect_UsesTheSavedSettingsForTheAddress_OrAnonymous_AndCachesTheSession()
    {
        server.Users["op"] = "pw";
        Save(User(Url, "guess"));
        Assert.Contains($"Status code:{StatusCodes.BadUserAccessDenied} ", Assert.Throws<InvalidOperationException>(() => client.Connect(Url)).Message);
        Assert.False(client.IsConnected(Url));

        Save(User(Url.Replace("localhost", "LOCALHOST"), "pw"));
        IOPCUASession session = client.Connect(Url);
        Assert.True(session.IsConnected);
        Assert.Same(session, client.Connect(Url));
        Assert.Same(session, OPCUASessionCache.Instance.GetSession(Url));
        Assert.True(client.IsConnected(Url));

        using StandInServer other = StandInServer.Register("opc.tcp://localhost:48422/Other");
        Assert.True(client.Connect("opc.tcp://localhost:48422/Other").IsConnected);
        Assert.Contains($"Status code:{StatusCodes.BadCommunicationError} ", Assert.Throws<InvalidOperationException>(() => client.Connect("opc.tcp://localhost:48423/Nowhere")).Message);
    }

    [Fact]
    public void ReadValue_ReturnsTheServersValue_OrFailsWithoutASession()
    {
        client.Connect(Url);
        server.SetValue(Level, 13.25);

        OPCUAResult result = client.ReadValue(Url, Level);
        Assert.True(result.Success);
        Assert.Equal("13.25", result.Result);
        Assert.Null(client.ReadValue(Url, "ns=2;s=Tank.Missing").Result);
        Assert.Equal("Session not found for opc.tcp://localhost:48422/Other", client.ReadValue("opc.tcp://localhost:48422/Other", Level).ErrorMessage);
    }

    [Fact]
    public void WriteValue_WritesTheValueInTheNodesType_AndReportsARefusedWrite()
    {
        client.Connect(Url);

        Assert.True(client.WriteValue(Url, Level, "14.5").Success);
        Assert.Equal("14.5", client.ReadValue(Url, Level).Result);

        OPCUAResult refused = client.WriteValue(Url, "ns=2;s=Tank.Missing", "1");
        Assert.False(refused.Success);
        Assert.Equal("Failed to write value.", refused.ErrorMessage);
    }

    [Fact]
    public void Browse_ListsTheObjectsFolder_AndTheChildrenOfANode()
    {
        // A server that returns one child per reply, the rest behind continuation points.
        server.MaxReferencesPerNode = 1;
        client.Connect(Url);

        OPCUANode tank = Assert.Single(client.Browse(Url, null), node => node.DisplayName == "Tank");
        Assert.Equal("ns=2;s=Tank", tank.NodeId);
        Assert.Equal("Object", tank.Class);
        Assert.Equal(new[] { "Level Variable", "Count Variable" }, client.Browse(Url, tank.NodeId).Select(node => node.DisplayName + " " + node.Class));
        Assert.Empty(client.Browse("opc.tcp://localhost:48422/Other", null));
    }

    // Host names come from Netapi32 (its stand-in off Windows: this machine alone).
    [Fact]
    public void DiscoverServers_ListsTheServersOfEachHost()
    {
        using StandInServer found = StandInServer.Register($"opc.tcp://{System.Net.Dns.GetHostName()}:48424/Found");
        Assert.Equal(new[] { Url, found.EndpointUrl }.OrderBy(url => url), client.DiscoverServers().OrderBy(url => url));
    }

    [Fact]
    public void GetConfiguredServers_ListsTheSavedServers_OrNone()
    {
        Assert.Empty(client.GetConfiguredServers());
        Save(User(Url, "pw"), new OPCUAConnectionConfiguration { ServerName = "opc.tcp://localhost:48422/Other" });
        Assert.Equal(new[] { Url, "opc.tcp://localhost:48422/Other" }, client.GetConfiguredServers());
    }

    [Fact]
    public void Subscription_CallsBackWithPathHandleValueQualityAndTimestamp_AfterAWrite()
    {
        IOPCUASession session = client.Connect(Url);
        var changes = new List<string>();
        Action<string, uint, string, int, string> callback = (path, handle, value, quality, timestamp) =>
        {
            lock (changes) changes.Add($"{path}|{handle}|{value}|{quality}|{timestamp.Length}|{timestamp[10]}{timestamp[19]}");
        };
        string id = session.CreateSubscription("Tank", 0, 100, new[] { new OPCUATag(Level, "", 7), new OPCUATag("ns=2;s=Tank.Count", "Count", 0) }, callback);

        Assert.NotNull(id);
        Assert.Equal(id, session.CreateSubscription("Tank", 1, 500, new OPCUATag[0], callback));
        lock (changes) changes.Clear();
        Assert.True(client.WriteValue(Url, Level, "15.5").Success);
        for (var i = 0; i < 100 && !changes.Contains($"{Level}|7|15.5|192|20|TZ"); i++) Thread.Sleep(50);
        Assert.Contains($"{Level}|7|15.5|192|20|TZ", changes);
    }

    [Fact]
    public void Shutdown_ClosesEverySession()
    {
        using StandInServer other = StandInServer.Register("opc.tcp://localhost:48422/Other");
        IOPCUASession first = client.Connect(Url);
        IOPCUASession second = client.Connect("opc.tcp://localhost:48422/Other");

        Assert.True(client.Shutdown().Success);
        Assert.False(first.IsConnected || second.IsConnected);
        Assert.Empty(OPCUASessionCache.Instance.SessionManager.SessionList);
        Assert.False(client.IsConnected(Url));

        // The cache's cleanup tick (every minute on a timer thread) fails on a session disposed
        // while cached: the failure stays in the tick.
        ((IDisposable)client.Connect(Url)).Dispose();
        typeof(OPCUASessionCache).GetMethod("CleanupCacheCallback", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(OPCUASessionCache.Instance, new object?[] { null });
    }

    [Fact]
    public void ConnectionSettings_AreSavedEncrypted_AndReadBack()
    {
        Assert.Empty(OPCUAConfigurationManager.LoadConfigurations().ConnectionConfigurations);
        IOPCUASession session = client.Connect(Url);
        Save(new OPCUAConnectionConfiguration
        {
            ServerName = Url, ConnectionType = OPCUAConnnectionTypes.Certificate, CertificatePath = "user.pfx", CertificatePassword = "secret",
            SecurityMode = OPCUASecurityModes.SignAndEncrypt, SecurityPolicy = OPCUASecurityPolicies.Basic256Sha256,
        });

        Assert.DoesNotContain("secret", File.ReadAllText(OPCUAConfigurationManager.ConfigurationFilePath));
        OPCUAConnectionConfiguration read = Assert.Single(OPCUAConfigurationManager.LoadConfigurations().ConnectionConfigurations);
        Assert.Equal((Url, OPCUAConnnectionTypes.Certificate, "user.pfx", "secret", OPCUASecurityModes.SignAndEncrypt, OPCUASecurityPolicies.Basic256Sha256),
            (read.ServerName, read.ConnectionType, read.CertificatePath, read.CertificatePassword, read.SecurityMode, read.SecurityPolicy));
        Assert.False(session.IsConnected);
    }

    [Fact]
    public void Mapper_CopiesOnlyTheChosenIdentitysCredentials_SecurityWhenBothNone_AndTheProtocol()
    {
        var configuration = new OPCUAConnectionConfiguration
        {
            ServerName = "https://host:443/UA", UserName = "op", Password = "pw", CertificatePath = "user.pfx", CertificatePassword = "secret",
        };
        UAServer anonymous = configuration.MapToServerFromConfiguration();
        Assert.Equal(("Anonymous", UserIdentityType.Anonymous, "", "", "None", "None", "opc.https"),
            (anonymous.UserIdentityString, anonymous.UserIdentity, anonymous.UserName, anonymous.CertificationPath, anonymous.SecurityMode, anonymous.SecurityPolicy, anonymous.Protocol));

        configuration.ConnectionType = OPCUAConnnectionTypes.UsernamePassword;
        configuration.SecurityPolicy = OPCUASecurityPolicies.Basic256;
        configuration.ServerName = "opc.tcp://host:4840";
        UAServer user = configuration.MapToServerFromConfiguration();
        Assert.Equal(("UserName", UserIdentityType.UserName, "op", "pw", "", "", "", "opc.tcp"),
            (user.UserIdentityString, user.UserIdentity, user.UserName, user.UserPassword, user.CertificationPath, user.SecurityMode, user.SecurityPolicy, user.Protocol));

        configuration.ConnectionType = OPCUAConnnectionTypes.Certificate;
        UAServer certificate = configuration.MapToServerFromConfiguration();
        Assert.Equal((UserIdentityType.Certificate, "", "user.pfx", "secret"),
            (certificate.UserIdentity, certificate.UserName, certificate.CertificationPath, certificate.CertificationPassword));

        configuration.ConnectionType = (OPCUAConnnectionTypes)3;
        Assert.Throws<InvalidOperationException>(() => configuration.MapToServerFromConfiguration());
    }

    [Fact]
    public void StatusCodes_MapToClassicQuality()
    {
        Assert.Equal(192, OPCUASession.MapOpcUaStatusToClassicQuality(StatusCodes.Good));
        Assert.Equal(64, OPCUASession.MapOpcUaStatusToClassicQuality(0x40900000u));
        Assert.Equal(0, OPCUASession.MapOpcUaStatusToClassicQuality(StatusCodes.BadNodeIdUnknown));
    }

    [Fact]
    public void Connect_WithoutLicenseDll_EndsAtTheLicenceRefusal()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        string exe = Path.Combine(folder, "OPCUAClientChild.exe");
        var options = new CompilerParameters(new[] { Path.Combine(folder, "PELTENOR.DataHub.dll"), Path.Combine(folder, "Opc.Ua.dll") }, exe) { GenerateExecutable = true };
        CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
            "class Child { static void Main() { Opc.Ua.StandInServer.Register(\"opc.tcp://localhost:48424/Child\");" +
            " new PELTENOR.DataHub.OPCUA.OPCUAClient().Connect(\"opc.tcp://localhost:48424/Child\"); System.Console.Write(\"connected\"); } }");
        Assert.Empty(compiled.Errors);
        // The library's configuration file, where an installation puts it.
        string config = Path.Combine(Path.GetDirectoryName(OPCUAConfigurationManager.ConfigurationFilePath)!, "QW.DataHub.OPCUA.Config.xml");
        bool installed = !File.Exists(config);
        Directory.CreateDirectory(Path.GetDirectoryName(config)!);
        if (installed) File.Copy(Path.Combine(folder, "QW.DataHub.OPCUA.Config.xml"), config);
        string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opcuaclient-" + Guid.NewGuid().ToString("N"))).FullName;
        bool mono = Type.GetType("Mono.Runtime") != null;
        var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "") { WorkingDirectory = work, UseShellExecute = false, RedirectStandardOutput = true };

        var watch = Stopwatch.StartNew();
        using var child = Process.Start(start)!;
        string output = child.StandardOutput.ReadToEnd();
        child.WaitForExit();

        if (installed) File.Delete(config);
        Directory.Delete(work, true);
        Assert.Equal("", output);
        Assert.Equal(0, child.ExitCode);
        // One licence check: the exit cleanup builds no second UAManager.
        Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(20));
    }
}
