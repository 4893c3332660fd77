using System.Collections.Generic;
using System.Linq;

namespace JalvoZo.Models
{
    /// <summary>
    /// A rectangular screen region that plays its own ordered list of items.
    /// </summary>
    public class FrameBase<Item> where Item : PlayItemBase
    {
        public int FrameID { get; set; }                // unique ID of this frame - assigned by Save procedure
        public List<Item> Items { get; set; } = new List<Item>();              // collection of images in the frame

        public string Name { get; set; }                // eg. top, bottom, right, left
        public int Width { get; set; }                  // size in screen pixels
        public int Height { get; set; }

        public int X { get; set; }                      // location on the screen
        public int Y { get; set; }

        public int Color { get; set; }                  // background color of this frame
        public bool UseFrameColor { get; set; }         // if false then the image owns the full rectangle

        public int Priority { get; set; }               // higher Priority frame takes precedence
        public double Opacity { get; set; }             // add transparency to the frame
        public bool Shuffle { get; set; }               // play items in the collection in random order
        public bool Active { get; set; }

        public int Repeat { get; set; }                 // how often to repeat the playlist
        public int Delay { get; set; }                  // delay between repeats

        public bool InsertOverridingPlaylist { get; set; }  // force content scheduler to run all prerolls of the current playlist before it runs to a new playlist
                                                            // For CS use only. not saved to or read from the playlist
        public bool PermanentMute { get; set; }             // do not play audio for this frame ever
    }
}
