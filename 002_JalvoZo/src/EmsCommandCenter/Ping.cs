/*
 * Defines two stored records tied to a display. Ping is one report, with its time, memory use,
 * processor time, address, and player and monitor versions. EmsNotification covers a run of pings
 * through its first and last ping IDs, with a status text and the time it was last tested.
 * MonitorVersion is text here, while EmsDisplay stores it as an int?.
 */
using JalvoZo.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace EmsCommandCenter
{
    public class Ping
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PingID { get; set; }
        public int DisplayID { get; set; }
        public virtual EmsDisplay Display { get; set; }
        public DateTime PingTime { get; set; }
        public long MemoryUsage { get; set; }
        public long ProcessorTime { get; set; }
        public string DisplayAddress { get; set; }
        public string PlayerVersion { get; set; }
        public string MonitorVersion { get; set; }
    }

    public class EmsNotification
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int NotificationID { get; set; }
        public int DisplayID { get; set; }
        public virtual EmsDisplay Display { get; set; }
        public int FirstPingID { get; set; }
        public virtual Ping FirstPing { get; set; }
        public int LastPingID { get; set; }
        public virtual Ping LastPing { get; set; }
        public string Status { get; set; }
        public DateTime LastTest { get; set; }
    }
}
