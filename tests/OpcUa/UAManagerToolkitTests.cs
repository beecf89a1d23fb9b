using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using Opc.Ua.Client;
using SolriTia.Opc.Ua.Client;
using Xunit;

namespace Tests.OpcUa;

// Discovery, browsing, history, alarms, methods, certificates and release, behind the licence gate.
public class UAManagerToolkitTests : UAManagerTestBase
{
    static object[] Values(HistoryReadResult result) => ((HistoryData)result.HistoryData.Body).DataValues.Select(value => value.Value).ToArray();

    [Fact]
    public void Discovery_ListsTheRegisteredServersAndTheirEndpoints()
    {
        using StandInServer second = StandInServer.Register("opc.tcp://localhost:48414/Second");

        // Netapi32 (its stand-in off Windows) lists this machine as the one host of the network.
        Assert.Equal(0u, manager.BrowseLocalNetwork(out List<string> hosts));
        Assert.Equal(new[] { System.Net.Dns.GetHostName() }, hosts);
        Assert.Equal(0u, manager.GetEndpoints("localhost", out List<string> urls));
        Assert.Equal(new[] { Url, second.EndpointUrl }, urls.OrderBy(url => url));
        Assert.Equal(0u, manager.GetEndpointScheme(Url, out EndpointDescriptionCollection endpoints));
        Assert.Equal(Url, Assert.Single(endpoints).EndpointUrl);

        // A plain http URL is asked at its discovery address, and its endpoints are still listed.
        using StandInServer web = StandInServer.Register("http://localhost:48415/UAManagerTests");
        Assert.Equal(0u, manager.GetEndpointScheme(web.EndpointUrl, out endpoints));
        Assert.Equal(web.EndpointUrl, Assert.Single(endpoints).EndpointUrl);
    }

    [Fact]
    public void Browse_WalksFromTheRoot_PageByPage()
    {
        Assert.Equal(0u, manager.SetRoot(Connect(), BrowseViewType.Objects, null, out ReferenceDescription root));
        Assert.Equal("Objects", root.DisplayName.Text);
        Assert.Equal(0u, manager.BrowseChildren(root, "S1", out ReferenceDescriptionCollection objects));
        ReferenceDescription tank = objects.Single(reference => reference.DisplayName.Text == "Tank");

        Assert.Equal(0u, manager.BrowseNumberofChildren(tank, "S1", 2, out ReferenceDescriptionCollection first, out byte[] continuationPoint));
        Assert.Equal(2, first.Count);
        Assert.Equal(0u, manager.BrowseNext("S1", ref continuationPoint, out ReferenceDescriptionCollection rest));
        Assert.Null(continuationPoint);
        Assert.Equal(new[] { "ns=2;s=Tank.Level", "ns=2;s=Tank.Count", "ns=2;s=Tank.Temperature" }, first.Concat(rest).Select(manager.GetTargetText));
    }

    [Fact]
    public void Browse_FailsWithTheServersStatusCode_AndNoReferences()
    {
        Connect();
        ReferenceDescription missing = Reference("Missing", NodeClass.Object);
        Assert.Equal(StatusCodes.BadNodeIdUnknown, manager.BrowseChildren(missing, "S1", out ReferenceDescriptionCollection children));
        Assert.Null(children);
        Assert.Equal(StatusCodes.BadNodeIdUnknown, manager.BrowseNumberofChildren(missing, "S1", 1, out children, out _));
        Assert.Null(children);
        byte[] unknown = new byte[16];
        Assert.Equal(StatusCodes.BadContinuationPointInvalid, manager.BrowseNext("S1", ref unknown, out children));

        server.Running = false;
        Assert.Equal(StatusCodes.BadServerNotConnected, manager.BrowseChildren(Reference("Tank", NodeClass.Object), "S1", out children));
    }

