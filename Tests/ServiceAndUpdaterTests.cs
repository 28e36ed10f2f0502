/*
 * Tests that start the service in-process and run updater.exe as a child process, then judge both
 * by their log lines, console output and the files left in the install folder. Each test builds a
 * fresh source folder and removes the config, state and copied files through Dispose, which the
 * constructor also calls first. RunService reads only the lines the service appends to the
 * runner's log during one run. Calls to Log take a character offset beforehand so that each test
 * checks only its own updater lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using DLibSvc;
using UpdaterLib;
using Xunit;

// One class, so that the tests, which share the install folder and its files, run one at a time.
public class ServiceAndUpdaterTests : IDisposable
{
    private static readonly string home = Configuration.HomeFolder;
    private static readonly string source = Path.Combine(home, "source");
    /// <summary>
    /// Reads and writes the real state file, so tests can set the last update time and read it
    /// back.
    /// </summary>
    private readonly Operations operations = new Operations();

    /// <summary>
    /// Exposes the service's start and stop hooks, so a test can drive them directly without a
    /// service host.
    /// </summary>
    private class HostedService : DLibService
    {
        public void StartAsHost() { OnStart(new string[0]); }
        public void StopAsHost() { OnStop(); }
    }

    public ServiceAndUpdaterTests()
    {
        // Clears files left by an earlier run, so each test starts with no config or state file.
        Dispose();
        // Port 0 lets the operating system pick a free port; the service logs the port it got, and
        // the connection test reads it from there.
        Environment.SetEnvironmentVariable("DLIB_SERVER_PORT", "0");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "a.txt"), "a");
        File.WriteAllText(Path.Combine(source, "b.txt"), "b");
    }

    public void Dispose()
    {
        // The config and state paths are already absolute, so Path.Combine returns them unchanged;
        // missing files are skipped, because File.Delete does not throw for them.
        foreach (string file in new[] { Configuration.UpdateConfigFilePath, Configuration.UpdaterStateFilePath, "a.txt", "b.txt", "sleep.exe" })
            File.Delete(Path.Combine(home, file));
        if (Directory.Exists(source)) Directory.Delete(source, true);
    }

    private static void WriteConfig(string interval, string updateSource)
    {
        // The interval must be an enum name such as OnceADay; an empty source gives an empty
        // UpdateSource, which no folder matches.
        File.WriteAllText(Configuration.UpdateConfigFilePath, "<AutoUpdateConfiguration><Interval>" + interval +
            "</Interval><UpdateSource>" + updateSource + "</UpdateSource></AutoUpdateConfiguration>");
    }

    /// <summary>
    /// With setAgo, stores a last update that long before now, then returns what the state file
    /// holds; with no state file, the default DateTime.MinValue comes back.
    /// </summary>
    private DateTime LastUpdate(TimeSpan? setAgo = null)
    {
        if (setAgo != null) operations.SaveUpdaterState(Configuration.UpdaterStateFilePath, new UpdaterState { LastUpdate = DateTime.UtcNow - setAgo.Value });
        return operations.LoadUpdaterStateConfiguration(Configuration.UpdaterStateFilePath, new UpdaterState()).LastUpdate;
    }

    // The log of a program; the service runs here inside the xunit console runner.
    private static string Log(string program)
    {
        string path = Path.Combine(home, program + ".log");
        if (!File.Exists(path)) return "";
        // FileShare.ReadWrite lets the file be read while the running program still has it open
        // for appending.
        using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd();
    }

    private static int Count(string text, string part)
    {
        // Escaping makes the part match literally, since paths and messages contain dots.
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    // Starts the service as its host does, stops it once its new log lines satisfy "until" or the
    // time is up, checks that the stop was quick and returns those lines.
    private static string RunService(Func<string, bool> until, int seconds)
    {
        // Offset into the log, so only the lines this run appends are checked.
        int start = Log("xunit.console").Length;
        var service = new HostedService();
        service.StartAsHost();
        var clock = Stopwatch.StartNew();
        while (!until(Log("xunit.console").Substring(start)) && clock.Elapsed.TotalSeconds < seconds) Thread.Sleep(200);
        // Restarted so that only the stop is timed.
        clock.Restart();
        service.StopAsHost();
        // The stop must return within 3 seconds even while the service is waiting.
        Assert.True(clock.Elapsed.TotalSeconds < 3);
        return Log("xunit.console").Substring(start);
    }

    // Runs updater.exe from the install folder as a user does; returns what it prints.
    private static string RunUpdater(string args, string timeZone = "UTC")
    {
        // Redirecting output requires UseShellExecute to be false.
        var info = new ProcessStartInfo(Path.Combine(home, "updater.exe"), args) { UseShellExecute = false, RedirectStandardOutput = true };
        // TZ sets the child's local time zone.
        info.EnvironmentVariables["TZ"] = timeZone;
        using (Process updater = Process.Start(info))
        {
            // Output is read to the end before waiting, so a full pipe cannot block the child.
            string output = updater.StandardOutput.ReadToEnd();
            updater.WaitForExit();
            // The updater exits with 0 even when it refuses or fails.
            Assert.Equal(0, updater.ExitCode);
            return output;
        }
    }

    private static bool Installed(string name)
    {
        return File.Exists(Path.Combine(home, name));
    }

    [Fact]
    public void ServiceWithoutUpdateConfigWarnsOnceAndChecksNoMore()
    {
        // The predicate never holds, so the service runs the full 11 seconds, and the warning must
        // still appear only once.
        string log = RunService(text => false, 11);
        Assert.Equal(1, Count(log, "--" + Configuration.UpdateConfigFilePath + "-- not found. No further checks"));
        Assert.DoesNotContain("Last update date is", log);
    }

    [Fact]
    public void ServiceStartsUpdaterWhenDailyUpdateIsDueAndPollsAgainAfterIt()
    {
        WriteConfig("OnceADay", source);
        // Two days ago with a daily interval makes an update due.
        DateTime before = LastUpdate(TimeSpan.FromDays(2));
        string log = RunService(text => Count(text, "Last update date is") >= 2, 25);
        Assert.Equal(2, Count(log, "Last update date is"));
        // Exactly one updater start between the two checks.
        Assert.Equal(1, Count(log, "Starting " + Path.Combine(home, "updater.exe")));
        Assert.True(LastUpdate() > before && Installed("a.txt"));
    }

    [Fact]
    public void ServiceStartsNothingWhenWeeklyUpdateIsNotDue()
    {
        WriteConfig("OnceAWeek", source);
        // Three days is less than the weekly interval of 7.
        LastUpdate(TimeSpan.FromDays(3));
        // A TimeSpan of 3 days and some hours prints as "3.hh:mm:ss...", so "3." marks the whole
        // days.
        string log = RunService(text => text.Contains("The time passed since the last update is: 3."), 10);
        Assert.Contains("The time passed since the last update is: 3.", log);
        Assert.DoesNotContain("Starting /", log);
    }

    [Fact]
    public void ServiceStopsWhileWaitingForTheUpdater()
    {
        // An empty source makes the updater fail after it has been started.
        WriteConfig("OnceADay", "");
        int start = Log("updater").Length;
        Assert.Contains("Starting /", RunService(text => text.Contains("Starting /"), 10));
        // The updater goes on after the stop; let it end before the next test writes its files.
        Assert.True(SpinWait.SpinUntil(() => Log("updater").Substring(start).Contains("ERROR Update source folder"), 10000));
    }

    [Fact]
    public void ServiceLogsTheExceptionThatEndsItsChecks()
    {
        // Truncated XML makes deserialization throw InvalidOperationException.
        File.WriteAllText(Configuration.UpdateConfigFilePath, "<AutoUpdateConfiguration>");
        Assert.Contains("Exception is: System.InvalidOperationException", RunService(text => text.Contains("Exception is:"), 10));
    }

    [Fact]
    public void ServiceStartsTheServerStandInAndStops()
    {
        string log = RunService(text =>
        {
            Match port = Regex.Match(text, @"listening on port (\d+)");
            // Each poll after the port appears opens one connection and closes it.
            if (port.Success) new TcpClient("127.0.0.1", int.Parse(port.Groups[1].Value)).Close();
            return text.Contains("accepted a connection from 127.0.0.1:");
        }, 5);
        Assert.Contains("Starting service.", log);
        Assert.Contains("accepted a connection from 127.0.0.1:", log);
        Assert.Contains("Stopping service.", log);
    }

    [Fact]
    public void UpdaterInstallsNowWithProgress()
    {
        WriteConfig("OnceAWeek", source);
        // Zero ago with a weekly interval is not due, so only /InstallNow installs.
        DateTime before = LastUpdate(TimeSpan.Zero);
        string output = RunUpdater("/InstallNow /DisplayProgress");
        // File order is not fixed, so names are matched loosely; counters must run 1 then 2, one
        // per line.
        Assert.Matches(@"^\S+\.txt 1 of 2\n\S+\.txt 2 of 2\n$", output);
        Assert.True(Installed("a.txt") && Installed("b.txt") && LastUpdate() > before);
    }

    [Fact]
    public void UpdaterInstallsNothingWhenNoUpdateIsDueInAnyTimeZone()
    {
        WriteConfig("OnceADay", source);
        // 20 hours gives delta.Days of 0, below the daily 1; the check uses UTC, so Honolulu's
        // time zone does not change it.
        DateTime before = LastUpdate(TimeSpan.FromHours(20));
        int start = Log("updater").Length;
        RunUpdater("/IgnoreRunningProcesses", "Pacific/Honolulu");
        Assert.False(Installed("a.txt"));
        Assert.Equal(before, LastUpdate());
        // With zero days, TimeSpan prints as "20:00:..." with no day part.
        Assert.Contains("No update is due: 20:00", Log("updater").Substring(start));
    }

    [Fact]
    public void UpdaterRejectsUnknownSwitchAloneButNotBesideAKnownOne()
    {
        WriteConfig("OnceADay", source);
        int start = Log("updater").Length;
        // The unknown switch alone prints the message yet exits 0, as RunUpdater asserts.
        Assert.StartsWith("Unexpected parameter list.", RunUpdater("/Foo"));
        Assert.Contains("ERROR Unexpected parameter list.", Log("updater").Substring(start));
        Assert.False(Installed("a.txt") || File.Exists(Configuration.UpdaterStateFilePath));
        // Lowercase installnow still counts, because switch matching ignores case.
        RunUpdater("/Foo /installnow");
        Assert.True(Installed("a.txt") && File.Exists(Configuration.UpdaterStateFilePath));
    }

    [Fact]
    public void UpdaterRefusesWhileAProcessOfTheSourceRuns()
    {
        WriteConfig("OnceADay", source);
        // Gives the source an .exe whose base name, sleep, matches the process started next.
        File.WriteAllText(Path.Combine(source, "sleep.exe"), "");
        using (Process sleep = Process.Start("sleep", "30"))
        {
            Assert.Contains("sleep is running", RunUpdater("/InstallNow"));
            sleep.Kill();
        }
        // Nothing is copied, not even sleep.exe, and no state is saved.
        Assert.False(Installed("a.txt") || Installed("sleep.exe") || File.Exists(Configuration.UpdaterStateFilePath));
    }

    [Fact]
    public void UpdaterWithoutUpdateSourceReportsAnError()
    {
        WriteConfig("OnceADay", "");
        int start = Log("updater").Length;
        // The empty source name leaves nothing between the dashes.
        Assert.StartsWith("Update source folder ---- not found.", RunUpdater("/InstallNow"));
        Assert.Contains("ERROR Update source folder", Log("updater").Substring(start));
        Assert.False(File.Exists(Configuration.UpdaterStateFilePath));
    }
}
