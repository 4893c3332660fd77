/*
 * Names the fixed file names for trigger and key data, in XML and JSON, and for speech data in
 * JSON, gathered in ALL_FILES.
 */
namespace JalvoZo.Models
{
    public static class PlaylistFiles
    {
        public const string TRIGGER_XML_FILE = "trigger.xml";

        public const string TRIGGER_JSON_FILE = "trigger.json";

        public const string SPEECH_JSON_FILE = "speech.json";

        public const string KEY_XML_FILE = "key.xml";

        public const string KEY_JSON_FILE = "key.json";

        /// <summary>
        /// All five names in one array, for code that must handle each of them in turn.
        /// </summary>
        public static readonly string[] ALL_FILES = new string[]
        {
            TRIGGER_XML_FILE, TRIGGER_JSON_FILE,
            SPEECH_JSON_FILE,
            KEY_XML_FILE, KEY_JSON_FILE
        };
    }
}
