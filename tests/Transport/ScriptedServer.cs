using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Tests.Transport;

/// <summary>
/// A server on a free loopback port that takes one connection per reply given: it reads the
/// request up to <c>endOfRequest</c>, keeps its bytes, and writes the reply a byte at a time, so
/// the client reads it in pieces.
/// </summary>
internal sealed class ScriptedServer : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public ScriptedServer(string endOfRequest, params byte[][] replies)
    {
        _listener.Start();
        Task.Run(async () =>
        {
            foreach (var reply in replies)
            {
                using var client = await _listener.AcceptTcpClientAsync();
                client.NoDelay = true;
                var stream = client.GetStream();
                var request = new List<byte>();
                while (!Encoding.ASCII.GetString(request.ToArray()).EndsWith(endOfRequest, StringComparison.Ordinal))
                {
                    var next = stream.ReadByte();
                    if (next < 0) return;
                    request.Add((byte)next);
                }

                Requests.Add(request.ToArray());
                foreach (var b in reply)
                {
                    stream.WriteByte(b);
                    Thread.Sleep(1);
                }
            }
        });
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public List<byte[]> Requests { get; } = [];

    public void Dispose() => _listener.Stop();
}
