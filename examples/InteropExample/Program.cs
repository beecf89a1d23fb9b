using System;
using System.Linq;
using System.Threading;
using PELTENOR.DataHub.Interop.Logging;
using PELTENOR.DataHub.Interop.OPCUA;

// Does what a macro does with the COM library (004): a QWOPCUAClient lists the configured OPC UA
// servers, connects to one, browses, reads, writes, subscribes and polls the changes, then shuts
// down, and each step is logged through QWLoggingClient. --configure opens the connections dialog.
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        IQWLoggingClient log = new QWLoggingClient();
        log.InitializeLogger("InteropExample");
        IQWOPCUAClient client = new QWOPCUAClient();

        if (args.Length > 0 && args[0] == "--configure")
        {
            log.LogInfo("Opening the connections dialog");
            client.ConfigureConnections();
            return 0;
        }

        string[] servers = client.GetConfiguredServers();
        Console.WriteLine($"Configured servers: {servers.Length}");
        foreach (string configured in servers) Console.WriteLine($"  {configured}");
        string server = args.Length > 0 ? args[0] : servers.FirstOrDefault();
        if (server == null || server.StartsWith("-"))
        {
            Console.WriteLine("usage: InteropExample --configure | [SERVER_URL [NODE_ID [VALUE]]]");
            return 1;
        }

        Console.WriteLine($"Connect {server}");
        log.LogInfo("Connecting to {server}", server);
        IQWOPCUAResult connected = client.Connect(server);
        if (!connected.Success)
        {
            Console.WriteLine($"Connect failed: {connected.ErrorMessage}");
            log.LogError("Connect to {server} failed: {message}", server, connected.ErrorMessage);
            return 2;
        }
        Console.WriteLine($"IsConnected: {client.IsConnected(server)}");
        foreach (IQWOPCUANode node in client.Browse(server, null))
            Console.WriteLine($"  {node.DisplayName} ({node.Class}) {node.NodeId}");

        if (args.Length > 1)
        {
            string nodeId = args[1];
            var tags = new QWOPCUATagCollection();
            tags.Add(new QWOPCUATag { TagPath = nodeId, DisplayName = nodeId, ClientHandle = 1 });
            Print("CreateSubscription", client.CreateSubscription(server, "Example", 0, 500, tags));
            Print("ReadValue", client.ReadValue(server, nodeId));
            if (args.Length > 2) Print("WriteValue", client.WriteValue(server, nodeId, args[2]));
            for (int poll = 0; poll < 3; poll++)
            {
                Thread.Sleep(1000);
                foreach (IQWOPCUAItemChangeInfo change in client.GetListOfItemChangeInfo())
                    Console.WriteLine($"  changed {change.NodeId} (handle {change.ClientHandle}): {change.Value} quality {change.Quality} at {change.Timestamp}");
            }
        }
        Print("Shutdown", client.Shutdown());
        log.LogInfo("Done with {server}", server);
        return 0;
    }

    private static void Print(string call, IQWOPCUAResult result) =>
        Console.WriteLine($"{call}: {(result.Success ? "ok " + result.Result : "failed: " + result.ErrorMessage)}");
}
