// Replaces I2 Localization (LocalizationManager, Localize, LocalizationParamsManager) with no language source: terms show as written.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string PrefKey = "I2 Language";
        static string language;

        // Names as I2 spells them, with their codes.
        static readonly Dictionary<string, string> codes = new Dictionary<string, string>
        {
            { "English", "en" }, { "Chinese", "zh" }, { "Chinese (Simplified)", "zh-CN" }, { "Chinese (Traditional)", "zh-TW" },
            { "Japanese", "ja" }, { "Korean", "ko" },
        };

        // The chosen language is kept in PlayerPrefs, as I2 does.
        public static string CurrentLanguage
        {
            get { return language ??= PlayerPrefs.GetString(PrefKey, "English"); }
            set
            {
                if (string.IsNullOrEmpty(value) || value == CurrentLanguage)
                {
                    return;
                }
                language = value;
                PlayerPrefs.SetString(PrefKey, value);
                foreach (var localize in Object.FindObjectsOfType<Localize>())
                {
                    localize.OnLocalize();
                }
            }
        }

        public static string CurrentLanguageCode => codes.TryGetValue(CurrentLanguage, out var code) ? code : CurrentLanguage;

        // No language source ships, so no term has a translation.
        public static bool TryGetTranslation(string Term, out string Translation)
        {
            Translation = null;
            return false;
        }
    }

    public class Localize : MonoBehaviour
    {
        // The text being applied; LocalizeEvent listeners may change it.
        public static string MainTranslation;

        string term;
        public UnityEvent LocalizeEvent = new UnityEvent();

        void OnEnable()
        {
            OnLocalize();
        }

        public void OnLocalize()
        {
            var text = GetComponent<Text>();
            if (string.IsNullOrEmpty(term))
            {
                // As I2: with no term set, the label's own text is the term.
                term = text.text;
            }
            MainTranslation = string.IsNullOrEmpty(term) ? null : LocalizationManager.TryGetTranslation(term, out var t) ? t : term;
            LocalizeEvent.Invoke();
            if (MainTranslation == null)
            {
                return;
            }
            var parameters = GetComponent<LocalizationParamsManager>();
            text.text = parameters != null ? parameters.Apply(MainTranslation) : MainTranslation;
        }
    }

    public class LocalizationParamsManager : MonoBehaviour
    {
        readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public void SetParameterValue(string ParamName, string ParamValue)
        {
            parameters[ParamName] = ParamValue;
            GetComponent<Localize>().OnLocalize();
        }

        // Replaces each {[NAME]} with its value.
        internal string Apply(string text)
        {
            foreach (var p in parameters)
            {
                text = text.Replace("{[" + p.Key + "]}", p.Value);
            }
            return text;
        }
    }
}
