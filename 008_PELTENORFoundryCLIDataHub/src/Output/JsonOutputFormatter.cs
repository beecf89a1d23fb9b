/*
 * Serializes any value to indented camelCase JSON, leaving out null properties. The text plus a
 * line break goes to the console or to a given writer, and both overloads share one options
 * instance.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PELTENOR.Foundry.CLI.DataHub.Output;


public class JsonOutputFormatter
{
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public void Write<T>(T data)
    {
        var json = JsonSerializer.Serialize(data, _jsonOptions);
        Console.WriteLine(json);
    }

    public void Write<T>(T data, TextWriter writer)
    {
        var json = JsonSerializer.Serialize(data, _jsonOptions);
        writer.WriteLine(json);
    }
}
