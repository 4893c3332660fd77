/*
 * Holds trigger data: an optional version plus a list of entries, each pairing an integer hot key
 * with a file and voice name.
 */
using System.Collections.Generic;

namespace JalvoZo.Models
{
    public class EmsKeyFile
    {
        public int HotKey { get; set; }

        public string File { get; set; } = "";

        public string VoiceName { get; set; } = "";
    }

    public class EmsTriggerData
    {
        public int? Version { get; set; }

        public List<EmsKeyFile> Files { get; set; } = new List<EmsKeyFile>();
    }
}
