// I2 Localization stand-in: the terms table (Key column, then one column per language) read from a CSV file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        private readonly List<string> _languages = new List<string>();
        private readonly Dictionary<string, string[]> _terms = new Dictionary<string, string[]>();

        public IReadOnlyList<string> Languages => _languages;

        public static LanguageSourceData FromCsvFile(string path) => FromCsv(File.ReadAllText(path, Encoding.UTF8));

        /// <summary>First row: Key and the language names; each other row: a term and its texts.</summary>
        public static LanguageSourceData FromCsv(string csv)
        {
            var data = new LanguageSourceData();
            var rows = ParseCsv(csv);
            if (rows.Count == 0) return data;
            // Every column after Key is taken as a language, whereas I2's own CSV export puts Type
            // and Desc columns before the languages; this stub would read those two as languages.
            for (int i = 1; i < rows[0].Count; i++) data._languages.Add(rows[0][i].Trim());
            for (int r = 1; r < rows.Count; r++)
            {
                var row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
                var texts = new string[data._languages.Count];
                for (int i = 0; i < texts.Length; i++) texts[i] = i + 1 < row.Count ? row[i + 1] : "";
                data._terms[row[0].Trim()] = texts;
            }
            return data;
        }

        /// <summary>The column of the language, or -1. Without region "English (Canada)" and "English-CA" match "English".</summary>
        public int GetLanguageIndex(string language, bool allowDiscardingRegion = true)
        {
            if (string.IsNullOrEmpty(language)) return -1;
            int index = _languages.FindIndex(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && allowDiscardingRegion)
            {
                index = _languages.FindIndex(l => string.Equals(WithoutRegion(l), WithoutRegion(language), StringComparison.OrdinalIgnoreCase));
            }
            return index;
        }

        private static string WithoutRegion(string language)
        {
            int cut = language.IndexOfAny(new[] { '(', '[', '-' });
            return (cut < 0 ? language : language.Substring(0, cut)).Trim();
        }

        public bool ContainsTerm(string term) => term != null && _terms.ContainsKey(term);

        /// <summary>The term's text in the language column; null for an unknown term or column, "" when the cell is empty.</summary>
        public string GetTranslation(string term, int languageIndex)
        {
            if (term == null || !_terms.TryGetValue(term, out var texts)) return null;
            return languageIndex >= 0 && languageIndex < texts.Length ? texts[languageIndex] : null;
        }

        /// <summary>RFC 4180 CSV: comma separated, fields in double quotes may hold commas, line breaks and doubled quotes.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            int start = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
            for (int i = start; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                    continue;
                }
                switch (c)
                {
                    case '"':
                        quoted = true;
                        any = true;
                        break;
                    case ',':
                        row.Add(field.ToString());
                        field.Clear();
                        any = true;
                        break;
                    case '\r':
                        break;
                    case '\n':
                        if (any || field.Length > 0) row.Add(field.ToString());
                        if (row.Count > 0) rows.Add(row);
                        row = new List<string>();
                        field.Clear();
                        any = false;
                        break;
                    default:
                        field.Append(c);
                        any = true;
                        break;
                }
            }
            if (any || field.Length > 0) row.Add(field.ToString());
            if (row.Count > 0) rows.Add(row);
            return rows;
        }
    }
}
