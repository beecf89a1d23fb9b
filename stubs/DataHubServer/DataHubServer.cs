// Stand-in for the DataHub service (QW6DataHub); not the real service. It serves the groups and
// tags of DataHubServer.data.json (beside it) to the DataHub clients of the Foundry core:
// - legacy TCP on the address and port of the local DataHub settings file: one request line
//   "COMMAND" or "COMMAND<TAB>argument" + CRLF in windows-1252, answered with CRLF lines, first
//   "OK" or "ERROR<TAB>message", then TAB-separated records, ended by a line holding only ".".
//   Commands: STATUS, INFO, GROUPS, TAGS[<TAB>group], UPDATED<TAB>yyyy-MM-ddTHH:mm:ss, ACTIVITY.
// - REST on 127.0.0.1 at the port given: GET /api/status, /api/info, /api/groups,
//   /api/tags[?group=G], /api/tags/updated?since=yyyy-MM-ddTHH:mm:ss, /api/activity, answered
//   with camelCase JSON; an unknown group or path is 404, a bad time 400, with the error text.
// Numeric tag values drift once a second. Each request goes into the activity log (time, client
// IP, TCP/REST, command, parameter, result); a failed one also becomes the last info message.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace Stubs.DataHubServer
{
    public sealed class DataHubServer : IDisposable
    {
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";

        public static readonly string DefaultSettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Lorvilor", "QW6DataHub", "QW6DataHub.config.json");

        private static readonly Encoding TcpEncoding = Encoding.GetEncoding("windows-1252");

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() },
        };

        private static readonly Dictionary<string, string> RestCommands = new Dictionary<string, string>
        {
            ["/api/status"] = "STATUS",
            ["/api/info"] = "INFO",
            ["/api/groups"] = "GROUPS",
            ["/api/tags"] = "TAGS",
            ["/api/tags/updated"] = "UPDATED",
            ["/api/activity"] = "ACTIVITY",
        };

        public sealed record Settings(bool TCPServer, string IPaddress, int PortNo);

        private sealed record Data(List<Group> Groups, List<Tag> Tags);

        private sealed record Group(string GroupName, string GroupType, string TopicName, string Server, int DeadBand,
            int UpdateRate, bool Enabled)
        {
            public int Count { get; init; }
        }

        private sealed record Tag(string GroupName, string Alias, string Address, string Description, string Value,
            string Quality, DateTime LastUpdatedAt)
        {
            public string DataHubTagAddress => GroupName + "." + Alias;
        }

        private sealed record Activity(DateTime TimeStamp, string IPAddress, string Source, string Command,
            string Parameter, string Result);

        private readonly List<Group> _groups;
        private readonly List<Tag> _tags;
        private readonly List<Activity> _activity = new List<Activity>();
        private readonly Random _random = new Random();
        private readonly Timer _drift;
        private readonly TcpListener _tcp;
        private readonly HttpListener _rest = new HttpListener();
        private volatile string _lastInfoMessage;

        /// <summary>
        /// Starts serving legacy TCP on <paramref name="tcpEndPoint"/> (none when null) and REST on
        /// 127.0.0.1:<paramref name="restPort"/>.
        /// </summary>
        public DataHubServer(IPEndPoint tcpEndPoint, int restPort)
        {
            var data = JsonSerializer.Deserialize<Data>(
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataHubServer.data.json")), JsonOptions);
            var started = Now();
            _tags = data.Tags.Select(t => t with { LastUpdatedAt = started }).ToList();
            _groups = data.Groups.Select(g => g with { Count = _tags.Count(t => t.GroupName == g.GroupName) }).ToList();
            _lastInfoMessage = $"DataHub stand-in started at {started.ToString(TimeFormat, CultureInfo.InvariantCulture)} " +
                $"with {_groups.Count} groups and {_tags.Count} tags.";
            _drift = new Timer(Drift, null, 1000, 1000);

            if (tcpEndPoint != null)
            {
                _tcp = new TcpListener(tcpEndPoint);
                _tcp.Start();
                new Thread(AcceptTcp) { IsBackground = true }.Start();
            }

            _rest.Prefixes.Add($"http://127.0.0.1:{restPort}/");
            _rest.Start();
            new Thread(AcceptRest) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Arguments: the REST port, then optionally the settings file to use instead of the local
        /// DataHub's.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var restPort))
            {
                Console.Error.WriteLine("Usage: DataHubServer.exe REST_PORT [SETTINGS_FILE]");
                return 2;
            }

            var settingsFile = args.Length > 1 ? args[1] : DefaultSettingsFile;
            if (!File.Exists(settingsFile))
            {
                Console.Error.WriteLine($"No DataHub settings file {settingsFile}; it holds " +
                    "{\"TCPServer\":true,\"IPaddress\":\"127.0.0.1\",\"PortNo\":6000}.");
                return 1;
            }

            var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsFile), JsonOptions);
            var tcpEndPoint = settings.TCPServer ? new IPEndPoint(IPAddress.Parse(settings.IPaddress), settings.PortNo) : null;
            using (new DataHubServer(tcpEndPoint, restPort))
            {
                Console.WriteLine($"DataHub stand-in: legacy TCP on {(object)tcpEndPoint ?? "(off)"}, " +
                    $"REST on http://127.0.0.1:{restPort}/. Press Ctrl+C to stop.");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }

        public void Dispose()
        {
            _drift.Dispose();
            _tcp?.Stop();
            _rest.Close();
        }

        private static DateTime Now()
        {
            var now = DateTime.Now;
            return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        private void Drift(object state)
        {
            // Full precision: a tag that drifts later in the second a client last asked about
            // (UPDATED takes whole seconds) is still updated after that time.
            var now = DateTime.Now;
            lock (_tags)
            {
                for (var i = 0; i < _tags.Count; i++)
                {
                    if (double.TryParse(_tags[i].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    {
                        value = Math.Round(value + _random.NextDouble() - 0.5, 2);
                        _tags[i] = _tags[i] with { Value = value.ToString(CultureInfo.InvariantCulture), LastUpdatedAt = now };
                    }
                }
            }
        }

        /// <summary>
        /// Answers one request and records it in the activity log. An unknown command or group
        /// throws KeyNotFoundException, a bad time FormatException.
        /// </summary>
        private IList Serve(string source, string clientIp, string command, string parameter)
        {
            var result = "OK";
            try
            {
                var records = Execute(command, parameter);
                result = $"OK ({records.Count})";
                return records;
            }
            catch (Exception ex) when (ex is KeyNotFoundException || ex is FormatException)
            {
                result = "ERROR: " + ex.Message;
                _lastInfoMessage = $"{source} request {command} {parameter} from {clientIp} failed: {ex.Message}";
                throw;
            }
            finally
            {
                lock (_activity)
                {
                    _activity.Add(new Activity(DateTime.Now, clientIp, source, command, parameter, result));
                }
            }
        }

        private IList Execute(string command, string parameter)
        {
            switch (command.ToUpperInvariant())
            {
                case "STATUS":
                    return new[] { "Running" };
                case "INFO":
                    return new[] { _lastInfoMessage };
                case "GROUPS":
                    return _groups;
                case "TAGS":
                    if (parameter.Length > 0 && !_groups.Any(g => Same(g.GroupName, parameter)))
                    {
                        throw new KeyNotFoundException($"Unknown group '{parameter}'.");
                    }

                    return ReadTags(t => parameter.Length == 0 || Same(t.GroupName, parameter));
                case "UPDATED":
                    if (!DateTime.TryParseExact(parameter, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var since))
                    {
                        throw new FormatException($"Invalid time '{parameter}', expected {TimeFormat}.");
                    }

                    return ReadTags(t => t.LastUpdatedAt > since);
                case "ACTIVITY":
                    lock (_activity)
                    {
                        return _activity.ToList();
                    }
                default:
                    throw new KeyNotFoundException($"Unknown command '{command}'.");
            }
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private List<Tag> ReadTags(Func<Tag, bool> filter)
        {
            lock (_tags)
            {
                return _tags.Where(filter).ToList();
            }
        }

        private void AcceptTcp()
        {
            try
            {
                while (true)
                {
                    var client = _tcp.AcceptTcpClient();
                    new Thread(() => ServeTcp(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
        }

        /// <summary>
        /// Answers each request line of one connection until the client closes it.
        /// </summary>
        private void ServeTcp(TcpClient client)
        {
            var clientIp = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            try
            {
                using (client)
                using (var reader = new StreamReader(client.GetStream(), TcpEncoding))
                using (var writer = new StreamWriter(client.GetStream(), TcpEncoding) { NewLine = "\r\n" })
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var request = line.Split(new[] { '\t' }, 2);
                        try
                        {
                            var records = Serve("TCP", clientIp, request[0], request.Length > 1 ? request[1] : "");
                            writer.WriteLine("OK");
                            foreach (var record in records)
                            {
                                writer.WriteLine(ToRecord(record));
                            }
                        }
                        catch (Exception ex) when (ex is KeyNotFoundException || ex is FormatException)
                        {
                            writer.WriteLine("ERROR\t" + ex.Message);
                        }

                        writer.WriteLine(".");
                        writer.Flush();
                    }
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
        }

        private static string ToRecord(object record)
        {
            switch (record)
            {
                case Tag t:
                    return string.Join("\t", t.GroupName, t.Alias, t.Address, t.Description, t.Value, t.Quality,
                        t.LastUpdatedAt == default ? "" : t.LastUpdatedAt.ToString(TimeFormat, CultureInfo.InvariantCulture),
                        t.DataHubTagAddress);
                case Group g:
                    return string.Join("\t", g.GroupName, g.GroupType, g.TopicName, g.Server, g.Count, g.DeadBand,
                        g.UpdateRate, g.Enabled ? "1" : "0");
                case Activity a:
                    return string.Join("\t", a.TimeStamp.ToString(TimeFormat, CultureInfo.InvariantCulture), a.IPAddress,
                        a.Source, a.Command, a.Parameter, a.Result);
                default:
                    return record.ToString();
            }
        }

        private void AcceptRest()
        {
            try
            {
                while (true)
                {
                    var context = _rest.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => ServeRest(context));
                }
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // Stopped.
            }
        }

        private void ServeRest(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var command = RestCommands.TryGetValue(path, out var known) ? known : "GET " + path;
            var parameter = request.QueryString["group"] ?? request.QueryString["since"] ?? "";
            var response = context.Response;
            string body;
            try
            {
                var records = Serve("REST", request.RemoteEndPoint.Address.ToString(), command, parameter);
                body = JsonSerializer.Serialize(
                    command == "STATUS" ? new { status = records[0] } :
                    command == "INFO" ? new { message = records[0] } : (object)records, JsonOptions);
                response.ContentType = "application/json; charset=utf-8";
            }
            catch (Exception ex) when (ex is KeyNotFoundException || ex is FormatException)
            {
                response.StatusCode = ex is KeyNotFoundException ? 404 : 400;
                response.ContentType = "text/plain; charset=utf-8";
                body = ex.Message;
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
