using PELTENOR.DataHub.Interop.Logging;
using Xunit;

namespace Tests.Interop;

// Macro logging (QWLoggingClient) into the DataHub OPC UA library's log.
public class QWLoggingClientTests
{
    [Fact]
    public void Messages_WithNoToThreeParameters_ReachTheLog_UnderTheLoggersName_OnceInitialized()
    {
        string mark = Guid.NewGuid().ToString("N");
        var logging = new QWLoggingClient();
        logging.LogError("before InitializeLogger " + mark, "A");

        logging.InitializeLogger("Macro." + mark);
        logging.LogInfo("none " + mark);
        logging.LogDebug("level {a} " + mark, "12");
        logging.LogWarning("one {a} " + mark, "A");
        logging.LogError("two {a} {b} " + mark, "A", "B");
        logging.LogFatal("three {a} {b} {c} " + mark, "A", "B", "C");

        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lorvilor", "QW6DataHub", "logs", $"PELTENOR.DataHub-{DateTime.Now:yyyyMMdd}.log");
        using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        Assert.Equal(new[] { $"[INF] Macro.{mark}: none {mark}", $"[DBG] Macro.{mark}: level 12 {mark}", $"[WRN] Macro.{mark}: one A {mark}", $"[ERR] Macro.{mark}: two A B {mark}", $"[FTL] Macro.{mark}: three A B C {mark}" },
            reader.ReadToEnd().Split('\n').Where(line => line.Contains(mark)).Select(line => line.Substring(24).TrimEnd()));
    }
}