    [Fact]
    public void History_ReturnsTheRecordedValues_RawModifiedAtTimeAndProcessed()
    {
        Connect();
        var t0 = new DateTime(2024, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        for (int minute = 0; minute < 4; minute++) server.SetValue("ns=2;s=Tank.Level", 10.0 * (minute + 1), t0.AddMinutes(minute));
        var level = new List<string> { "ns=2;s=Tank.Level" };

        Assert.Equal(new uint[] { 0 }, manager.ReadRaw(false, t0, t0.AddMinutes(3), 2, false, level, "S1", out HistoryReadResultCollection raw));
        Assert.Equal(new object[] { 10.0, 20.0 }, Values(raw[0]));
        var next = new Dictionary<string, byte[]> { [level[0]] = raw[0].ContinuationPoint };
        Assert.Equal(new uint[] { 0 }, manager.ReadRaw(false, t0, t0.AddMinutes(3), 2, false, next, "S1", out raw));
        Assert.Equal(new object[] { 30.0, 40.0 }, Values(raw[0]));
        Assert.Null(raw[0].ContinuationPoint);

        server.SetValue("ns=2;s=Tank.Level", 25.0, t0.AddMinutes(1));
        manager.ReadRaw(true, t0, t0.AddMinutes(3), 0, false, level, "S1", out HistoryReadResultCollection modified);
        Assert.Equal(new object[] { 20.0 }, Values(modified[0]));
        Assert.Equal(new uint[] { 0 }, manager.ReadAtTime(t0.AddSeconds(90), level, "S1", out HistoryReadResultCollection atTime));
        Assert.Equal(new object[] { 25.0 }, Values(atTime[0]));

        // Local times, as a caller gives them, are read as the UTC times they are.
        Assert.Equal(new uint[] { 0 }, manager.ReadProcessed(t0.ToLocalTime(), t0.AddMinutes(4).ToLocalTime(), 120000, "Average", level, "S1", out HistoryReadResultCollection? processed));
        Assert.Equal(new object[] { 17.5, 35.0 }, Values(processed![0]));
        Assert.Equal(0u, manager.GetSupportedAggregates("S1", out List<string> aggregates));
        Assert.Equal(new[] { "Average", "Count", "Minimum", "Maximum", "Range", "Start", "End", "Delta" }, aggregates);
    }

    [Fact]
    public void Conditions_AreAcknowledgedThenConfirmed_WithTheirLastEventId()
    {
        Connect();
        NodeId conditionId = manager.ConstructIdForCondition("Tank", 1, "HighLevel", 2);
        Assert.Equal("ns=2;s=7:Tank:1:HighLevel", conditionId.ToString());
        server.AddCondition(conditionId.ToString(), "HighLevel", "ns=2;s=Tank");
        byte[] eventId = server.RaiseCondition(conditionId.ToString(), "High level", 700);

        object[] States() => new[] { Read(conditionId + ".AckedState"), Read(conditionId + ".ConfirmedState"), Read(conditionId + ".Comment").ToString() };

        Assert.Equal(StatusCodes.BadEventIdUnknown, manager.Acknowledge("S1", conditionId, new byte[16], "seen"));
        Assert.Equal(new object[] { false, false, "" }, States());
        Assert.Equal(0u, manager.Acknowledge("S1", conditionId, eventId, "seen"));
        Assert.Equal(new object[] { true, false, "seen" }, States());
        Assert.Equal(0u, manager.Confirm("S1", conditionId, eventId, "done"));
        Assert.Equal(new object[] { true, true, "done" }, States());
    }

    [Fact]
    public void Methods_AreCalledWithTheCallersValues_AndDescribeTheirArguments()
    {
        Connect();
        var number = new NodeId((uint)BuiltInType.Double);
        server.AddMethod("ns=2;s=Tank.Fill", "Fill", "ns=2;s=Tank",
            new[]
            {
                new Argument { Name = "Batch", DataType = new NodeId((uint)BuiltInType.ByteString) },
                new Argument { Name = "Litres", DataType = number, Description = new LocalizedText("litres to add") },
            },
            new[] { new Argument { Name = "Level", DataType = number } },
            inputs => new object[] { 12.5 + (double)inputs[1] + ((byte[])inputs[0]).Length });

        manager.FetchArgumentForMethod("S1", "ns=2;s=Tank.Fill", true, out object[] dataTypes, out object[] names, out object[] descriptions);
        Assert.Equal(new object[] { "ByteString", "Double" }, dataTypes);
        Assert.Equal(new object[] { "Batch", "Litres" }, names);
        Assert.Equal("litres to add", descriptions[1].ToString());
        Assert.Equal(0u, manager.CallMethod("S1", Reference("Tank.Fill", NodeClass.Method), Reference("Tank", NodeClass.Object), new object[] { new byte[] { 7 }, 2.5 }, out VariantCollection outputs));
        Assert.Equal(16.0, Assert.Single(outputs).Value);
    }

    [Fact]
    public void Certificates_AreAssignedTrustedAndRejected_InTheStores()
    {
        string folder = Path.Combine(Path.GetTempPath(), "uamanager-" + Guid.NewGuid().ToString("N"));
        SecurityConfiguration security = manager.m_configuration.SecurityConfiguration;
        security.ApplicationCertificate.StorePath = Path.Combine(folder, "own");
        security.TrustedPeerCertificates.StorePath = Path.Combine(folder, "trusted");
        string[] Trusted() => Directory.GetFiles(security.TrustedPeerCertificates.StorePath, "*.der").Select(Path.GetFileNameWithoutExtension).ToArray();
        string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpcUa", "UAManagerTests.pfx");

        Assert.Equal(0x80000000u, manager.AssignCertificate(pfx, "wrong"));
        Assert.Equal(0u, manager.AssignCertificate(pfx, "secret"));
        X509Certificate2 own = security.ApplicationCertificate.Certificate;
        var stored = new CertificateIdentifier { StorePath = security.ApplicationCertificate.StorePath, SubjectName = "CN=UAManagerTests" };
        Assert.Equal(own.Thumbprint, stored.Find(true).Result.Thumbprint);
        Assert.Equal(new[] { own.Thumbprint }, Trusted());

        Assert.Equal(0u, manager.RejectCertificate(own));
        Assert.Empty(Trusted());
        Assert.Equal(0u, manager.TrustCertificate(new X509Certificate2(own.RawData)));
        Assert.Equal(new[] { own.Thumbprint }, Trusted());
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ReleaseManager_StopsTheDemoThread()
    {
        // The constructor starts this thread for a demo licence; it would clear bExpired after two hours.
        MethodInfo callback = typeof(UAManager).GetMethod("MyCallbackFunction", BindingFlags.Static | BindingFlags.NonPublic)!;
        var demo = new Thread((ThreadStart)Delegate.CreateDelegate(typeof(ThreadStart), callback)) { IsBackground = true };
        typeof(UAManager).GetField("MyThread", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(manager, demo);
        demo.Start();

        manager.ReleaseManager();
        Assert.True(demo.Join(5000));
    }
}
