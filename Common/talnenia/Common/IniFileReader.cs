/*
 * Parses an ini file once, in the constructor, into a case-insensitive map from sections to
 * case-insensitive key/value maps. GetEntryValue then looks values up there without reading the
 * file again.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace talnenia.Common
{
    /// <summary>
    /// Reads an ini file: [section] headers and key=value lines, names compared without regard to
    /// case, lines starting with ; or # ignored.
    /// </summary>
    public class IniFileReader
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFileReader(string path)
        {
            // Lines before the first section header have no section to go into, so they are
            // skipped.
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // A header such as "[ Main ]" gives the section name "Main" once the inner spaces
                // are trimmed.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header reuses its earlier section, so the keys of both blocks end
                    // up in one section.
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections[name] = section;
                    }
                }
                else if (section != null && line.Length > 0 && !line.StartsWith(";") && !line.StartsWith("#") && line.Contains("="))
                {
                    // Only the first = splits the line, so "a=b=c" gives the key "a" and the value
                    // "b=c".
                    int equals = line.IndexOf('=');
                    string key = line.Substring(0, equals).Trim();
                    // When a key repeats within a section, the first value wins and later ones are
                    // ignored.
                    if (!section.ContainsKey(key))
                    {
                        section[key] = line.Substring(equals + 1).Trim();
                    }
                }
            }
        }

        /// <summary>The value, or null when the section or the key is missing.</summary>
        public string GetEntryValue(string section, string key)
        {
            return sections.TryGetValue(section, out var entries) && entries.TryGetValue(key, out var value) ? value : null;
        }
    }
}
