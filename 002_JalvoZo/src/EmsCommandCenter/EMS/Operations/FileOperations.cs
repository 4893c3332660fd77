/*
 * Performs file and directory work either on the local disk or, when a command server address is
 * configured, through HTTP calls to that server, picking the branch on each call through IsLocal.
 * In remote mode, each path is cut down to its part below the work or archive folder, its
 * separators are turned into '/', it is escaped with QueryStringEscape.Escape, and it is appended
 * to an endpoint such as /read/, /list/ or /delete/. Replies are checked against "OK" or "True",
 * read as text or streams, or parsed from JSON into EmsFileInfo or FileDirObject. Listing and
 * lookup results have their FullPath rebased onto the work folder, so callers can pass them
 * straight back into these methods. One static HttpClient carries every request; Login swaps it
 * for an authenticated one, so it has to run before any remote call that needs credentials.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using JalvoZo;
using System.Data;
using System.Drawing;

namespace EmsCommandCenter.EMS.Operations
{
    public class FileOperations
    {
        /// <summary>
        /// Shared by every remote call in the class. Until Login replaces it, this instance has no
        /// credentials and keeps HttpClient's default request timeout.
        /// </summary>
        static HttpClient client = new HttpClient();

        /// <summary>
        /// Read again on every call, so changing GlobalSettings.CommandServerAddress at runtime
        /// switches all later operations between disk and server.
        /// </summary>
        public static bool IsLocal { get { return string.IsNullOrEmpty(GlobalSettings.CommandServerAddress); } }

        public static void Login(string userName, string password)
        {
            // Replaces the shared client instead of changing it, so requests already running keep
            // the old instance. Every later call uses these network credentials.
            client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential(userName, password) });
            // An infinite timeout lets large uploads and downloads finish. It also means a server
            // that stops answering leaves the awaiting call waiting indefinitely.
            client.Timeout = Timeout.InfiniteTimeSpan;
        }

        public static async Task<bool> FileExists(string file, bool archive = false)
        {
            // In local mode the path is used exactly as given, with no trimming of the root.
            if (IsLocal) return File.Exists(file);

            var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
            // Makes the path relative to the chosen root. For example, with root "C:\Work" (7
            // chars) and file "C:\Work\a\b.txt", Substring(8) drops the root and its separator and
            // leaves "a\b.txt", which becomes "a/b.txt" below. A path no longer than root plus one
            // character is sent unchanged.
            if (file.StartsWith(rootFolder) && file.Length > rootFolder.Length + 1) file = file.Substring(rootFolder.Length + 1);

            // Only the exact reply "True" counts as existing; any other text gives false. A
            // non-success HTTP status makes GetStringAsync throw instead of returning false.
            return await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                "/exist/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : "")) == "True";
        }

        public static async Task<bool> DirectoryExists(string directory, bool archive = false)
        {
            if (IsLocal) return Directory.Exists(directory);

            var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
            if (directory.StartsWith(rootFolder) && directory.Length > rootFolder.Length + 1) directory = directory.Substring(rootFolder.Length + 1);

            // Uses the /direxist/ endpoint. With archive set, the query flag sends the same
            // relative path to the archive tree.
            return await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                "/direxist/" + QueryStringEscape.Escape(directory.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : "")) == "True";
        }

        public static async Task Upload(string source, string destination, bool archive = false)
        {
            if (IsLocal)
            {
                // Comparing full paths skips the copy when source and destination are the same
                // file, because File.Copy onto itself would throw. An existing different
                // destination is overwritten.
                if (Path.GetFullPath(source) != Path.GetFullPath(destination)) File.Copy(source, destination, true);
            }
            else
            {
                var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
                // Only the destination is made relative. The source is always a local file that is
                // read and streamed in the request body.
                if (destination.StartsWith(rootFolder) && destination.Length > rootFolder.Length + 1) destination = destination.Substring(rootFolder.Length + 1);

                // FileShare.ReadWrite lets the upload read a file that another process still has
                // open for writing.
                using (var sourceStream = File.Open(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var byteArrayContent = new StreamContent(sourceStream))
                    {
                        // The upload target is just the root address plus the relative path, with
                        // no operation segment. The body is streamed from the open file instead of
                        // being loaded into memory.
                        using (var response = await client.PostAsync(GlobalSettings.CommandServerAddress +
                            "/" + QueryStringEscape.Escape(destination.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : ""), byteArrayContent))
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            // Any reply other than exactly "OK" becomes an exception whose message
                            // is the server's text, so the console line below is written only
                            // after a successful upload.
                            if (result != "OK") throw new Exception(result);
                            Console.WriteLine("{0}: {1}", destination, result);
                        }
                    }
                }
            }
        }

        public static async Task WriteAllText(string destination, string text, bool archive = false)
        {
            if (IsLocal)
            {
                // Overwrites an existing file and creates a new one. The parent directory must
                // already exist.
                File.WriteAllText(destination, text);
            }
            else
            {
                var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
                if (destination.StartsWith(rootFolder) && destination.Length > rootFolder.Length + 1) destination = destination.Substring(rootFolder.Length + 1);

                // StringContent sends the text as UTF-8 plain text. The server gets the same kind
                // of POST to the relative path that Upload uses.
                using (var byteArrayContent = new StringContent(text))
                {
                    using (var response = await client.PostAsync(GlobalSettings.CommandServerAddress +
                        "/" + QueryStringEscape.Escape(destination.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : ""), byteArrayContent))
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        if (result != "OK") throw new Exception(result);
                        Console.WriteLine("{0}: {1}", destination, result);
                    }
                }
            }
        }

        public static async Task DeleteFile(string file, bool archive = false)
        {
            if (IsLocal)
            {
                File.Delete(file);
            }
            else
            {
                var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
                if (file.StartsWith(rootFolder) && file.Length > rootFolder.Length + 1) file = file.Substring(rootFolder.Length + 1);

                // Deletion is requested with a GET to /delete/. Any reply text other than "OK" is
                // raised as an exception.
                var s = await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/delete/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : ""));
                if (s != "OK") throw new Exception(s);
            }
        }

        public static async Task DeleteDirectory(string directory, bool archive = false)
        {
            if (IsLocal)
            {
                // The true argument deletes the whole tree, contents included. In remote mode the
                // /deletedir/ endpoint decides how much is removed.
                Directory.Delete(directory, true);
            }
            else
            {
                var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
                if (directory.StartsWith(rootFolder) && directory.Length > rootFolder.Length + 1) directory = directory.Substring(rootFolder.Length + 1);

                var s = await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/deletedir/" + QueryStringEscape.Escape(directory.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : ""));
                if (s != "OK") throw new Exception(s);
            }
        }

        public static async Task CreateDirectory(string directory, bool archive = false)
        {
            if (IsLocal)
            {
                // Succeeds without error when the directory already exists, and creates missing
                // parent directories too.
                Directory.CreateDirectory(directory);
            }
            else
            {
                var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
                if (directory.StartsWith(rootFolder) && directory.Length > rootFolder.Length + 1) directory = directory.Substring(rootFolder.Length + 1);

                var s = await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/createdir/" + QueryStringEscape.Escape(directory.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : ""));
                if (s != "OK") throw new Exception(s);
            }
        }

        /// <summary>
        /// Copies only within the work folder: in remote mode both paths are made relative to
        /// WorkFolder, with no archive option. The server's JSON reply is the result.
        /// </summary>
        public static async Task<EmsFileInfo> CopyFile(string oldFile, string newFile)
        {
            if (IsLocal)
            {
                // The existing target is removed first, and FileMode.Create then creates or
                // truncates it before the asynchronous stream copy.
                if (File.Exists(newFile)) File.Delete(newFile);
                using (var source = File.OpenRead(oldFile))
                {
                    using (var destination = File.Open(newFile, FileMode.Create))
                    {
                        await source.CopyToAsync(destination);
                    }
                }
                // The info is built from the newly written file once both streams are closed, so
                // its length and times reflect the finished copy.
                return new EmsFileInfo(new FileInfo(newFile), true);
            }
            else
            {
                // Each of the two paths is trimmed on its own, so a path outside the work folder
                // is sent in full.
                if (oldFile.StartsWith(GlobalSettings.WorkFolder) && oldFile.Length > GlobalSettings.WorkFolder.Length + 1)
                    oldFile = oldFile.Substring(GlobalSettings.WorkFolder.Length + 1);
                if (newFile.StartsWith(GlobalSettings.WorkFolder) && newFile.Length > GlobalSettings.WorkFolder.Length + 1)
                    newFile = newFile.Substring(GlobalSettings.WorkFolder.Length + 1);

                // The new path goes in the "new" query parameter. A JSON reply of "null" gives a
                // null result rather than an exception.
                return JsonConvert.DeserializeObject<EmsFileInfo>(await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/copy2/" + QueryStringEscape.Escape(oldFile.Replace(Path.DirectorySeparatorChar, '/')) + "?new=" + QueryStringEscape.Escape(newFile.Replace(Path.DirectorySeparatorChar, '/'))));
            }
        }

        public static async Task MoveFile(string oldFile, string newFile)
        {
            if (IsLocal)
            {
                // File.Move throws when newFile already exists. Remote behaviour in that case
                // depends on the /move/ endpoint.
                File.Move(oldFile, newFile);
            }
            else
            {
                if (oldFile.StartsWith(GlobalSettings.WorkFolder) && oldFile.Length > GlobalSettings.WorkFolder.Length + 1)
                    oldFile = oldFile.Substring(GlobalSettings.WorkFolder.Length + 1);
                if (newFile.StartsWith(GlobalSettings.WorkFolder) && newFile.Length > GlobalSettings.WorkFolder.Length + 1)
                    newFile = newFile.Substring(GlobalSettings.WorkFolder.Length + 1);

                var s = await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/move/" + QueryStringEscape.Escape(oldFile.Replace(Path.DirectorySeparatorChar, '/')) + "?new=" + QueryStringEscape.Escape(newFile.Replace(Path.DirectorySeparatorChar, '/')));
                if (s != "OK") throw new Exception(s);
            }
        }

        public static async Task MoveDirectory(string oldDir, string newDir)
        {
            if (IsLocal)
            {
                // Locally this is a rename or move of the whole tree. The target must not exist
                // yet.
                Directory.Move(oldDir, newDir);
            }
            else
            {
                if (oldDir.StartsWith(GlobalSettings.WorkFolder) && oldDir.Length > GlobalSettings.WorkFolder.Length + 1)
                    oldDir = oldDir.Substring(GlobalSettings.WorkFolder.Length + 1);
                if (newDir.StartsWith(GlobalSettings.WorkFolder) && newDir.Length > GlobalSettings.WorkFolder.Length + 1)
                    newDir = newDir.Substring(GlobalSettings.WorkFolder.Length + 1);

                var s = await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/movedir/" + QueryStringEscape.Escape(oldDir.Replace(Path.DirectorySeparatorChar, '/')) + "?new=" + QueryStringEscape.Escape(newDir.Replace(Path.DirectorySeparatorChar, '/')));
                if (s != "OK") throw new Exception(s);
            }
        }

        /// <summary>
        /// Moves a work-folder directory into the archive. The old path is trimmed against
        /// WorkFolder and the new one against ArchiveFolder, and the server receives both via
        /// /archive/.
        /// </summary>
        public static async Task MoveToArchive(string oldDir, string newDir)
        {
            if (IsLocal)
            {
                // In local mode there is nothing archive-specific: a plain Directory.Move between
                // the two absolute paths given.
                Directory.Move(oldDir, newDir);
            }
            else
            {
                if (oldDir.StartsWith(GlobalSettings.WorkFolder) && oldDir.Length > GlobalSettings.WorkFolder.Length + 1)
                    oldDir = oldDir.Substring(GlobalSettings.WorkFolder.Length + 1);
                if (newDir.StartsWith(GlobalSettings.ArchiveFolder) && newDir.Length > GlobalSettings.ArchiveFolder.Length + 1)
                    newDir = newDir.Substring(GlobalSettings.ArchiveFolder.Length + 1);

                var s = await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/archive/" + QueryStringEscape.Escape(oldDir.Replace(Path.DirectorySeparatorChar, '/')) + "?new=" + QueryStringEscape.Escape(newDir.Replace(Path.DirectorySeparatorChar, '/')));
                if (s != "OK") throw new Exception(s);
            }
        }

        public static async Task ReadDataSet(DataSet ds, string file)
        {
            if (IsLocal)
            {
                // ReadXml merges into the tables and rows already in ds rather than clearing it
                // first.
                ds.ReadXml(file);
            }
            else
            {
                if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                    file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
                // The XML is read directly from the response stream of /read/, without first
                // saving a copy to disk.
                using (var stream = await client.GetStreamAsync(GlobalSettings.CommandServerAddress +
                    "/read/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/'))))
                {
                    ds.ReadXml(stream);
                }
            }
        }

        /// <summary>
        /// Same flow as the DataSet overload below: write XML to disk locally, or build it in
        /// memory and POST it to the server.
        /// </summary>
        public static async Task WriteDataSet(DataTable ds, string file, bool writeSchema = false)
        {
            if (IsLocal)
            {
                var dir = Path.GetDirectoryName(file);
                // Creates the parent folder before WriteXml, which would otherwise fail for a new
                // subfolder.
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                // With WriteSchema the schema is included in the XML, so a later ReadDataSet can
                // rebuild column types without a predefined schema.
                if (writeSchema) ds.WriteXml(file, XmlWriteMode.WriteSchema);
                else ds.WriteXml(file);
            }
            else
            {
                if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                    file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
                // The XML is built in memory first so it can be sent as one request body.
                using (var relayStream = new MemoryStream())
                {
                    if (writeSchema) ds.WriteXml(relayStream, XmlWriteMode.WriteSchema);
                    else ds.WriteXml(relayStream);
                    // Rewinding is needed: after WriteXml the position is at the end, and
                    // StreamContent would send an empty body.
                    relayStream.Seek(0, SeekOrigin.Begin);

                    using (var byteArrayContent = new StreamContent(relayStream))
                    {
                        using (var response = await client.PostAsync(GlobalSettings.CommandServerAddress +
                            "/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')), byteArrayContent))
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            // Same "OK" contract as Upload: any other reply is thrown with the
                            // server's text as the message.
                            if (result != "OK") throw new Exception(result);
                            Console.WriteLine("{0}: {1}", file, result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a whole DataSet (all its tables) instead of one DataTable. Otherwise it matches
        /// the overload above.
        /// </summary>
        public static async Task WriteDataSet(DataSet ds, string file, bool writeSchema = false)
        {
            if (IsLocal)
            {
                var dir = Path.GetDirectoryName(file);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                if (writeSchema) ds.WriteXml(file, XmlWriteMode.WriteSchema);
                else ds.WriteXml(file);
            }
            else
            {
                if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                    file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
                using (var relayStream = new MemoryStream())
                {
                    if (writeSchema) ds.WriteXml(relayStream, XmlWriteMode.WriteSchema);
                    else ds.WriteXml(relayStream);
                    relayStream.Seek(0, SeekOrigin.Begin);

                    using (var byteArrayContent = new StreamContent(relayStream))
                    {
                        using (var response = await client.PostAsync(GlobalSettings.CommandServerAddress +
                            "/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')), byteArrayContent))
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            if (result != "OK") throw new Exception(result);
                            Console.WriteLine("{0}: {1}", file, result);
                        }
                    }
                }
            }
        }

        public static async Task<Image> ReadImage(string file)
        {
            // The image is decoded from a MemoryStream that is left open. Image.FromStream needs
            // its stream to stay open for the image's lifetime, while the file or network stream
            // can be closed once it has been copied.
            MemoryStream ms;
            Stream s;
            if (IsLocal)
            {
                ms = new MemoryStream();
                using (s = File.OpenRead(file))
                {
                    await s.CopyToAsync(ms);
                }
                // Rewinds the memory stream after the copy so decoding starts at the first byte.
                ms.Seek(0, SeekOrigin.Begin);
                return Image.FromStream(ms);
            }
            else
            {
                if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                    file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
                ms = new MemoryStream();
                // The response is buffered fully into memory before decoding, so the HTTP
                // connection is released once the copy finishes.
                using (s = await client.GetStreamAsync(GlobalSettings.CommandServerAddress +
                    "/read/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/'))))
                {
                    await s.CopyToAsync(ms);
                }
                ms.Seek(0, SeekOrigin.Begin);
                return Image.FromStream(ms);
            }
        }

        public static async Task<string> ReadAllText(string file)
        {
            if (IsLocal)
            {
                // Reads the whole file as one string. Remotely the same content comes from /read/
                // as text.
                return File.ReadAllText(file);
            }
            else
            {
                if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                    file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
                return await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/read/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')));
            }
        }

        public static async Task<string[]> ReadAllLines(string file)
        {
            if (IsLocal)
            {
                return File.ReadAllLines(file);
            }
            else
            {
                if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                    file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
                // Lines come from a separate /lines/ endpoint and are split on '\n' only. Any '\r'
                // stays at the end of each line, and a reply ending in a newline gives a final
                // empty string.
                return (await client.GetStringAsync(GlobalSettings.CommandServerAddress +
                    "/lines/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')))).Split('\n');
            }
        }

        /// <summary>
        /// Copies a tree into a local destination. In local mode changedOnly is ignored and every
        /// file is overwritten. In remote mode it limits downloads to files that CheckChanged
        /// reports as new or different.
        /// </summary>
        public static async Task DownloadDirectory(string source, string destination, bool changedOnly = false)
        {
            if (IsLocal)
            {
                // A plain string comparison, so the same folder written two different ways is not
                // caught here.
                if (source == destination) return;

                var dir = destination;
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                //Copy files
                foreach (var file in Directory.GetFiles(source))
                {
                    // Files are copied flat into the destination with overwrite, and subfolders
                    // are handled by the recursion below.
                    File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
                }

                //Copy directories
                foreach (var dir2 in Directory.GetDirectories(source))
                {
                    // Passes false because the local branch never looks at changedOnly.
                    await DownloadDirectory(dir2, Path.Combine(destination, Path.GetFileName(dir2)), false);
                }
            }
            else
            {
                // A file sitting where the target folder should go is removed so the folder can be
                // created.
                if (File.Exists(destination)) File.Delete(destination);
                if (!Directory.Exists(destination)) Directory.CreateDirectory(destination);

                //Copy files
                foreach (var file in await GetList(source, null))
                {
                    if (file.Type == FileDirType.Directory)
                    {
                        // Recursion keeps changedOnly, so the change check applies at every level
                        // of the tree.
                        await DownloadDirectory(file.FullPath, Path.Combine(destination, Path.GetFileName(file.FullPath)), changedOnly);
                    }
                    else if (file.Type == FileDirType.File)
                    {
                        var target = Path.Combine(destination, Path.GetFileName(file.FullPath));
                        // When changedOnly is false the file is always downloaded. Otherwise
                        // CheckChanged decides from the remote entry and the local target.
                        if (!changedOnly || CheckChanged(file, target)) await Download(file.FullPath, target);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the local copy (localPath) is missing or differs: a newer remote write
        /// time or a different length. A directory is always treated as changed.
        /// </summary>
        private static bool CheckChanged(FileDirObject fdo, string localPath)
        {
            // A local directory with the file's name also counts as changed, so Download can clear
            // it and write the file.
            if (fdo.Type == FileDirType.Directory || Directory.Exists(localPath)) return true;
            if (fdo.Type == FileDirType.File && !File.Exists(localPath)) return true;
            var fInfo = new FileInfo(localPath);
            // For example, a remote file of 1,200 bytes against a local copy of 1,000 is changed.
            // With equal lengths, it is changed only if the remote write time is later. A newer
            // local copy of the same length is skipped.
            if (fdo.FileInfo.LastWriteTime > fInfo.LastWriteTime || fdo.FileInfo.Length != fInfo.Length) return true;
            return false;
        }

        public static async Task Download(string source, string destination)
        {
            if (IsLocal)
            {
                // Directory.Delete without recursion removes the folder only when it is empty;
                // otherwise it throws and the download does not happen.
                if (Directory.Exists(destination)) Directory.Delete(destination);
                var dir = Path.GetDirectoryName(destination);
                // The empty check skips folder creation when the destination is a bare file name
                // with no directory part.
                if (!Directory.Exists(dir) && !string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                if (Path.GetFullPath(source) != Path.GetFullPath(destination)) File.Copy(source, destination, true);
            }
            else
            {
                // Clears whatever is at the destination first: an existing file, or an empty
                // folder, since the delete is not recursive.
                if (File.Exists(destination)) File.Delete(destination);
                else if (Directory.Exists(destination)) Directory.Delete(destination);
                if (source.StartsWith(GlobalSettings.WorkFolder) && source.Length > GlobalSettings.WorkFolder.Length + 1) source = source.Substring(GlobalSettings.WorkFolder.Length + 1);

                var dir = Path.GetDirectoryName(destination);
                if (!Directory.Exists(dir) && !string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

                // The source is trimmed against WorkFolder only, so this method cannot read from
                // the archive.
                using (var sourceStream = await client.GetStreamAsync(GlobalSettings.CommandServerAddress +
                    "/read/" + QueryStringEscape.Escape(source.Replace(Path.DirectorySeparatorChar, '/'))))
                {
                    // FileMode.Create truncates any file already there, and the response is
                    // streamed into it without being held in memory.
                    using (var destinationStream = File.Open(destination, FileMode.Create))
                    {
                        await sourceStream.CopyToAsync(destinationStream);
                    }
                }
            }
        }

        /// <summary>
        /// The caller owns the returned stream, local file or HTTP response, and has to dispose it.
        /// </summary>
        public static async Task<Stream> DownloadStream(string source, bool archive = false)
        {
            if (IsLocal)
            {
                return File.OpenRead(source);
            }
            else
            {
                var rootFolder = archive ? GlobalSettings.ArchiveFolder : GlobalSettings.WorkFolder;
                if (source.StartsWith(rootFolder) && source.Length > rootFolder.Length + 1)
                    source = source.Substring(rootFolder.Length + 1);

                // Passes the archive flag in the query like the other archive-aware calls. The
                // relative path is worked out against the matching root.
                return await client.GetStreamAsync(GlobalSettings.CommandServerAddress +
                    "/read/" + QueryStringEscape.Escape(source.Replace(Path.DirectorySeparatorChar, '/')) + (archive ? "?Archive=True" : ""));
            }
        }

        /// <summary>
        /// For a directory it does not copy the folder itself: it duplicates each file in place
        /// inside it and recurses through subfolders. For a file, it adds a numbered copy beside
        /// it. The remote branch leaves all of this to /duplicate/.
        /// </summary>
        public static async Task Duplicate(string source)
        {
            if (IsLocal)
            {
                if (Directory.Exists(source))
                {
                    //Copy files
                    foreach (var file in Directory.GetFiles(source))
                    {
                        await Duplicate(file);
                    }

                    //Copy directories
                    foreach (var dir in Directory.GetDirectories(source))
                    {
                        await Duplicate(dir);
                    }
                }
                else
                {
                    var ext = Path.GetExtension(source);
                    var name = Path.GetFileNameWithoutExtension(source);
                    // This rebuilds the source path itself, so the loop below always runs at least
                    // once and the first candidate is "name 1.ext".
                    var destination = Path.Combine(Path.GetDirectoryName(source), name + ext);
                    int i = 0;
                    // Counts up until a free name is found. For example, with "a.txt" and "a
                    // 1.txt" present, the copy becomes "a 2.txt". Folders with the same name are
                    // avoided too.
                    while (File.Exists(destination) || Directory.Exists(destination))
                        destination = Path.Combine(Path.GetDirectoryName(source), string.Format("{0} {1}{2}", name, ++i, ext));
                    File.Copy(source, destination, true);
                }
            }
            else
            {
                var work = GlobalSettings.WorkFolder;
                if (source.StartsWith(work) && source.Length > work.Length + 1) source = source.Substring(work.Length + 1);
                // The reply is not checked, so a failure message from the server is ignored. Only
                // an HTTP error status causes an exception.
                await client.GetStringAsync(GlobalSettings.CommandServerAddress + "/duplicate/" + QueryStringEscape.Escape(source.Replace(Path.DirectorySeparatorChar, '/')));
            }
        }

        /// <summary>
        /// Builds a FileDirObject for one path. It tries a directory first, then a file that does
        /// not have the "._meta" extension. Any exception, including from ReadMeta, drops through
        /// to the next case and finally to a not-found object.
        /// </summary>
        public static FileDirObject GetLocalFdo(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    //Is directory
                    try
                    {
                        var fdo = new FileDirObject();
                        fdo.DisplayName = Path.GetFileName(path);
                        fdo.FullPath = path;
                        fdo.Type = FileDirType.Directory;
                        fdo.FileInfo = new EmsFileInfo(new DirectoryInfo(fdo.FullPath));
                        // If ReadMeta throws here, the directory is not returned. Because the path
                        // is not a file either, the caller gets the not-found placeholder.
                        fdo.ReadMeta();
                        return fdo;
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                // Files with the "._meta" extension are excluded, as they are from listings, so a
                // direct lookup of one returns the placeholder.
                if (File.Exists(path) && Path.GetExtension(path) != "._meta")
                {
                    //Is file
                    try
                    {
                        var fdo = new FileDirObject();
                        fdo.DisplayName = Path.GetFileName(path);
                        fdo.FullPath = path;
                        fdo.Type = FileDirType.File;
                        fdo.FileInfo = new EmsFileInfo(new FileInfo(path), false);
                        fdo.ReadMeta();
                        return fdo;
                    }
                    catch (Exception) { }
                }

            }
            catch { }

            //Not found
            var notFound = new FileDirObject();
            notFound.DisplayName = Path.GetFileName(path);
            notFound.FullPath = path;
            notFound.Type = FileDirType.File;
            notFound.FileInfo = new EmsFileInfo();
            return notFound;
        }

        public static async Task<FileDirObject> GetFdo(string path)
        {
            if (IsLocal) return GetLocalFdo(path);

            // Only the work folder is supported here; archive paths are sent without trimming.
            if (path.StartsWith(GlobalSettings.WorkFolder) && path.Length > GlobalSettings.WorkFolder.Length + 1) path = path.Substring(GlobalSettings.WorkFolder.Length + 1);
            var url = GlobalSettings.CommandServerAddress +
                     "/fdo/" + QueryStringEscape.Escape(path.Replace(Path.DirectorySeparatorChar, '/'));
            var data = await client.GetStringAsync(url);
            try
            {
                // A JSON "null" reply gives null, which is replaced below with the same
                // placeholder shape that GetLocalFdo uses.
                var x = JsonConvert.DeserializeObject<FileDirObject>(data);
                if (x == null)
                {
                    x = new FileDirObject();
                    x.DisplayName = Path.GetFileName(path);
                    x.FullPath = path;
                    x.Type = FileDirType.File;
                    x.FileInfo = new EmsFileInfo();
                }
                // Rebases the server's relative path onto the work folder. Path.Combine returns an
                // already rooted path unchanged, and GetFullPath normalizes separators and ".."
                // segments.
                x.FullPath = Path.GetFullPath(Path.Combine(GlobalSettings.WorkFolder, x.FullPath));
                return x;
            }
            catch (Exception)
            {
                // On any parse failure the raw reply is logged under "DATA" and the exception is
                // rethrown unchanged.
                Logger.WriteLog("DATA", data);
                throw;
            }
        }

        /// <summary>
        /// Lists directories first and then files, each sorted as the file system returns them. An
        /// error on one entry skips only that entry, and an error listing the folder skips that
        /// whole group.
        /// </summary>
        public static List<FileDirObject> GetLocalList(string path, string pattern)
        {
            var list = new List<FileDirObject>();

            //Directories
            try
            {
                foreach (var dir in Directory.GetDirectories(path))
                {
                    try
                    {
                        var fdo = new FileDirObject();
                        fdo.DisplayName = Path.GetFileName(dir);
                        fdo.FullPath = dir;
                        fdo.Type = FileDirType.Directory;
                        fdo.FileInfo = new EmsFileInfo(new DirectoryInfo(fdo.FullPath));

                        // The entry is added before ReadMeta, so it stays in the list even if
                        // reading its metadata throws.
                        list.Add(fdo);
                        fdo.ReadMeta();
                    }
                    catch { }
                }
            }
            catch { }

            //Files
            try
            {
                // A null or empty pattern lists every file; otherwise the pattern is passed to
                // Directory.GetFiles as a wildcard filter.
                foreach (var file in string.IsNullOrEmpty(pattern) ? Directory.GetFiles(path) : Directory.GetFiles(path, pattern))
                {
                    // Sidecar files with the "._meta" extension are hidden from the listing.
                    if (Path.GetExtension(file) == "._meta") continue;
                    try
                    {
                        var fdo = new FileDirObject();
                        fdo.DisplayName = Path.GetFileName(file);
                        fdo.FullPath = file;
                        fdo.Type = FileDirType.File;
                        fdo.FileInfo = new EmsFileInfo(new FileInfo(file), false);

                        list.Add(fdo);
                        fdo.ReadMeta();
                    }
                    catch (Exception)
                    {
                        //Couldn't add
                    }
                }
            }
            catch { }

            return list;
        }

        public static async Task<List<FileDirObject>> GetList(string path, string pattern = null)
        {
            if (IsLocal) return GetLocalList(path, pattern);

            // The root folder itself needs extra handling. "C:\Work" becomes "" and "C:\Work\"
            // becomes "\" (sent as "/"), so both list the root on the server.
            if (path.StartsWith(GlobalSettings.WorkFolder))
            {
                if (path.Length > GlobalSettings.WorkFolder.Length + 1) path = path.Substring(GlobalSettings.WorkFolder.Length + 1);
                else if (path.Length >= GlobalSettings.WorkFolder.Length) path = path.Substring(GlobalSettings.WorkFolder.Length);
            }
            var url = GlobalSettings.CommandServerAddress +
                "/list/" + QueryStringEscape.Escape(path.Replace(Path.DirectorySeparatorChar, '/'));
            if (!string.IsNullOrEmpty(pattern)) url += "?pattern=" + pattern;
            var data = await client.GetStringAsync(url);
            try
            {
                var x = JsonConvert.DeserializeObject<List<FileDirObject>>(data);
                // Each entry is rebased onto the work folder the same way GetFdo does. A "null"
                // reply makes x null, and the loop then throws into the catch below.
                foreach (var file in x) file.FullPath = Path.GetFullPath(Path.Combine(GlobalSettings.WorkFolder, file.FullPath));
                return x;
            }
            catch (Exception)
            {
                Logger.WriteLog("DATA", data);
                throw;
            }
        }

        public static async Task<EmsFileInfo> GetInfo(string file, bool loadChecksum = false)
        {
            if (IsLocal)
            {
                // A file is checked first, then a directory; if neither exists, a default
                // EmsFileInfo is returned instead of null.
                if (File.Exists(file)) return new EmsFileInfo(new FileInfo(file), loadChecksum);
                if (Directory.Exists(file)) return new EmsFileInfo(new DirectoryInfo(file));
                return new EmsFileInfo();
            }
            if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
            var url = GlobalSettings.CommandServerAddress +
                "/info/" + QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')) + "?checksum=" + loadChecksum.ToString();
            var data = await client.GetStringAsync(url);
            try
            {
                return JsonConvert.DeserializeObject<EmsFileInfo>(data);
            }
            catch (Exception)
            {
                Logger.WriteLog("DATA", data);
                throw;
            }
        }

        public static async Task<EmsFileInfo> FindMediaInfo(int displayGroupID, string file, bool audio, string overridingPath)
        {
            if (IsLocal)
            {
                // Locally, MediaOperations.GetLocalMediaPath resolves the real path from the
                // group, file name, audio flag and override; remotely the server does the same
                // from the query values.
                var f = MediaOperations.GetLocalMediaPath(displayGroupID, file, audio, overridingPath);
                if (File.Exists(f)) return new EmsFileInfo(new FileInfo(f), false);
                if (Directory.Exists(f)) return new EmsFileInfo(new DirectoryInfo(f));
                return new EmsFileInfo();
            }
            if (file.StartsWith(GlobalSettings.WorkFolder) && file.Length > GlobalSettings.WorkFolder.Length + 1)
                file = file.Substring(GlobalSettings.WorkFolder.Length + 1);
            // The override is trimmed only when present, so a null override gets past this check
            // safely.
            if (overridingPath != null && overridingPath.StartsWith(GlobalSettings.WorkFolder) && overridingPath.Length > GlobalSettings.WorkFolder.Length + 1)
                overridingPath = overridingPath.Substring(GlobalSettings.WorkFolder.Length + 1);
            // A null or empty override leaves "path=" empty, because string.Format writes a null
            // argument as an empty string. For example, group 3 with audio false gives
            // "/findinfo/clip.mp4?displayGroupID=3&audio=False&path=".
            var url = string.Format("{0}/findinfo/{1}?displayGroupID={2}&audio={3}&path={4}", GlobalSettings.CommandServerAddress,
                QueryStringEscape.Escape(file.Replace(Path.DirectorySeparatorChar, '/')), displayGroupID, audio, string.IsNullOrEmpty(overridingPath) ? null :
                QueryStringEscape.Escape(overridingPath.Replace(Path.DirectorySeparatorChar, '/')));
            var data = await client.GetStringAsync(url);
            try
            {
                // Parse errors follow the same log-and-rethrow pattern as GetInfo and GetList.
                return JsonConvert.DeserializeObject<EmsFileInfo>(data);
            }
            catch (Exception)
            {
                Logger.WriteLog("DATA", data);
                throw;
            }
        }


    }
}
