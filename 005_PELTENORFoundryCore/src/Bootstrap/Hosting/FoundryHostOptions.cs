namespace PELTENOR.Foundry.Core.Bootstrap.Hosting;

/// <summary>
/// Names the places of a Foundry program: its settings and logs live under
/// <c>%CommonAppData%/{Company}/{Application}/</c>.
/// </summary>
public class FoundryHostOptions
{
    public string Company { get; set; } = "Lorvilor";

    public string Application { get; set; } = string.Empty;

    /// <summary>
    /// The Serilog settings file beside the "logs" folder; when it is missing the fallback logger
    /// is used.
    /// </summary>
    public string LoggingConfigFile { get; set; } = "serilog.json";
}
