using System;

namespace EMSScreen
{
    /// <summary>
    /// A frequency of a tone.
    /// </summary>
    public enum Tone
    {
        /// <summary>
        /// Values are frequencies in hertz; Console.Beep accepts only 37 to 32767, which REST lies
        /// outside.
        /// </summary>
        REST = 0,
        A = 440,
        C = 523,
        E = 659,
        A4 = 440,
        B4 = 494,
        C5 = 523,
        D5 = 587,
        E5 = 659,
        F5 = 698,
        G5 = 784,
        A5 = 880

    }

    /// <summary>
    /// A tone along with its duration. A playable musical note.
    /// </summary>
    public struct Note
    {
        public Note(Tone frequency, Duration time)
        {
            toneVal = frequency;
            durVal = time;
        }
        private Tone toneVal;
        private Duration durVal;

        public Tone NoteTone
        {
            get { return toneVal; }
        }

        public Duration NoteDuration
        {
            get { return durVal; }
        }
    }
    /// <summary>
    /// The MusicTone class contains a Tone and a Duration for the convenience of using these pairings to play notes.
    /// </summary>
    public class MusicTone
    {
        public Tone Tone { get; set; }
        public Duration Duration { get; set; }

        public static void Beep(Tone tone, Duration duration)
        {
            // Blocks the calling thread for the whole duration of the tone.
            Console.Beep((int)tone, (int)duration);
        }

        public override string ToString()
        {
            // The duration is shown in tenths of a second, e.g. B4 with QUARTER gives "B44".
            return this.Tone.ToString() + ((int)this.Duration / 100).ToString();
        }
    }
}
