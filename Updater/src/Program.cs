/*
 * Runs the update from two arguments, a base URL and the path of a program to restart. It moves
 * the working directory to the updater's own folder, then downloads changed files listed in the
 * remote manifest, stores that manifest locally, deletes paths named in a remove list and starts
 * the program again. Main catches any exception, prints it and waits for a key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Updater
{
    internal class Program : Logger
    {
        const string ManifestName = "UpdateManifest.txt";
        const string RemoveName = "UpdateRemoveList.txt";

        static void Main( string[] args )
        {
            try
            {
                // The log is opened before RunLogic changes the working directory, so it is
                // created in the directory the updater was launched from.
                using( var updateLog = new StreamWriter("UpdateLog.txt") )
                    RunLogic(updateLog, args);
            }
            catch( Exception e )
            {
                Console.WriteLine(e.ToString());
                Console.ReadKey();
            }
        }

        static void RunLogic( StreamWriter sw, string[] args )
        {
            SetWorkingDirectory();

            if( args.Length < 2 )
            {
                WL(sw, "This is not intended to be run directly.");
                Console.ReadKey();
                return;
            }

            // -------- Get Updater Args --------

            string baseUrl = args[0]; // Either file or web
            // A trailing slash is needed because the manifest name and file paths are appended
            // directly.
            if( !baseUrl.EndsWith("/") )
                baseUrl += "/";
            WL(sw, "Base URL is " + baseUrl );

            var oldProcPath = args[1];

            // -------- Determine Files to Download --------

            var localManifestPath = ManifestName;
            var localFiles = new Dictionary<string, string>();

            // Without a local manifest the map stays empty and every remote file is downloaded.
            if( File.Exists(localManifestPath) )
            {
                var localContents = File.ReadAllText(localManifestPath);
                localFiles = HttpManager.ParseManifest(localContents);
            }

            var manifestUrl = baseUrl + ManifestName;
            WL(sw, "Downloading manifest");
            var manifestContents = HttpManager.DownloadManifest(manifestUrl);
            var remoteFiles = HttpManager.ParseManifest(manifestContents);

            var filesToDownload = HttpManager.GetFilesToDownload(localFiles, remoteFiles);

            // -------- Download Files --------
            WL(sw, "Waiting for game to close");
            // A fixed one-second pause; the code does not check that the old process has exited.
            Thread.Sleep(1000);

            WL(sw, "Downloading files");
            HttpManager.DownloadFiles(sw, baseUrl, filesToDownload);

            // Saved only after all downloads succeed, so after a failure the old manifest stays
            // and the next run retries the changed files.
            File.WriteAllText(localManifestPath, manifestContents);

            // -------- Delete Files --------

            WL(sw, "Removing old files");
            if( File.Exists(RemoveName) )
            {
                var toRemove = File.ReadAllLines(RemoveName);

                foreach( var path in toRemove )
                {
                    // It's ok if this fails (delete all as admin to prevent this from happening)
                    try
                    {
                        // The folder check runs only for paths that exist; relative entries
                        // resolve against the working directory.
                        if( (Directory.Exists(path) || File.Exists(path)) && !HttpManager.IsInsideFolder(Environment.CurrentDirectory, path) )
                            throw new IOException("Path is outside the game folder: " + path);
                        if( Directory.Exists(path) ) Directory.Delete(path, true);
                        if( File.Exists(path) ) File.Delete(path);
                    }
                    catch( Exception )
                    {
                        // A failed removal is only logged and the loop continues.
                        WL(sw, "Unable to remove " + path);
                    }
                }

                // The remove list is deleted once processed, so it is not applied again.
                File.Delete(RemoveName);
            }

            // -------- Restart Game --------

            WL(sw, "Restarting " + oldProcPath);
            Process.Start(oldProcPath);

            // -------- Finish -------- 

            WL(sw, "Update finished");
        }

        private static void SetWorkingDirectory()
        {
            var commandLine = Environment.CommandLine;
            var splitCommandLine = commandLine.Split('"');
            // A quoted command line such as "\"C:\Game\Updater.exe\" url path" gives
            // C:\Game\Updater.exe as the second split piece, and the directory becomes C:\Game.
            var path = commandLine.StartsWith("\"") ? splitCommandLine[1] : Environment.GetCommandLineArgs()[0];
            var index = path.LastIndexOf('\\');
            // A path with no backslash leaves the working directory unchanged.
            if( index == -1 ) return;
            var dir = path.Substring(0, index);
            Environment.CurrentDirectory = dir;
        }
    }
}
