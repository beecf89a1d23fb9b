using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using SolriTia.Opc.Ua.Client;
using Xunit;

namespace Tests.OpcUa;

// A UAManager behind the licence gate, filled the way the constructors fill it once the licence is
// accepted, and a stand-in server with a tank, for each test.
public abstract class UAManagerTestBase : IDisposable
{
    protected const string Url = "opc.tcp://localhost:48411/UAManagerTests";
    protected readonly StandInServer server = StandInServer.Register(Url);
    protected readonly UAManager manager = BehindTheGate();

    protected UAManagerTestBase()
    {
        server.AddObject("ns=2;s=Tank", "Tank");
        server.AddVariable("ns=2;s=Tank.Level", "Level", 12.5, "ns=2;s=Tank");
        server.AddVariable("ns=2;s=Tank.Count", "Count", (short)7, "ns=2;s=Tank");
        server.AddVariable("ns=2;s=Tank.Temperature", "Temperature", 20.0, "ns=2;s=Tank");
    }

    public void Dispose()
    {
        foreach (string name in manager.SessionList.Keys.Cast<string>().ToList()) manager.CloseSession(name);
        server.Dispose();
    }

    internal static UAManager BehindTheGate()
    {
        var manager = (UAManager)FormatterServices.GetUninitializedObject(typeof(UAManager));
        void Set(string field, object value) => typeof(UAManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(manager, value);
        // The field initializers ...
        Set("isValid", true);
        Set("m_lock", new object());
        Set("SubscriptionList", new Dictionary<string, List<Dictionary<string, Subscription>>>());
        Set("dict_monitoredItems", new Dictionary<uint, List<MonitoredItem>>());
        Set("listSub", new List<Dictionary<string, Subscription>>());
        // ... and what the constructor builds after the licence checks.
        manager.SessionList = new Hashtable();
        manager.m_instanceConfiguration = new InstanceConfiguration { ApplicationType = ApplicationType.Client };
        manager.m_configuration = manager.m_instanceConfiguration.Build(false).Result;
        manager.ReconnectPeriod = manager.m_configuration.ClientConfiguration.DefaultSessionTimeout;
        return manager;
    }

    protected Session Connect(string name = "S1")
    {
        Assert.Equal(0u, manager.CreateSession(new UAServer { ServerName = Url }, name, out _, out Session session));
        return session;
    }

    protected object Read(string nodeId)
    {
        Assert.Equal(0u, manager.ReadValue("S1", nodeId, out DataValue value));
        return value.Value;
    }

    protected static ReferenceDescription Reference(string id, NodeClass nodeClass = NodeClass.Variable) =>
        new() { NodeId = new NodeId(id, 2), DisplayName = new LocalizedText(id), NodeClass = nodeClass };
}

// UAManager's constructors refuse without License.dll, which is absent here (OPCUAClientTests shows
// that in a child process, through 003's Connect). These begin behind that gate, with a UAManager
// filled the way the constructors fill it once the licence is accepted, against a stand-in server.
public class UAManagerTests : UAManagerTestBase
{
    Subscription Subscribe(Session session)
    {
        var subscription = new Subscription(session.DefaultSubscription) { DisplayName = "Tank" };
        Assert.Equal(0u, manager.CreateSubscription("S1", ref subscription));
        return subscription;
    }

    // The values (or event messages) the subscription's items are notified of from now on.
    static List<object> Received(Subscription subscription)
    {
        var received = new List<object>();
        foreach (MonitoredItem item in subscription.MonitoredItems)
            item.Notification += (_, e) => received.Add(e.NotificationValue is DataValue value ? value.Value : ((EventFieldList)e.NotificationValue).EventFields[4].Value.ToString());
        return received;
    }

    static void WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
        Assert.True(condition());
    }

    [Fact]
    public void Sessions_CreatedWithBothOverloads_AreFoundByName_AndClosed()
    {
        Session first = Connect("S1");
        Assert.Equal(0u, manager.CreateSession(new UAServer { ServerName = Url }, null, "S2", out _, out Session second));

        Assert.Same(first, manager.GetSession("S1"));
        Assert.Same(second, manager.GetSession("S2"));
        Assert.Equal(0u, manager.CloseSession("S1"));
        Assert.Null(manager.GetSession("S1"));
        Assert.False(first.Connected);
        Assert.True(second.Connected);
    }

