using System.Net;
using System.Net.Sockets;
using Stubs.DataHubServer;
using Tests.Cli;
using Xunit;

namespace Tests.Transport;

/// <summary>
/// The get-* commands through QWDataHub.CLI.exe against the DataHub stand-in, over legacy TCP
/// (windows-1252) and REST, and once the stand-in has stopped.
/// </summary>
public sealed class TransportCommandTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public void Dispose() => Directory.Delete(_folder, true);

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Theory]
    [InlineData("Tcp", "TCP")]
    [InlineData("Rest", "REST")]
    public void Get_commands_return_the_stand_ins_data_and_fail_cleanly_once_it_stops(string name, string source)
    {
        var (tcpPort, restPort) = (FreePort(), FreePort());
        using var cli = new CliRunner($$$"""
            {"DataHubConnectionOptions":{"Endpoints":[
              {"Name":"Tcp","Address":"tcp://127.0.0.1:{{{tcpPort}}}","EncodingName":"windows-1252"},
              {"Name":"Rest","Address":"http://127.0.0.1:{{{restPort}}}"}]}}
            """);
        Directory.CreateDirectory(_folder);
        string[] Csv(string file, params string[] args)
        {
            var path = Path.Combine(_folder, file);
            Assert.Equal(0, cli.Run([.. args, "-d", name, "-f", "csv", "-o", path]).ExitCode);
            return File.ReadAllLines(path).Skip(1).ToArray();
        }

        using (new DataHubServer(new IPEndPoint(IPAddress.Loopback, tcpPort), restPort))
        {
            var since = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            Assert.Equal((0, true), (cli.Run("get-status", "-d", name).ExitCode, cli.StandardOutput.Contains("Running")));
            Assert.Equal((0, true), (cli.Run("get-last-info-message", "-d", name).ExitCode,
                cli.StandardOutput.Contains("DataHub stand-in started at")));
            Assert.Contains("Utilities,OPC,UTIL,PLC3,1,5000,False", Csv("groups.csv", "get-groups"));
            // The stand-in's windows-1252 "°" arrives as itself.
            Assert.Equal(["Temperature [°C]", "Pressure [bar]", "Operating mode"],
                Csv("boiler.csv", "get-tags", "-g", "boiler").Select(l => l.Split(',')[3]));
            Assert.Equal(6, Csv("tags.csv", "get-tags").Length);
            // Numeric values drift once a second; the text values have not changed since the start.
            Thread.Sleep(1000);
            Assert.Equal(["Temperature", "Pressure", "Speed", "Water"],
                Csv("updated.csv", "get-updated-tags", "-s", since).Select(l => l.Split(',')[0]));
            Assert.Equal([$"{source},STATUS,", $"{source},INFO,", $"{source},GROUPS,", $"{source},TAGS,boiler",
                    $"{source},TAGS,", $"{source},UPDATED,{since}"],
                Csv("activity.csv", "get-activity-log").Select(l => string.Join(",", l.Split(',').Skip(2).Take(3))));
        }

        var (exitCode, output) = cli.Run("get-groups", "-d", name);
        Assert.Equal(1, exitCode);
        Assert.Contains($"Cannot reach DataHub '{name}'", output);
        // The log's stack trace goes to stderr.
        Assert.DoesNotContain("\n  at ", cli.StandardOutput);
    }
}
