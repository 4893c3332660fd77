// Stand-in for AudioSwitcher.AudioApi.CoreAudio (Windows Core Audio endpoints). The player only
// holds a CoreAudioDevice reference and calls nothing on it.
namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioDevice
    {
    }
}
