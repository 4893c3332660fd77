/*
 * Builds the files the playback tests place under a PlayerRoot and reads back what the player
 * logged. Frames and items are described with the small Frame and Item classes, which
 * WritePlaylist turns into the model's playlist objects and saves as XML. WriteSchedule writes a
 * PlayEvent table whose rows are filled by PlayEvent.SaveEvent and span yesterday to tomorrow.
 * Start combines the two into main.ems with one event. Picture, Wav and Program produce media and
 * helper programs, and Track parses tracking log lines that Played then filters to PLAY entries.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using JalvoZo.Models;

namespace Player.Tests
{
    /// <summary>
    /// Content the playback tests give the player: playlists (.ems as the command center saves
    /// them), a schedule row in DB/EmsPlay.xml naming one, pictures, small programs, and what the
    /// player wrote to its tracking log (Player/track: one PLAY line each time an item plays).
    /// </summary>
    public static class PlaybackContent
    {
        public class Item
        {
            public string File;
            /// <summary>
            /// Defaults to 1 when an item is built directly rather than through Of.
            /// </summary>
            public double Delay = 1;
            /// <summary>
            /// A non-null SyncID also sets the saved item's Sync flag.
            /// </summary>
            public string SyncID;
        }

        public class Frame
        {
            public bool Shuffle;
            /// <summary>
            /// Frames default to 160 by 120 at the origin.
            /// </summary>
            public int X, Y, Width = 160, Height = 120;
            public List<Item> Items = new List<Item>();
        }

        /// <summary>
        /// Every file gets the same delay; for example, Of(30, "a.png") is one frame holding a.png
        /// with Delay 30.
        /// </summary>
        public static Frame Of(double delay, params string[] files)
        {
            var f = new Frame();
            foreach (var file in files)
                f.Items.Add(new Item { File = file, Delay = delay });
            return f;
        }

        /// <summary>Playlist/&lt;name&gt; with the frames given.</summary>
        public static void WritePlaylist(PlayerRoot root, string name, params Frame[] frames)
        {
            // The playlist is fixed at 1280 by 720. Frames are named F0, F1, … in the order given,
            // and each item's Order is its index within its frame.
            var pl = new PlaylistBase<FrameBase<PlayItemBase>, PlayItemBase>();
            pl.FileName = name;
            pl.Width = 1280;
            pl.Height = 720;
            foreach (var f in frames)
            {
                var frame = new FrameBase<PlayItemBase> { Name = "F" + pl.Frames.Count, X = f.X, Y = f.Y, Width = f.Width, Height = f.Height, Shuffle = f.Shuffle, Opacity = 100 };
                foreach (var i in f.Items)
                    frame.Items.Add(new PlayItemBase { FileName = i.File, Delay = i.Delay, Order = frame.Items.Count, Sync = i.SyncID != null, SyncID = i.SyncID });
                pl.Frames.Add(frame);
            }
            // The saved playlist is written to Playlist/<name> under the root.
            pl.Save().WriteXml(root.PathOf("Playlist/" + name));
        }

        /// <summary>DB/EmsPlay.xml (the player's schema) with one event a row: playlist, priority, TouchTimeout.</summary>
        public static void WriteSchedule(PlayerRoot root, params Tuple<string, int, int>[] events)
        {
            var ds = new DataSet("EMSPlay");
            var t = ds.Tables.Add("PlayEvent");
            // AutoIncrement gives each NewRow the next id, so every event row gets a distinct
            // primary key.
            t.Columns.Add("PlayEventID", typeof(int)).AutoIncrement = true;
            t.Columns.Add("Playlist", typeof(string));
            t.Columns.Add("Enabled", typeof(bool));
            t.Columns.Add("Priority", typeof(int));
            t.Columns.Add("Description", typeof(string));
            foreach (var n in new[] { "StartDate", "StopDate", "StartTime", "StopTime" })
                t.Columns.Add(n, typeof(DateTime));
            foreach (var n in new[] { "Recurrence", "RecurSkip", "RecurDayOfWeek", "RecurDayOfMonth", "RecurOrder", "RecurMonth", "UserID", "TouchTimeout" })
                t.Columns.Add(n, typeof(int));
            t.Columns.Add("MakePlayerTopMost", typeof(bool));
            t.Columns.Add("Checkpoints", typeof(string));
            t.PrimaryKey = new[] { t.Columns["PlayEventID"] };
            foreach (var e in events)
            {
                var row = t.NewRow();
                // The date window from yesterday to tomorrow keeps the event current whenever the
                // test runs. Item1 is the playlist, Item2 the priority and Item3 goes to
                // TriggerTimeout.
                PlayEvent.SaveEvent(row, new PlayEvent
                {
                    NewRecord = true, PlayList = e.Item1, Priority = e.Item2, TriggerTimeout = e.Item3, Enabled = true,
                    StartDate = DateTime.Today.AddDays(-1), StopDate = DateTime.Today.AddDays(1),
                    StartTime = new DateTime(2000, 1, 1, 0, 0, 0), StopTime = new DateTime(2000, 1, 1, 23, 59, 59), RecurDayOfWeek = 127
                });
                t.Rows.Add(row);
            }
            ds.WriteXml(root.PathOf("DB/EmsPlay.xml"), XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// The returned root schedules main.ems at priority 1 with timeout 0, and the caller
        /// disposes it.
        /// </summary>
        public static PlayerRoot Start(int port, params Frame[] frames)
        {
            var root = new PlayerRoot(port);
            WritePlaylist(root, "main.ems", frames);
            WriteSchedule(root, Tuple.Create("main.ems", 1, 0));
            return root;
        }

        public static void Picture(PlayerRoot root, string relative, Color color)
        {
            // The extension picks the image format, so any extension other than the four listed
            // throws KeyNotFoundException.
            var format = new Dictionary<string, ImageFormat> { { ".jpg", ImageFormat.Jpeg }, { ".png", ImageFormat.Png }, { ".bmp", ImageFormat.Bmp }, { ".gif", ImageFormat.Gif } };
            using (var bmp = new Bitmap(32, 24))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(color);
                // A 32 by 24 bitmap filled with one colour is saved at the relative path under the
                // root.
                bmp.Save(root.PathOf(relative), format[Path.GetExtension(relative).ToLower()]);
            }
        }

        /// <summary>0.1 s of 8 kHz 8-bit mono silence.</summary>
        public static byte[] Wav()
        {
            var wav = new MemoryStream();
            var w = new BinaryWriter(wav);
            // The RIFF size is 36 header bytes plus 800 data bytes, and the fmt chunk is 16 bytes
            // long.
            w.Write("RIFF".ToCharArray()); w.Write(36 + 800); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
            // PCM format 1, one channel, 8000 samples/s and 8000 bytes/s, block align 1 and 8 bits
            // per sample. 800 data bytes at 8000 bytes/s is 0.1 s.
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write("data".ToCharArray()); w.Write(800); w.Write(new byte[800]);
            return wav.ToArray();
        }

        /// <summary>Compiles a console program (the body of Main(string[] a)) to the given file.</summary>
        public static void Program(string path, string mainBody)
        {
            // The output is an executable at path that references only System.dll; mainBody is
            // placed inside Main after a fixed set of using directives.
            var p = new CompilerParameters(new[] { "System.dll" }, path) { GenerateExecutable = true };
            var r = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(p,
                "using System; using System.IO; using System.Net.Sockets; using System.Text; using System.Threading;\n" +
                "static class P { static void Main(string[] a) { " + mainBody + " } }");
            // All compile errors are joined into one exception message.
            if (r.Errors.HasErrors)
                throw new Exception(string.Join("\n", r.Errors.Cast<CompilerError>().Select(x => x.ToString())));
        }

        /// <summary>The files the player played, in order (PLAY lines of its tracking log).</summary>
        public static List<string> Played(PlayerRoot root)
        {
            // Keeps the file name from every line whose tag starts with PLAY/.
            return Track(root).Where(x => x.Item2.StartsWith("PLAY/")).Select(x => x.Item3).ToList();
        }

        /// <summary>Tracking lines: time, tag (PLAY/frame/playlist, LOAD/…, STOP/…), file.</summary>
        public static List<Tuple<DateTime, string, string>> Track(PlayerRoot root)
        {
            var list = new List<Tuple<DateTime, string, string>>();
            string dir = root.PathOf("Player/track");
            if (!Directory.Exists(dir))
                return list;
            foreach (var file in Directory.GetFiles(dir, "*.log"))
            {
                string[] lines;
                // FileShare.ReadWrite lets the log be read while the player still has it open for
                // writing.
                using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var r = new StreamReader(s))
                    lines = r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    // A line reads "<time> [tag] path". Text before " [" is parsed as the time,
                    // the brackets hold the tag, and after "] " only the file name is kept, with
                    // backslashes turned to slashes first. For example, "[PLAY/F0/main.ems]
                    // Media\a.png" gives tag PLAY/F0/main.ems and file a.png. Lines missing either
                    // marker, or with "] " before " [", are skipped.
                    int a = line.IndexOf(" ["), b = line.IndexOf("] ");
                    if (a < 0 || b < a)
                        continue;
                    list.Add(Tuple.Create(DateTime.Parse(line.Substring(0, a)), line.Substring(a + 2, b - a - 2), Path.GetFileName(line.Substring(b + 2).Trim().Replace('\\', '/'))));
                }
            }
            return list;
        }
    }
}
