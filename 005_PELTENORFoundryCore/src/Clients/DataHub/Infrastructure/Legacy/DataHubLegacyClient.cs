using System.Globalization;
using System.Net.Sockets;
using System.Text;
using PELTENOR.Foundry.Core.Clients.DataHub.Groups.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Operations.Models;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using PELTENOR.Foundry.Core.Shared.Extensions;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure.Legacy;

/// <summary>
/// A client of the DataHub's legacy TCP protocol at a <c>tcp://host:port</c> endpoint. Each call
/// connects and sends one line, <c>COMMAND</c> or <c>COMMAND&lt;TAB&gt;argument</c>, in the
/// endpoint's encoding. The reply is CRLF lines ending with a line holding only ".": first
/// <c>OK</c> or <c>ERROR&lt;TAB&gt;message</c>, then one record a line, its fields TAB-separated.
/// </summary>
public sealed class DataHubLegacyClient : IDataHub
{
    private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";
    private const string EndOfReply = "\r\n.\r\n";

    private readonly DataHubEndpoint _endpoint;
    private readonly Encoding _encoding;

    public DataHubLegacyClient(DataHubEndpoint endpoint)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        _endpoint = endpoint;
        _encoding = Encoding.GetEncoding(endpoint.EncodingName);
    }

    public async Task<IReadOnlyList<DataHubTagDTO>> GetTagsAsync(CancellationToken ct) =>
        (await RequestAsync("TAGS", null, ct).ConfigureAwait(false)).Select(ParseTag).ToList();

    public async Task<IReadOnlyList<DataHubTagDTO>> GetTagGroupItemsAsync(string groupName, CancellationToken ct) =>
        (await RequestAsync("TAGS", groupName, ct).ConfigureAwait(false)).Select(ParseTag).ToList();

    public async Task<IReadOnlyList<DataHubTagDTO>> GetUpdatedTagsAsync(DateTime since, CancellationToken ct) =>
        (await RequestAsync("UPDATED", since.ToString(TimeFormat, CultureInfo.InvariantCulture), ct)
            .ConfigureAwait(false)).Select(ParseTag).ToList();

    public async Task<IReadOnlyList<DataHubGroupDTO>> GetGroupsAsync(CancellationToken ct) =>
        (await RequestAsync("GROUPS", null, ct).ConfigureAwait(false))
            .Select(line => Fields(line, 8, "group"))
            .Select(f => new DataHubGroupDTO(f[0], f[1], f[2], f[3], Number(f[4]), Number(f[5]), Number(f[6]),
                f[7] == "1"))
            .ToList();

    public async Task<IReadOnlyList<DataHubActivityLogDTO>> GetActivityLogAsync(CancellationToken ct) =>
        (await RequestAsync("ACTIVITY", null, ct).ConfigureAwait(false))
            .Select(line => Fields(line, 6, "activity"))
            .Select(f => new DataHubActivityLogDTO(Time(f[0]), f[1], f[2], f[3], f[4], f[5]))
            .ToList();

    public async Task<string?> GetLastInfoMessageAsync(CancellationToken ct) =>
        (await RequestAsync("INFO", null, ct).ConfigureAwait(false)).FirstOrDefault();

    public async Task<DataHubStatus> GetStatusAsync(CancellationToken ct) =>
        Enum.TryParse((await RequestAsync("STATUS", null, ct).ConfigureAwait(false)).FirstOrDefault(),
            out DataHubStatus status) ? status : DataHubStatus.Unknown;

    /// <summary>
    /// Sends one request and gives the record lines of its <c>OK</c> reply.
    /// </summary>
    private async Task<IReadOnlyList<string>> RequestAsync(string command, string? argument, CancellationToken ct)
    {
        using var client = new TcpClient();
        try
        {
            await client.ConnectAsync(_endpoint.Address.Host, _endpoint.Address.Port).ConfigureAwait(false);
        }
        catch (SocketException ex)
        {
            throw new IOException($"Cannot reach DataHub '{_endpoint.Name}' at {_endpoint.Address}: {ex.Message}", ex);
        }

        var stream = client.GetStream();
        var request = _encoding.GetBytes(argument == null ? command + "\r\n" : $"{command}\t{argument}\r\n");
        await stream.WriteAsync(request, 0, request.Length, ct).ConfigureAwait(false);

        // The decoder keeps a character whose bytes arrive in two reads.
        var decoder = _encoding.GetDecoder();
        var buffer = new byte[8192];
        var chars = new char[_encoding.GetMaxCharCount(buffer.Length)];
        var reply = new StringBuilder();
        int end, searchFrom = 0;
        while ((end = reply.IndexOf(EndOfReply, searchFrom)) < 0)
        {
            searchFrom = Math.Max(0, reply.Length - EndOfReply.Length + 1);
            var read = await stream.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false);
            if (read == 0)
            {
                throw new IOException($"DataHub '{_endpoint.Name}' closed the connection before the end of its {command} reply.");
            }

            reply.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
        }

        var lines = reply.ToString(0, end).Split(["\r\n"], StringSplitOptions.None);
        if (lines[0] != "OK")
        {
            var error = lines[0].StartsWith("ERROR\t", StringComparison.Ordinal) ? lines[0].Substring(6) : lines[0];
            throw new InvalidOperationException($"DataHub '{_endpoint.Name}' answered {command} with an error: {error}");
        }

        return lines.Skip(1).ToList();
    }

    /// <summary>
    /// Group, Alias, Address, Description, Value, Quality, LastUpdatedAt (empty if never),
    /// DataHubTagAddress.
    /// </summary>
    private DataHubTagDTO ParseTag(string line)
    {
        var f = Fields(line, 8, "tag");
        return new DataHubTagDTO(f[0], f[1], f[2], f[3], f[4],
            Enum.TryParse(f[5], out QualityLevel quality) ? quality : QualityLevel.Unknown,
            f[6].Length == 0 ? default : Time(f[6]), f[7]);
    }

    private string[] Fields(string line, int count, string what)
    {
        var fields = line.Split('\t');
        return fields.Length == count
            ? fields
            : throw new FormatException($"DataHub '{_endpoint.Name}' sent a {what} record of {fields.Length} fields instead of {count}: '{line}'");
    }

    private static int Number(string field) => int.Parse(field, CultureInfo.InvariantCulture);

    private static DateTime Time(string field) => DateTime.ParseExact(field, TimeFormat, CultureInfo.InvariantCulture);
}
