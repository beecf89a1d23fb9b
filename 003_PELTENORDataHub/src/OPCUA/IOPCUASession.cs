using System;
using System.Collections.Generic;

namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     One open session to a server, as the session cache hands it out.
    /// </summary>
    public interface IOPCUASession
    {
        string SessionId { get; }

        bool IsConnected { get; }

        bool IsLive { get; }

        bool IsKeepAliveStopped { get; }

        void Close();

        bool TryWriteValue(string tagPath, string value);

        string ReadValue(string tagPath);

        IReadOnlyList<OPCUANode> BrowseNode(string nodeId);

        /// <summary>
        ///     The callback receives path, client handle, value, quality and timestamp of each change.
        /// </summary>
        string CreateSubscription(string subscriptionName, double deadband, int samplingInterval, IEnumerable<OPCUATag> tags, Action<string, uint, string, int, string> callback);
    }
}
