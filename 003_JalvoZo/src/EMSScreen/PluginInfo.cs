using System;
using System.IO;

namespace EMSScreen
{
    /// <summary>
    /// A .plugin/.pluginx script's settings, read from its .ini: lines of Key=Value
    /// (ScriptName, PluginName, OutputFile); [sections] and ;comments are skipped.
    /// </summary>
    public class PluginInfo
    {
        public string ScriptName;
        public string PluginName;
        public string OutputFile;

        public bool LoadFromIniFile(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return false;

            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith(";") || text.StartsWith("["))
                    continue;
                int eq = text.IndexOf('=');
                if (eq <= 0)
                    continue;
                string key = text.Substring(0, eq).Trim();
                string value = text.Substring(eq + 1).Trim();
                if (key.Equals("ScriptName", StringComparison.OrdinalIgnoreCase))
                    ScriptName = value;
                else if (key.Equals("PluginName", StringComparison.OrdinalIgnoreCase))
                    PluginName = value;
                else if (key.Equals("OutputFile", StringComparison.OrdinalIgnoreCase))
                    OutputFile = value;
            }
            return !string.IsNullOrEmpty(ScriptName);
        }
    }

    /// <summary>
    /// One variable a plug-in script hands back in its output file.
    /// </summary>
    public class ScriptVar
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public ScriptVar(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
