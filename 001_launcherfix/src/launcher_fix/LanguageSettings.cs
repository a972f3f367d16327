/*
 * Returns the trimmed value of the Language= entry in Config.cfg in the given folder. It gives
 * "en" when the folder is null, the file is missing, no line matches or the value is empty.
 */
using System;
using System.IO;

namespace PeakyLanguage {
    public static class LanguageSettings {
        public static string ReadLanguage(string dir) {
            if (dir == null) return "en";
            string file = Path.Combine(dir, "Config.cfg");
            if (!File.Exists(file)) return "en";
            foreach (string line in File.ReadAllLines(file)) {
                string v = line.Trim();
                if (v.StartsWith("Language=", StringComparison.OrdinalIgnoreCase)) {
                    // The first matching line wins, even when its value is empty; for example
                    // "LANGUAGE= fr " yields "fr".
                    v = v.Substring(v.IndexOf('=') + 1).Trim();
                    return v.Length > 0 ? v : "en";
                }
            }
            return "en";
        }
    }
}
