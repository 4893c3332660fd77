/*
 * Holds a playlist as a screen with frames, each holding play items, and converts it to and from a
 * DataSet with EMSFile, EScreen, EFrame and PlayItem tables. Read fills the header, screen, frames
 * and items, attaches each item to its frame by FrameID, and records the highest frame and item
 * IDs in LastFrameID and LastPlayItemID. Save builds a fresh DataSet and renumbers every frame and
 * item from those counters through NewFrameID and NewPlayItemID, so the counters are shared state
 * that Read seeds and Save advances. CopyFrom duplicates another playlist's header and,
 * optionally, its frames and items as new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using System.Drawing;

using EmsCommandCenter;

namespace JalvoZo.Models
{
    /// <summary>
    /// Frame and Item need parameterless constructors because Read and CopyFrom create them with
    /// new().
    /// </summary>
    public class PlaylistBase<Frame, Item> where Frame : FrameBase<Item>, new() where Item : PlayItemBase, new()
    {
        /// <summary>
        /// Highest item ID loaded or issued; NewPlayItemID increments it before returning, so on a
        /// fresh instance IDs start at 1.
        /// </summary>
        public int LastPlayItemID;
        /// <summary>
        /// Highest frame ID loaded or issued, advanced the same way by NewFrameID.
        /// </summary>
        public int LastFrameID;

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
        /// <summary>
        /// Packed ARGB color; Read always sets its alpha to 255, and Save writes only the red,
        /// green and blue channels.
        /// </summary>
        public int Background { get; set; }

        public string DisplayName { get; set; }
        public string OriginalName { get; set; }
        public int Version { get; set; }

        public List<Frame> Frames { get; set; } = new List<Frame>();

        /// <summary>
        /// Builds a new flattened list on every get, in frame order and then item order; adding to
        /// or removing from it changes no frame, though the items are the same objects.
        /// </summary>
        public List<Item> AllItems
        {
            get { return Frames.SelectMany( frame => frame.Items ).ToList(); }
        }

        /// <summary>
        /// Copies the header fields; with copyFrames true it also replaces Frames with new Frame
        /// objects and each item with a new Item filled by Item.CopyFrom. LastFrameID and
        /// LastPlayItemID are not copied.
        /// </summary>
        public virtual void CopyFrom( PlaylistBase<Frame, Item> value, bool copyFrames = true )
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

            if( !copyFrames )
                return;

            Frames.Clear();
            foreach( var source in value.Frames )
            {
                var frame = new Frame();
                frame.FrameID = source.FrameID;
                frame.Name = source.Name;
                frame.X = source.X;
                frame.Y = source.Y;
                frame.Width = source.Width;
                frame.Height = source.Height;
                frame.Priority = source.Priority;
                frame.Opacity = source.Opacity;
                frame.Color = source.Color;
                frame.UseFrameColor = source.UseFrameColor;
                frame.Shuffle = source.Shuffle;
                frame.Active = source.Active;
                frame.Delay = source.Delay;
                frame.Repeat = source.Repeat;
                frame.InsertOverridingPlaylist = source.InsertOverridingPlaylist;
                frame.PermanentMute = source.PermanentMute;
                Frames.Add( frame );

                foreach( var sourceItem in source.Items )
                {
                    var item = new Item();
                    item.CopyFrom( sourceItem );
                    frame.Items.Add( item );
                }
            }
        }

        /// <summary>
        /// Expects EMSFile and EScreen to hold at least one row each; EFrame and PlayItem are
        /// optional. Frames and items are appended to the current lists and the ID counters only
        /// rise, so reading into an instance that already holds content merges into it.
        /// </summary>
        public virtual void Read( DataSet ds )
        {
            var fileTable = ds.Tables[ "EMSFile" ];
            var row = fileTable.Rows[ 0 ];

            // A file without a Version column is treated as version 1.
            if( fileTable.Columns.Contains( "Version" ) )
                Version = SqlExtract.GetInt32( row[ "Version" ] );
            else
                Version = 1;

            FileName = SqlExtract.GetString( row[ "FileName" ] );

            // GetString turns DBNull into an empty string, which IsNullOrEmpty catches, so a blank
            // or missing display name falls back to FileName; OriginalName below follows the same
            // rule.
            if( fileTable.Columns.Contains( "DisplayName" ) )
            {
                DisplayName = SqlExtract.GetString( row[ "DisplayName" ] );
                if( string.IsNullOrEmpty( DisplayName ) )
                    DisplayName = FileName;
            }
            else
                DisplayName = FileName;

            if( fileTable.Columns.Contains( "OriginalName" ) )
            {
                OriginalName = SqlExtract.GetString( row[ "OriginalName" ] );
                if( string.IsNullOrEmpty( OriginalName ) )
                    OriginalName = FileName;
            }
            else
                OriginalName = FileName;

            if( fileTable.Columns.Contains( "Author" ) )
                Author = SqlExtract.GetString( row[ "Author" ] );

            DateCreated = SqlExtract.GetDateTime( row[ "DateCreated" ], DateTime.MinValue );

            if( fileTable.Columns.Contains( "Comments" ) )
                Comments = SqlExtract.GetString( row[ "Comments" ] );

            ContentType = SqlExtract.GetString( row[ "ContentType" ] );

            row = ds.Tables[ "EScreen" ].Rows[ 0 ];
            Wide = SqlExtract.GetBoolean( row[ "Wide" ], false );
            Resizable = SqlExtract.GetBoolean( row[ "Resizable" ], false );
            Width = SqlExtract.GetInt32( row[ "Width" ] );
            Height = SqlExtract.GetInt32( row[ "Height" ] );

            // Color.FromArgb with three channels sets alpha to 255, so R=255, G=0, B=0 packs to
            // 0xFFFF0000, which is -65536 as an int.
            var backColor = Color.FromArgb( SqlExtract.GetInt32( row[ "BackColorR" ] ),
                                            SqlExtract.GetInt32( row[ "BackColorG" ] ),
                                            SqlExtract.GetInt32( row[ "BackColorB" ] ) );
            Background = backColor.ToArgb();

            if( ds.Tables.Contains( "EFrame" ) )
            {
                var frameTable = ds.Tables[ "EFrame" ];
                foreach( DataRow fr in frameTable.Rows )
                {
                    var frame = new Frame();
                    frame.FrameID = SqlExtract.GetInt32( fr[ "FrameID" ] );

                    // Without a Name column the frame is named after its ID, for example "3".
                    if( frameTable.Columns.Contains( "Name" ) )
                        frame.Name = SqlExtract.GetString( fr[ "Name" ] );
                    else
                        frame.Name = frame.FrameID.ToString();

                    frame.X = SqlExtract.GetInt32( fr[ "Left" ] );
                    frame.Y = SqlExtract.GetInt32( fr[ "Top" ] );
                    frame.Width = SqlExtract.GetInt32( fr[ "Width" ] );
                    frame.Height = SqlExtract.GetInt32( fr[ "Height" ] );

                    if( frameTable.Columns.Contains( "Priority" ) )
                        frame.Priority = SqlExtract.GetInt32( fr[ "Priority" ] );

                    // Opacity defaults to 100 both when the column is absent and when its value is
                    // null.
                    if( frameTable.Columns.Contains( "Opacity" ) )
                        frame.Opacity = SqlExtract.GetDouble( fr[ "Opacity" ], 100 );
                    else
                        frame.Opacity = 100;

                    if( frameTable.Columns.Contains( "Color" ) )
                        frame.Color = SqlExtract.GetInt32( fr[ "Color" ] );

                    if( frameTable.Columns.Contains( "UseFrameColor" ) )
                        frame.UseFrameColor = SqlExtract.GetBoolean( fr[ "UseFrameColor" ], false );

                    frame.Shuffle = SqlExtract.GetBoolean( fr[ "Shuffle" ], false );

                    if( frameTable.Columns.Contains( "Active" ) )
                        frame.Active = SqlExtract.GetBoolean( fr[ "Active" ], false );

                    frame.Delay = SqlExtract.GetInt32( fr[ "Delay" ] );
                    frame.Repeat = SqlExtract.GetInt32( fr[ "Repeat" ] );

                    // InsertOverridingPlaylist defaults to true when the column is absent or null,
                    // while PermanentMute defaults to false.
                    frame.InsertOverridingPlaylist = frameTable.Columns.Contains( "InsertOverridingPlaylist" ) ?
                        SqlExtract.GetBoolean( fr[ "InsertOverridingPlaylist" ], true ) : true;
                    frame.PermanentMute = frameTable.Columns.Contains( "PermanentMute" ) ?
                        SqlExtract.GetBoolean( fr[ "PermanentMute" ], false ) : false;

                    Frames.Add( frame );
                }
            }

            if( ds.Tables.Contains( "PlayItem" ) )
            {
                // ToDictionary throws if two frames share a FrameID.
                var frames = Frames.ToDictionary( frame => frame.FrameID, frame => frame );
                var itemTable = ds.Tables[ "PlayItem" ];

                foreach( DataRow ir in itemTable.Rows )
                {
                    var item = new Item();
                    item.ID = SqlExtract.GetInt32( ir[ "PlayItemID" ] );
                    item.FrameID = SqlExtract.GetInt32( ir[ "FrameID" ] );
                    item.FileName = SqlExtract.GetString( ir[ "FileName" ] );
                    // An item's Delay defaults to 1 when null.
                    item.Delay = SqlExtract.GetDouble( ir[ "Delay" ], 1 );
                    item.Order = SqlExtract.GetInt32( ir[ "Order" ] );

                    // Each optional item column is read only if it exists and holds a non-DBNull
                    // value, so absent data leaves the property at its type default.
                    if( itemTable.Columns.Contains( "ValidFrom" ) && !( ir[ "ValidFrom" ] is DBNull ) )
                        item.ValidFrom = SqlExtract.GetDateTime( ir[ "ValidFrom" ], DateTime.Today );

                    if( itemTable.Columns.Contains( "ValidTill" ) && !( ir[ "ValidTill" ] is DBNull ) )
                        item.ValidTill = SqlExtract.GetDateTime( ir[ "ValidTill" ], DateTime.Today );

                    if( itemTable.Columns.Contains( "VoiceName" ) && !( ir[ "VoiceName" ] is DBNull ) )
                        item.VoiceName = SqlExtract.GetString( ir[ "VoiceName" ] );

                    if( itemTable.Columns.Contains( "InfinitePlay" ) && !( ir[ "InfinitePlay" ] is DBNull ) )
                        item.InfinitePlay = SqlExtract.GetBoolean( ir[ "InfinitePlay" ], false );

                    if( itemTable.Columns.Contains( "VoiceOnly" ) && !( ir[ "VoiceOnly" ] is DBNull ) )
                        item.VoiceOnly = SqlExtract.GetBoolean( ir[ "VoiceOnly" ], false );

                    if( itemTable.Columns.Contains( "Sync" ) && !( ir[ "Sync" ] is DBNull ) )
                        item.Sync = SqlExtract.GetBoolean( ir[ "Sync" ], false );

                    if( itemTable.Columns.Contains( "SyncID" ) && !( ir[ "SyncID" ] is DBNull ) )
                        item.SyncID = SqlExtract.GetString( ir[ "SyncID" ] );

                    if( itemTable.Columns.Contains( "TrackAnalytic" ) && !( ir[ "TrackAnalytic" ] is DBNull ) )
                        item.TrackAnalytic = SqlExtract.GetBoolean( ir[ "TrackAnalytic" ], false );

                    // Scale falls back to PlayItemScale.Default when the column is absent or null.
                    if( itemTable.Columns.Contains( "Scale" ) && !( ir[ "Scale" ] is DBNull ) )
                        item.Scale = ( PlayItemScale ) SqlExtract.GetInt32( ir[ "Scale" ], 0 );
                    else
                        item.Scale = PlayItemScale.Default;

                    // Items whose FrameID matches no frame are dropped. The stored Order is
                    // replaced by the item's position among its frame's items in row order, so the
                    // third item read for a frame gets Order 2.
                    Frame owner;
                    if( frames.TryGetValue( item.FrameID, out owner ) )
                    {
                        item.Order = owner.Items.Count;
                        owner.Items.Add( item );
                    }
                }
            }

            // Seeds the counters with the highest IDs loaded, so IDs issued by Save start above
            // them: for frames 1, 4 and 2, LastFrameID becomes 4 and the next frame gets 5.
            foreach( var frame in Frames )
            {
                if( frame.FrameID > LastFrameID )
                    LastFrameID = frame.FrameID;

                foreach( var item in frame.Items )
                {
                    if( item.ID > LastPlayItemID )
                        LastPlayItemID = item.ID;
                }
            }
        }

        /// <summary>
        /// Each frame and item receives a new ID from the counters as it is written, and the model
        /// objects are updated with it, so saving the same instance twice produces different IDs.
        /// Version is written as 5 on every call.
        /// </summary>
        public virtual DataSet Save()
        {
            var ds = EMSFormat.CreateNewEmsFile( FileName, Author, 5 );

            var fileRow = ds.Tables[ "EMSFile" ].Rows[ 0 ];
            fileRow[ "Version" ] = 5;
            fileRow[ "FileName" ] = FileName;
            fileRow[ "DisplayName" ] = DisplayName;
            fileRow[ "OriginalName" ] = OriginalName;
            fileRow[ "Author" ] = Author;
            fileRow[ "Comments" ] = Comments;
            // A null ContentType is written as an empty string.
            fileRow[ "ContentType" ] = ContentType ?? "";

            var screenRow = ds.Tables[ "EScreen" ].Rows[ 0 ];
            screenRow[ "Wide" ] = Wide;
            screenRow[ "Resizable" ] = Resizable;
            screenRow[ "Width" ] = Width;
            screenRow[ "Height" ] = Height;
            // Only the red, green and blue channels of Background are stored; its alpha is
            // dropped.
            screenRow[ "BackColorR" ] = ( int ) Color.FromArgb( Background ).R;
            screenRow[ "BackColorG" ] = ( int ) Color.FromArgb( Background ).G;
            screenRow[ "BackColorB" ] = ( int ) Color.FromArgb( Background ).B;

            var frameTable = ds.Tables[ "EFrame" ];
            var itemTable = ds.Tables[ "PlayItem" ];

            foreach( var frame in Frames )
            {
                // The new FrameID is assigned before the frame row and its item rows are built,
                // because each item row takes its FrameID from the frame.
                frame.FrameID = NewFrameID();

                var fr = frameTable.NewRow();
                fr[ "FrameID" ] = frame.FrameID;
                fr[ "Name" ] = frame.Name;
                fr[ "Left" ] = frame.X;
                fr[ "Top" ] = frame.Y;
                fr[ "Width" ] = frame.Width;
                fr[ "Height" ] = frame.Height;
                fr[ "Delay" ] = frame.Delay;
                fr[ "Shuffle" ] = frame.Shuffle;
                fr[ "Active" ] = frame.Active;
                fr[ "Repeat" ] = frame.Repeat;
                fr[ "InsertOverridingPlaylist" ] = frame.InsertOverridingPlaylist;
                fr[ "PermanentMute" ] = frame.PermanentMute;
                fr[ "Color" ] = frame.Color;
                fr[ "UseFrameColor" ] = frame.UseFrameColor;
                fr[ "Priority" ] = frame.Priority;
                fr[ "Opacity" ] = frame.Opacity;
                frameTable.Rows.Add( fr );

                foreach( var item in frame.Items )
                {
                    item.ID = NewPlayItemID();

                    var ir = itemTable.NewRow();
                    ir[ "PlayItemID" ] = item.ID;
                    ir[ "FrameID" ] = frame.FrameID;
                    ir[ "FileName" ] = item.FileName;
                    ir[ "Delay" ] = item.Delay;
                    // Order is written as held; after Read it is the item's zero-based position
                    // within its frame.
                    ir[ "Order" ] = item.Order;

                    // Validity dates without a value are not written to the row.
                    if( item.ValidFrom.HasValue )
                        ir[ "ValidFrom" ] = item.ValidFrom.Value;
                    if( item.ValidTill.HasValue )
                        ir[ "ValidTill" ] = item.ValidTill.Value;

                    ir[ "VoiceName" ] = item.VoiceName;
                    ir[ "InfinitePlay" ] = item.InfinitePlay;
                    ir[ "VoiceOnly" ] = item.VoiceOnly;
                    ir[ "Sync" ] = item.Sync;
                    ir[ "Scale" ] = ( int ) item.Scale;

                    // A sync item without a SyncID receives a new GUID string, and a non-sync item
                    // has its SyncID cleared; both changes are made on the model item as well as
                    // in the row.
                    if( item.Sync )
                    {
                        if( string.IsNullOrEmpty( item.SyncID ) )
                            item.SyncID = Guid.NewGuid().ToString();
                    }
                    else
                        item.SyncID = null;

                    ir[ "SyncID" ] = item.SyncID;
                    ir[ "TrackAnalytic" ] = item.TrackAnalytic;
                    itemTable.Rows.Add( ir );
                }
            }

            return ds;
        }

        /// <summary>
        /// Pre-increment returns the next ID: with LastFrameID at 4 this returns 5 and leaves the
        /// counter at 5.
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

    /// <summary>
    /// File name constants; ALL_FILES gathers all five of them in one array.
    /// </summary>
    public static class PlaylistFiles
    {
        public const string TRIGGER_XML_FILE = "trigger.xml";
        public const string TRIGGER_JSON_FILE = "trigger.json";
        public const string SPEECH_JSON_FILE = "speech.json";
        public const string KEY_XML_FILE = "key.xml";
        public const string KEY_JSON_FILE = "key.json";

        public static readonly string[] ALL_FILES = new[] { TRIGGER_XML_FILE, TRIGGER_JSON_FILE, SPEECH_JSON_FILE, KEY_XML_FILE, KEY_JSON_FILE };
    }
}
