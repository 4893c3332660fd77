/*
 * Holds a playlist in memory: file metadata, screen size and background, and frames that each own
 * a list of play items. Read adds to this from a DataSet with the tables EMSFile, EScreen, EFrame
 * and PlayItem, using defaults where optional columns are absent, and raises LastFrameID and
 * LastPlayItemID to the highest IDs found. Save builds a new DataSet written as version 5,
 * renumbering every frame and item through NewFrameID and NewPlayItemID, which advance those same
 * counters. CopyFrom copies metadata and, by default, rebuilds frames and items as new objects.
 */
using EmsCommandCenter;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Drawing;
using System.Linq;

namespace JalvoZo.Models
{
    /// <summary>
    /// The new() constraints let CopyFrom and Read create frames and items themselves; Frame
    /// derives from FrameBase&lt;Item&gt;, which supplies the frame fields and the Items list used
    /// here.
    /// </summary>
    public class PlaylistBase<Frame, Item> where Frame : FrameBase<Item>, new()
                                           where Item : PlayItemBase, new()
    {
        public List<Frame> Frames { get; set; } = new List<Frame>();

        public int DisplayGroupID { get; set; }

        public string FileName { get; set; }

        public DateTime DateCreated { get; set; }

        public string Author { get; set; }

        public string Comments { get; set; }

        public string ContentType { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool Wide { get; set; }

        public bool Resizable { get; set; }

        public int Background { get; set; }

        public string DisplayName { get; set; }

        public string OriginalName { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// Highest play item ID seen or issued so far. Read raises it to the largest item ID loaded
        /// and NewPlayItemID pre-increments it, so after loading items 1 to 7 the next ID is 8.
        /// </summary>
        public int LastPlayItemID;

        /// <summary>
        /// Same role for frame IDs, raised by Read and advanced by NewFrameID.
        /// </summary>
        public int LastFrameID;

        /// <summary>
        /// Builds a new flat list on each access, with frames in list order and items in frame
        /// order; adding to it changes no frame.
        /// </summary>
        public List<Item> AllItems { get => Frames.SelectMany(frame => frame.Items).ToList(); }

        /// <summary>
        /// Copies every metadata and screen property, but not LastFrameID or LastPlayItemID. With
        /// copyFrames false the existing Frames list is kept as is.
        /// </summary>
        public virtual void CopyFrom(PlaylistBase<Frame, Item> value, bool copyFrames = true)
        {
            DisplayGroupID = value.DisplayGroupID;
            FileName = value.FileName;
            DisplayName = value.DisplayName;
            OriginalName = value.OriginalName;
            Author = value.Author;
            DateCreated = value.DateCreated;
            Comments = value.Comments;
            ContentType = value.ContentType;
            Wide = value.Wide;
            Resizable = value.Resizable;
            Width = value.Width;
            Height = value.Height;
            Background = value.Background;
            Version = value.Version;

            // Clears this list first, then builds fresh Frame objects field by field and copies
            // each item through Item.CopyFrom, so no frame object is shared with the source.
            if (copyFrames)
            {
                Frames.Clear();
                foreach (Frame x in value.Frames)
                {
                    Frame y = new Frame();
                    y.FrameID = x.FrameID;
                    y.Name = x.Name;
                    y.X = x.X;
                    y.Y = x.Y;
                    y.Width = x.Width;
                    y.Height = x.Height;
                    y.Priority = x.Priority;
                    y.Opacity = x.Opacity;
                    y.Color = x.Color;
                    y.UseFrameColor = x.UseFrameColor;
                    y.Shuffle = x.Shuffle;
                    y.Active = x.Active;
                    y.Delay = x.Delay;
                    y.Repeat = x.Repeat;
                    y.InsertOverridingPlaylist = x.InsertOverridingPlaylist;
                    y.PermanentMute = x.PermanentMute;
                    Frames.Add(y);
                    foreach (Item z in x.Items)
                    {
                        Item p = new Item();
                        p.CopyFrom(z);
                        y.Items.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// EMSFile and EScreen must each have at least one row, since Rows[0] throws otherwise;
        /// EMSFile needs FileName, DateCreated and ContentType columns. Frames are appended to any
        /// already in Frames.
        /// </summary>
        public virtual void Read(DataSet ds)
        {
            DataTable TFile = ds.Tables["EMSFile"];
            DataRow REMS = TFile.Rows[0];
            // Files without a Version column are treated as version 1.
            if (TFile.Columns.Contains("Version"))
            {
                Version = SqlExtract.GetInt32(REMS["Version"]);
            }
            else
            {
                Version = 1;
            }
            FileName = SqlExtract.GetString(REMS["FileName"]);
            // DisplayName, and OriginalName below, fall back to FileName when the column is
            // missing or the value is empty. GetString turns DBNull into an empty string, so a
            // null cell also falls back.
            if (TFile.Columns.Contains("DisplayName"))
            {
                DisplayName = SqlExtract.GetString(REMS["DisplayName"]);
                if (string.IsNullOrEmpty(DisplayName)) DisplayName = FileName;
            }
            else
            {
                DisplayName = FileName;
            }
            if (TFile.Columns.Contains("OriginalName"))
            {
                OriginalName = SqlExtract.GetString(REMS["OriginalName"]);
                if (string.IsNullOrEmpty(OriginalName)) OriginalName = FileName;
            }
            else
            {
                OriginalName = FileName;
            }

            if (TFile.Columns.Contains("Author"))
                Author = SqlExtract.GetString(REMS["Author"]);

            // A null creation date becomes DateTime.MinValue.
            DateCreated = SqlExtract.GetDateTime(REMS["DateCreated"], DateTime.MinValue);

            if (TFile.Columns.Contains("Comments"))
                Comments = SqlExtract.GetString(REMS["Comments"]);

            ContentType = SqlExtract.GetString(REMS["ContentType"]);

            DataRow RScreen = ds.Tables["EScreen"].Rows[0];
            Wide = SqlExtract.GetBoolean(RScreen["Wide"], false);
            Resizable = SqlExtract.GetBoolean(RScreen["Resizable"], false);
            Width = SqlExtract.GetInt32(RScreen["Width"]);
            Height = SqlExtract.GetInt32(RScreen["Height"]);
            // Color.FromArgb with three components sets alpha to 255 and throws if any component
            // lies outside 0 to 255. ToArgb packs the color into one int, so 255,0,0 is stored as
            // -65536 (0xFFFF0000).
            Color c = Color.FromArgb(SqlExtract.GetInt32(RScreen["BackColorR"]),
                                     SqlExtract.GetInt32(RScreen["BackColorG"]),
                                     SqlExtract.GetInt32(RScreen["BackColorB"]));
            Background = c.ToArgb();

            if (ds.Tables.Contains("EFrame"))
            {
                foreach (DataRow row in ds.Tables["EFrame"].Rows)
                {
                    Frame frame = new Frame();
                    frame.FrameID = SqlExtract.GetInt32(row["FrameID"]);
                    if (ds.Tables["EFrame"].Columns.Contains("Name"))
                    {
                        frame.Name = SqlExtract.GetString(row["Name"]);
                    }
                    else
                    {
                        // Without a Name column a frame is named after its ID, so frame 3 gets
                        // "3".
                        frame.Name = frame.FrameID.ToString();
                    }
                    frame.X = SqlExtract.GetInt32(row["Left"]);
                    frame.Y = SqlExtract.GetInt32(row["Top"]);
                    frame.Width = SqlExtract.GetInt32(row["Width"]);
                    frame.Height = SqlExtract.GetInt32(row["Height"]);
                    if (ds.Tables["EFrame"].Columns.Contains("Priority"))
                    {
                        frame.Priority = SqlExtract.GetInt32(row["Priority"]);
                    }
                    // Opacity defaults to 100 when missing or null; Priority, Color, UseFrameColor
                    // and Active keep whatever a new Frame holds when their columns are absent.
                    if (ds.Tables["EFrame"].Columns.Contains("Opacity"))
                    {
                        frame.Opacity = SqlExtract.GetDouble(row["Opacity"], 100);
                    }
                    else
                    {
                        frame.Opacity = 100;
                    }
                    if (ds.Tables["EFrame"].Columns.Contains("Color"))
                    {
                        frame.Color = SqlExtract.GetInt32(row["Color"]);
                    }
                    if (ds.Tables["EFrame"].Columns.Contains("UseFrameColor"))
                    {
                        frame.UseFrameColor = SqlExtract.GetBoolean(row["UseFrameColor"], false);
                    }
                    frame.Shuffle = SqlExtract.GetBoolean(row["Shuffle"], false);
                    if (ds.Tables["EFrame"].Columns.Contains("Active"))
                    {
                        frame.Active = SqlExtract.GetBoolean(row["Active"], false);
                    }
                    frame.Delay = SqlExtract.GetInt32(row["Delay"]);
                    frame.Repeat = SqlExtract.GetInt32(row["Repeat"]);
                    // A missing column or null value gives true for InsertOverridingPlaylist and
                    // false for PermanentMute.
                    frame.InsertOverridingPlaylist = ds.Tables["EFrame"].Columns.Contains("InsertOverridingPlaylist") ? SqlExtract.GetBoolean(row["InsertOverridingPlaylist"], true) : true;
                    frame.PermanentMute = ds.Tables["EFrame"].Columns.Contains("PermanentMute") ? SqlExtract.GetBoolean(row["PermanentMute"], false) : false;
                    Frames.Add(frame);
                }
            }

            if (ds.Tables.Contains("PlayItem"))
            {
                // Lookup from frame ID to frame; ToDictionary throws ArgumentException if two
                // frames share an ID.
                Dictionary<int, Frame> frames = Frames.ToDictionary(frame => frame.FrameID, frame => frame);
                DataTable tPlayItem = ds.Tables["PlayItem"];
                foreach (DataRow row in tPlayItem.Rows)
                {
                    Item item = new Item();
                    item.ID = SqlExtract.GetInt32(row["PlayItemID"]);
                    item.FrameID = SqlExtract.GetInt32(row["FrameID"]);
                    item.FileName = SqlExtract.GetString(row["FileName"]);
                    // A null delay reads as 1, while a null order reads as 0.
                    item.Delay = SqlExtract.GetDouble(row["Delay"], 1);
                    item.Order = SqlExtract.GetInt32(row["Order"]);
                    if (tPlayItem.Columns.Contains("ValidFrom") && !(row["ValidFrom"] is DBNull))
                        item.ValidFrom = SqlExtract.GetDateTime(row["ValidFrom"], DateTime.Today);
                    if (tPlayItem.Columns.Contains("ValidTill") && !(row["ValidTill"] is DBNull))
                        item.ValidTill = SqlExtract.GetDateTime(row["ValidTill"], DateTime.Today);
                    if (tPlayItem.Columns.Contains("VoiceName") && !(row["VoiceName"] is DBNull))
                        item.VoiceName = SqlExtract.GetString(row["VoiceName"]);
                    if (tPlayItem.Columns.Contains("InfinitePlay") && !(row["InfinitePlay"] is DBNull))
                        item.InfinitePlay = SqlExtract.GetBoolean(row["InfinitePlay"], false);
                    if (tPlayItem.Columns.Contains("VoiceOnly") && !(row["VoiceOnly"] is DBNull))
                        item.VoiceOnly = SqlExtract.GetBoolean(row["VoiceOnly"], false);
                    if (tPlayItem.Columns.Contains("Sync") && !(row["Sync"] is DBNull))
                        item.Sync = SqlExtract.GetBoolean(row["Sync"], false);
                    if (tPlayItem.Columns.Contains("SyncID") && !(row["SyncID"] is DBNull))
                        item.SyncID = SqlExtract.GetString(row["SyncID"]);
                    if (tPlayItem.Columns.Contains("TrackAnalytic") && !(row["TrackAnalytic"] is DBNull))
                        item.TrackAnalytic = SqlExtract.GetBoolean(row["TrackAnalytic"], false);
                    // Scale is cast straight from the stored int; a missing or null value gives
                    // PlayItemScale.Default.
                    if (tPlayItem.Columns.Contains("Scale") && !(row["Scale"] is DBNull))
                        item.Scale = (PlayItemScale)SqlExtract.GetInt32(row["Scale"], 0);
                    else
                        item.Scale = PlayItemScale.Default;

                    // Items whose FrameID matches no frame are dropped. The stored Order is
                    // replaced by the item's position in row order within its frame, so the third
                    // row for a frame gets Order 2 whatever the file said.
                    if (frames.ContainsKey(item.FrameID))
                    {
                        Frame frame = frames[item.FrameID];
                        item.Order = frame.Items.Count;
                        frame.Items.Add(item);
                    }
                }
            }

            // Raises the counters to the highest IDs loaded; they are compared rather than reset,
            // so they never decrease.
            foreach (var frame in Frames)
            {
                if (frame.FrameID > LastFrameID) LastFrameID = frame.FrameID;
                foreach (var item in frame.Items)
                {
                    if (item.ID > LastPlayItemID) LastPlayItemID = item.ID;
                }
            }
        }

        /// <summary>
        /// Builds a fresh DataSet through EMSFormat.CreateNewEmsFile and fills it from the model.
        /// It also changes the model: frames and items receive new IDs, and SyncID is set or
        /// cleared.
        /// </summary>
        public virtual DataSet Save()
        {
            DataSet ds = EMSFormat.CreateNewEmsFile(FileName, Author, 5);
            DataRow REMS = ds.Tables["EMSFile"].Rows[0];

            // Always writes version 5, whatever Version holds.
            REMS["Version"] = 5;
            REMS["FileName"] = FileName;
            REMS["DisplayName"] = DisplayName;
            REMS["OriginalName"] = OriginalName;
            REMS["Author"] = Author;
            REMS["Comments"] = Comments;
            REMS["ContentType"] = ContentType ?? "";

            DataRow RScreen = ds.Tables["EScreen"].Rows[0];
            RScreen["Wide"] = Wide;
            RScreen["Resizable"] = Resizable;
            RScreen["Width"] = Width;
            RScreen["Height"] = Height;

            // Only red, green and blue are saved; the alpha byte of Background is dropped.
            RScreen["BackColorR"] = (int)Color.FromArgb(Background).R;
            RScreen["BackColorG"] = (int)Color.FromArgb(Background).G;
            RScreen["BackColorB"] = (int)Color.FromArgb(Background).B;

            DataTable tFrame = ds.Tables["EFrame"];
            DataTable tPlayItem = ds.Tables["PlayItem"];

            foreach (Frame frame in Frames)
            {
                // Frame IDs are reissued from LastFrameID, so frames read with IDs 1, 2, 3 are
                // saved as 4, 5, 6, and a second Save moves them on again. Item rows take the
                // frame's new ID, while item.FrameID in memory stays as it was.
                frame.FrameID = NewFrameID();
                DataRow row = tFrame.NewRow();
                row["FrameID"] = frame.FrameID;
                row["Name"] = frame.Name;
                row["Left"] = frame.X;
                row["Top"] = frame.Y;
                row["Width"] = frame.Width;
                row["Height"] = frame.Height;
                row["Delay"] = frame.Delay;
                row["Shuffle"] = frame.Shuffle;
                row["Active"] = frame.Active;
                row["Repeat"] = frame.Repeat;
                row["InsertOverridingPlaylist"] = frame.InsertOverridingPlaylist;
                row["PermanentMute"] = frame.PermanentMute;
                row["Color"] = frame.Color;
                row["UseFrameColor"] = frame.UseFrameColor;
                row["Priority"] = frame.Priority;
                row["Opacity"] = frame.Opacity;
                tFrame.Rows.Add(row);
                foreach (Item item in frame.Items)
                {
                    item.ID = NewPlayItemID();
                    DataRow tRow = tPlayItem.NewRow();
                    tRow["PlayItemID"] = item.ID;
                    tRow["FrameID"] = frame.FrameID;
                    tRow["FileName"] = item.FileName;
                    tRow["Delay"] = item.Delay;
                    tRow["Order"] = item.Order;
                    // The date cells are assigned only when a value is set.
                    if (item.ValidFrom.HasValue)
                        tRow["ValidFrom"] = item.ValidFrom;

                    if (item.ValidTill.HasValue)
                        tRow["ValidTill"] = item.ValidTill;
                    tRow["VoiceName"] = item.VoiceName;
                    tRow["InfinitePlay"] = item.InfinitePlay;
                    tRow["VoiceOnly"] = item.VoiceOnly;
                    tRow["Sync"] = item.Sync;
                    tRow["Scale"] = (int)item.Scale;
                    // A synced item without a SyncID gets a new GUID string, which stays on the
                    // item so later saves reuse it; unsynced items have SyncID cleared to null.
                    if (item.Sync)
                    {
                        if (string.IsNullOrEmpty(item.SyncID))
                            item.SyncID = Guid.NewGuid().ToString();
                    }
                    else
                        item.SyncID = null;
                    tRow["SyncID"] = item.SyncID;
                    tRow["TrackAnalytic"] = item.TrackAnalytic;
                    tPlayItem.Rows.Add(tRow);
                }
            }

            return ds;
        }

        /// <summary>
        /// Pre-increments the counter, so on a fresh instance the first ID is 1.
        /// </summary>
        public int NewFrameID()
        {
            return ++LastFrameID;
        }

        public int NewPlayItemID()
        {
            return ++LastPlayItemID;
        }
    }
}
