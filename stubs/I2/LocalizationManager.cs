// I2 Localization stand-in: the current language and the term lookups, from Application.dataPath + "/I2Languages.csv".
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        private static LanguageSourceData s_Source;
        private static string s_SourcePath;
        private static string s_CurrentLanguage = "English";
        private static readonly HashSet<string> s_Warned = new HashSet<string>();

        /// <summary>Raised after the current language changed (Localize components update their text).</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>The terms file, read again when Application.dataPath points elsewhere.</summary>
        public static LanguageSourceData Source
        {
            get
            {
                string path = Application.dataPath + "/I2Languages.csv";
                if (s_Source == null || s_SourcePath != path)
                {
                    s_SourcePath = path;
                    if (File.Exists(path))
                    {
                        s_Source = LanguageSourceData.FromCsvFile(path);
                    }
                    else
                    {
                        Debug.LogError("I2 Localization: no terms file at " + path);
                        s_Source = new LanguageSourceData();
                    }
                }
                return s_Source;
            }
        }

        /// <summary>English until set; setting a language the terms file does not have is ignored.</summary>
        public static string CurrentLanguage
        {
            get => s_CurrentLanguage;
            set
            {
                int index = Source.GetLanguageIndex(value);
                if (index < 0)
                {
                    Debug.LogWarning($"I2 Localization: unknown language '{value}' ignored");
                    return;
                }
                string language = Source.Languages[index];
                if (language == s_CurrentLanguage) return;
                s_CurrentLanguage = language;
                OnLocalizeEvent?.Invoke();
            }
        }

        public static bool HasLanguage(string language, bool allowDiscardingRegion = true, bool initialize = true, bool skipDisabled = true)
            => Source.GetLanguageIndex(language, allowDiscardingRegion) >= 0;

        /// <summary>
        /// The term's text in the current language. An unknown term gives null; an empty cell gives the English
        /// text with a warning (callers pass the text to string.Format, which would throw on null).
        /// </summary>
        public static string GetTranslation(string term, bool fixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            var source = Source;
            if (!source.ContainsTerm(term))
            {
                WarnOnce($"I2 Localization: missing term '{term}'");
                return null;
            }
            string text = source.GetTranslation(term, source.GetLanguageIndex(s_CurrentLanguage));
            if (!string.IsNullOrEmpty(text)) return text;
            WarnOnce($"I2 Localization: term '{term}' has no {s_CurrentLanguage} text, English used");
            return source.GetTranslation(term, source.GetLanguageIndex("English"));
        }

        public static string GetTermTranslation(string term, bool fixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
            => GetTranslation(term, fixForRTL, maxLineLengthForRTL, ignoreRTLnumbers);

        private static void WarnOnce(string message)
        {
            if (s_Warned.Add(message)) Debug.LogWarning(message);
        }
    }
}
