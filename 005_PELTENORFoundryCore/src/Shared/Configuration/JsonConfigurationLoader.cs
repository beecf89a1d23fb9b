using System.Text;
using Microsoft.Extensions.Configuration;

namespace PELTENOR.Foundry.Core.Shared.Configuration;

/// <summary>
/// Helper for loading JSON configuration from a file path with string replacements.
/// Useful when the content needs path substitutions (like %LogFolder%).
/// </summary>
public static class JsonConfigurationLoader
{
    /// <summary>
    /// Loads a JSON configuration file, applies a dictionary of string replacements to the raw JSON text, and builds an IConfigurationRoot from the resulting stream.
    /// </summary>
    /// <param name="filePath">Full path to the JSON configuration file to load.</param>
    /// <param name="replacements">Read-only dictionary of placeholder keys mapped to replacement values applied to the JSON text before parsing (for example "%LogFolder%" -> actual log directory).</param>
    /// <returns>An IConfigurationRoot built from the processed JSON within the specified file.</returns>
    /// <exception cref="FileNotFoundException">Thrown if the file does not exist.</exception>
    public static IConfigurationRoot LoadWithReplacements(string filePath,
        IReadOnlyDictionary<string, string> replacements)
    {
        // Checking that the file exists up front turns a missing file into a FileNotFoundException
        // that names the path.
        if (!File.Exists(filePath))
            throw new FileNotFoundException("Configuration file not found.", filePath);

        var json = File.ReadAllText(filePath);
        // Replacements run one after another on the raw text, in dictionary order, and each one
        // replaces every occurrence of its key. A value containing a later key would be replaced
        // again.
        foreach (var kvp in replacements)
            json = json.Replace(kvp.Key, kvp.Value);

        // Build reads the stream right away, so the stream can be disposed when the method
        // returns.
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
        return new ConfigurationBuilder()
            .AddJsonStream(stream)
            .Build();
    }
}