    [Fact]
    public void Sessions_FailWithTheServersStatusCode()
    {
        var nowhere = new UAServer { ServerName = "opc.tcp://localhost:48412/Nowhere" };
        Assert.Equal(StatusCodes.BadCommunicationError, Assert.Throws<ServiceResultException>(() => manager.CreateSession(nowhere, "S1", out _, out _)).StatusCode);
        Assert.Equal(StatusCodes.BadCommunicationError, manager.CreateSession(nowhere, null, "S2", out _, out _));

        server.Users["operator"] = "secret";
        var user = new UAServer { ServerName = Url, UserIdentity = UserIdentityType.UserName, UserName = "operator", UserPassword = "guess" };
        Assert.Equal(StatusCodes.BadUserAccessDenied, Assert.Throws<ServiceResultException>(() => manager.CreateSession(user, "S3", out _, out _)).StatusCode);
        user.UserPassword = "secret";
        Assert.Equal(0u, manager.CreateSession(user, "S3", out _, out _));

        // A user certificate is loaded from its file with its password.
        string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpcUa", "UAManagerTests.pfx");
        var certificate = new UAServer { ServerName = Url, UserIdentity = UserIdentityType.Certificate, CertificationPath = pfx, CertificationPassword = "secret" };
        Assert.Equal(0u, manager.CreateSession(certificate, "S4", out _, out _));
        Assert.Equal(0u, manager.CreateSession(certificate, null, "S5", out _, out _));
        Assert.Equal(0x80000000u, manager.CloseSession("unknown"));
    }

    [Fact]
    public void KeepAlive_ReportsTheOutageAndTheReturn_AndReconnects()
    {
        Session session = Connect();
        var reported = new List<Session>();
        manager.iCloseSession = s => { lock (reported) reported.Add(s); };
        manager.ReconnectPeriod = 100;
        session.KeepAliveInterval = 50;

        server.Running = false;
        WaitUntil(() => { lock (reported) return reported.Count == 1; });
        Assert.False(session.Connected);
        server.Running = true;
        WaitUntil(() => { lock (reported) return reported.Count == 2; });

        Assert.All(reported, s => Assert.Same(session, s));
        Assert.True(session.Connected);
        Assert.Equal(12.5, Read("ns=2;s=Tank.Level"));

        // The name, taken over by a session whose server then fails, passes back to the session whose server runs.
        using StandInServer other = StandInServer.Register("opc.tcp://localhost:48413/Other");
        Assert.Equal(0u, manager.CreateSession(new UAServer { ServerName = other.EndpointUrl }, "S1", out _, out Session replacing));
        replacing.KeepAliveInterval = 50;
        other.Running = false;
        WaitUntil(() => manager.GetSession("S1") == session);
        replacing.Dispose();
    }

    [Fact]
    public void ReadValue_AndReadValues_ReturnTheServersValues()
    {
        Connect();
        Assert.Equal(12.5, Read("ns=2;s=Tank.Level"));

        List<uint> statuses = manager.ReadValues("S1", new List<string> { "ns=2;s=Tank.Count", "ns=2;s=Missing" }, out List<DataValue> values);
        Assert.Equal(new[] { StatusCodes.Good, StatusCodes.BadNodeIdUnknown }, statuses);
        Assert.Equal((short)7, values[0].Value);
    }

    [Fact]
    public void ReadValue_FailsWithTheStatusCode_OfTheNodeOrTheServer()
    {
        Connect();
        Assert.Equal(StatusCodes.BadNodeIdUnknown, manager.ReadValue("S1", "ns=2;s=Missing", out _));
        Assert.Equal(0x80000000u, manager.ReadValue("no session", "ns=2;s=Tank.Level", out _));
        server.Running = false;
        Assert.Equal(StatusCodes.BadServerNotConnected, manager.ReadValue("S1", "ns=2;s=Tank.Level", out DataValue value));
        Assert.Null(value);
    }

    [Fact]
    public void Writes_ConvertTheValueToTheNodesType()
    {
        Connect();
        Assert.Equal(0u, manager.WriteValue("S1", "ns=2;s=Tank.Count", new DataValue { Value = "42" }));
        Assert.Equal((short)42, Read("ns=2;s=Tank.Count"));
        Assert.Equal(0u, manager.WriteValueT("S1", "ns=2;s=Tank.Count", new DataValue { Value = 43 }));
        Assert.Equal((short)43, Read("ns=2;s=Tank.Count"));
        Assert.Equal(0u, manager.WriteValueW("S1", "ns=2;s=Tank.Level", new DataValue { Value = 14 }));
        Assert.Equal(14.0, Read("ns=2;s=Tank.Level"));

        List<uint> statuses = manager.WriteValues("S1", new List<string> { "ns=2;s=Tank.Count", "ns=2;s=Tank.Level" },
            new List<DataValue> { new() { Value = "5" }, new() { Value = "2.5" } });
        Assert.Equal(new uint[] { 0, 0 }, statuses);
        Assert.Equal((short)5, Read("ns=2;s=Tank.Count"));
        Assert.Equal(2.5, Read("ns=2;s=Tank.Level"));

        // A variable without a value yet takes the value in its data type.
        server.SetValue("ns=2;s=Tank.Count", null);
        Assert.Equal(0u, manager.WriteValue("S1", "ns=2;s=Tank.Count", new DataValue { Value = "6" }));
        Assert.Equal((short)6, Read("ns=2;s=Tank.Count"));
        server.SetValue("ns=2;s=Tank.Count", null);
        Assert.Equal(new uint[] { 0 }, manager.WriteValues("S1", new List<string> { "ns=2;s=Tank.Count" }, new List<DataValue> { new() { Value = "4" } }));
        Assert.Equal((short)4, Read("ns=2;s=Tank.Count"));
    }

