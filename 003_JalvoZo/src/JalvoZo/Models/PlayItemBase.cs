using System;


namespace JalvoZo.Models
{
    /// <summary>
    /// Base data for one media item in a frame. Derived item types add fields and can extend
    /// CopyFrom.
    /// </summary>
    public class PlayItemBase
    {
        public int ID { get; set; }
        public int FrameID { get; set; }
        public string FileName { get; set; }                        // normally full path and filename
        /// <summary>
        /// Play time of the item. Read falls back to 1 when the column is null.
        /// </summary>
        public double Delay { get; set; }
        public int Order { get; set; }

        // since v4
        public DateTime? ValidFrom { get; set; }                    // Show item since
        public DateTime? ValidTill { get; set; }                    // Show item until
        public string VoiceName { get; set; }                       // SAPI text-to-speech

        // since 2016
        public bool InfinitePlay { get; set; }                      // If true then the playback must continue till one last complete item
        public bool VoiceOnly { get; set; }                         // If true then the media playback will be skipped - VoiceName will be played as it is
        public bool Sync { get; set; }                              // True to sync playback of all the items with the same SyncID.
        public string SyncID { get; set; }                          // Any string that will be the same for items that should be played synchronously

        public bool TrackAnalytic { get; set; }                     // Register playback of this item for analytic

        // since 2017 ///////////////
        public PlayItemScale Scale { get; set; }

        // Since 2019 Store in DB only to query size and modified to make sure
        // that the person watching the cs chack frame knows if the video or image content changed
        // and has not show the old outdated
        public long Size { get; set; } // size of item file in bytes
        public DateTime Modified { get; set; } // modified time of item file

        // not saved in DB, used to show the info and text
        public EmsInfoType InfoType { get; set; } //SCROLLTEXT : ScrollTextInfoItem
                                                //RSSTEXT : RssTextInfoItem
                                                //CLOCK, WEATHER, NEWS, STOCKS : InternetInfoItem
                                                //MEDIA : PlayItemBase or derived
                                                //HTML : HtmlPlayItem

        public virtual void CopyFrom( PlayItemBase item )
        {
            // FrameID is not copied here. PlaylistBase.CopyFrom places copied items under new
            // frames and does not set it either.
            ID = item.ID;
            FileName = item.FileName;
            Delay = item.Delay;
            InfinitePlay = item.InfinitePlay;
            VoiceOnly = item.VoiceOnly;
            Sync = item.Sync;
            SyncID = item.SyncID;
            Order = item.Order;
            ValidFrom = item.ValidFrom;
            ValidTill = item.ValidTill;
            VoiceName = item.VoiceName;
            TrackAnalytic = item.TrackAnalytic;
            Scale = item.Scale;
            Size = item.Size;
            Modified = item.Modified;
            InfoType = item.InfoType;
        }
    }
}
