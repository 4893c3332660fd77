using System;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EMSScreen
{
    /// <summary>
    /// Plays the audio schedule's WAV files one at a time with System.Media.SoundPlayer. Ready is
    /// true while no file plays, so the service hands it the next one.
    /// </summary>
    public class AudioControl : UserControl
    {
        private SoundPlayer Player;

        public bool Ready { get; private set; } = true;

        public void PlayAudio(string file)
        {
            StopAudio();
            Ready = false;
            var player = Player = new SoundPlayer(file);
            Task.Run(() =>
            {
                try
                {
                    player.PlaySync();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("AUDIO", ex);
                }
                finally
                {
                    if (Player == player)
                    {
                        Player = null;
                        Ready = true;
                    }
                }
            });
        }

        public void StopAudio()
        {
            var player = Player;
            Player = null;
            if (player != null)
            {
                try
                {
                    player.Stop();
                    player.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("AUDIO", ex);
                }
            }
            Ready = true;
        }
    }
}
