using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace PELTENOR.Foundry.Desktop.DataHub;

/// <summary>
/// Reads the local DataHub's own settings, <c>{CommonAppData}/Lorvilor/QW6DataHub/QW6DataHub.config.json</c>,
/// which say whether and where it serves the legacy TCP protocol.
/// </summary>
public static class QWDataHubConfigLoader
{
    internal static string ConfigFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Lorvilor",
        "QW6DataHub",
        "QW6DataHub.config.json");

    /// <summary>
    /// False when no local DataHub is installed or its settings cannot be read.
    /// </summary>
    public static bool TryLoad([NotNullWhen(true)] out QWDataHubConfig? config)
    {
        config = null;
        try
        {
            if (File.Exists(ConfigFilePath))
            {
                config = JsonSerializer.Deserialize<QWDataHubConfig>(File.ReadAllText(ConfigFilePath));
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            config = null;
        }

        return config != null;
    }
}

/// <summary>
/// The local DataHub's TCP server settings.
/// </summary>
public sealed class QWDataHubConfig
{
    public bool TCPServer { get; set; }

    public string? IPaddress { get; set; }

    public int PortNo { get; set; }
}
