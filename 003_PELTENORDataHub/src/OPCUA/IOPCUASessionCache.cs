using SolriTia.Opc.Ua.Client;

namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     Open sessions, kept by server address.
    /// </summary>
    public interface IOPCUASessionCache
    {
        UAManager SessionManager { get; }

        IOPCUASession CreateSession(string serverAddress);

        IOPCUASession GetSession(string serverAddress);

        void SaveSession(IOPCUASession session, string sessionName);

        bool TryCloseSession(string sessionName);

        bool TryCloseAllSessions();
    }
}
