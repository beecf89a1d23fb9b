using System.Collections.Generic;

namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     OPC UA client calls by server name.
    /// </summary>
    public interface IOPCUAClient
    {
        bool IsConnected(string serverName);

        OPCUAResult Shutdown();

        OPCUAResult WriteValue(string serverName, string tagPath, string value);

        OPCUAResult ReadValue(string serverName, string tagPath);

        OPCUANode[] Browse(string serverName, string nodeId);

        IReadOnlyList<string> DiscoverServers();

        string[] GetConfiguredServers();

        IOPCUASession Connect(string serverAddress);
    }
}
