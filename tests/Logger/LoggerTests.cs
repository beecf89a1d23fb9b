using System.Diagnostics;
using System.Reflection;
using QuareLia.Core.Scheduler;
using SolriTia.Logger.SDK;
using Xunit;

namespace Tests.Logger;

// IOLog's licence is not available: each test begins behind the gate by setting IOLog's
// initialized flag, as an accepted licence would.
public class LoggerTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));
    readonly string name = "log-" + Guid.NewGuid().ToString("N");
    readonly Notifications user = new();

    class Notifications : ILogUser
    {
        public readonly List<string> Messages = new();
        public void OnReciveLogNotification(string Message) { lock (Messages) Messages.Add(Message); }
        public string All() { lock (Messages) return string.Join("\n", Messages); }
    }

    class Timer : ITimerElement, IWaitUntilTimerElement
    {
        readonly Action<Timer> onNotify;
        public int Count;
        public Timer(string name, Action<Timer> onNotify) { Name = name; this.onNotify = onNotify; }
        public string Name { get; }
        public void Notify(object objValue) { Count++; onNotify(this); }
    }

    static void Licensed(bool value) =>
        typeof(IOLog).GetField("bIsInitialized", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);

    FileLogConfiguration Config() => new() { FolderPath = folder, FileName = "app", AutoSaveTimeOut = 0 };

    // Built while the licence is not yet accepted, as the first log of a program is, so it becomes
    // the main log of the static trace calls; then the licence counts as accepted.
    IOLog InternalLog(FileLogConfiguration config, WindowsLogConfiguration? events = null, string? logName = null)
    {
        Licensed(false);
        var log = new IOLog("no licence", user, config, events, true, logName ?? name);
        Licensed(true);
        return log;
    }

    static string WaitForText(string path, string expected)
    {
        var text = "";
        for (var i = 0; i < 100 && !text.Contains(expected); i++, Thread.Sleep(50))
        {
            if (!File.Exists(path)) continue;
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            text = reader.ReadToEnd();
        }
        Assert.Contains(expected, text);
        return text;
    }

    public void Dispose()
    {
        Licensed(false);
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }

    [Fact]
    public void FileLog_WritesTracesInTheConfiguredFormatFolderAndExtension()
    {
        var config = Config();
        config.FolderPath = Path.Combine(folder, "sub");
        config.FileExtension = "txt";
        config.MessageFormat = "{MESSAGE_TYPE}|{MESSAGE_SOURCE}|{MESSAGE_CORE}|{TIME_STAMP}";
        config.HeaderFile = "== DataHub ==\nsecond line";
        var log = InternalLog(config);

        IOLog.TraceLog("Main.cs", "too detailed", MessageType.Debug);
        IOLog.TraceLog("Main.cs", "Started", MessageType.Warning, new DateTime(2024, 1, 2, 3, 4, 5));
        log.Release();

        var text = WaitForText(Path.Combine(folder, "sub", "app.txt"), "Warning|Main.cs|Started|2024-01-02 03:04:05");
        var lines = text.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        // The header frames each of its lines once, then the level.
        Assert.Equal(new string('=', 64), lines[0]);
        Assert.Equal("==" + new string(' ', 26) + "DataHub " + new string(' ', 26) + "==", lines[1]);
        Assert.Contains(lines, l => l.Contains(" second line ") && l.StartsWith("=="));
        Assert.Contains(lines, l => l.Contains("Trace level : [ Inform ]"));
        Assert.DoesNotContain("too detailed", text);
    }

    [Fact]
    public void FileLog_RollsFilesAtTheSizeLimitThroughTheMaximumNumberOfFiles()
    {
        var config = Config();
        config.FileMaxSize = 1;
        config.MaximumFiles = 3;
        config.AutoAppend = false;
        var log = InternalLog(config);

        for (var i = 0; i < 80; i++)
            IOLog.TraceLog("Roll.cs", "line " + i.ToString("D3") + new string('x', 40), MessageType.Inform, name);
        log.Release();
        WaitForText(Path.Combine(folder, "app.log"), "line 079");

        var files = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        Assert.Equal(new[] { "app.log", "app[1].log", "app[2].log" }, files);
        // A rolled file holds at least the limit and at most one line more.
        foreach (var rolled in new[] { "app[1].log", "app[2].log" })
            Assert.InRange(new FileInfo(Path.Combine(folder, rolled)).Length, 1024, 1024 + 120);
    }

    [Fact]
    public void FileLog_AppendsToAnExistingFileWhenAutoAppendIsSet()
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "app.log"), "earlier run\n");
        var log = InternalLog(Config());

        IOLog.TraceLog("Main.cs", "later run", MessageType.Error);
        log.Release();

        var text = WaitForText(Path.Combine(folder, "app.log"), "later run");
        Assert.StartsWith("earlier run", text);

        // Every numbered file up to MaximumFiles is present: the file under its size limit is
        // still appended to.
        var config = Config();
        config.FolderPath = Path.Combine(folder, "rolled");
        config.FileMaxSize = 1;
        config.MaximumFiles = 3;
        Directory.CreateDirectory(config.FolderPath);
        File.WriteAllText(Path.Combine(config.FolderPath, "app.log"), "earlier run\n");
        foreach (var rolled in new[] { "app[1].log", "app[2].log" })
            File.WriteAllText(Path.Combine(config.FolderPath, rolled), new string('x', 2048));
        log = InternalLog(config, null, name + "-rolled");

        IOLog.TraceLog("Main.cs", "later run", MessageType.Error);
        log.Release();

        text = WaitForText(Path.Combine(config.FolderPath, "app.log"), "later run");
        Assert.StartsWith("earlier run", text);
    }

    [Fact]
    public void EventLog_WritesEntriesThroughTheEventLogAtItsLevel()
    {
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "events"));
        var events = new WindowsLogConfiguration { LogName = "DataHubTest", Level = MessageType.Warning };
        var log = InternalLog(Config(), events);

        IOLog.TraceEvent("Pump.cs", "pressure high", MessageType.Error, 7, name);
        IOLog.TraceEvent("Pump.cs", "pressure normal", MessageType.Inform, 8, name);

        var entries = new EventLog("DataHubTest").Entries.Cast<EventLogEntry>().ToList();
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
        var entry = Assert.Single(entries);
        Assert.Equal(EventLogEntryType.Error, entry.EntryType);
        Assert.Equal(7, entry.InstanceId);
        Assert.Equal(name, entry.Source);
        Assert.EndsWith("Pump.cs :: pressure high", entry.Message);
        log.Release();
    }

    [Fact]
    public void LogService_ReceivesThePacketsAndItsAnswersReachTheUser()
    {
        var service = new Stubs.LogService.LogService(0);
        service.Start();
        try
        {
            Licensed(true);
            var log = new IOLog("no licence", user, Config(), null, service.Port, name);

            IOLog.TraceLog("Main.cs", "over the wire", MessageType.Inform, name);
            log.Release();

            for (var i = 0; i < 100 && !user.All().Contains("Received Release"); i++) Thread.Sleep(50);
            var answers = user.All();
            Assert.Contains("Received ProgramIdentification from " + Process.GetCurrentProcess().ProcessName, answers);
            Assert.Contains("Received Configuration", answers);
            Assert.Contains("Received TraceLog", answers);
            Assert.Contains("Received Release", answers);
            Assert.False(File.Exists(Path.Combine(folder, "app.log")));
        }
        finally { service.Stop(); }
    }

    [Fact]
    public void LogService_Unreachable_FallsBackToTheFileLog()
    {
        var unused = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        unused.Start();
        var port = ((System.Net.IPEndPoint)unused.LocalEndpoint).Port;
        unused.Stop();
        Licensed(true);
        var log = new IOLog("no licence", user, Config(), null, port, name);

        IOLog.TraceLog("Main.cs", "kept locally", MessageType.Inform, name);
        log.Release();

        WaitForText(Path.Combine(folder, "app.log"), "kept locally");
        Assert.Contains("Connect Failed!", user.All());
    }

    [Fact]
    public void SystemInformation_IsTracedWhateverTheLevel()
    {
        var config = Config();
        config.Level = MessageType.Error;
        var log = InternalLog(config);

        IOLog.TraceSystemInformations(name);
        log.Release();

        var text = WaitForText(Path.Combine(folder, "app.log"), "[Control] TraceSystemInformations :: Application: ");
        Assert.Contains("Machine: " + Environment.MachineName, text);
        Assert.Contains("Network adapters: ", text);
    }

    [Fact]
    public void ConfigurationAndLevelChangesByName_TakeEffectOnTheNextLines()
    {
        var events = new WindowsLogConfiguration { LogName = "DataHubTest" };
        var log = InternalLog(Config(), events);

        IOLog.TraceLog("A", "debug before", MessageType.Debug, name);
        Assert.True(IOLog.ChangeLogLevel(name, MessageType.Debug));
        Assert.True(IOLog.ChangeLogConfiguration(name, FileConfigurationProperty.MessageFormat, "{MESSAGE_CORE}!"));
        IOLog.TraceLog("A", "debug after", MessageType.Debug, name);
        Assert.False(IOLog.ChangeLogConfiguration(name, FileConfigurationProperty.MaximumFiles, "many"));
        Assert.False(IOLog.ChangeLogLevel("no such log", MessageType.Debug));
        Assert.True(IOLog.ChangeEventLevel(name, MessageType.Error));
        log.Release();

        var text = WaitForText(Path.Combine(folder, "app.log"), "debug after!");
        Assert.DoesNotContain("debug before", text);
        Assert.Equal(MessageType.Error, log.WindowsConfiguration.Level);
        Assert.Equal(0, log.FileConfiguration.MaximumFiles);
        Assert.Contains("Unable to change the file log configuration", user.All());
    }

    [Fact]
    public void WithoutLicence_StaticTracesAreDroppedSilently()
    {
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "events"));
        Licensed(false);
        var log = new IOLog("no licence", user, Config(), new WindowsLogConfiguration { LogName = "DataHubTest" }, true, name);

        IOLog.TraceLog("Main.cs", "not licensed", MessageType.Error);
        IOLog.TraceLog("Main.cs", "not licensed", MessageType.Error, name);
        IOLog.TraceLog(name, "Main.cs", "not licensed", MessageType.Error, 1, "2024-01-02 03:04:05");
        IOLog.TraceEvent(name, "Main.cs", "not licensed", MessageType.Error, 1, "2024-01-02 03:04:05");
        IOLog.TraceSystemInformations(name);
        Assert.False(IOLog.ChangeLogLevel(name, MessageType.Debug));
        var entries = new EventLog("DataHubTest").Entries.Cast<EventLogEntry>().ToList();
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
        log.Release();

        var text = WaitForText(Path.Combine(folder, "app.log"), "Trace level");
        Assert.DoesNotContain("not licensed", text);
        Assert.DoesNotContain("TraceSystemInformations", text);
        Assert.Empty(entries);
        Assert.Empty(user.Messages);
    }

    [Fact]
    public void TimersScheduler_CallbacksScheduleUpdateAndRemoveTimersDuringAPass()
    {
        var scheduler = new TimersScheduler("licence");
        // A Once timer schedules its key once more, a repetitive one removes itself, another
        // slows itself down; an until-timer due now removes one due later.
        var again = new Timer("again", t => { if (t.Count == 1) scheduler.ScheduleTimerElement(t, 0, GeneralEnums.TimerType.Once, false, null, out _); });
        var removed = new Timer("removed", t => scheduler.RemoveTimerElement((ITimerElement)t, out _));
        var slowed = new Timer("slowed", t => scheduler.UpdateTimerElement(t, 3600, false, out _));
        var later = new Timer("later", t => { });
        var first = new Timer("first", t => scheduler.RemoveTimerElement((IWaitUntilTimerElement)later, out _));
        scheduler.ScheduleTimerElement(again, 0, GeneralEnums.TimerType.Once, false, null, out _);
        scheduler.ScheduleTimerElement(removed, 0, GeneralEnums.TimerType.Repetitive, false, null, out _);
        scheduler.ScheduleTimerElement(slowed, 0, GeneralEnums.TimerType.Repetitive, false, null, out _);
        scheduler.ScheduleTimerElement(first, DateTime.Now, false, null, out _);
        scheduler.ScheduleTimerElement(later, DateTime.Now.AddSeconds(1), false, null, out _);

        scheduler.Initialize(out _);
        Thread.Sleep(2000);
        scheduler.Release(out _);

        Assert.Equal(new[] { 2, 1, 1, 1, 0 }, new[] { again, removed, slowed, first, later }.Select(t => t.Count));
    }
}
