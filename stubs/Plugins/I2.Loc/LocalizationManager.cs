// Stand-in for I2 Localization's LocalizationManager (I2.Loc): the app's languages, the current one, and term lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// The app's languages are English (en) and Chinese Simplified (zh-CN), English first and current. Terms are
    /// translated from the text resource "I2Languages" when there is one: comma-separated rows, one a line (fields
    /// may be quoted), the first row "Key" and then the language codes, each further row a term and its
    /// translations. A term without a translation in the current language shows as the term.
    /// </summary>
    public static class LocalizationManager
    {
        private static readonly string[] LanguageNames = { "English", "Chinese (Simplified)" };
        private static readonly string[] LanguageCodes = { "en", "zh-CN" };
        private static string _currentLanguageCode = LanguageCodes[0];

        /// <summary>Setting a code of the app's languages (in any case) switches to it and localizes every enabled Localize; other codes are ignored.</summary>
        public static string CurrentLanguageCode
        {
            get { return _currentLanguageCode; }
            set
            {
                string code = LanguageCodes.FirstOrDefault(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase));
                if (code == null || code == _currentLanguageCode)
                {
                    return;
                }
                _currentLanguageCode = code;
                Localize.LocalizeAll();
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            return LanguageNames.ToList();
        }

        /// <summary>The language codes; without regions, "zh-CN" gives "zh".</summary>
        public static List<string> GetAllLanguagesCode(bool allowRegions = true, bool SkipDisabled = true)
        {
            return LanguageCodes.Select(code => allowRegions ? code : code.Split('-')[0]).Distinct().ToList();
        }

        internal static string GetTranslation(string term)
        {
            var table = Resources.Load<TextAsset>("I2Languages");
            if (table == null)
            {
                return term;
            }

            string[] rows = table.text.Split('\n');
            int column = SplitRow(rows[0]).FindIndex(code => string.Equals(code.Trim(), _currentLanguageCode, StringComparison.OrdinalIgnoreCase));
            if (column < 1)
            {
                return term;
            }
            foreach (string row in rows.Skip(1))
            {
                List<string> fields = SplitRow(row);
                if (fields[0] == term && fields.Count > column && fields[column].Length > 0)
                {
                    return fields[column];
                }
            }
            return term;
        }

        private static List<string> SplitRow(string row)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            string line = row.TrimEnd('\r');
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}
