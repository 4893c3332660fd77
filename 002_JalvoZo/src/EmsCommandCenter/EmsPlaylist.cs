using System.Collections.Generic;
using JalvoZo.Models;

namespace EmsCommandCenter
{
    /// <summary>
    /// A playlist as the command server's readPlaylist returns it, with the file entry of each media file it names.
    /// </summary>
    public class EmsPlaylist : PlaylistBase<FrameBase<PlayItemBase>, PlayItemBase>
    {
        public Dictionary<string, FileDirObject> FdoDict { get; set; }
    }
}