    [Fact]
    public void Writes_ThatCannotConvertOrFindTheNode_FailAndLeaveTheValue()
    {
        Connect();
        // The conversion's failure, not the server's refusal of an empty write.
        Assert.Equal(0x80000000u, manager.WriteValue("S1", "ns=2;s=Tank.Count", new DataValue { Value = "many" }));
        Assert.Equal(0x80000000u, manager.WriteValueT("S1", "ns=2;s=Tank.Count", new DataValue { Value = "many" }));
        Assert.True(StatusCode.IsBad(manager.WriteValueW("S1", "ns=2;s=Tank.Count", new DataValue { Value = "many" })));
        Assert.Equal(StatusCodes.BadNodeIdUnknown, manager.WriteValue("S1", "ns=2;s=Missing", new DataValue { Value = "1" }));
        Assert.Equal((short)7, Read("ns=2;s=Tank.Count"));
    }

    [Fact]
    public void Subscription_DataItems_AreNotifiedOfTheWrittenValues()
    {
        Subscription subscription = Subscribe(Connect());
        Assert.Same(subscription, manager.GetSubscription("S1", "Tank"));
        Assert.Equal(0u, manager.CreateMonitoredItem(Reference("Tank.Level"), ref subscription));
        Assert.Equal(0u, manager.CreateDataMonitoredItem(Reference("Tank.Count"), ref subscription));
        Assert.Equal(new List<uint> { 0, StatusCodes.BadNodeIdUnknown }, manager.CreateMonitoredItems(new List<ReferenceDescription> { Reference("Tank.Temperature"), Reference("Missing") }, ref subscription));
        // The item the server refused is not kept.
        Assert.Equal(new[] { "Tank.Level", "Tank.Count", "Tank.Temperature" }, subscription.MonitoredItems.Select(item => item.DisplayName));
        List<object> received = Received(subscription);

        Assert.Equal(0u, manager.WriteValue("S1", "ns=2;s=Tank.Level", new DataValue { Value = "13.5" }));
        manager.WriteValue("S1", "ns=2;s=Tank.Count", new DataValue { Value = "8" });
        server.SetValue("ns=2;s=Tank.Temperature", 21.0);

        Assert.Equal(new object[] { 13.5, (short)8, 21.0 }, received);
    }

    [Fact]
    public void Subscription_EventItems_AreNotified_AndDeletedItemsNoLonger()
    {
        Subscription subscription = Subscribe(Connect());
        Assert.Equal(0u, manager.CreateEventMonitoredItem(Reference("Tank", NodeClass.Object), ref subscription));
        Assert.Equal(0u, manager.CreateMonitoredItem(Reference("Tank.Level"), ref subscription));
        List<object> received = Received(subscription);

        server.ReportEvent("ns=2;s=Tank", "High level", 700);
        Assert.Equal(0u, manager.DeleteMonitoredItems(new List<ReferenceDescription> { Reference("Tank.Level") }, ref subscription));
        server.SetValue("ns=2;s=Tank.Level", 20.0);

        Assert.Equal(new object[] { "High level" }, received);
        // Items created later do not bring the deleted one back.
        Assert.Equal(new List<uint> { 0 }, manager.CreateMonitoredItems(new List<ReferenceDescription> { Reference("Tank.Temperature") }, ref subscription));
        Assert.Equal(StatusCodes.BadNothingToDo, manager.DeleteMonitoredItems(new List<ReferenceDescription> { Reference("Tank.Level") }, ref subscription));
    }

    [Fact]
    public void PublishingMode_HoldsNotificationsUntilEnabled()
    {
        Subscription subscription = Subscribe(Connect());
        manager.CreateMonitoredItem(Reference("Tank.Level"), ref subscription);
        List<object> received = Received(subscription);

        Assert.Equal(0u, manager.SetPublishingMode(subscription, false));
        server.SetValue("ns=2;s=Tank.Level", 1.0);
        Assert.Empty(received);
        Assert.Equal(0u, manager.SetPublishingMode(subscription, true));
        Assert.Equal(new object[] { 1.0 }, received);

        Assert.Equal(0u, manager.RemoveSubscription(subscription));
        Assert.Null(manager.GetSubscription("S1", "Tank"));
        Assert.Equal(StatusCodes.BadSubscriptionIdInvalid, manager.SetPublishingMode(subscription, true));
    }
}
