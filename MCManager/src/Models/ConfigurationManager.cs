/*
 * The user's options (timeouts, watchdog, polling times, upload and commit choices), kept as
 * key=value lines in Configuration.txt beside the program. Values are handed out as the text
 * stored, which Convert.ToBoolean and Convert.ToUInt32 read; an unknown key gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MCManager.Models
{
    public class ConfigurationManager
    {
        public const string FILE_NAME = "Configuration.txt";

        private static readonly ConfigurationManager _instance = new ConfigurationManager();

        private readonly Dictionary<string, string> _values;
        private readonly string _sFilePath;

        private ConfigurationManager()
        {
            _sFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
            _values = KeyValueFile.Read(_sFilePath);
        }

        public static ConfigurationManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Stored text of the key, or null when the key is unknown.
        /// </summary>
        public object GetValue(string sKey)
        {
            lock (_values)
            {
                string sValue;
                return _values.TryGetValue(sKey, out sValue) ? sValue : null;
            }
        }

        /// <summary>
        /// Stores the value as invariant text; SaveConfiguration writes it to the file.
        /// </summary>
        public void SetValue(string sKey, object value)
        {
            lock (_values)
            {
                _values[sKey] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public void SaveConfiguration()
        {
            lock (_values)
            {
                KeyValueFile.Write(_sFilePath, _values);
            }
        }
    }

    /// <summary>
    /// Reads and writes files of key=value lines; blank lines and lines starting with '#' are
    /// skipped. A missing file reads as empty.
    /// </summary>
    internal static class KeyValueFile
    {
        public static Dictionary<string, string> Read(string sPath)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(sPath))
            {
                foreach (string sLine in File.ReadAllLines(sPath))
                {
                    string s = sLine.Trim();
                    int iEqual = s.IndexOf('=');
                    if (s.Length > 0 && !s.StartsWith("#") && iEqual > 0)
                    {
                        values[s.Substring(0, iEqual).Trim()] = s.Substring(iEqual + 1).Trim();
                    }
                }
            }
            return values;
        }

        public static void Write(string sPath, Dictionary<string, string> values)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(sPath, lines.ToArray());
        }
    }
}
