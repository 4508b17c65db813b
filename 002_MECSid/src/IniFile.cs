namespace MEC.Sid
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Reads an ini file of [section] headers and key=value lines. Section and key names match
    /// ignoring case; a missing file, section or key reads as empty.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Returns the trimmed value of the first matching key in the section, or an empty string.
        /// </summary>
        public string Read(string section, string key)
        {
            string currentSection = null;
            foreach (string line in ReadLines())
            {
                if (IsSection(line))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(separator + 1).Trim();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the section names in file order, or an empty array when the file is missing.
        /// </summary>
        public string[] GetSectionNames()
        {
            List<string> sections = new List<string>();
            foreach (string line in ReadLines())
            {
                if (IsSection(line))
                {
                    sections.Add(line.Substring(1, line.Length - 2).Trim());
                }
            }
            return sections.ToArray();
        }

        private static bool IsSection(string line)
        {
            return line.StartsWith("[") && line.EndsWith("]");
        }

        private IEnumerable<string> ReadLines()
        {
            if (!File.Exists(path))
            {
                yield break;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                yield return line.Trim();
            }
        }
    }
}
