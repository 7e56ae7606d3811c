using System;
using System.Collections.Generic;
using System.IO;

namespace ADMIN
{
    /// <summary>
    /// The program's settings file: config.ini (UTF-8) in the program's folder, with [SECTION]
    /// lines and KEY=value lines.
    /// </summary>
    public static class Config
    {
        static string FileName
        {
            get { return Path.Combine(AppContext.BaseDirectory, "config.ini"); }
        }

        static bool isSection(string line)
        {
            return line.StartsWith("[") && line.EndsWith("]");
        }

        static bool isSection(string line, string section)
        {
            return string.Equals(line, "[" + section + "]", StringComparison.OrdinalIgnoreCase);
        }

        static bool isKey(string line, string key)
        {
            int p = line.IndexOf("=");

            return p > 0 && string.Equals(line.Substring(0, p).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns "" when the file, the section or the key is missing.
        /// </summary>
        public static string ReadValue(string section, string key)
        {
            if (!File.Exists(FileName))
                return "";

            bool inSection = false;

            foreach (string l in File.ReadAllLines(FileName))
            {
                string line = l.Trim();

                if (isSection(line))
                    inSection = isSection(line, section);
                else if (inSection && isKey(line, key))
                    return line.Substring(line.IndexOf("=") + 1).Trim();
            }

            return "";
        }

        /// <summary>
        /// Replaces the value, or adds the key (and the section) when missing. Every other line of
        /// the file stays as it was.
        /// </summary>
        public static void WriteValue(string section, string key, string value)
        {
            List<string> lines = new List<string>();

            if (File.Exists(FileName))
                lines.AddRange(File.ReadAllLines(FileName));

            string entry = key + "=" + value;

            int start = lines.FindIndex(l => isSection(l.Trim(), section));

            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                // Koniec sekcji: następna sekcja albo koniec pliku.
                int end = lines.FindIndex(start + 1, l => isSection(l.Trim()));

                if (end < 0)
                    end = lines.Count;

                int k = lines.FindIndex(start + 1, end - start - 1, l => isKey(l.Trim(), key));

                if (k >= 0)
                    lines[k] = entry;
                else
                    lines.Insert(end, entry);
            }

            File.WriteAllLines(FileName, lines);
        }
    }
}
