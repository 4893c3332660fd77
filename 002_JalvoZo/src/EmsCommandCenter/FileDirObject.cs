using System;
using System.IO;
using EmsCommandCenter.EMS.Operations;

namespace EmsCommandCenter
{
    public enum FileDirType
    {
        File,
        Directory
    }

    /// <summary>
    /// A file or folder as FileOperations lists it. Its validity window comes from the
    /// "&lt;file&gt;._meta" sidecar beside it: lines ValidFrom=… and ValidTill=… (the index's "s" format).
    /// </summary>
    public class FileDirObject
    {
        public const string META_EXTENSION = "._meta";

        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public FileDirType Type { get; set; }
        public EmsFileInfo FileInfo { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTill { get; set; }

        public void ReadMeta()
        {
            var metaFile = FullPath + META_EXTENSION;
            if (!File.Exists(metaFile)) return;
            foreach (var line in File.ReadAllLines(metaFile))
            {
                var idx = line.IndexOf('=');
                if (idx < 0 || !DateTime.TryParse(line.Substring(idx + 1), out var value)) continue;
                switch (line.Substring(0, idx).Trim())
                {
                    case "ValidFrom": ValidFrom = value; break;
                    case "ValidTill": ValidTill = value; break;
                }
            }
        }
    }
}
