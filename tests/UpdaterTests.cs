/*
 * Tests the Updater in two ways: as a separate Updater.exe process run under Mono, and through
 * HttpManager's manifest helpers. Each test instance works in its own temporary root, which holds
 * a game folder where the process runs and an updates folder. The updates folder is reached either
 * as a file URL or through a local HTTP listener. The process tests check console output,
 * UpdateLog.txt and the resulting files, and they detect the game restart by polling for
 * game-started.log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Updater;
using Xunit;

public class UpdaterTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own Guid-named root.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    string Game => Path.Combine(root, "game");
    string Updates => Path.Combine(root, "updates");
    string UpdatesUrl => new Uri(Updates + "/").AbsoluteUri;

    // Runs the built Updater.exe under Mono from the game folder, as a user would.
    string Run( params string[] args )
    {
        Directory.CreateDirectory(Game);
        var exe = Path.Combine(Bin, "Updater.exe");
        var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
        {
            WorkingDirectory = Game, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        // MONO_IOMAP=all makes Mono accept backslashes and mismatched case in paths, so entries
        // such as Data\new.txt map onto real files.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using( var process = Process.Start(info) )
        {
            // With stdin closed, any input read by the Updater gets end of stream instead of
            // waiting.
            process.StandardInput.Close();
            // Reading all output before WaitForExit avoids a deadlock if the output pipe fills.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    static void Write( string folder, string path, string text )
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, path)));
        File.WriteAllText(Path.Combine(folder, path), text);
    }

    string Read( string path ) => File.ReadAllText(Path.Combine(Game, path));

    bool Exists( string path ) => File.Exists(Path.Combine(Game, path)) || Directory.Exists(Path.Combine(Game, path));

    [Fact]
    public void DirectStartSaysItIsNotMeantToBeRun()
    {
        var output = Run(UpdatesUrl);

        Assert.Contains("This is not intended to be run directly.", output);
        Assert.Contains("This is not intended to be run directly.", Read("UpdateLog.txt"));
        Assert.False(Exists("UpdateManifest.txt"));
    }

    [Theory]
    [InlineData("web")]
    [InlineData("file")]
    public void UpdateDownloadsNewAndChangedFilesRemovesOldOnesAndRestartsTheGame( string source )
    {
        // Against the local manifest, same.txt keeps version 1, changed.txt goes from 1 to 2 and
        // Data\new.txt is new. The test therefore expects same.txt to keep its "local" text.
        var manifest = "same.txt|1\nchanged.txt|2\nData\\new.txt|1\n";
        Write(Updates, "UpdateManifest.txt", manifest);
        Write(Updates, "same.txt", "remote");
        Write(Updates, "changed.txt", "v2");
        Write(Updates, "Data/new.txt", "new");
        Write(Game, "UpdateManifest.txt", "same.txt|1\nchanged.txt|1\n");
        Write(Game, "same.txt", "local");
        Write(Game, "changed.txt", "v1");
        Write(Game, "old.txt", "old");
        Write(Game, "OldFolder/old.txt", "old");
        Write(root, "Sibling/kept.txt", "kept");
        // The ..\Sibling entry points outside the game folder, so the test expects it to be logged
        // as not removable and left in place.
        Write(Game, "UpdateRemoveList.txt", "old.txt\nOldFolder\n..\\Sibling\n");
        File.Copy(Path.Combine(Bin, "game.sh"), Path.Combine(Game, "game.sh"));

        if( source == "file" )
            Run(UpdatesUrl, "./game.sh");
        else
            using( Serve(out var url) )
                Run(url, "./game.sh");

        Assert.Equal("new", Read("Data/new.txt"));
        Assert.Equal("v2", Read("changed.txt"));
        Assert.Equal("local", Read("same.txt"));
        Assert.Equal(manifest, Read("UpdateManifest.txt"));
        Assert.False(Exists("old.txt") || Exists("OldFolder") || Exists("UpdateRemoveList.txt"));
        Assert.True(File.Exists(Path.Combine(root, "Sibling/kept.txt")));
        Assert.Contains("Unable to remove ..\\Sibling", Read("UpdateLog.txt"));
        Assert.EndsWith("Update finished", Read("UpdateLog.txt").Trim());
        // Polls up to 100 times at 100 ms, about ten seconds, because the game is started after
        // the Updater has finished.
        for( int i = 0; i < 100 && !Exists("game-started.log"); i++ )
            Thread.Sleep(100);
        Assert.True(Exists("game-started.log"));
    }

    [Fact]
    public void FailedDownloadsArePrintedAndEndTheRun()
    {
        Write(Updates, "UpdateManifest.txt", "..\\outside.txt|1\n");
        Assert.Contains("Path is outside the game folder: ..\\outside.txt", Run(UpdatesUrl, "./game.sh"));
        // GetFiles lists only files directly in root, so this checks that ..\outside.txt was not
        // written there.
        Assert.Empty(Directory.GetFiles(root));

        Write(Updates, "UpdateManifest.txt", "missing.txt|1\n");
        var output = Run(UpdatesUrl, "./game.sh");
        Assert.Contains("Error while downloading " + UpdatesUrl + "missing.txt", output);
        Assert.DoesNotContain("Update finished", output);
        // No local manifest is written after the failed download, so the update is not recorded as
        // done.
        Assert.False(Exists("UpdateManifest.txt"));
    }

    [Fact]
    public void ManifestRulesPickMissingAndChangedFiles()
    {
        // Keys are the trimmed, lower-cased path before the bar, values keep the raw line, and
        // blank lines are dropped.
        var local = HttpManager.ParseManifest("same.txt|1\n\nchanged.txt|1\n");
        var remote = HttpManager.ParseManifest(" Same.TXT |1\nchanged.txt|2\n\nData\\New.txt|1\n");
        Assert.Equal(new[] { "same.txt", "changed.txt", "data\\new.txt" }, remote.Keys);
        Assert.Equal(" Same.TXT |1", remote["same.txt"]);

        // Raw lines are compared, so " Same.TXT |1" differs from "same.txt|1" and is selected,
        // returned trimmed and with its remote casing.
        Assert.Equal(new[] { "Same.TXT", "changed.txt", "Data\\New.txt" }, HttpManager.GetFilesToDownload(local, remote));
        remote["same.txt"] = "same.txt|1";
        Assert.Equal(new[] { "changed.txt", "Data\\New.txt" }, HttpManager.GetFilesToDownload(local, remote));
    }

    // Serves the update folder on 127.0.0.1 at a free port.
    HttpListener Serve( out string url )
    {
        // Port 0 asks the system for a free port, and the probe is stopped so that HttpListener
        // can bind to it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while( true )
                {
                    var context = listener.GetContext();
                    // Maps the request path onto a file under Updates. Any exception, including
                    // the one GetContext throws once the listener is disposed, ends the loop.
                    var bytes = File.ReadAllBytes(Path.Combine(Updates, context.Request.Url.AbsolutePath.Substring(1)));
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch( Exception ) { } // stopped
        }) { IsBackground = true }.Start();
        // The caller's using block disposes the listener, which stops serving.
        return listener;
    }
}
