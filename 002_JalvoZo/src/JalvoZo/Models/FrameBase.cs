/*
 * Describes one rectangular frame with its position, size, colour, opacity, priority and playback
 * options, plus its play items, typed through Item so a frame can hold a PlayItemBase subtype.
 */
using System.Collections.Generic;
using System.Data.OleDb;

namespace JalvoZo.Models
{
    public class FrameBase<Item> where Item: PlayItemBase
    {
        public int FrameID { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Color { get; set; }
        public bool UseFrameColor { get; set; }
        public int Priority { get; set; }
        public double Opacity { get; set; }
        public bool Shuffle { get; set; }
        public bool Active { get; set; }
        public int Delay { get; set; }
        public int Repeat { get; set; }
        public bool InsertOverridingPlaylist { get; set; }
        public bool PermanentMute { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new frame can be enumerated or appended to without a null
        /// check.
        /// </summary>
        public List<Item> Items { get; set; } = new List<Item>();
    }
}
