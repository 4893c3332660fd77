/*
 * One timestamped sample of a three-component float vector, tagged with a panel name and a content
 * name.
 */
using System;

namespace JalvoZo.Models
{
    public class GazeDataPoint
    {
        public int ID { get; set; }
        public DateTime Timestamp { get; set; }
        public string Panel { get; set; }
        public string ContentName { get; set; }
        public float Vx { get; set; }
        public float Vy { get; set; }
        public float Vz { get; set; }
    }
}
