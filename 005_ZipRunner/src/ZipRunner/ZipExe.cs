/*
 * Reads window placement, run mode and other settings from command-line switches, and keeps named
 * entries inside a zip-format data file that defaults to the process name plus ".epc". Forms get
 * their position, size and transparency from SetForm. WriteFile, DeleteFile and ReadFile each open
 * the data file, find an entry by its file name and close the archive again. ExtractAll copies
 * every entry to a folder. The config methods serialize a typed object as XML, either into an
 * entry of the data file or into a file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ZipRunner
{
	public class ZipExe
	{
		/// <summary>
		/// Defaults to the primary screen's working area; the constructor switches can override
		/// each value.
		/// </summary>
		public int X = Screen.PrimaryScreen.WorkingArea.Left, Y = Screen.PrimaryScreen.WorkingArea.Top;
		public int WIDTH = Screen.PrimaryScreen.WorkingArea.Width, HEIGHT = Screen.PrimaryScreen.WorkingArea.Height;
		public int DURATION;

		public ZipMode MODE;

		public const string CONFIG_FILE = "config.xml";
		public const string EXE_FILE = "plugin.exe";
		public const string ZIP_RUNNER = "ZipRunner.exe";

		/// <summary>
		/// Relative name, so it resolves against the current working directory.
		/// </summary>
		public string DATA_FILE = Process.GetCurrentProcess().ProcessName + ".epc";
		public string LOG_DIRECTORY = Application.StartupPath;

		public bool EXTRACTED = false;

		public Color TRANSPARENT_KEY = Color.Transparent;

		public string PLAYER_ID = "";
		public int PlaylistWidth;
		public int PlaylistHeight;

		public ZipExe() { }

		public ZipExe(string dataFile)
		{
			DATA_FILE = dataFile;
		}

		/// <summary>
		/// Each switch is matched by prefix and its value taken after the prefix, e.g. "-x=120"
		/// gives Substring(3) = "120". A failed TryParse still assigns its out field, leaving 0. A
		/// repeated switch overrides the earlier one, and unknown arguments are ignored.
		/// </summary>
		public ZipExe(string[] args)
		{
			foreach (var arg in args)
			{
				if (arg.StartsWith("-data="))
				{
					DATA_FILE = arg.Substring(6);
				}
				else if (arg.StartsWith("-x="))
				{
					int.TryParse(arg.Substring(3), out X);
				}
				else if (arg.StartsWith("-y="))
				{
					int.TryParse(arg.Substring(3), out Y);
				}
				else if (arg.StartsWith("-width="))
				{
					int.TryParse(arg.Substring(7), out WIDTH);
				}
				else if (arg.StartsWith("-height="))
				{
					int.TryParse(arg.Substring(8), out HEIGHT);
				}
				else if (arg.StartsWith("-duration="))
				{
					int.TryParse(arg.Substring(10), out DURATION);
				}
				else if (arg.StartsWith("-playerid="))
				{
					PLAYER_ID = arg.Substring(10);
				}
				else if (arg.StartsWith("-scale="))
				{
					// "-scale=1920,1080" sets PlaylistWidth 1920 and PlaylistHeight 1080;
					// "-scale=800" sets only the width.
					var sp = arg.Substring(7).Split(',');
					if (sp.Length > 0)
					{
						int.TryParse(sp[0], out PlaylistWidth);
					}

					if (sp.Length > 1)
					{
						int.TryParse(sp[1], out PlaylistHeight);
					}
				}
				else if (arg == "-configure")
				{
					MODE = ZipMode.Configuring;
				}
				else if (arg == "-preview")
				{
					MODE = ZipMode.Previewing;
				}
				else if (arg.StartsWith("-log="))
				{
					LOG_DIRECTORY = arg.Substring(5);
					TELLERA.Logger.SetLogFile(LOG_DIRECTORY);
				}
				else if (arg.StartsWith("-create="))
				{
					// Runs while parsing, so switches after this one are applied after the zip is
					// created.
					Program.CreateZip(Path.GetDirectoryName(Application.ExecutablePath), arg.Substring(8), System.Reflection.Assembly.GetEntryAssembly());
					MODE = ZipMode.Creating;
				}
			}
		}

		/// <summary>
		/// Configuring mode uses TRANSPARENT_KEY as both back colour and key unless it is
		/// Color.Transparent. Other modes make a top-level form's own back colour transparent,
		/// while a child form gets a transparent back colour.
		/// </summary>
		public void SetForm(Form f, bool enableTransparency = true)
		{
			f.Left = X;
			f.Top = Y;
			f.Width = WIDTH;
			f.Height = HEIGHT;

			if (enableTransparency)
			{
				if (MODE == ZipMode.Configuring)
				{
					if (TRANSPARENT_KEY != Color.Transparent)
					{
						// Not Transparent key:  Window key set to wrapper transparent color
						f.TransparencyKey = f.BackColor = TRANSPARENT_KEY;
					}
					else
					{
						// Transparent key:  Window key set to default control color
						f.BackColor = Color.FromKnownColor(KnownColor.Control);
						f.TransparencyKey = Color.Transparent;
					}
				}
				else
				{
					if (f.Parent == null)
						f.TransparencyKey = f.BackColor;
					else
						f.BackColor = Color.Transparent;
				}
			}
		}

		public void WriteFile(string fileName, string sourceFile)
		{
			WriteFile(fileName, s =>
			{
				using (var fs = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
					fs.CopyTo(s);
				return true;
			});
		}

		/// <summary>
		/// Opens or creates DATA_FILE in update mode, and the archive is written back when it is
		/// disposed. The first entry whose Name matches is used, so entries in different folders
		/// with the same file name share a match. The writer's return value is ignored.
		/// </summary>
		public void WriteFile(string fileName, FileFunction writer)
		{
			using (FileStream zipToUpdate = new FileStream(DATA_FILE, FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				using (ZipArchive archive = new ZipArchive(zipToUpdate, ZipArchiveMode.Update))
				{
					ZipArchiveEntry entry = archive.Entries.FirstOrDefault(z => z.Name == fileName);
					if (entry == null)
						entry = archive.CreateEntry(fileName);

					using (var s = entry.Open())
					{
						// Truncates old content so that shorter new data leaves no stale tail.
						s.SetLength(0);
						writer(s);
					}
				}
			}
		}

		public void DeleteFile(string fileName)
		{
			using (FileStream zipToUpdate = new FileStream(DATA_FILE, FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				using (ZipArchive archive = new ZipArchive(zipToUpdate, ZipArchiveMode.Update))
				{
					ZipArchiveEntry entry = archive.Entries.FirstOrDefault(z => z.Name == fileName);
					if (entry != null)
						entry.Delete();
				}
			}
		}

		/// <summary>
		/// Returns false when the data file or the entry is missing, and otherwise returns the
		/// reader's result. The stream is valid only inside the callback.
		/// </summary>
		public bool ReadFile(string fileName, FileFunction reader)
		{
			if (!File.Exists(DATA_FILE))
				return false;

			using (FileStream zipToOpen = new FileStream(DATA_FILE, FileMode.Open, FileAccess.Read))
			{
				using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
				{
					ZipArchiveEntry entry = archive.Entries.FirstOrDefault(z => z.Name == fileName);
					if (entry == null)
						return false;

					using (var s = entry.Open())
						return reader(s);
				}
			}
		}

		/// <summary>
		/// Flattens the archive: each entry goes to destPath under its bare Name, so equal names
		/// overwrite one another. Directory entries have an empty Name and are skipped.
		/// </summary>
		public async System.Threading.Tasks.Task ExtractAll(string destPath)
		{
			using (FileStream zipToOpen = new FileStream(DATA_FILE, FileMode.Open, FileAccess.Read))
			{
				using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
				{
					foreach (var entry in archive.Entries)
					{
						if (string.IsNullOrEmpty(entry.Name))
							continue;
						using (Stream sourceStream = entry.Open())
						{
							using (Stream destStream = new FileStream(Path.Combine(destPath, entry.Name), FileMode.Create))
							{
								await sourceStream.CopyToAsync(destStream);
								await destStream.FlushAsync();
							}
						}
					}
				}
			}
		}

		public delegate bool FileFunction(Stream stream);

		/// <summary>
		/// Starts from new T, so a missing file, a missing entry, a null result or a failed
		/// deserialization all yield defaults. o.Load(this) is then called in every case.
		/// </summary>
		public T LoadConfig<T>(string configFile = CONFIG_FILE) where T : class, ZipConfiguration, new()
		{
			T o = new T();
			ReadFile(configFile, s =>
			{
				try
				{
					XmlSerializer ser = new XmlSerializer(typeof(T));
					T loaded = ser.Deserialize(s) as T;
					if (loaded == null)
						loaded = new T();
					o = loaded;
					return true;
				}
				catch (Exception ex)
				{
					TELLERA.Logger.WriteLog("LOAD", ex);
					return false;
				}
			});
			o.Load(this);
			return o;
		}

		/// <summary>
		/// Relative paths resolve against the startup folder. Any exception, including a missing
		/// file, is logged and returns null, and Load is not called here.
		/// </summary>
		public T LoadLocalConfig<T>(string configFile = CONFIG_FILE) where T : class, ZipConfiguration, new()
		{
			try
			{
				T o = new T();
				using (FileStream fs = new FileStream(Path.IsPathRooted(configFile) ? configFile : Path.Combine(Application.StartupPath, configFile), FileMode.Open))
				{
					XmlSerializer ser = new XmlSerializer(typeof(T));
					o = ser.Deserialize(fs) as T;
				}
				if (o == null)
					o = new T();
				return o;
			}
			catch (Exception ex)
			{
				TELLERA.Logger.WriteLog("LOAD", ex);
				return null;
			}
		}

		public void SaveConfig<T>(T o, string configFile = CONFIG_FILE)
		{
			// Serialization errors are logged and not rethrown.
			WriteFile(configFile, s =>
			{
				try
				{
					XmlSerializer ser = new XmlSerializer(typeof(T));
					ser.Serialize(s, o);
					return true;
				}
				catch (Exception ex)
				{
					TELLERA.Logger.WriteLog("SAVE", ex);
					return false;
				}
			});
		}

		public void SaveLocalConfig<T>(T o, string configFile = CONFIG_FILE)
		{
			try
			{
				// OpenOrCreate followed by SetLength(0) replaces any previous content of the file.
				using (FileStream fs = new FileStream(Path.IsPathRooted(configFile) ? configFile : Path.Combine(Application.StartupPath, configFile), FileMode.OpenOrCreate))
				{
					fs.SetLength(0);
					XmlSerializer ser = new XmlSerializer(typeof(T));
					ser.Serialize(fs, o);
				}
			}
			catch (Exception ex)
			{
				TELLERA.Logger.WriteLog("SAVE", ex);
			}
		}
	}
}
