/*
 * Fetches a text manifest over WebRequest, parses it and any local copy into maps keyed by the
 * lowercased, trimmed first pipe-separated field, each holding the whole line. GetFilesToDownload
 * compares the two maps and returns a path for every remote entry that is missing locally or whose
 * line differs. DownloadFiles then fetches each of those paths under the current working
 * directory, so that directory must already be the target folder. IsInsideFolder is also used by
 * the caller to check removals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Updater
{
    public class HttpManager : Logger
    {
        private HttpManager() { }

        public static string DownloadManifest( string url )
        {
            var request = WebRequest.Create(url);

            using( var response = request.GetResponse() )
            using( var reader = new StreamReader(response.GetResponseStream()) )
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Blank lines are skipped, but Dictionary.Add throws if two lines share a key, for example
        /// "Data\A.dll|1" and "data\a.dll |2", which both become "data\a.dll".
        /// </summary>
        public static Dictionary<string, string> ParseManifest( string manifestContents )
        {
            var result = new Dictionary<string, string>();

            using( var sr = new StringReader(manifestContents) )
            {
                string line;
                while( null != (line = sr.ReadLine()) )
                {
                    if( line == "" ) continue;

                    var splitLine = line.Split('|');
                    var path = splitLine[0].ToLower().Trim();

                    // The whole line is stored, so a change in any field after the path marks the
                    // file as changed.
                    result.Add(path, line);
                }
            }

            return result;
        }

        public static List<string> GetFilesToDownload( Dictionary<string, string> localFiles, Dictionary<string, string> remoteFiles )
        {
            var filesToDownload = new List<string>();

            // Entries present only locally are ignored here; deletion is handled through the
            // remove list.
            foreach( var remoteFile in remoteFiles )
            {
                if( !localFiles.ContainsKey(remoteFile.Key) ) // Missing file
                {
                    // GetPath keeps the original case of the path, unlike the lowercased key.
                    filesToDownload.Add(GetPath(remoteFile.Value));
                    continue;
                }

                if( remoteFile.Value != localFiles[remoteFile.Key] ) // New remote file
                    filesToDownload.Add(GetPath(remoteFile.Value));
            }

            return filesToDownload;
        }

        private static string GetPath( string line )
        {
            var splitLine = line.Split('|');
            return splitLine[0].Trim();
        }

        public static void DownloadFiles( StreamWriter sw, string baseUrl, List<string> filesToDownload )
        {
            using( var webClient = new WebClient() )
            foreach( var path in filesToDownload )
            {
                WL(sw, "Downloading " + path);
                
                // Backslashes become slashes for the URL, while the local path keeps them, e.g.
                // "Data\A.dll" gives baseUrl + "Data/A.dll".
                var url = baseUrl + path.Replace("\\", "/");
                var retrievePath = Environment.CurrentDirectory + "\\" + path;
                // Downloading to a ".temp" file keeps an existing copy intact until the download
                // has finished.
                var savePath = Environment.CurrentDirectory + "\\" + path + ".temp";
                var folderPath = GetFolderFromFilePath(retrievePath);

                try
                {
                    if( !IsInsideFolder(Environment.CurrentDirectory, savePath) )
                        throw new IOException("Path is outside the game folder: " + path);

                    Directory.CreateDirectory(folderPath);
                    webClient.DownloadFile(url, savePath);

                    // File.Delete does not throw when the file is absent, so new files reach the
                    // Move too.
                    File.Delete(retrievePath);
                    File.Move(savePath, retrievePath);
                }
                catch( System.Exception e )
                {
                    // Any failure is wrapped and rethrown, which stops the loop and leaves the
                    // remaining files undownloaded.
                    throw new Exception("Error while downloading " + url, e);
                }
            }
        }

        internal static bool IsInsideFolder( string baseDir, string filePath )
        {
            // Appending the separator keeps "C:\Game2\x" from passing as inside "C:\Game";
            // relative paths are resolved against the current directory.
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetFolderFromFilePath( string s )
        {
            // Only backslashes are recognised; with none the whole string is returned as the
            // folder.
            var index = s.LastIndexOf('\\');
            if( index == -1 ) return s;
            return s.Substring(0, index);
        }
    }
}
