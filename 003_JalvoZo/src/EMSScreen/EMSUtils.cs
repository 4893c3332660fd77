/*
 * Provides file helpers for the TCP command handler and content moves. `ListFiles` streams a
 * directory tree to a client as "FILE|" reply lines, optionally with MD5 hashes from `Checksum`.
 * `MoveFolder` merges one folder tree into another, replacing existing entries.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EMSScreen
{
    public class EMSUtils
    {
        /// <summary>
        /// A single MD5 instance is reused for every checksum.
        /// </summary>
        static MD5 md5 = MD5.Create();
        /// <summary>
        /// Trailing separators are stripped so that `GetDirectoryName` returns the real parent.
        /// Listed paths are then relative to that parent and include the root folder's name:
        /// C:\data\media\ lists a.jpg as "media\a.jpg". A missing root sends nothing.
        /// </summary>
        public static void ListFiles(EMSServiceProvider svc, TcpLib.ConnectionState state, string root, bool checksum)
        {
            string path = Path.GetFullPath(root);
            while (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path = path.Substring(0, path.Length - 1);
                if (Directory.Exists(path))
                    ListFiles(svc, state, path, Path.GetDirectoryName(path), checksum);
        }

        /// <summary>
        /// Returns the hash as hyphen-separated hex byte pairs from `BitConverter.ToString`, or an
        /// empty string for an empty or missing path.
        /// </summary>
        public static string Checksum(string file)
        {
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                    return BitConverter.ToString(md5.ComputeHash(stream)); 
            } else
                return "";
        }
    
        /// <summary>
        /// Each file line is FILE|relative path|size|local write time|sortable time, plus |hash
        /// when requested. Files come before subfolders, depth first.
        /// </summary>
        public static void ListFiles(EMSServiceProvider svc, TcpLib.ConnectionState state, string curr, string root, bool checksum)
        {
            foreach (string f in Directory.GetFiles(curr))
            {
                FileInfo inf = new FileInfo(f);
                svc.WriteResponse(state, "FILE|{0}|{1}|{2}|{3}{4}", f.Substring(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1), inf.Length, inf.LastWriteTime, inf.LastWriteTime.ToString("s"), checksum ? "|" + Checksum(f) : "");
            }
            foreach (string dir in Directory.GetDirectories(curr))
                ListFiles(svc, state, dir, root, checksum);
    
        }


        /// <summary>
        /// Merges `src` into `dest`, moving files over any same-named file or folder. With
        /// `testExclude`, ".exclude" files are copied, not moved, under their name without that
        /// extension, and only if nothing exists there. Existing destination folders are merged
        /// recursively and missing ones are moved whole. Per-entry failures are logged and skipped.
        /// </summary>
        public static void MoveFolder(string src, string dest, bool testExclude = false, bool logFiles = false)
        {
            if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);
            foreach (string f in Directory.GetFiles(src))
            {
                if (testExclude && Path.GetExtension(f).ToLower() == ".exclude")
                {
                    string destExclusion = Path.Combine(dest, Path.GetFileNameWithoutExtension(f));
                    if (!File.Exists(destExclusion) && !Directory.Exists(destExclusion))
                        File.Copy(f, destExclusion);
                    continue;
                }
        
                try
                {
                    string destFile = Path.Combine(dest, Path.GetFileName(f));
                    if (logFiles) Logger.WriteLog("MOVE", "{0} => {1}", f, destFile);
                    if (File.Exists(destFile)) File.Delete(destFile);
                    if (Directory.Exists(destFile)) Directory.Delete(destFile, true);
                    File.Move(f, destFile);
                }
                catch (Exception e)
                {
                    Logger.WriteLog("MOVE", e);
                }
            }
    
            foreach (string f in Directory.GetDirectories(src))
                try
                {
                    string destFile = Path.Combine(dest, Path.GetFileName(f));
                    if (logFiles) Logger.WriteLog("MOVEDIR", "{0} => {1}", f, destFile);
                    if (File.Exists(destFile)) File.Delete(destFile);
                    if (Directory.Exists(destFile))
                        MoveFolder(f, destFile, testExclude, logFiles);
                    else
                        Directory.Move(f, destFile);
                }
                catch (Exception e)
                {
                    Logger.WriteLog("MOVEDIR", e);
                }
    
        }
    }
}
