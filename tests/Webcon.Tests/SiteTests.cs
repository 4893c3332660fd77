/*
 * Exercises the web console through WebSession, which logs in, loads pages and posts them back
 * like a browser, against the site that the shared WebconHost serves. Each test seeds files under
 * the host's root with Put or through the pages, does one job, then checks the lblError text, the
 * files on disk and, where the player should be told, the next message the host captured.
 * ClearMessages always comes before the post whose message is read, so NextMessage returns that
 * post's message. The password test puts the user database back afterwards, because the other
 * logins use admin/admin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Webcon.Tests
{
	/// <summary>Each job of the web console, run from the started site the way a browser runs it.</summary>
	[Collection("webcon")]
	public class SiteTests
	{
		/// <summary>
		/// xUnit passes this in. Tests of the 'webcon' collection run one after another, not in
		/// parallel.
		/// </summary>
		readonly WebconHost host;
		public SiteTests(WebconHost host) { this.host = host; }

		/// <summary>
		/// Each call gives a new session with its own cookie container, already past the login
		/// page.
		/// </summary>
		WebSession LoggedIn()
		{
			var web = new WebSession(host.BaseUrl);
			web.Login();
			return web;
		}

		/// <summary>
		/// Writes straight to disk under the host root, outside the site, so a page loaded
		/// afterwards sees the file.
		/// </summary>
		string Put(string relative, string text)
		{
			string path = host.PathOf(relative);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Arguments pair up as key, value, key, value, and a later duplicate key overwrites an
		/// earlier one. An odd count throws IndexOutOfRangeException on the last key. A null value
		/// is kept, and Post then drops that field from the form.
		/// </summary>
		static Dictionary<string, string> Set(params string[] kv)
		{
			var d = new Dictionary<string, string>();
			for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
			return d;
		}

		string CreatePlaylist(WebSession web, string name)
		{
			// The page is loaded first so that Post has its form fields to send back. The returned
			// path is where <name>.ems is expected, unchecked here.
			web.Get("playlist.aspx");
			web.Post(Set("txtNewFilename", name), "btnCreate");
			return host.PathOf("Playlist/" + name + ".ems");
		}

		// ---- login, logout, the login check

		[Fact]
		public void Login_OpensTheScreenPage_Logout_EndsTheSession()
		{
			var web = new WebSession(host.BaseUrl);
			web.Get("media.aspx");
			// Without a session, a protected page shows the login form, recognised by its username
			// field.
			Assert.Contains("txtUsername", web.Page);          // login check: back to the login page

			web.Login();
			Assert.EndsWith("/screen.aspx", web.Url);
			// The screen page's port box shows the port the host's player uses.
			Assert.Equal(WebconHost.PlayerPort.ToString(), web.Value("txtPortNo"));
			web.Get("media.aspx");
			Assert.Contains("id=\"MyGrid\"", web.Page);

			web.Get("logout.aspx");
			Assert.Contains("txtUsername", web.Page);
			web.Get("media.aspx");
			Assert.Contains("txtUsername", web.Page);
		}

		[Fact]
		public void Login_WithAWrongPassword_IsRefused()
		{
			var web = new WebSession(host.BaseUrl);
			web.Login("admin", "wrong");
			Assert.Equal("Invalid username and/or password.", web.Error);
			// A refused login leaves no session, so the next protected page is the login form
			// again.
			web.Get("screen.aspx");
			Assert.Contains("txtUsername", web.Page);
		}

		// ---- screen settings

		[Fact]
		public void Screen_Update_SavesTheDescriptor_AndSendsRefreshScreen()
		{
			var web = LoggedIn();
			host.ClearMessages();
			// Changing one field reposts every other screen field as the page showed it, so only
			// Width changes in the descriptor.
			web.Post(Set("txtWidth", "800"), "btnUpdate");
			Assert.Equal("Screen descriptor saved successfully.", web.Error);
			Assert.Contains("<Width>800</Width>", File.ReadAllText(host.PathOf("Player/ems_screen.xml")));
			Assert.Equal("TO:EMSSCREEN;SCRNAME:SCREEN1;CMD:REFRESH_SCREEN<EMS_EOT>", host.NextMessage());

			// A colour the descriptor's reader cannot take back is refused, and the file stays readable.
			web.Post(Set("txtBackColorR", "300"), "btnUpdate");
			Assert.NotEqual("Screen descriptor saved successfully.", web.Error);
			Assert.DoesNotContain("<BackColorR>300</BackColorR>", File.ReadAllText(host.PathOf("Player/ems_screen.xml")));
		}

		// ---- profile

		[Fact]
		public void Profile_ChangesThePassword()
		{
			// The user database is read as text and written back in finally, so the new password
			// never reaches later tests that log in as admin/admin.
			string db = host.PathOf("DB/EmsPlayWeb.xml"), saved = File.ReadAllText(db);
			try
			{
				var web = LoggedIn();
				web.Get("profile.aspx");
				// A confirm value different from the new password must be refused before anything
				// is stored.
				web.Post(Set("txtOld", "admin", "txtNew", "s3cret", "txtConfirm", "other"), "btnUpdate");
				Assert.Equal("Confirm password mismatch.", web.Error);
				web.Post(Set("txtOld", "admin", "txtNew", "s3cret", "txtConfirm", "s3cret"), "btnUpdate");
				Assert.Equal("Password changed successfully.", web.Error);

				// A separate session proves the password was stored, not just accepted by this
				// page.
				var again = new WebSession(host.BaseUrl);
				again.Login("admin", "s3cret");
				Assert.EndsWith("/screen.aspx", again.Url);
			}
			finally { File.WriteAllText(db, saved); }
		}

		// ---- media

		[Fact]
		public void Media_Upload_SavesANewFile()
		{
			var web = LoggedIn();
			web.Get("media.aspx");
			// btnAdd switches the page to upload mode. The next Post sends multipart data with the
			// file under the MyFile field.
			web.Post(null, "btnAdd");
			Assert.Contains("Media File Upload - New", web.Page);
			web.Post(null, "btnUpload", fileField: "MyFile", fileName: "up.jpg", fileData: Encoding.ASCII.GetBytes("picture"));
			Assert.Equal("Media file <b>up.jpg</b> uploaded successfully.", web.Error);
			Assert.Equal("picture", File.ReadAllText(host.PathOf("Media/up.jpg")));
		}

		[Fact]
		public void Media_ReUpload_OverwritesTheFile()
		{
			Put("Media/re.jpg", "old");
			var web = LoggedIn();
			web.Get("media.aspx");
			// Click searches only the grid row holding re.jpg, so that file's Re-Upload link is
			// followed.
			web.Click("Re-Upload", "re.jpg");
			Assert.Contains("Media File Upload - Re-Upload", web.Page);
			web.Post(null, "btnUpload", fileField: "MyFile", fileName: "re.jpg", fileData: Encoding.ASCII.GetBytes("new"));
			Assert.Equal("Media file <b>re.jpg</b> uploaded successfully.", web.Error);
			Assert.Equal("new", File.ReadAllText(host.PathOf("Media/re.jpg")));
		}

		[Fact]
		public void Media_List_SortsBySize()
		{
			Put("Media/sort-a.jpg", new string('x', 5000));
			Put("Media/sort-b.jpg", "x");
			var web = LoggedIn();
			web.Get("media.aspx");
			// Before sorting, the 5000-byte sort-a is listed above sort-b. After the Size header
			// is clicked, the 1-byte sort-b comes first.
			Assert.True(web.Page.IndexOf("sort-a.jpg") < web.Page.IndexOf("sort-b.jpg"));
			web.Click("Size");
			Assert.True(web.Page.IndexOf("sort-b.jpg") < web.Page.IndexOf("sort-a.jpg"));
		}

		[Fact]
		public void Media_Rename_MovesTheFile()
		{
			Put("Media/ren.jpg", "x");
			var web = LoggedIn();
			web.Get("media.aspx");
			web.Click("Rename", "ren.jpg");
			// The edit box's posted name carries the grid's prefix, so FieldName finds it by its
			// ending in the row now in edit mode.
			web.Click("Save", "ren.jpg", Set(web.FieldName("editFileName"), "renamed.jpg"));
			Assert.Equal("File renamed successfully.", web.Error);
			Assert.True(File.Exists(host.PathOf("Media/renamed.jpg")));
			Assert.False(File.Exists(host.PathOf("Media/ren.jpg")));
		}

		[Fact]
		public void Media_Download_SendsTheFile()
		{
			Put("Media/dl.jpg", "download me");
			var web = LoggedIn();
			web.Get("media.aspx");
			web.Click("Download", "dl.jpg");
			// Bytes holds the raw body, and Content-Disposition must mark it as an attachment.
			Assert.Equal("download me", Encoding.ASCII.GetString(web.Bytes));
			Assert.Contains("attachment", web.Response.Content.Headers.ContentDisposition.ToString());
		}

		[Fact]
		public void Media_Delete_RemovesTheFile()
		{
			Put("Media/del.jpg", "x");
			var web = LoggedIn();
			web.Get("media.aspx");
			web.Click("Delete", "del.jpg");
			Assert.Equal("Media file has been deleted.", web.Error);
			Assert.False(File.Exists(host.PathOf("Media/del.jpg")));
		}

		// ---- playlists

		[Fact]
		public void Playlist_Create_WritesANewPlaylistByTheLoggedInUser()
		{
			var web = LoggedIn();
			string path = CreatePlaylist(web, "created");
			Assert.Equal("New Playlist file created.ems created successfully.", web.Error);
			// For the admin login, the new playlist records Administrator as its Author, and the
			// list page shows the new file in its own row.
			Assert.Contains("<Author>Administrator</Author>", File.ReadAllText(path));
			Assert.Contains("created.ems", web.Row("created.ems"));
		}

		[Fact]
		public void Playlist_Rename_Delete()
		{
			var web = LoggedIn();
			CreatePlaylist(web, "pl-ren");
			web.Click("Rename", "pl-ren.ems");
			// Renaming the playlist to pl-del.ems lets the same file then be deleted through its
			// new name.
			web.Click("Save", "pl-ren.ems", Set(web.FieldName("editFileName"), "pl-del.ems"));
			Assert.Equal("File renamed successfully.", web.Error);
			Assert.True(File.Exists(host.PathOf("Playlist/pl-del.ems")));
			web.Click("Delete", "pl-del.ems");
			Assert.Equal("Playlist file has been deleted.", web.Error);
			Assert.False(File.Exists(host.PathOf("Playlist/pl-del.ems")));
		}

		[Fact]
		public void Playlist_Upload_Download()
		{
			var web = LoggedIn();
			web.Get("playlist.aspx");
			web.Post(null, "btnAdd");
			web.Post(null, "btnUpload", fileField: "MyFile", fileName: "upl.ems", fileData: Encoding.ASCII.GetBytes("<EMSApp />"));
			Assert.Equal("Playlist file <b>upl.ems</b> uploaded successfully.", web.Error);
			web.Get("playlist.aspx");
			web.Click("Download", "upl.ems");
			Assert.Equal("<EMSApp />", Encoding.ASCII.GetString(web.Bytes));
		}

		[Fact]
		public void Playlist_Verify_ReportsMissingAndPresentMedia()
		{
			var web = LoggedIn();
			CreatePlaylist(web, "ver");
			// Verify opens playlist_verify with the file name in the query. The new playlist's row
			// for sample.jpg says Missing until the file is put into Media and the same URL is
			// loaded again.
			web.Click("Verify", "ver.ems");
			Assert.Contains("playlist_verify.aspx?File=ver.ems", web.Url);
			Assert.Contains("Missing", web.Row("sample.jpg"));
			Put("Media/sample.jpg", "x");
			web.Get(web.Url);
			Assert.Contains("Media File Valid", web.Row("sample.jpg"));
		}

		[Fact]
		public void Playlist_Refresh_SendsRefreshScreen()
		{
			var web = LoggedIn();
			web.Get("playlist.aspx");
			host.ClearMessages();
			web.Post(null, "btnRefresh");
			// Only the suffix is checked, so the addressing part before CMD is not fixed here.
			Assert.EndsWith(";CMD:REFRESH_SCREEN<EMS_EOT>", host.NextMessage());
		}

		// ---- playlist editor

		[Fact]
		public void PlaylistEditor_AddsEditsDeletesFramesAndPlayItems()
		{
			Put("Media/clip.jpg", "x");
			var web = LoggedIn();
			string path = CreatePlaylist(web, "edit");
			web.Get("playlist_edit.aspx?File=edit.ems");
			Assert.Equal("edit.ems", web.Label("lblFile"));

			web.Click("Screen");
			web.Post(null, "btnNewFrame");                                  // frame 2
			// A treePlaylist postback of 'sel|' plus an underscore path selects a node. 0_0_1 is
			// the second frame and 0_0_1_0 its first play item, as the play item id 2 and FrameID
			// 2 below confirm.
			web.Post(null, null, "treePlaylist", "sel|0_0_1");
			web.Post(Set("txtLeft", "100"), "btnSave");
			web.Post(null, "btnNewPlayitem");                               // play item 2 in frame 2
			web.Post(null, null, "treePlaylist", "sel|0_0_1_0");
			Assert.Equal("2", web.Label("lblPlayItemID"));
			web.Post(Set("dropMediaFile", "clip.jpg", "txtDelay", "7"), "btnSave");

			var ems = new System.Data.DataSet();
			// Read without a schema, every column is inferred as a string, so Left and Delay
			// compare as "100" and "7".
			ems.ReadXml(path);
			Assert.Equal(2, ems.Tables["EFrame"].Rows.Count);
			Assert.Equal("100", ems.Tables["EFrame"].Rows[1]["Left"]);
			var item = ems.Tables["PlayItem"].Rows[1];
			Assert.Equal(new object[] { "2", "clip.jpg", "7" }, new[] { item["FrameID"], item["FileName"], item["Delay"] });

			// Delete acts on the current tree selection: first the play item just saved, then
			// frame 2 once it is selected again. That leaves one frame and one play item.
			web.Post(null, "btnDelete");                                    // the selected play item
			web.Post(null, null, "treePlaylist", "sel|0_0_1");
			web.Post(null, "btnDelete");                                    // frame 2
			ems = new System.Data.DataSet();
			ems.ReadXml(path);
			Assert.Equal(1, ems.Tables["EFrame"].Rows.Count);
			Assert.Equal(1, ems.Tables["PlayItem"].Rows.Count);
		}

		// ---- schedule

		void AddEvent(WebSession web, string playlist, string description)
		{
			web.Get("schedule.aspx");
			web.Post(null, "btnAdd");
			// btnSelPlaylist brings up the playlist choice. Posting with dropPlaylist as the event
			// target stands in for its auto-postback.
			web.Post(null, "btnSelPlaylist");
			web.Post(Set("dropPlaylist", playlist), null, "dropPlaylist");
			// Calendar postback arguments are the day count the ASP.NET Calendar control posts,
			// counted from the base date in the code. Today and today+1 give a start and a stop
			// day one day apart.
			int today = (DateTime.Today - new DateTime(2000, 1, 1)).Days;
			web.Post(null, null, "CalStart", today.ToString());
			web.Post(null, null, "CalStop", (today + 1).ToString());
			web.Post(Set("txtDescription", description, "txtStartTime", "08:00", "txtStopTime", "18:30"), "btnSubmit");
		}

		System.Data.DataRow Event(string description)
		{
			var ds = new System.Data.DataSet();
			// Reading with the schema keeps typed columns, so the id and Priority compare as
			// numbers, StopTime casts to DateTime and Enabled to bool.
			ds.ReadXml(host.PathOf("DB/EmsPlay.xml"), System.Data.XmlReadMode.ReadSchema);
			// FirstOrDefault returns null when no event has that description, which the delete
			// check relies on.
			return ds.Tables[0].Select("Description = '" + description + "'").FirstOrDefault();
		}

		[Fact]
		public void Schedule_AddEvents_ShowsThemInTheDayView_AndSendsRefreshSchedule()
		{
			var web = LoggedIn();
			CreatePlaylist(web, "sch");
			host.ClearMessages();
			AddEvent(web, "sch.ems", "first");
			Assert.StartsWith("New Play Event added", web.Error);
			Assert.EndsWith(";CMD:REFRESH_SCHEDULE<EMS_EOT>", host.NextMessage());
			AddEvent(web, "sch.ems", "second");
			Assert.StartsWith("New Play Event added", web.Error);
			// Two events added in turn get different PlayEventIDs.
			Assert.NotEqual(Event("first")["PlayEventID"], Event("second")["PlayEventID"]);
			// The stop time typed as 18:30 is stored as a DateTime holding that time of day.
			Assert.Equal("18:30", ((DateTime)Event("second")["StopTime"]).ToString("HH:mm"));

			web.Get("schedule.aspx");
			Assert.Contains("sch.ems", web.Row("first"));
			Assert.Contains("08:00", web.Row("second"));
			int today = (DateTime.Today - new DateTime(2000, 1, 1)).Days;
			// MyCal moves the day view. Today+5 lies outside the event's start-to-stop span;
			// today+1, its stop day, still shows it.
			web.Post(null, null, "MyCal", (today + 5).ToString());       // another day: not scheduled
			Assert.DoesNotContain("first", web.Page);
			web.Post(null, null, "MyCal", (today + 1).ToString());
			Assert.Contains("sch.ems", web.Row("first"));
		}

		[Fact]
		public void Schedule_EditEvent_SavesIt()
		{
			var web = LoggedIn();
			CreatePlaylist(web, "sch-edit");
			AddEvent(web, "sch-edit.ems", "to edit");
			web.Get("schedule_event.aspx?PlayEventID=" + Event("to edit")["PlayEventID"]);
			Assert.Equal("to edit", web.Value("txtDescription"));
			web.Post(Set("txtDescription", "edited", "txtPriority", "5"), "btnSubmit");
			Assert.StartsWith("Play Event saved", web.Error);
			// Priority is compared as the int 5, so it is stored in a typed column, not as text.
			Assert.Equal(5, Event("edited")["Priority"]);
		}

		[Fact]
		public void Schedule_SwitchOff_AndDelete()
		{
			var web = LoggedIn();
			CreatePlaylist(web, "sch-off");
			AddEvent(web, "sch-off.ems", "switch off");
			web.Get("schedule.aspx");
			// The checkbox name is read from the event's row. Set with a null value drops it from
			// the form, the way a browser leaves out an unchecked box.
			string onBox = System.Text.RegularExpressions.Regex.Match(web.Row("switch off"), "name=\"([^\"]*chkOn)\"").Groups[1].Value;
			host.ClearMessages();
			web.Post(Set(onBox, null), "btnSave");
			Assert.Equal("Settings saved.", web.Error);
			Assert.Equal(false, Event("switch off")["Enabled"]);
			Assert.EndsWith(";CMD:REFRESH_SCHEDULE<EMS_EOT>", host.NextMessage());

			web.Click("Delete", "switch off");
			Assert.Equal("Play Event deleted.", web.Error);
			Assert.Null(Event("switch off"));
		}

		// ---- LED messages

		[Fact]
		public void LedMessage_Transmit_WritesTheMessageAndTheHistory()
		{
			var web = LoggedIn();
			web.Get("alphamsg.aspx");
			// R 255, G 0 and B 16 become the hex colour 0xff0010: ff, 00, 10.
			web.Post(Set("txtMessage", "Hello LED", "txtR", "255", "txtG", "0", "txtB", "16"), "btnTransmit");
			string led = File.ReadAllText(host.PathOf("Player/ledmsg.xml"));
			Assert.Contains("<Message>Hello LED</Message>", led);
			Assert.Contains("<Color>0xff0010</Color>", led);
			Assert.Contains("Hello LED", File.ReadAllText(host.PathOf("Player/storagemsg.xml")));
			// The angle brackets make Row match the history cell's text rather than the message
			// box that may still hold the value.
			Assert.Contains("<td>0xff0010</td>", web.Row(">Hello LED<"));
		}

		[Fact]
		public void LedMessage_Edit_Delete_Clear()
		{
			var web = LoggedIn();
			web.Get("alphamsg.aspx");
			web.Post(Set("txtMessage", "keep", "txtR", "1", "txtG", "2", "txtB", "3"), "btnTransmit");
			web.Post(Set("txtMessage", "drop"), "btnTransmit");
			web.Click("Edit", ">keep<");
			// Edit fills the form from the history entry, colour components included, so txtB
			// shows 3.
			Assert.Equal("keep", web.Value("txtMessage"));
			Assert.Equal("3", web.Value("txtB"));
			web.Click("Delete", ">drop<");
			string history = File.ReadAllText(host.PathOf("Player/storagemsg.xml"));
			Assert.Contains("keep", history);
			Assert.DoesNotContain("drop", history);
			web.Post(null, "btnClear");
			// Clearing removes the history file itself, not just its entries.
			Assert.False(File.Exists(host.PathOf("Player/storagemsg.xml")));
		}

		// ---- handlers

		[Fact]
		public void GetKeys_ListsTheTriggerPlaylistsWithTheirComments()
		{
			Put("Playlist/key1.ems", "<EMSApp><EMSFile><FileName>key1.ems</FileName><Comments>Lobby loop</Comments></EMSFile></EMSApp>");
			Put("Playlist/trigger.xml", "key1.ems\nnone.ems");
			var web = new WebSession(host.BaseUrl);
			// GetKeys needs no login. The expected output lists key1.ems with its Comments text,
			// and none.ems, which has no playlist file, does not appear by name.
			Assert.Equal("key1.ems\nLobby loop\n\n\n", web.Get("GetKeys.ashx"));
		}

		static string Activate(WebSession web, string key, string user, string password, string time, string hash = null)
		{
			// Unless a hash is given, it is the Base64 of SHA-256 over key, the salt text,
			// password and time, joined in that order as UTF-8. The hash is escaped for the query
			// because Base64 can contain '+', '/' and '='.
			hash = hash ?? Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key + "HASH_SALT_PLACEHOLDER" + password + time)));
			return web.Get("ActivateKey.ashx?Key=" + key + "&User=" + user + "&Time=" + time + "&Hash=" + Uri.EscapeDataString(hash));
		}

		static string Now()
		{
			// The time is whole seconds since UTC midnight. Within the last 10 s of the day, the
			// test waits 15 s so the value is taken after midnight and not just before the count
			// starts again.
			if (DateTime.UtcNow.TimeOfDay.TotalSeconds > 86390) Thread.Sleep(15000);   // not across midnight
			return ((int)DateTime.UtcNow.TimeOfDay.TotalSeconds).ToString();
		}

		[Fact]
		public void ActivateKey_WithAValidHash_SendsTheKeyToThePlayer()
		{
			var web = new WebSession(host.BaseUrl);
			host.ClearMessages();
			Assert.Equal("OK", Activate(web, "5", "admin", "admin", Now()));
			// A valid activation passes the key to the player as KEY plus the key number and the
			// terminator.
			Assert.Equal("KEY 5<EMS_EOT>", host.NextMessage());
		}

		[Fact]
		public void ActivateKey_RefusesMissingArgumentsABadHashAndAStaleTime()
		{
			var web = new WebSession(host.BaseUrl);
			// The codes are 1 when User is missing, 2 for a time that is not a number, 3 for a
			// wrong password, a bad hash or an unknown user, and 4 for a stale time.
			Assert.Equal("1", web.Get("ActivateKey.ashx?Key=5&Time=1&Hash=x"));
			Assert.Equal("2", Activate(web, "5", "admin", "admin", "noon"));
			Assert.Equal("3", Activate(web, "5", "admin", "wrong", Now()));
			Assert.Equal("3", Activate(web, "5", "admin", "admin", Now(), "bad"));
			Assert.Equal("3", Activate(web, "5", "nobody", "", Now()));
			// Half a day away from now, wrapping past midnight: at 10000 s the stale time is
			// (10000+43200)%86400 = 53200.
			string stale = ((int)DateTime.UtcNow.TimeOfDay.TotalSeconds + 43200) % 86400 + "";
			Assert.Equal("4", Activate(web, "5", "admin", "admin", stale));
		}

		// ---- error paths the pages check

		[Fact]
		public void MissingFiles_AreReported()
		{
			var web = LoggedIn();
			web.Get("playlist_verify.aspx?File=nope.ems");
			Assert.Equal("File <b>nope.ems</b> not found", web.Error);
			web.Get("playlist_edit.aspx?File=nope.ems");
			Assert.Equal("File <b>nope.ems</b> not found", web.Error);
			web.Get("file_upload.aspx?Type=Media&File=nope.jpg&Ref=media.aspx");
			Assert.Contains("nope.jpg (file not found)", web.Page);
			// An upload part with an empty file name and no bytes counts as no file selected.
			web.Post(null, "btnUpload", fileField: "MyFile", fileName: "", fileData: new byte[0]);
			Assert.Equal("No file selected", web.Error);
		}

		[Fact]
		public void PathEscapes_AreRefused()
		{
			var web = LoggedIn();
			web.Get("file_upload.aspx?Type=Media&Ref=media.aspx");
			// '..' as the whole name is refused. '../escape.jpg' is stored as escape.jpg inside
			// Media, so the directory part is dropped and not followed.
			web.Post(null, "btnUpload", fileField: "MyFile", fileName: "..", fileData: Encoding.ASCII.GetBytes("x"));
			Assert.Equal("Invalid filename", web.Error);
			web.Post(null, "btnUpload", fileField: "MyFile", fileName: "../escape.jpg", fileData: Encoding.ASCII.GetBytes("x"));
			Assert.False(File.Exists(host.PathOf("escape.jpg")));
			Assert.True(File.Exists(host.PathOf("Media/escape.jpg")));

			Put("Media/stay.jpg", "x");
			web.Get("media.aspx");
			web.Click("Rename", "stay.jpg");
			// A rename target with a directory part is refused, and the file keeps its name.
			web.Click("Save", "stay.jpg", Set(web.FieldName("editFileName"), "../stay.jpg"));
			Assert.Equal("The filename you have entered is not valid.", web.Error);
			Assert.True(File.Exists(host.PathOf("Media/stay.jpg")));

			// A new playlist name that climbs out of Playlist is refused and no file is written
			// outside it.
			CreatePlaylist(web, "../outside");
			Assert.Equal("Filename ../outside.ems is not valid.", web.Error);
			Assert.False(File.Exists(host.PathOf("outside.ems")));
		}
	}
}
