/*
 * Runs the command-center library end to end from the console. It resolves its arguments with
 * defaults and points the settings, log and audit start-up paths at the executable's folder before
 * loading the settings. It then reads a playlist XML into a DataSet and prints its frames and
 * items. Finally it pings a player, asks it to refresh its playlists and prints the player's file
 * list. The exit code is 1 only when the ping or the refresh throws.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using EmsCommandCenter;
using JalvoZo.Models;
using TELLERA;

namespace EmsCommandExample
{
    /// <summary>
    /// A caller of the command-center library: loads the settings, reads a playlist, sends a
    /// command to a player and lists the player's files.
    /// Usage: EmsCommandExample.exe [playlist.ems] [player host] [player port] [screen name]
    /// </summary>
    static class Program
    {
        static async Task<int> Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The arguments are positional, so giving a host requires giving the playlist first;
            // each missing argument falls back to the default on its own line.
            string playlistFile = args.Length > 0 ? args[0] : Path.Combine(folder, "Lobby.ems");
            string host = args.Length > 1 ? args[1] : "127.0.0.1";
            // A port argument that is not a whole number makes int.Parse throw here, before
            // anything is loaded.
            int port = args.Length > 2 ? int.Parse(args[2]) : 7070;
            string screen = args.Length > 3 ? args[3] : "Screen1";

            // The static start-up paths are assigned ahead of every call that reads settings or
            // writes a log.
            EmsAppData.StartupPath = folder;
            Logger.StartupPath = AuditTrail.StartupPath = folder;
            await GlobalSettings.LoadSettings(new AppRegistry(EmsAppData.GetSettingsFile()), false);
            Console.WriteLine("Settings: work folder '{0}', command server {1}", GlobalSettings.WorkFolder, GlobalSettings.CommandServerAddress);
            Console.WriteLine("Database: {0}", EmsAppData.GetDbConnString());

            var ds = new DataSet();
            ds.ReadXml(playlistFile);
            var playlist = new PlaylistBase<FrameBase<PlayItemBase>, PlayItemBase>();
            playlist.Read(ds);
            Console.WriteLine("Playlist {0}: {1}x{2}, {3} frames", playlist.DisplayName, playlist.Width, playlist.Height, playlist.Frames.Count);
            foreach (var frame in playlist.Frames)
                foreach (var item in frame.Items)
                    Console.WriteLine("  {0}: {1} ({2} s)", frame.Name, item.FileName, item.Delay);

            var display = new EmsDisplay { DisplayName = screen, ControlHost = host, ControlPort = port };
            try
            {
                // The answer is trimmed before printing. An exception from either call ends the
                // run with exit code 1, so the listing below runs only when both calls returned.
                Console.WriteLine("Player answered: {0}", (await PublishOperations.SendMsgToScr(display, "PING", true)).Trim());
                await PublishOperations.SendCmdToScr(display, "REFRESH_PLAYLISTS");
            }
            catch (Exception ex)
            {
                Console.WriteLine("No player at {0}:{1}: {2}", host, port, ex.Message);
                return 1;
            }
            var lister = new PublishLister(host, port, "LIST ACTIVE");
            lister.StartToEnd();
            Console.WriteLine("Player files: {0}", lister.Files.Count);
            foreach (var f in lister.Files)
                Console.WriteLine("  {0}  {1} bytes  {2:s}", f.File, f.Size, f.LastWrite);
            return 0;
        }
    }
}
