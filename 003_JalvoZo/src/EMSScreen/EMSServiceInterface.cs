/*
 * Declares note-length values and the asynchronous contract for restarting a player, adding and
 * removing screens, and broadcasting data.
 */
using System.Threading.Tasks;

namespace EMSScreen
{
    public enum Duration
    {
        /// <summary>
        /// Each value halves the one above it.
        /// </summary>
        WHOLE = 1600,
        HALF = 800,
        QUARTER = 400,
        EIGHTH = 200,
        SIXTEENTH = 100,
        THIRTYSECOND = 50,
    }

    public interface EMSServiceInterface
    {
        Task RestartPlayer();
        Task<EMSScreen> AddScreen(ScreenDescriptor descr, string playlist, PlayerFrame parent);
        Task RemoveScreen(EMSScreen screen);
        void BroadcastData(string data);
    }
}
