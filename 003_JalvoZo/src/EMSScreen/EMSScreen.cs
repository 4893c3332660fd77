/*
 * Hosts the PlayerFrame instances for one screen in a borderless window and passes playback
 * commands (stop, pause, resume, restart, sync, mute, broadcast) to each active frame in turn.
 * Layout swaps use a checkpoint: SetCheckpointFrames records the current frames and controls, a
 * new layout is built through EMSService, and PurgeCheckpointFrames removes the recorded ones only
 * when every active frame reports its selected item ready. A new layout can be picked by hot keys
 * from a trigger file, by a line index into a file, or by callers on other threads, which are
 * marshalled onto the UI thread. The static loading flag and a pending checkpoint list both block
 * overlapping switches. A timer can also save a JPEG snapshot of the window at a fixed interval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using JalvoZo.Models;
using Newtonsoft.Json;

namespace EMSScreen
{
  public class EMSScreen : Form
  {
    private IContainer components;
    public DisplayInfo Display;
    public ScreenDescriptor MyScrDesc;
    private Timer tmrDetecion;
    private Timer tmrScrCap;

    /// <summary>
    /// Static, so it is shared by every screen instance; it is true while a layout is being built,
    /// and any load request that arrives meanwhile is dropped rather than queued.
    /// </summary>
    private static bool loading;
    /// <summary>
    /// Static and shared by all screens; it is set by a successful password dialog and cleared by
    /// the Delete key.
    /// </summary>
    private static bool authenticated;

    public string OriginalPlaylist;

    /// <summary>
    /// Loaded once in the constructor; when neither key.json nor key.xml exists it is null, and
    /// KeyUp then falls back to mapping F1–F12 onto LoadKey.
    /// </summary>
    private EmsTriggerData HotKeyData;
    public PlayEvent ActPlayEvent;

    /// <summary>
    /// Every frame created by AddPlayerFrame, including frames hosted in their own floating form,
    /// which never appear in Controls.
    /// </summary>
    private List<PlayerFrame> ActiveFrames = new List<PlayerFrame>();
    private List<Control> CheckControls = new List<Control>();
    /// <summary>
    /// Old-layout frames waiting for removal; while this list is non-empty, every way of loading a
    /// new layout refuses to start.
    /// </summary>
    private List<PlayerFrame> CheckFrames = new List<PlayerFrame>();

    public EMSScreen()
    {
      this.InitializeComponent();
      HotKeyData = LoadTriggers("key.json");
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = (IContainer) new Container();
      ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (EMSScreen));
      this.tmrDetecion = new Timer(this.components);
      this.SuspendLayout();
      this.tmrDetecion.Interval = 1000;
      this.tmrDetecion.Tick += new EventHandler(this.tmrDetecion_Tick);
      this.AutoScaleBaseSize = new Size(5, 13);
      this.ClientSize = new Size(50, 50);
      this.FormBorderStyle = FormBorderStyle.None;
      this.Icon = (Icon) componentResourceManager.GetObject("$this.Icon");
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = nameof (EMSScreen);
      this.StartPosition = FormStartPosition.Manual;
      this.Text = string.Format("EMSScreen 3.{0}", 58);
      this.Closed += new EventHandler(this.EMSScreen_Closed);
      this.Deactivate += new EventHandler(this.EMSScreen_Deactivate);
      this.Load += new EventHandler(this.EMSScreen_Load);
      this.KeyUp += new KeyEventHandler(this.EMSScreen_KeyUp);
      this.Resize += new EventHandler(this.EMSScreen_Resize);
      this.ResumeLayout(false);
    }

    #region FRAMES
    public async Task<PlayerFrame> AddPlayerFrame(int frameID, string name, int nLeft, int nTop, int nWidth, int nHeight, Color clr,bool permanentMute,bool shuffle, double opacity)
    {
      try
      {
        PlayerFrame frame = new PlayerFrame();
        frame.FrameID = frameID;
        frame.Name = name;
        frame.Location = new Point(nLeft, nTop);
        frame.Size = new Size(nWidth, nHeight);
        frame.BackColor = clr;
        frame.MyScrDesc = MyScrDesc;
        frame.Display = Display;
        frame.PermanentMute = permanentMute;
        frame.Shuffle = shuffle;
        // Opacity and TransparencyKey only work on top-level windows, so such a frame gets its own
        // borderless top-most form. For example, a fully transparent red colour gives the form an
        // opaque red background that is also its transparency key, so the red areas show through.
        if (clr.A == 0 || opacity != 1)
        {
          Form form = frame.FloatingForm = new Form();
          form.ShowIcon = false;
          form.Text = name;
          form.FormBorderStyle = FormBorderStyle.None;
          if (clr.A == 0)
          {
            form.BackColor = Color.FromArgb(255, clr);
            form.TransparencyKey = form.BackColor;
          }
          if (opacity != 1)
          {
            form.Opacity = opacity;
          }
          form.AllowTransparency = true;
          form.Controls.Add(frame);
          form.TopMost = true;
          form.Show();
          // Bounds are set after Show so the floating form covers the same area as this screen;
          // the frame's Location is then relative to that form.
          form.Bounds = this.Bounds;
        }
        else
          this.Controls.Add((Control)frame);
        ActiveFrames.Add(frame);
        // A frame added while the screen is hidden is stopped at once, so it does not play out of
        // view.
        if (!Visible)
        {
          await frame.Stop();
        }
        return frame;
      }
      catch (Exception ex)
      {
        Logger.WriteLog("FRAME", ex);
        // Callers get null on any failure, so the result must be checked.
        return null;
      }
    }

    public void Preload()
    {
      // ToList takes a snapshot, so frames added to or removed from ActiveFrames during the loop,
      // or during the awaits in the methods below, do not break the enumeration.
      foreach (var frame in ActiveFrames.ToList())
      {
        frame.Preload( frame.SelectedIndex);
      }
    }

    public async Task Stop()
    {
      // Frames are awaited one after another, not in parallel.
      foreach (var frame in ActiveFrames.ToList())
      {
        await frame.Stop();
      }
    }
    public async Task Resume(bool media=false)
    {
      foreach (var frame in ActiveFrames.ToList())
      {
        await frame.Resume(media);
      }
    }
    public async Task Pause(bool media = false)
    {
      foreach (var frame in ActiveFrames.ToList())
      {
        await frame.Pause(media);
      }
    }

    public async Task Restart()
    {
      foreach (var frame in ActiveFrames.ToList())
      {
        await frame.Restart();
      }
    }
    public async Task SyncFrames(int num)
    {
      foreach (var frame in ActiveFrames.ToList())
      {
        await frame.RefreshSync(num);
      }
    }

    public delegate void MuteHandler(bool mute);

    public void Mute(bool mute)
    {
      // Calls from other threads are run synchronously on the UI thread before any frame is
      // touched.
      if (InvokeRequired)
      {
        Invoke(new MuteHandler(Mute), new object[] { mute });
        return;
      }

      foreach (var frame in ActiveFrames.ToList())
      {
        frame.Mute(mute);
      }
    }
    /// <summary>
    /// Marks the current layout as old before a new one is built. Audio controls are kept. Frames
    /// hosted in their own floating form are not children of this form, so they are recorded from
    /// the active frames.
    /// </summary>
    public void SetCheckpointFrames()
    {
      try
      {
        for (int ii = 0; ii < Controls.Count; ii++)
        {
          var ctrl = Controls[ii];
          if (ctrl != null)
          {

            // An exact type comparison is used, so a subclass of PlayerFrame would land in
            // CheckControls instead.
            if (ctrl.GetType() == typeof(PlayerFrame))
            {

              CheckFrames.Add((PlayerFrame)ctrl);
            }
            else if (ctrl.GetType() != typeof(AudioControl))
            {
              CheckControls.Add(ctrl);
            }
          }
        }
        foreach (var frame in ActiveFrames.ToList())
        {
          if (frame.FloatingForm != null && !CheckFrames.Contains(frame))
            CheckFrames.Add(frame);
        }
        // The capture timer is discarded along with the old layout, so captures stay off until
        // CaptureScreenSetTimer is called again.
        if (tmrScrCap != null)
        {
          tmrScrCap.Stop();
          tmrScrCap.Dispose();
          tmrScrCap = null;
        }
      }
      catch (Exception ex)
      {
        Logger.WriteLog("FRAME", ex);
      }
    }
    public async Task PurgeCheckpointFrames()
    {

      if (CheckFrames.Count > 0 )
      {

        // Old frames are still in ActiveFrames, so they must be ready too. If any frame is not
        // ready, nothing happens and CheckFrames stays filled, so further loads are refused until
        // a later call succeeds.
        if (ActiveFrames.All(x => x.IsSelectedItemReady))
        {
          try
          {
            // The lists are copied and cleared before any await. If closing a frame throws, the
            // copied frames and controls that remain are not removed and are no longer recorded.
            List<PlayerFrame> destroyingFrames = CheckFrames.ToList();
            CheckFrames.Clear();
            List<Control> destroyingControls= CheckControls.ToList();
            CheckControls.Clear();
            foreach (var frame in destroyingFrames)
            {
              await frame.ClosePlayerFrame();
              this.Controls.Remove(frame);
              ActiveFrames.Remove(frame);
            }
            foreach (var ctrl in destroyingControls)
            {
              this.Controls.Remove(ctrl);
            }
            GC.Collect();
          }
          catch (Exception ex)
          {
            Logger.WriteLog("purge", ex);
          }
        }
      }
    }
    #endregion
    /// <summary>
    /// Unlike a purge, this removes every child control, audio controls included, and leaves the
    /// checkpoint lists as they are.
    /// </summary>
    public async Task ClearFrames()
    {
      try
      {
        foreach (var frame in ActiveFrames.ToList())
        {
          await frame.ClosePlayerFrame();
        }
        ActiveFrames.Clear();
        this.Controls.Clear();
        GC.Collect();
        if (tmrScrCap != null)
        {
          tmrScrCap.Stop();
          tmrScrCap.Dispose();
          tmrScrCap = null;
        }
      }
      catch (Exception ex)
      {
        Logger.WriteLog("FRAME", ex);
      }
    }

    private async void EMSScreen_Closed(object sender, EventArgs e)
    {
      await ClearFrames();
    }

    public delegate void CaptureScreenDelg();

    /// <summary>
    /// BeginInvoke queues the capture on the UI thread and returns without waiting for it.
    /// </summary>
    public void CaptureEmsScreen()
    {
      CaptureScreenDelg cap = new CaptureScreenDelg(CaptureScreenThread);
      BeginInvoke(cap);
    }

    public async void CaptureScreenThread()
    {
      try
      {
        // The target is a fixed file in a Webcon folder beside the startup directory, so each
        // capture overwrites the previous preview.
        string fname = Path.Combine(Application.StartupPath, "..\\Webcon\\preview.jpg");

        var image = await SnapShot.SnapShotTaker.GetSnapshotImage(Handle);
        if (image == null)
        {
          Logger.WriteLog("CAPTURE", "skip");
          return;
        }

        image.Save(fname, ImageFormat.Jpeg);
        image.Dispose();
        image = null;
      }
      catch (Exception ex)
      {
        Logger.WriteLog("CAPTURE", ex);
      }
    }
    /// <summary>
    /// The timer is created once and reused. Turning it on sets Interval first, and a WinForms
    /// Timer rejects values below 1.
    /// </summary>
    public void CaptureScreenSetTimer(bool On, int DurationMsecs)
    {
      if (tmrScrCap == null)
      {
        tmrScrCap = new System.Windows.Forms.Timer();
        tmrScrCap.Tick += new EventHandler(tmrScrCap_Tick);
      }
      if (On)
      {
        tmrScrCap.Interval = DurationMsecs;
        tmrScrCap.Start();
      }
      else
      {
        tmrScrCap.Stop();
      }
    }

    private void tmrScrCap_Tick(object sender, EventArgs e)
    {
      CaptureEmsScreen();
    }
    /// <summary>
    /// Uses key.xml and always asks for authentication.
    /// </summary>
    private void LoadKey(int key)
    {
      LoadKey(key, "key.xml", false);
    }

    public delegate void SwitchPlaylistHandler(string playlist);
    /// <summary>
    /// No password is required here, and the path is checked exactly as given rather than joined to
    /// the playlist folder. The request is silently dropped while a load or a purge is pending.
    /// </summary>
    public async void SwitchPlaylist(string playlist)
    {
      if (InvokeRequired)
      {
        Invoke(new SwitchPlaylistHandler(SwitchPlaylist), new object[] { playlist });
        return;
      }

      if (loading || CheckFrames.Count > 0)
        return;

      if (File.Exists(playlist))
      {
        loading = true;

        await EMSService.CreateFramesOnScreen(this, playlist, false);
        await PurgeCheckpointFrames();

        loading = false;
      }
    }

    public void SendControl(Action<PlayerFrame> frameAction)
    {
      foreach (var frame in ActiveFrames.ToList())
      {
        frameAction(frame);
      }
    }

    public delegate void SwitchPlaylistItemHandler(string originalPlaylist, string syncID);
    

    /// <summary>
    /// Only the screen whose OriginalPlaylist equals the given name, by ordinal string comparison,
    /// resyncs its frames.
    /// </summary>
    public async void SwitchPlaylistItem(string originalPlaylist, string syncID)
    {
      if (InvokeRequired)
      {
        Invoke(new SwitchPlaylistItemHandler(SwitchPlaylistItem), new object[] { originalPlaylist, syncID });
        return;
      }

      if (this.OriginalPlaylist != originalPlaylist)
        return;

      foreach (var frame in ActiveFrames.ToList())
      {
        await frame.RefreshSync(syncID);
      }

    }

    /// <summary>
    /// The key is a zero-based line index into the file. An out-of-range or blank line loads
    /// nothing, but a pending purge is still attempted.
    /// </summary>
    /// <summary>
    /// Asks for a web console user's password unless one was given since the last Delete key.
    /// </summary>
    private bool Authenticate()
    {
      // The dialog only appears while not yet authenticated. After one OK, every later call
      // returns true without asking.
      if (!authenticated && new PasswordForm().ShowDialog() == DialogResult.OK)
        authenticated = true;
      return authenticated;
    }

    /// <summary>
    /// Authentication runs before the loading check, so the password dialog can appear even when
    /// the load is then refused. For example, key 2 loads the third line of the file, which is
    /// resolved under the playlist folder.
    /// </summary>
    public async void LoadKey(int key, string file, bool skipAuth)
    {
      if (!skipAuth && !Authenticate())
        return;
     
      if (loading || CheckFrames.Count > 0)
        return;
      file = Path.Combine(EMSConsts.GetPlaylistPath(), file);
      if (File.Exists(file))
      {
        loading = true;

        var players = File.ReadAllLines(file);
        if (key < players.Length)
        {
          if (!string.IsNullOrEmpty(players[key]))
          {
            await EMSService.CreateFramesOnScreen(this, players[key], false);
          }
        }
        await PurgeCheckpointFrames();
        loading = false;
      }
    }

    private EmsTriggerData LoadTriggers(string fileName)
    {
      fileName = Path.Combine(EMSConsts.GetPlaylistPath(), fileName);
      if (File.Exists(fileName))
      {
        string json = File.ReadAllText(fileName);
        return JsonConvert.DeserializeObject<EmsTriggerData>(json);
      }
      else  //compatibility with xml version
      {

        // Fallback: line i of key.xml becomes hot key F1+i, so the third line maps to F3. Blank
        // lines are kept but never match in KeyUp, and lines past the twelfth map to F13 and
        // above.
        fileName = Path.ChangeExtension(fileName, ".xml");
        if (File.Exists(fileName))
        {
          var files = File.ReadAllLines(fileName);
          EmsTriggerData data = new EmsTriggerData();
          data.Files = new List<EmsKeyFile>();
          for (int ii = 0; ii < files.Length; ii++)
          {
            data.Files.Add(new EmsKeyFile()
            {
              File = files[ii],
              HotKey = (int)Keys.F1 + ii
            });
          }
          return data;
        }
      }
      return null;
    }

      

    public async void EMSScreen_KeyUp(object sender, KeyEventArgs e)
    {
      // Ctrl+Delete tears the screen down and exits. Execution still falls through to the next
      // check, which also clears the password.
      if (e.KeyCode == Keys.Delete && e.Control) // clear everything 
      {
        await EMSServiceProvider.DestroyScreen();
        Application.Exit();
      }
      if (e.KeyCode == Keys.Delete) // clear passsword 
      {
        authenticated = false;
      }
      else if (this.HotKeyData != null)
      {
        // The first entry with this key code and a non-empty file wins. Its value is passed to
        // EMSService as is, without the playlist folder.
        var file = HotKeyData.Files?.FirstOrDefault(x => x.HotKey == (int)e.KeyCode && !string.IsNullOrEmpty(x.File));
        if (file != null)
        {
          if (!Authenticate())
            return;
          if (loading || CheckFrames.Count > 0)
            return;

          loading = true;
          await EMSService.CreateFramesOnScreen(this, file.File, false);
          await PurgeCheckpointFrames();
          loading = false;
        }
      }
      else
      {
        if (e.KeyCode == Keys.F1)
          LoadKey(0);
        else if (e.KeyCode == Keys.F2)
          LoadKey(1);
        else if (e.KeyCode == Keys.F3)
          LoadKey(2);
        else if (e.KeyCode == Keys.F4)
          LoadKey(3);
        else if (e.KeyCode == Keys.F5)
          LoadKey(4);
        else if (e.KeyCode == Keys.F6)
          LoadKey(5);
        else if (e.KeyCode == Keys.F7)
          LoadKey(6);
        else if (e.KeyCode == Keys.F8)
          LoadKey(7);
        else if (e.KeyCode == Keys.F9)
          LoadKey(8);
        else if (e.KeyCode == Keys.F10)
          LoadKey(9);
        else if (e.KeyCode == Keys.F11)
          LoadKey(10);
        else if (e.KeyCode == Keys.F12)
          LoadKey(11);
      }
    }

    /// <summary>
    /// Logs the window bounds on each tick, every 1000 ms once the timer runs.
    /// </summary>
    private void tmrDetecion_Tick(object sender, EventArgs e)
    {
      Logger.WriteLog("SCREEN_DETECT", "Screen X:{0} Y:{1} Width:{2} Height:{3}", Left, Top, Width, Height);
    }

    /// <summary>
    /// MyScrDesc must be assigned before the form is shown; the original bounds are logged first so
    /// the move can be compared in the log.
    /// </summary>
    private void EMSScreen_Load(object sender, EventArgs e)
    {
      Logger.WriteLog("SCREEN_ORGSIZE", "Screen X:{0} Y:{1} Width:{2} Height:{3}", Left, Top, Width, Height);
      this.Left = MyScrDesc.Left;
      this.Top = MyScrDesc.Top;
      this.Width = MyScrDesc.Width;
      this.Height = MyScrDesc.Height;
      Logger.WriteLog("SCREEN_LOCALSIZE", "Screen X:{0} Y:{1} Width:{2} Height:{3}", Left, Top, Width, Height);
    }

    private void EMSScreen_Deactivate(object sender, EventArgs e)
    {
      // When top-most mode is wanted by the service or the current play event, losing focus brings
      // the window back to the front.
      if (EMSService.TopMostWindow || (ActPlayEvent != null && ActPlayEvent.MakePlayerTopMost))
      {
        this.TopMost = true;
        this.Activate();
      }
    }


    private void EMSScreen_Resize(object sender, EventArgs e)
    {
      if (EMSService.TopMostWindow || (ActPlayEvent!=null && ActPlayEvent.MakePlayerTopMost))
      {
        this.TopMost = true;
        this.Activate();
      }
    }

    public async Task BroadcastData(string data)
    {
      // Only frames with a selected item receive the data, one at a time in list order.
      var players= ActiveFrames.Where(x => x.SelectedItem !=null).ToList();
      foreach (var player in players)
      {
        await player.SelectedItem?.BroadcastData(data);
      }
    }

  }
}
