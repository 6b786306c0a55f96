// Stand-in for the maker's Torrimex.Toolkit language translation: English texts from the product's
// strings file (Strings.en.txt, "key=text" lines, shipped beside the program), numbers in the current culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>
    /// Translated texts and number formatting
    /// </summary>
    public static class LT
    {
        private static readonly Dictionary<string, string> _Texts = Load(Path.Combine(AppContext.BaseDirectory, "Strings.en.txt"));

        public static string NoValue { get { return Get("_noValue"); } }

        public static NumberFormatInfo NumberFmt { get { return NumberFormatInfo.CurrentInfo; } }

        public static string DecimalSeparator { get { return NumberFmt.NumberDecimalSeparator; } }

        /// <summary>
        /// Returns the text of a key, or the key itself when the strings file has none
        /// </summary>
        public static string Get(string key)
        {
            string text;
            return _Texts.TryGetValue(key, out text) ? text : key;
        }

        private static Dictionary<string, string> Load(string path)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                    {
                        texts[line.Substring(0, i)] = line.Substring(i + 1);
                    }
                }
            }
            return texts;
        }
    }
}
