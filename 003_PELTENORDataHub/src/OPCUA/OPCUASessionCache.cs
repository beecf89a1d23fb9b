/*
 * Keeps one process-wide cache of OPC UA sessions keyed by server address, on top of a lazily
 * built UAManager that holds the underlying sessions under the same names. CreateSession reuses a
 * connected session if one exists; otherwise it probes the server over TCP, loads a stored
 * connection configuration or falls back to anonymous with no security, and asks the manager for a
 * session, retrying once. GetSessionFromCache is the shared lookup: it drops disconnected entries
 * and adopts live sessions the manager already holds. A one-minute timer closes dead sessions, and
 * disposal, also run at process exit, closes all sessions and releases the manager.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using Opc.Ua.Client;
using SolriTia.Opc.Ua.Client;
using PELTENOR.Logging;

namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    /// singleton class to handle open connections and provide connection via serveraddress
    /// </summary>
    public sealed class OPCUASessionCache : IOPCUASessionCache, IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the instance once, even when several threads
        /// read Instance at the same time.
        /// </summary>
        private static readonly Lazy<OPCUASessionCache> _instance = new Lazy<OPCUASessionCache>(() => new OPCUASessionCache());
        private static readonly QWLogger _timingLogger = new QWLogger(typeof(OPCUASessionCache), true);
        private static readonly QWLogger _logger = new QWLogger(typeof(OPCUASessionCache));

        /// <summary>
        /// Keys are compared case-sensitively, so two addresses that differ only in letter case get
        /// separate entries here.
        /// </summary>
        private readonly ConcurrentDictionary<string, IOPCUASession> _sessionCache = new ConcurrentDictionary<string, IOPCUASession>();
        /// <summary>
        /// Kept in a field so Dispose can stop the ticks before it closes the sessions.
        /// </summary>
        private readonly Timer _cleanupTimer;

        /// <summary>
        /// Stays null until SessionManager is first read; Dispose checks it for null so it never
        /// builds a manager just to release it.
        /// </summary>
        private UAManager _uaManager;
        private bool _disposed;

        /// <summary>
        /// gets the instance of the cache
        /// </summary>
        public static OPCUASessionCache Instance => _instance.Value;

        static OPCUASessionCache()
        {
            // Register a handler for the ProcessExit event
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Instance.Dispose();
        }

        /// <summary>
        /// gets the wrapped instance of UAManager
        /// </summary>
        public UAManager SessionManager
        {
            get
            {
                // The manager is created on first access and reused afterwards; the lock lets one
                // thread create it while the timer and a caller ask at once. While the config file
                // is missing, every access throws FileNotFoundException.
                lock (_managerLockObject)
                {
                    // A manager built on an earlier call is returned at once, so the config file
                    // is read only for the first manager.
                    if (_uaManager != null)
                        return _uaManager;

                    // The config path is fixed under the machine-wide application data folder, not
                    // the user profile, so every account on the machine uses the same file.
                    var configPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                        "Lorvilor", "QW6DataHub", "QW.DataHub.OPCUA.Config.xml");

                    if (!File.Exists(configPath))
                        throw new FileNotFoundException("OPCUA configuration file not found", configPath);

                    _uaManager = new UAManager(configPath);

                    return _uaManager;
                }
            }
        }

        /// <summary>
        /// Only the cleanup callback takes this lock, so overlapping timer ticks skip instead of
        /// queueing.
        /// </summary>
        private readonly object _cleanupLockObject = new object();
        /// <summary>
        /// Separate from the cleanup lock, so a cleanup tick that reads SessionManager does not
        /// block on itself.
        /// </summary>
        private readonly object _managerLockObject = new object();

        /// <summary>
        /// The first tick comes one minute after the instance is built, then one every minute.
        /// </summary>
        private OPCUASessionCache() 
        {
            //start cleanup timer
            _cleanupTimer = new Timer(CleanupCacheCallback, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        private void CleanupCacheCallback(object state)
        {
            using (new ExecutionTimer(_timingLogger))
            {
                // TryEnter does not wait: if the previous cleanup is still running, this tick does
                // nothing.
                if (Monitor.TryEnter(_cleanupLockObject))
                {
                    try
                    {
                        // The timer thread blocks until cleanup ends, so the lock is held for the
                        // whole pass; a failure inside arrives as an AggregateException and is
                        // caught below.
                        Task.Run(() => CleanupCache()).Wait();
                    }
                    catch (Exception ex)
                    {
                        // A failed cleanup is logged and the next tick tries again; an exception
                        // escaping this timer callback would end the process.
                        _logger.LogError(ex, "[{name}] Cleanup failed", nameof(CleanupCacheCallback));
                    }
                    finally
                    {
                        Monitor.Exit(_cleanupLockObject);
                    }
                }
            }
        }

        /// <summary>
        /// Goes through every name known to the cache or to the manager. Names the manager holds
        /// but the cache does not are closed in the manager. Cached sessions are closed if they are
        /// disconnected, or if they are neither live nor still sending keep-alives.
        /// </summary>
        private void CleanupCache()
        {
            using (new ExecutionTimer(_timingLogger))
            {
                // Both name lists are copied first, because TryCloseSession removes entries from
                // the cache while the loop runs.
                var cachedSessions = _sessionCache.Keys.ToList();
                var loadedSessions = SessionManager.SessionList.Keys.Cast<string>().ToList();

                // The union ignores case, so a name the cache has as "A" and the manager as "a" is
                // visited once, and it is looked up with the spelling the cache list had.
                foreach (var sessionName in cachedSessions.Union(loadedSessions, StringComparer.OrdinalIgnoreCase).ToList())
                {
                    if(!_sessionCache.TryGetValue(sessionName, out var session))
                    {
                        // The manager may drop a session between the snapshot and this point, so
                        // the name is checked again before CloseSession.
                        if (SessionManager.GetSession(sessionName) != null)
                        {
                            //close session if connection to server is no longer desired. see TryCloseSession
                            SessionManager.CloseSession(sessionName);
                        }
                    }
                    else if (!session.IsConnected || (!session.IsLive && session.IsKeepAliveStopped /* = not publishing */))
                    {
                        // Going through TryCloseSession, not the manager, also removes the entry
                        // from the cache.
                        _logger.LogDebug("[{name}] found session to cleanup. session={server}, IsConnected={isConnected}, IsLive={isLive}, IsKeepAliveStopped={isKeepAliveStopped}", nameof(CleanupCache), sessionName, session.IsConnected, session.IsLive, session.IsKeepAliveStopped);
                        TryCloseSession(sessionName);
                    }
                }
            }
        }

        /// <summary>
        /// creates connection to the opcua server
        /// </summary>
        /// <param name="serverAddress"></param>
        /// <returns>opcua session</returns>
        /// <exception cref="ServiceResultException"></exception>
        public IOPCUASession CreateSession(string serverAddress)
        {
            using (new ExecutionTimer(_timingLogger))
            {
                _logger.LogInfo("[{name}] executing. serverAddress: {serverAddress}", nameof(CreateSession), serverAddress);

                // This lookup may also adopt a live session the manager already holds, so the TCP
                // probe and the create call below run only when no connected session exists.
                var session = GetSession(serverAddress);
                if (session != null)
                {
                    _logger.LogDebug("[{name}] Session already connected for {serverAddress}", nameof(CreateSession), serverAddress);
                    return session;
                }

                // Fails fast with BadCommunicationError, so an unreachable host does not wait for
                // the manager's own connect timeout.
                EnsureConnectionToServerIsPossible(serverAddress);

                // Stored configurations are matched to the address ignoring case. With no match,
                // the fallback below connects anonymously with no security mode and no security
                // policy.
                var existingServerConfiguration = OPCUAConfigurationManager.LoadConfigurations().ConnectionConfigurations.FirstOrDefault(cfg => cfg.ServerName.Equals(serverAddress, StringComparison.InvariantCultureIgnoreCase));

                if (existingServerConfiguration == null)
                {
                    existingServerConfiguration = new OPCUAConnectionConfiguration
                    {
                        ServerName = serverAddress,
                        ConnectionType = OPCUAConnnectionTypes.Anonymous,
                        SecurityMode = OPCUASecurityModes.None,
                        SecurityPolicy = OPCUASecurityPolicies.None
                    };
                }

                var serverConfiguration = OPCUAMapper.MapToServerFromConfiguration(existingServerConfiguration);

                // The returned certificate is not used; only the status code and the session are.
                uint statusCode = SessionManager.CreateSession(serverConfiguration, serverAddress, out X509Certificate2 certificate, out Session uaSession);

                // One retry is made after closing whatever the manager holds under this name. If
                // the second attempt also returns a bad status, the check below throws with that
                // status.
                if (StatusCode.IsBad(statusCode))
                {
                    //bad session -> close
                    SessionManager.CloseSession(serverAddress);

                    //try again
                    statusCode = SessionManager.CreateSession(serverConfiguration, serverAddress, out certificate, out uaSession);
                }

                if (StatusCode.IsBad(statusCode))
                {
                    throw new ServiceResultException(statusCode);
                }

                // The wrapper is cached only if it reports itself connected; either way it is
                // returned to the caller.
                var opcuaSession = new OPCUASession(uaSession);
                SaveSession(opcuaSession, serverAddress);
                return opcuaSession;
            }
        }

        /// <summary>
        /// Returns a connected session or null. A disconnected cache entry is closed and removed,
        /// and the manager is then asked for a session under the same name. A manager session that
        /// is connected is wrapped and cached, so later lookups find it directly. A null name makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        private IOPCUASession GetSessionFromCache(string sessionName)
        {
            using (new ExecutionTimer(_timingLogger))
            {
                _logger.LogInfo("[{name}] executing. sessionName: {sessionName}", nameof(GetSessionFromCache), sessionName);

                _sessionCache.TryGetValue(sessionName, out var cachedSession);

                if (cachedSession != null)
                {
                    if (cachedSession.IsConnected)
                    {
                        return cachedSession;
                    }

                    //close with no possibility to open connection
                    cachedSession.Close();

                    // The entry is removed after Close, so the manager lookup below cannot find
                    // this same wrapper again in the cache.
                    _sessionCache.TryRemove(sessionName, out _);
                }

                //get from SessionList
                var uaSession = SessionManager.GetSession(sessionName);
                if (uaSession == null)
                {
                    return null;
                }

                // Each adoption builds a new wrapper around the manager's session object.
                var session = new OPCUASession(uaSession);

                if (!session.IsConnected)
                {
                    //close with no possibility to open connection
                    session.Close();
                    return null;
                }

                // Saving the adopted wrapper means the next lookup returns it without asking the
                // manager again.
                SaveSession(session, sessionName);
                return session;
            }
        }

        /// <summary>
        /// Checks only that a TCP connection to the URI's host and port opens within 5000 ms; it
        /// does no OPC UA handshake. The socket is disposed straight after the check.
        /// </summary>
        private void EnsureConnectionToServerIsPossible(string serverAddress)
        {
            using (new ExecutionTimer(_timingLogger))
            {
                _logger.LogInfo("[{name}] executing. serverAddress: {serverAddress}", nameof(EnsureConnectionToServerIsPossible), serverAddress);

                bool isConnected = false;
                try
                {
                    using (var tcpClient = new TcpClient())
                    {
                        // A malformed or null address throws here. A URI with a scheme that has no
                        // known default port and no explicit port gives Port -1, which the connect
                        // call rejects; the catch below turns all of these into a failed probe.
                        var serverUri = new Uri(serverAddress);
                        // Both must hold: the wait can end without a connection, so Connected is
                        // checked as well. A 5000 ms timeout leaves isConnected false.
                        isConnected = tcpClient.BeginConnect(serverUri.Host, serverUri.Port, null, null).AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(5000)) && tcpClient.Connected;
                    }
                }
                catch
                {
                    isConnected = false;
                }

                if (!isConnected)
                {
                    //https://reference.opcfoundation.org/v105/Core/Constants/Application_Architecture_Level

                    throw new ServiceResultException(
                        StatusCodes.BadCommunicationError);
                }
            }
        }


        /// <summary>
        /// gets connection to the opcua server if cached
        /// </summary>
        /// <param name="serverAddress"></param>
        /// <returns>opcua session</returns>
        /// <exception cref="ServiceResultException"></exception>
        public IOPCUASession GetSession(string serverAddress)
        {
            using (new ExecutionTimer(_timingLogger))
            {
                _logger.LogInfo("[{name}] executing. serverAddress: {serverAddress}", nameof(GetSession), serverAddress);

                // The only lookup path: the cache first, then the manager's session list.
                var session = GetSessionFromCache(serverAddress);
                if (session == null)
                {
                    _logger.LogDebug("[{name}] no session found for sessionName: {sessionName}", nameof(GetSession), serverAddress);
                    return null;
                }

                _logger.LogDebug("[{name}] found session for sessionName: {sessionName}", nameof(GetSession), serverAddress);
                return session;
            }
        }

        /// <summary>
        /// saves a session to session list
        /// </summary>
        /// <param name="session"></param>
        /// <param name="sessionName"></param>
        public void SaveSession(IOPCUASession session, string sessionName)
        {
            // A disconnected session is never stored. If a different session is already cached
            // under the name, that cached session is closed and the method returns without
            // writing. Otherwise the name is set to this session; saving the same object again
            // changes nothing.
            using (new ExecutionTimer(_timingLogger))
            {
                _logger.LogInfo("[{name}] executing. sessionName: {sessionName}", nameof(SaveSession), sessionName);

                if (!session.IsConnected)
                {
                    _logger.LogWarning("[{name}] Attempt to save Session that is not connected. sessionName: {sessionName}", nameof(SaveSession), sessionName);
                    return; 
                }

                // Sessions are compared by reference, so a second wrapper around the same
                // underlying session still counts as different.
                _sessionCache.TryGetValue(sessionName, out var cachedSession);

                // if there is already a session in the cache with the same name, close it
                if (cachedSession != null && cachedSession != session)
                {
                    cachedSession.Close();
                    return;
                }

                _sessionCache[sessionName] = session;
            }
        }

        /// <summary>
        /// closes a cached session
        /// </summary>
        /// <param name="sessionName"></param>
        public bool TryCloseSession(string sessionName)
        {
            using (new ExecutionTimer(_timingLogger))
            {
                _logger.LogInfo("[{name}] executing. sessionName: {sessionName}", nameof(TryCloseSession), sessionName);

                // The lookup can move a live manager session into the cache first, so that session
                // is closed and removed too. Returns true only if a cache entry was removed; an
                // unknown name returns false.
                var session = GetSessionFromCache(sessionName);
                session?.Close();

                return _sessionCache.TryRemove(sessionName, out _);
            }
        }

        /// <summary>
        /// closes all cached sessions
        /// </summary>
        public bool TryCloseAllSessions()
        {
            using (new ExecutionTimer(_timingLogger))
            {
                var success = true;

                // The names come from the manager's list, not from the cache, so sessions the
                // manager holds but the cache never stored are closed as well. Each lookup may
                // cache a session just before it is closed.
                var sessionNames = SessionManager.SessionList.Keys.Cast<string>().ToList();

                foreach (var sessionName in sessionNames)
                {
                    var session = GetSessionFromCache(sessionName);
                    session?.Close();
                }

                // Clearing afterwards also drops cached entries whose names the manager no longer
                // lists, without closing them.
                _sessionCache.Clear();

                return success;
            }
        }

        /// <summary>
        /// disposes all sessions cleanly
        /// </summary>
        /// <param name="disposing"></param>
        public void Dispose(bool disposing)
        {
            // The flag makes a second call a no-op, whether it comes from a caller or from the
            // process-exit handler.
            if (!_disposed)
            {
                // No cleanup tick runs after this, so none touches the released manager.
                _cleanupTimer.Dispose();

                // Without a manager there is nothing to close. Building one here would run its
                // licence check (which may end the process) at exit.
                if (disposing && _uaManager != null)
                {
                    // Sessions are closed while the manager is still held, because the close path
                    // looks sessions up through it.
                    TryCloseAllSessions();
                    SessionManager.ReleaseManager();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// dispose client connections
        /// </summary>
        public void Dispose()
        {
            // disposing is true here, so sessions are closed and the manager released if one was
            // built.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
