/*
 * Defines the speech configuration model: a list of voice commands, each with trigger phrases, a
 * minimum confidence, a tone sequence, weighted spoken replies and an on/off flag. SpeechData
 * holds that list alongside fixed command-name constants and a set of computed flags. Each flag
 * scans Commands on every read and matches Command text exactly and case-sensitively, so renaming
 * a command string breaks the related flag. The Default property builds a fresh, fully populated
 * configuration each time it is read. Frames and PlayItems ride along on the same object but are
 * never filled in here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EMSScreen
{
    /// <summary>
    /// One candidate spoken reply for a command, paired with a weight.
    /// </summary>
    public class SpeechResponse
    {
        /// <summary>
        /// An integer weight; every reply in Default uses 10, so all replies of a command carry
        /// equal weight there.
        /// </summary>
        public int Probability { get; set; }

        public string Response { get; set; }
    }

    /// <summary>
    /// One recognizable voice command, matched through its phrase list and identified by its
    /// Command text, which the flags in SpeechData compare against.
    /// </summary>
    public class SpeechCommand
    {
        /// <summary>
        /// Key compared with == against the SpeechData constants, so it must match them exactly,
        /// including case and spacing; custom commands such as GREETING and WHO use plain literals
        /// instead.
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Defaults to 0.5 when not set; Default raises it to 0.9 for QUIT and 0.7 for GREETING and
        /// leaves every other command at 0.5.
        /// </summary>
        public float RequiredConfidence { get; set; } = 0.5f;

        /// <summary>
        /// Starts as an empty list, and Default leaves it empty for PLAY FRAME, PAUSE FRAME, OPEN
        /// MEDIA, OPEN PLAYLIST and SORRY, so those entries list no trigger phrases of their own.
        /// </summary>
        public List<string> Requests { get; set; } = new List<string>();

        /// <summary>
        /// Ordered note sequence; order matters, since Default gives SORRY the descending E, C, A
        /// where most commands use A, C, E.
        /// </summary>
        public List<MusicTone> Tones { get; set; } = new List<MusicTone>();

        /// <summary>
        /// Initialized to an empty list so a command built without replies still holds a non-null
        /// collection.
        /// </summary>
        public List<SpeechResponse> Responses { get; set; } = new List<SpeechResponse>() ;

        /// <summary>
        /// Defaults to true; every flag in SpeechData checks it, but the StartListeningCommand and
        /// StopListeningCommand lookups do not.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// Root speech settings: the command list plus derived switches the rest of the program can
    /// read without walking the list itself.
    /// </summary>
    public class SpeechData
    {

        public List<SpeechCommand> Commands { get; set; } = new List<SpeechCommand>();

        public const string SPEECH_QUIT_COMMAND = "QUIT";

        public const string SPEECH_REPEAT_COMMAND = "REPEAT";

        public const string SPEECH_PLAY_FRAME_COMMAND = "PLAY FRAME";

        public const string SPEECH_PAUSE_FRAME_COMMAND = "PAUSE FRAME";

        public const string SPEECH_OPEN_MEDIA_COMMAND = "OPEN MEDIA";

        public const string SPEECH_OPEN_PLAYLIST_COMMAND = "OPEN PLAYLIST";

        public const string SPEECH_SORRY_COMMAND = "SORRY";

        public const string SPEECH_START_LISTENING_COMMAND = "START";

        public const string SPEECH_STOP_LISTENING_COMMAND = "STOP";

        /// <summary>
        /// Holds seven names; the QUIT and REPEAT constants are not in this array, while the custom
        /// GREETING and WHO names are absent too.
        /// </summary>
        public static readonly string[] SPEECH_RESERVED_COMMANDS = new string[]
        {
            "SORRY",
            "PLAY FRAME",
            "PAUSE FRAME",
            "OPEN MEDIA",
            "OPEN PLAYLIST",
            "START",
            "STOP"
        };

        /// <summary>
        /// Schema number for the stored settings; the Default object leaves Version unset, so it
        /// stays null there.
        /// </summary>
        public const int CURRENT_VERSION = 1;

        public int? Version { get; set; }

        /// <summary>
        /// True when at least one command is enabled; an empty Commands list gives false. In
        /// Default only QUIT is disabled, so this is true.
        /// </summary>
        public bool EnableVoice => Commands.Any(x => x.Enabled);

        /// <summary>
        /// True if either frame command is enabled; disabling only one of PLAY FRAME and PAUSE
        /// FRAME keeps it true.
        /// </summary>
        public bool EnableFrameCommands => Commands.Any(x => x.Enabled && (x.Command == SPEECH_PLAY_FRAME_COMMAND ||
            x.Command == SPEECH_PAUSE_FRAME_COMMAND));

        public bool EnableMediaCommands => Commands.Any(x => x.Enabled && x.Command == SPEECH_OPEN_MEDIA_COMMAND);

        public bool EnableTriggerCommands => Commands.Any(x => x.Enabled && x.Command == SPEECH_OPEN_PLAYLIST_COMMAND);

        public bool EnableStartListeningCommands => Commands.Any(x => x.Enabled && x.Command == SPEECH_START_LISTENING_COMMAND);

        public bool EnableStopListeningCommands => Commands.Any(x => x.Enabled && x.Command == SPEECH_STOP_LISTENING_COMMAND);

        /// <summary>
        /// Combines the start and stop checks: true when at least one of START and STOP is enabled,
        /// so it can be true while EnableStartListeningCommands alone is false.
        /// </summary>
        public bool EnableWhenListening => Commands.Any(x => x.Enabled && (x.Command == SPEECH_START_LISTENING_COMMAND ||
            x.Command == SPEECH_STOP_LISTENING_COMMAND));

        /// <summary>
        /// Returns the first START entry whether or not it is enabled, and null when none exists;
        /// with duplicates, later entries are ignored. Callers must check for null.
        /// </summary>
        public SpeechCommand StartListeningCommand => Commands.FirstOrDefault(x => x.Command == SPEECH_START_LISTENING_COMMAND);

        /// <summary>
        /// Same lookup as StartListeningCommand but for STOP: ignores Enabled, takes the first
        /// match, and yields null when absent.
        /// </summary>
        public SpeechCommand StopListeningCommand => Commands.FirstOrDefault(x => x.Command == SPEECH_STOP_LISTENING_COMMAND);

        /// <summary>
        /// Public field with no initializer, so it is null until assigned; Default does not set it.
        /// </summary>
        public Dictionary<int, PlayerFrame> Frames;

        /// <summary>
        /// Also left null by Default and by the constructor; code reading it must assign it first
        /// or handle null.
        /// </summary>
        public Dictionary<int, PlayItem> PlayItems;

        /// <summary>
        /// Expression-bodied, so each read constructs a new object with eleven new commands; edits
        /// to one result never leak into the next read. Only Commands is set, leaving Version,
        /// Frames and PlayItems at their unset values.
        /// </summary>
        public static SpeechData Default => new SpeechData
        {
            Commands = new List<SpeechCommand>()
            {
                new SpeechCommand
                {
                    // The first entry, QUIT, is the only command created with Enabled false and
                    // has the highest confidence, 0.9. REPEAT, GREETING, START, STOP and WHO carry
                    // their own phrases. START plays A as a whole note then E as a sixteenth, and
                    // STOP plays them in the reverse order.
                    Requests = new List<string>
                    {
                        "Close",
                        "Quit",
                        "Exit",
                        "Terminate"
                    },
                    Command = SPEECH_QUIT_COMMAND,
                    RequiredConfidence = 0.9f,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Closing. See you again soon.", Probability = 10 },
                        new SpeechResponse { Response = "Quiting. See you again soon.", Probability = 10 },
                        new SpeechResponse { Response = "Exiting. See you again soon.", Probability = 10 },
                        new SpeechResponse { Response = "Terminating. See you again soon.", Probability = 10 }
                    },
                    Enabled = false
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                    },
                    Command = SPEECH_PLAY_FRAME_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Resuming media on frame.", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                    },
                    Command = SPEECH_PAUSE_FRAME_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Pausing media on frame.", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                    },
                    Command = SPEECH_OPEN_MEDIA_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Showing requested media", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                    },
                    Command = SPEECH_OPEN_PLAYLIST_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Showing requested playlist", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                        "Please repeat",
                        "What was that?",
                        "Come again",
                        "Can you repeat that?"
                    },
                    Command = SPEECH_REPEAT_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Sure.", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                    },
                    Command = SPEECH_SORRY_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Sorry, I do not understand", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                        "Hello",
                        "Good Morning",
                        "How are you?"
                    },
                    Command = "GREETING",
                    RequiredConfidence = 0.7f,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Hello. Nice to see you again.", Probability = 10 },
                        new SpeechResponse { Response = "Hi. It's so wonderful to see you again.", Probability = 10 },
                        new SpeechResponse { Response = "Greetings.", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                        "Start Listening",
                        "Wake Up!"
                    },
                    Command = SPEECH_START_LISTENING_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.WHOLE },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "What is your request?", Probability = 10 },
                        new SpeechResponse { Response = "How can I help you?", Probability = 10 },
                        new SpeechResponse { Response = "What do you need?", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                        "Stop Listening",
                        "Good night.",
                        "Go to sleep"
                    },
                    Command = SPEECH_STOP_LISTENING_COMMAND,
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.A, Duration = Duration.WHOLE }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "Bye. See you again soon.", Probability = 10 },
                        new SpeechResponse { Response = "See you later.", Probability = 10 }
                    },
                    Enabled = true
                },
                new SpeechCommand
                {
                    Requests = new List<string>
                    {
                        "Who are you?",
                        "What is your name?"
                    },
                    Command = "WHO",
                    Tones = new List<MusicTone>
                    {
                        new MusicTone { Tone = Tone.A, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.C, Duration = Duration.SIXTEENTH },
                        new MusicTone { Tone = Tone.E, Duration = Duration.SIXTEENTH }
                    },
                    Responses = new List<SpeechResponse>
                    {
                        new SpeechResponse { Response = "I am E M S Player.", Probability = 10 }
                    },
                    Enabled = true
                }
            }
        };
    }
}
