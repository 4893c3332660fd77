/*
 * Keeps a snapshot of one file or directory: its kind, its size, its last write time and, if asked
 * for, an MD5 checksum. The file constructor reads these from a FileInfo and hashes only when
 * loadChecksum is true. The directory constructor puts the number of files in the folder into
 * Length. The default constructor marks the entry as missing. Checksums come from CalcChecksum,
 * and LoadChecksum can run it later on FullPath.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using JalvoZo.Models;

namespace EmsCommandCenter.EMS.Operations
{
    public class EmsFileInfo
    {
        public string FullPath { get; set; }
        public EmsInfoType InfoType { get; set; }
        public long Length { get; set; }
        public DateTime LastWriteTime { get; set; }
        public string Checksum { get; set; }

        /// <summary>
        /// A single static MD5 instance is used by every call to CalcChecksum instead of creating
        /// one per file.
        /// </summary>
        static MD5 md5 = MD5.Create();

        public EmsFileInfo()
        {
            FullPath = null;
            InfoType = EmsInfoType.Missing;
            Length = 0;
            LastWriteTime = DateTime.Now;
            Checksum = null;
        }

        public EmsFileInfo(FileInfo fileInfo, bool loadChecksum = false)
        {
            FullPath = fileInfo.FullName;
            InfoType = EmsInfoType.File;
            Length = fileInfo.Length;
            LastWriteTime = fileInfo.LastWriteTime;
            Checksum = loadChecksum ? CalcChecksum(FullPath) : null;
        }

        public EmsFileInfo(DirectoryInfo dirInfo)
        {
            FullPath = dirInfo.FullName;
            InfoType = EmsInfoType.Directory;
            // For directories Length counts the files directly inside the folder, not bytes, and
            // files in subfolders are not included.
            Length = dirInfo.GetFiles().Length;
            LastWriteTime = dirInfo.LastWriteTime;
            Checksum = null;
        }

        public static string CalcChecksum(string file)
        {
            // A null or empty path, or a file that does not exist, gives a null checksum instead
            // of an exception.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }

            string md5Str;
            using (var stream = File.OpenRead(file))
            {
                // BitConverter writes uppercase hex pairs joined by dashes, so hash bytes 0x0A,
                // 0xFF would start the string as "0A-FF".
                md5Str = BitConverter.ToString(md5.ComputeHash(stream));
            }

            return md5Str;
        }

        public void LoadChecksum()
        {
            Checksum = CalcChecksum(FullPath);
        }
    }
}
