using System.IO;

namespace EmsCommandCenter.EMS.Operations
{
    public class MediaOperations
    {
        /// <summary>
        /// Where a media (or audio) file of a display group lies in the work folder, or in the overriding folder when one is given.
        /// </summary>
        public static string GetLocalMediaPath(int displayGroupID, string file, bool audio, string overridingPath)
        {
            if (!string.IsNullOrEmpty(overridingPath)) return Path.Combine(overridingPath, file);
            return Path.Combine(audio ? DisplayGroupOperations.GetAudioFolder(displayGroupID) : DisplayGroupOperations.GetMediaFolder(displayGroupID), file);
        }
    }
}
