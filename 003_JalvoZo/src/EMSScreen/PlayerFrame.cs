/*
 * Plays one frame of a playlist as a timed cycle: LoadPlayItems picks and constructs the frame's
 * items, then Resume or Restart begins the cycle. FindPos walks a play order of item indexes,
 * reshuffled at the start of each round when Shuffle is set, and skips items outside their
 * ValidFrom/ValidTill window. SelectItem plays the chosen item, arms tmrNext for the item's time,
 * and arms tmrPreload to fire PreloadTime seconds earlier. The Windows Forms timers tick on the UI
 * thread, and the tick of tmrNext calls Next. Pause, Resume, Stop, PlayMedia and the SYNC methods
 * steer the same state: PlayOrder, OrderPos, SelectedIndex, PlayingItem and the two timers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EMSScreen
{
    /// <summary>
    /// One frame of a playlist on an EMSScreen. It takes the items of its own FrameID, constructs
    /// them and plays them in turn (shuffled each round when Shuffle is set), each for its own
    /// Delay in seconds, preloading the next item PreloadTime seconds before the switch.
    /// </summary>
    public class PlayerFrame : UserControl
    {
        /// <summary>
        /// LoadPlayItems takes only the items whose FrameID equals this value, so it must be set
        /// before loading.
        /// </summary>
        public int FrameID;
        public DisplayInfo Display;
        public ScreenDescriptor MyScrDesc;
        public bool PermanentMute;
        public bool Shuffle;
        public Form FloatingForm;
        public string PlaylistName;
        public int PlaylistWidth;
        public int PlaylistHeight;

        /// <summary>
        /// PlayItems holds only the items that constructed successfully, in sorted order; PlayOrder
        /// holds indexes into PlayItems for the current round, and OrderPos is the position in
        /// PlayOrder last played, with -1 meaning before the first.
        /// </summary>
        private List<PlayItem> PlayItems = new List<PlayItem>();
        private List<int> PlayOrder = new List<int>();
        private int OrderPos = -1;
        private PlayItem PlayingItem;
        private bool Paused;
        /// <summary>
        /// Set by Stop, so that Resume plays the selected item again instead of only re-arming its
        /// timer.
        /// </summary>
        private bool Stopped;
        private bool Preview;
        private bool Closed;
        /// <summary>
        /// Zero means unset: SyncInterval then gives way to each item's Delay, and SyncLimit to the
        /// full item count.
        /// </summary>
        private int SyncInterval;
        private int SyncLimit;
        /// <summary>
        /// ItemEnd is when tmrNext is due; Pause turns it into Remaining, which Resume uses to arm
        /// the timer again.
        /// </summary>
        private DateTime ItemEnd;
        private TimeSpan Remaining;
        private Timer tmrNext;
        private Timer tmrPreload;
        private static Random Rnd = new Random();

        /// <summary>
        /// An index into PlayItems, not into PlayOrder; it is -1 when nothing is selected.
        /// </summary>
        public int SelectedIndex { get; private set; } = -1;

        public PlayItem SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < PlayItems.Count ? PlayItems[SelectedIndex] : null; }
        }

        public bool IsSelectedItemReady
        {
            get
            {
                var item = SelectedItem;
                // An item that has a DuplicateItem is judged by that item's IsReady; having no
                // selection counts as ready.
                return item == null || (item.DuplicateItem ?? item).IsReady;
            }
        }

        public PlayerFrame()
        {
            tmrNext = new Timer();
            tmrNext.Tick += tmrNext_Tick;
            tmrPreload = new Timer();
            tmrPreload.Tick += tmrPreload_Tick;
        }

        /// <summary>
        /// Takes this frame's items from the playlist's whole list and constructs them. Items that
        /// cannot be constructed are left out. Playing starts with Resume or Restart.
        /// </summary>
        public async Task LoadPlayItems(List<PlayItem> allItems, bool preview)
        {
            Preview = preview;
            var items = allItems.Where(x => x.FrameID == FrameID).ToList();
            // Sorting uses PlayItem's own comparison, so the cycle follows that order rather than
            // the order of allItems.
            items.Sort();

            // The same dictionary goes to every Construct call of this load, so all of the frame's
            // constructs share one map.
            var fileToItem = new Dictionary<string, PlayItem>();
            int nConstruct = 0;
            foreach (var item in items)
            {
                // The resolved full path replaces the item's file name before it is constructed,
                // and it stays on the item.
                item.FileName = GetMediaFile(item.FileName);
                // With PreloadPostponeConstruct, only the first PreloadPostponeSize successfully
                // constructed items are built without postponing. For example, size 1 with three
                // good items gives postpone false, true, true, since nConstruct counts only
                // successes.
                bool postpone = MyScrDesc != null && MyScrDesc.PreloadPostponeConstruct && nConstruct >= MyScrDesc.PreloadPostponeSize;
                bool ok = false;
                try
                {
                    ok = await item.Construct(this, null, fileToItem, preview, postpone);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("FRAME", ex);
                }
                // An item that returns false or throws is left out, so indexes in PlayItems count
                // only playable items.
                if (ok)
                {
                    PlayItems.Add(item);
                    nConstruct++;
                }
                else
                    Logger.WriteLog("FRAME", "{0}: cannot play {1}", FrameID, item.FileName);
            }

            // The frame's items also join the service's list; ClosePlayerFrame removes them again.
            if (EMSService.EmsServiceObj != null)
                EMSService.EmsServiceObj.Current_PlayItems.AddRange(PlayItems);
            // With OrderPos at -1, the first Next lands on position 0 of the play order.
            OrderPos = -1;
            SelectedIndex = -1;
        }

        // Playlist items name files below Media, Plugin or Playlist (nested playlists), as the
        // player's HTTP listener resolves them.
        private static string GetMediaFile(string file)
        {
            // Empty names and rooted paths pass through unchanged. An .ems file always resolves
            // under the playlist folder. Other files take the first of the media, plug-in and
            // playlist folders where they exist, and otherwise the media folder. Folder and name
            // are concatenated, not combined, so each folder string must end in a separator.
            if (string.IsNullOrEmpty(file) || Path.IsPathRooted(file))
                return file;
            if (Path.GetExtension(file).ToLower() == ".ems")
                return Path.GetFullPath(EMSConsts.GetPlaylistPath() + file);
            foreach (var folder in new[] { EMSConsts.GetMediaPath(), EMSConsts.GetPluginPath(), EMSConsts.GetPlaylistPath() })
            {
                string full = Path.GetFullPath(folder + file);
                if (File.Exists(full))
                    return full;
            }
            return Path.GetFullPath(EMSConsts.GetMediaPath() + file);
        }

        #region CYCLE
        private bool IsValid(PlayItem item)
        {
            DateTime now = DateTime.Now;
            // Both bounds are inclusive, and a null bound leaves that side open.
            return (item.ValidFrom == null || item.ValidFrom <= now) && (item.ValidTill == null || item.ValidTill >= now);
        }

        private int Count
        {
            // With SyncLimit set, only the first SyncLimit items cycle. For example, limit 3 with
            // 5 items cycles indexes 0 to 2, while limit 8 with 5 items cycles all 5.
            get { return SyncLimit > 0 ? Math.Min(SyncLimit, PlayItems.Count) : PlayItems.Count; }
        }

        private void NewRound()
        {
            PlayOrder = Enumerable.Range(0, Count).ToList();
            if (Shuffle)
            {
                // This is a Fisher–Yates shuffle: each position from the end swaps with a random
                // position from 0 up to itself.
                for (int i = PlayOrder.Count - 1; i > 0; i--)
                {
                    int j = Rnd.Next(i + 1);
                    int t = PlayOrder[i];
                    PlayOrder[i] = PlayOrder[j];
                    PlayOrder[j] = t;
                }
                // a new round does not begin with the item that ended the last one
                if (PlayOrder.Count > 1 && PlayOrder[0] == SelectedIndex)
                {
                    // Position 0 swaps with a random position from 1 to Count-1, which moves the
                    // previous item out of first place.
                    int j = 1 + Rnd.Next(PlayOrder.Count - 1);
                    PlayOrder[0] = PlayOrder[j];
                    PlayOrder[j] = SelectedIndex;
                }
            }
        }

        // Position in the play order of the next (step 1) or previous (step -1) item that may play
        // now, or -1 when none may.
        private int FindPos(int step)
        {
            if (Count == 0)
                return -1;
            // A round is rebuilt whenever its length no longer matches Count, for example after
            // SetItemNumber or Restart clears it.
            if (PlayOrder.Count != Count)
                NewRound();
            int pos = OrderPos;
            // At most Count positions are tried, so a full pass with no valid item returns -1.
            // Forward past the end starts a new round, reshuffled when Shuffle is set, while
            // backward past the start wraps to the last position. For example, with OrderPos 2,
            // Count 3 and step 1, pos becomes 3, a new round is built and position 0 is tried.
            for (int n = 0; n < Count; n++)
            {
                pos += step;
                if (pos >= PlayOrder.Count)
                {
                    NewRound();
                    pos = 0;
                }
                else if (pos < 0)
                    pos = PlayOrder.Count - 1;
                if (IsValid(PlayItems[PlayOrder[pos]]))
                    return pos;
            }
            return -1;
        }

        public async Task Next()
        {
            await Step(1);
        }

        public async Task Prev()
        {
            await Step(-1);
        }

        private async Task Step(int step)
        {
            if (Closed)
                return;
            int pos = FindPos(step);
            if (pos < 0)
            {
                // nothing may play now: look again in a second
                await StopPlaying();
                SelectedIndex = -1;
                StartTimer(TimeSpan.FromSeconds(1));
                return;
            }
            // OrderPos moves only when an item is found, so a failed search keeps its place.
            OrderPos = pos;
            await SelectItem(PlayOrder[pos]);
        }

        private static PlayItem Media(PlayItem item)
        {
            // Two items count as the same media when they resolve to the same DuplicateItem, or
            // when one is the other's DuplicateItem.
            return item?.DuplicateItem ?? item;
        }

        private async Task SelectItem(int index)
        {
            // Both timers stop first, so a tick meant for the previous item cannot step the cycle
            // while this item starts.
            tmrNext.Stop();
            tmrPreload.Stop();
            SelectedIndex = index;
            var item = PlayItems[index];
            var old = PlayingItem;
            Stopped = false;

            // Choosing the item that already plays only re-arms its timer.
            if (old != item)
            {
                // the same media cannot show twice: stop it before playing it again
                if (old != null && Media(old) == Media(item))
                {
                    await StopItem(old);
                    old = null;
                }
                // Here old is null if it shared the new item's media and was already stopped.
                // DestroyItem is handed the old item only under postponed construction.
                item.DestroyItem = MyScrDesc != null && MyScrDesc.PreloadPostponeConstruct ? old : null;
                PlayingItem = item;
                try
                {
                    await item.Play();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("PLAY", ex);
                }
                // the new item shows first, then the old one goes, so the frame never blanks
                if (old != null)
                    await StopItem(old);
            }

            // While paused the item shows but no timer runs; its full time is kept in Remaining
            // for Resume.
            if (!Paused)
                StartItemTimer(item);
            else
                Remaining = ItemTime(item);
        }

        private async Task StopItem(PlayItem item)
        {
            try
            {
                await item.Stop(MyScrDesc != null && MyScrDesc.PreloadRetainIfRepeat);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("STOP", ex);
            }
        }

        private async Task StopPlaying()
        {
            var item = PlayingItem;
            PlayingItem = null;
            if (item != null)
                await StopItem(item);
        }

        private TimeSpan ItemTime(PlayItem item)
        {
            // SyncInterval, when set, replaces every item's Delay, and any time below 0.1 s is
            // raised to 0.1 s; for example, Delay 0 gives 100 ms.
            double secs = SyncInterval > 0 ? SyncInterval : item.Delay;
            return TimeSpan.FromSeconds(Math.Max(secs, 0.1));
        }

        private void StartItemTimer(PlayItem item)
        {
            // An InfinitePlay item arms no timer, so the cycle moves on only through an outside
            // call such as Next, PlayMedia or Restart.
            if (!item.InfinitePlay)
                StartTimer(ItemTime(item));
        }

        private void StartTimer(TimeSpan time)
        {
            tmrNext.Stop();
            tmrPreload.Stop();
            ItemEnd = DateTime.Now + time;
            // A Forms timer needs an interval of at least 1 ms.
            tmrNext.Interval = Math.Max(1, (int)time.TotalMilliseconds);
            tmrNext.Start();
            // For example, a 10 s item with PreloadTime 3 preloads at 7 s, while a 2 s item gets
            // no preload. There is also no preload with a single item in the cycle.
            var preload = time - TimeSpan.FromSeconds(EMSService.PreloadTime);
            if (preload > TimeSpan.Zero && Count > 1)
            {
                tmrPreload.Interval = Math.Max(1, (int)preload.TotalMilliseconds);
                tmrPreload.Start();
            }
        }

        private async void tmrNext_Tick(object sender, EventArgs e)
        {
            // Each arm of the timer fires once, because the tick stops it and the next item
            // re-arms it. The handler is async void, so the catch keeps a failed step from
            // escaping it.
            tmrNext.Stop();
            try
            {
                await Next();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("FRAME", ex);
            }
        }

        private void tmrPreload_Tick(object sender, EventArgs e)
        {
            tmrPreload.Stop();
            // The lookahead uses FindPos without moving OrderPos, and it skips the item that
            // already plays, such as when the current item is the only valid one.
            int pos = FindPos(1);
            if (pos >= 0 && PlayItems[PlayOrder[pos]] != PlayingItem)
                Preload(PlayOrder[pos]);
        }
        #endregion

        #region CONTROL
        public void Preload(int index)
        {
            // A negative index is treated as 0, and an index past the end does nothing.
            if (index < 0)
                index = 0;
            if (index >= PlayItems.Count)
                return;
            try
            {
                PlayItems[index].Preload(true);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("PRELOAD", ex);
            }
        }

        /// <summary>
        /// Holds the cycle on the item that shows; with media also pauses the item's own playback.
        /// </summary>
        public async Task Pause(bool media)
        {
            // Remaining is captured only by the first Pause while the item timer runs, so a
            // repeated Pause does not shorten it.
            if (!Paused && tmrNext.Enabled)
                Remaining = ItemEnd - DateTime.Now;
            Paused = true;
            tmrNext.Stop();
            tmrPreload.Stop();
            if (media && PlayingItem != null)
                await PlayingItem.Pause();
        }

        /// <summary>
        /// Goes on from a pause with the time left; a frame that is stopped or has not started yet
        /// starts playing.
        /// </summary>
        public async Task Resume(bool media)
        {
            bool wasPaused = Paused;
            Paused = false;
            if (media && PlayingItem != null)
                await PlayingItem.Resume();

            // With nothing selected, the cycle starts through Next. After Stop, or with nothing
            // playing, the selected item plays again for its full time. After a pause, the timer
            // restarts with the time left, at least 1 ms so that an overrun switches at once.
            if (SelectedItem == null)
                await Next();
            else if (Stopped || PlayingItem == null)
                await SelectItem(SelectedIndex);
            else if (wasPaused && !SelectedItem.InfinitePlay)
                StartTimer(Remaining > TimeSpan.Zero ? Remaining : TimeSpan.FromMilliseconds(1));
        }

        public async Task Stop()
        {
            tmrNext.Stop();
            tmrPreload.Stop();
            // SelectedIndex is kept, so Resume plays the same item again.
            Stopped = true;
            await StopPlaying();
        }

        public async Task Restart()
        {
            tmrNext.Stop();
            tmrPreload.Stop();
            Paused = false;
            await StopPlaying();
            // The cleared PlayOrder makes FindPos build a fresh round, and OrderPos -1 makes it
            // start at position 0.
            OrderPos = -1;
            PlayOrder.Clear();
            SelectedIndex = -1;
            await Next();
        }

        /// <summary>
        /// Plays the given item of this frame now (a spoken OPEN MEDIA).
        /// </summary>
        public async Task PlayMedia(PlayItem item)
        {
            // An item not in this frame is ignored. When the item is in the current round,
            // OrderPos moves to it so that Next continues from there; otherwise the cycle resumes
            // from its old place.
            int index = PlayItems.IndexOf(item);
            if (index < 0)
                return;
            Paused = false;
            int pos = PlayOrder.IndexOf(index);
            if (pos >= 0)
                OrderPos = pos;
            await SelectItem(index);
        }

        /// <summary>
        /// SYNC_n: plays item number n of the cycle.
        /// </summary>
        public async Task RefreshSync(int num)
        {
            if (Count == 0 || num < 0)
                return;
            // num wraps over the cycle length and indexes PlayItems directly rather than the
            // shuffled order; for example, num 7 with Count 3 plays index 1.
            await PlayMedia(PlayItems[num % Count]);
        }

        /// <summary>
        /// Plays the item that carries the given SyncID.
        /// </summary>
        public async Task RefreshSync(string syncID)
        {
            // The first item whose SyncID matches, ignoring case, plays; items without a SyncID
            // never match.
            var item = PlayItems.FirstOrDefault(x => !string.IsNullOrEmpty(x.SyncID) && string.Equals(x.SyncID, syncID, StringComparison.OrdinalIgnoreCase));
            if (item != null)
                await PlayMedia(item);
        }

        /// <summary>
        /// SYNC_REGISTER interval count: every item shows for interval seconds and the cycle wraps
        /// after count items, so players that share the numbers show the same item number.
        /// </summary>
        public void SetItemNumber(int interval, int limit)
        {
            // Clearing PlayOrder makes the next step build a round of the new Count; the item that
            // is playing keeps its armed timer until then.
            SyncInterval = interval;
            SyncLimit = limit;
            PlayOrder.Clear();
        }

        /// <summary>
        /// A plug-in script tells that it renewed its media: the media items named after the
        /// plug-in (not the plug-in's own items) are built again, and shown again when playing.
        /// </summary>
        public async Task<bool> RefreshMedia(string pluginName)
        {
            bool found = false;
            foreach (var item in PlayItems.ToList())
            {
                // The name runs up to the first dot of the file name; for example,
                // "Weather.data.png" gives "Weather". An empty pluginName matches nothing.
                string name = Path.GetFileName(item.FileName ?? "");
                int dot = name.IndexOf('.');
                if (dot > 0)
                    name = name.Substring(0, dot);
                if (string.IsNullOrEmpty(pluginName) || item.IsPlugin() || !string.Equals(name, pluginName, StringComparison.OrdinalIgnoreCase))
                    continue;
                found = true;
                bool playing = item == PlayingItem;
                // A playing item is stopped, destroyed, rebuilt and played again without touching
                // tmrNext, so its armed time runs on.
                if (playing)
                    await StopPlaying();
                await item.Destroy();
                // The rebuild gets no shared map and is not postponed.
                await item.Construct(this, null, null, Preview, false);
                if (playing)
                {
                    PlayingItem = item;
                    await item.Play();
                }
            }
            return found;
        }

        public async Task<bool> RefreshScript(string pluginName)
        {
            foreach (var item in PlayItems.ToList())
            {
                // The search stops at the first item that reports it took the script.
                if (await item.RefreshScript(pluginName))
                    return true;
            }
            return false;
        }

        public void Mute(bool mute)
        {
            foreach (var item in PlayItems.ToList())
            {
                try
                {
                    // PermanentMute keeps every item muted whatever the argument is.
                    item.Mute(mute || PermanentMute);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("MUTE", ex);
                }
            }
        }

        public void HideFrame()
        {
            if (FloatingForm != null)
                FloatingForm.Visible = false;
            Visible = false;
        }

        public void ShowFrame()
        {
            Visible = true;
            if (FloatingForm != null)
                FloatingForm.Visible = true;
        }

        /// <summary>
        /// Stops the cycle and destroys every item; the frame's floating form closes too.
        /// </summary>
        public async Task ClosePlayerFrame()
        {
            // Closed is set first, so any later Step returns at once and a tick that arrives
            // during the close cannot start an item again.
            Closed = true;
            tmrNext.Stop();
            tmrPreload.Stop();
            await StopPlaying();
            foreach (var item in PlayItems.ToList())
            {
                try
                {
                    await item.Destroy();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("CLOSE", ex);
                }
            }
            // The service's list is pruned by membership in PlayItems, so this must happen before
            // PlayItems is cleared.
            if (EMSService.EmsServiceObj != null)
                EMSService.EmsServiceObj.Current_PlayItems.RemoveAll(x => PlayItems.Contains(x));
            PlayItems.Clear();
            SelectedIndex = -1;
            if (FloatingForm != null)
            {
                FloatingForm.Close();
                FloatingForm = null;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the timers are released here; the items are destroyed by ClosePlayerFrame.
                tmrNext.Dispose();
                tmrPreload.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
