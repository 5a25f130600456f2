// I2 Localization stand-in: Localize writes its term's translation into the text component of its GameObject.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] private string mTerm = string.Empty;
        private string _localizedLanguage;

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        public void SetTerm(string primary)
        {
            mTerm = primary ?? string.Empty;
            OnLocalize(true);
        }

        private void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLanguageChanged;
            OnLocalize();
        }

        private void OnDisable() => LocalizationManager.OnLocalizeEvent -= OnLanguageChanged;

        private void OnLanguageChanged() => OnLocalize();

        /// <summary>Writes the translation unless it was already written for the current language (or forced).</summary>
        public void OnLocalize(bool force = false)
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            if (!force && _localizedLanguage == LocalizationManager.CurrentLanguage) return;
            string text = LocalizationManager.GetTranslation(mTerm);
            if (text == null) return;
            // The UI text types (Text, TMP_Text) are found by their public string "text" property.
            foreach (var c in GetComponents<Component>())
            {
                if (c == this) continue;
                var p = c.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(x => x.Name == "text" && x.PropertyType == typeof(string) && x.CanWrite);
                if (p == null) continue;
                p.SetValue(c, text);
                _localizedLanguage = LocalizationManager.CurrentLanguage;
                return;
            }
        }
    }
}
