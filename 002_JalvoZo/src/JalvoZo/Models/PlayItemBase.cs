/*
 * Defines the fields shared by items a frame plays: file, timing, order, validity window, voice
 * and sync settings, scaling, size and modification time. CopyFrom is virtual so subtypes can copy
 * their own fields as well.
 */
using System;
using System.Data.OleDb;

namespace JalvoZo.Models
{
    public class PlayItemBase
    {
        public int ID { get; set; }
        public int FrameID { get; set; }
        public string FileName { get; set; }
        public double Delay { get; set; }
        public int Order { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTill { get; set; }
        public string VoiceName { get; set; }
        public bool InfinitePlay { get; set; }
        public bool VoiceOnly { get; set; }
        public bool Sync { get; set; }
        public string SyncID { get; set; }
        public bool TrackAnalytic { get; set; }
        public PlayItemScale Scale { get; set; }
        public long Size { get; set; }
        public DateTime Modified { get; set; }
        public EmsInfoType InfoType { get; set; }

        /// <summary>
        /// Copies every field except FrameID, so the target stays in its current frame; an override
        /// that does not call this base version leaves these fields uncopied.
        /// </summary>
        public virtual void CopyFrom(PlayItemBase item)
        {
            this.ID = item.ID;
            this.FileName = item.FileName;
            this.Delay = item.Delay;
            this.InfinitePlay = item.InfinitePlay;
            this.VoiceOnly = item.VoiceOnly;
            this.Sync = item.Sync;
            this.SyncID = item.SyncID;
            this.Order = item.Order;
            this.ValidFrom = item.ValidFrom;
            this.ValidTill = item.ValidTill;
            this.VoiceName = item.VoiceName;
            this.TrackAnalytic = item.TrackAnalytic;
            this.Scale = item.Scale;
            this.Size = item.Size;
            this.Modified = item.Modified;
            this.InfoType = item.InfoType;
        }
    }
}
