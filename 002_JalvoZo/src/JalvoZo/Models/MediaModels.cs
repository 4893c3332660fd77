/*
 * AudioPlayback pairs a display ID with an audio file, held as an ID and as a navigation property,
 * plus an optional play time. AudioFile records a file's name and local path, its owning mobile
 * device and user, and whether it streams.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class AudioPlayback
    {
        public int DisplayID { get; set; }
        public int AudioFileID { get; set; }
        public AudioFile AudioFile { get; set; }
        public DateTime? PlayTime { get; set; }
    }

    public class AudioFile
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
        public string Filename { get; set; }
        public string LocalPath { get; set; }
        public int MobileDeviceID { get; set; }
        public MobileDevice MobileDevice { get; set; }
        public int ApplicationUserId { get; set; }
        public bool Streaming { get; set; }
    }
}
