/*
 * Creates and archives the on-disk work folder of a display group and exports the DisplayGroup
 * table. Every path is GlobalSettings.WorkFolder plus DISPLAY_GROUP_{id}, with one fixed subfolder
 * per content kind. Each EmsDisplayGroup helper delegates to its int overload, so both overloads
 * give identical paths.
 */
using EmsCommandCenter.EMS.Operations;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;

namespace EmsCommandCenter
{
    public class DisplayGroupOperations
    {

        /// <summary>
        /// Creates the group root first, then the Schedule, Playlist, Media, Audio, Plugin and
        /// Specific subfolders. Each creation is awaited before the next starts.
        /// </summary>
        public static async Task CreateWorkFolder(EmsDisplayGroup edg)
        {
            await FileOperations.CreateDirectory(GetWorkFolder(edg));
            await FileOperations.CreateDirectory(GetScheduleFolder(edg));
            await FileOperations.CreateDirectory(GetPlaylistFolder(edg));
            await FileOperations.CreateDirectory(GetMediaFolder(edg));
            await FileOperations.CreateDirectory(GetAudioFolder(edg));
            await FileOperations.CreateDirectory(GetPluginFolder(edg));
            await FileOperations.CreateDirectory(GetSpecificFolder(edg));
        }

        /// <summary>
        /// Moves the whole work folder to ArchiveFolder\DISPLAY_GROUP_{id}. A failure is logged
        /// under the DeleteDisplayGroup prefix and not rethrown, so the caller carries on either
        /// way.
        /// </summary>
        public static async Task ArchiveWorkFolder(EmsDisplayGroup edg) 
        {
            string currentFolder = GetWorkFolder(edg);
            string archiveFolder = Path.Combine(GlobalSettings.ArchiveFolder, "DISPLAY_GROUP_" + edg.DisplayGroupID);
            try 
            {
                await FileOperations.MoveToArchive(currentFolder, archiveFolder);
            }
            catch(Exception ex)
            {
                Logger.WriteLog("DeleteDisplayGroup", ex);
            }
        }

        /// <summary>
        /// Example: ID 7 gives WorkFolder\DISPLAY_GROUP_7, and GetMediaFolder(7) gives
        /// WorkFolder\DISPLAY_GROUP_7\Media.
        /// </summary>
        public static string GetWorkFolder(int displayGroupID) => Path.Combine(GlobalSettings.WorkFolder,"DISPLAY_GROUP_" + displayGroupID);
        public static string GetWorkFolder(EmsDisplayGroup edg) => GetWorkFolder(edg.DisplayGroupID);
        public static string GetScheduleFolder(int displayGroupID) => Path.Combine(GetWorkFolder(displayGroupID), "Schedule");
        public static string GetPlaylistFolder(int displayGroupID) => Path.Combine(GetWorkFolder(displayGroupID), "Playlist");
        public static string GetSpecificFolder(int displayGroupID) => Path.Combine(GetWorkFolder(displayGroupID), "Specific");
        public static string GetMediaFolder(int displayGroupID) => Path.Combine(GetWorkFolder(displayGroupID), "Media");
        public static string GetPluginFolder(int displayGroupID) => Path.Combine(GetWorkFolder(displayGroupID), "Plugin");
        public static string GetAudioFolder(int displayGroupID) => Path.Combine(GetWorkFolder(displayGroupID), "Audio");
        public static string GetScheduleFolder(EmsDisplayGroup edg) => GetScheduleFolder(edg.DisplayGroupID);
        public static string GetPlaylistFolder(EmsDisplayGroup edg) => GetPlaylistFolder(edg.DisplayGroupID);
        public static string GetSpecificFolder(EmsDisplayGroup edg) => GetSpecificFolder(edg.DisplayGroupID);
        public static string GetMediaFolder(EmsDisplayGroup edg) => GetMediaFolder(edg.DisplayGroupID);
        public static string GetPluginFolder(EmsDisplayGroup edg) => GetPluginFolder(edg.DisplayGroupID);
        public static string GetAudioFolder(EmsDisplayGroup edg) => GetAudioFolder(edg.DisplayGroupID);

        // Export
        public static async Task StoreData(DataSet ds)
        {
            // Loads every DisplayGroup row with all its columns, then renames the first table to
            // DisplayGroup. Any XML written from ds therefore uses that name for the rows.
            await SqlOperations.Fill(ds, $"select * from DisplayGroup");
            ds.Tables[0].TableName = "DisplayGroup";
        }

    }
}
