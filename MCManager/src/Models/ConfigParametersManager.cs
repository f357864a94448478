/*
 * The program's fixed parameters (name, colours, languages), kept as key=value lines in
 * ConfigParameters.txt beside the program. Keys ending in "_color" hold "#AARRGGBB" text and come
 * back as System.Windows.Media.Color; "supported_languages" holds comma-separated codes and comes
 * back as a List<string>; other keys come back as their text, and an unknown key as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace MCManager.Models
{
    public class ConfigParametersManager
    {
        public const string FILE_NAME = "ConfigParameters.txt";

        private static readonly ConfigParametersManager _instance = new ConfigParametersManager();

        private readonly Dictionary<string, string> _values;

        private ConfigParametersManager()
        {
            _values = KeyValueFile.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME));
        }

        public static ConfigParametersManager Instance
        {
            get { return _instance; }
        }

        public object GetValue(string sKey)
        {
            string sValue;
            if (!_values.TryGetValue(sKey, out sValue))
            {
                return null;
            }
            if (sKey.EndsWith("_color"))
            {
                return ToColor(sValue);
            }
            if (sKey == "supported_languages")
            {
                List<string> languages = new List<string>();
                foreach (string sCode in sValue.Split(','))
                {
                    if (sCode.Trim().Length > 0)
                    {
                        languages.Add(sCode.Trim());
                    }
                }
                return languages;
            }
            return sValue;
        }

        /// <summary>
        /// Boxed System.Windows.Media.Color of the text. Kept apart (and not inlined) so that
        /// reading other keys never loads PresentationCore.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object ToColor(string sValue)
        {
            return System.Windows.Media.ColorConverter.ConvertFromString(sValue);
        }
    }
}
