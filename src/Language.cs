/*
 * Loads the language table from a JSON text asset and maps the device language to a locale,
 * through a singleton created on first use. Initialize fills the configuration, stores a default
 * translation locale in PlayerPrefs on first run, sets the localization language if none is set,
 * and reloads the loading and in-game texts. The other methods read the loaded lists, so they give
 * empty results or fallbacks until Initialize has loaded the asset.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using IxnelixTranslater;
using UnityEngine;
using Ixnelix;

public class Language
{
    /// <summary>
    /// One configured language: its locale code, the localization key for its display name, and the
    /// Unity SystemLanguage it matches.
    /// </summary>
    public class Data
    {
        public string locale;
        public string display;
        public SystemLanguage language; 
    }

    /// <summary>
    /// Filled by JsonReader from the asset text. The locale lists decide which languages
    /// localization accepts and which can be translation targets.
    /// </summary>
    public class Configuration
    {
        public List<Data> languages = new List<Data>();
        public List<string> localization = new List<string>();
        public List<string> communication = new List<string>();
        public List<string> translator = new List<string>();
    }

    public const string TRANSLATOR_LOCALE = "Translator Locale";
    public const string LANGUAGE_CONFIG_PATH = "TextAsset/Language/Language";

    private static Language m_Instance = null;

    private Configuration m_Configuration = new Configuration();

    private Language()
    {
    }

    static public Language Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new Language();
            }
            return m_Instance;
        }
    }

    public List<string> Localization
    {
        get { return m_Configuration.localization; }
    }

    public List<string> Communication
    {
        get { return m_Configuration.communication; }
    }

    public List<string> Translator
    {
        get { return m_Configuration.translator; }
    }

    public void Initialize()
    {
        TextAsset content = AssetManager.Instance.Load(LANGUAGE_CONFIG_PATH) as TextAsset;
        // If the load fails, the previous configuration is kept, which is empty on first use;
        // GetSystemLanguage then finds no match and returns an empty string.
        if (content)
        {
            m_Configuration = JsonReader.Deserialize<Configuration>(content.text);
        }
        else
        {
            D.error("[Language]Initialize: Failed to load 'TextAsset/Language/Language'");
        }
        // The asset is unloaded after reading, whether or not it loaded.
        AssetManager.Instance.UnLoadAsset(LANGUAGE_CONFIG_PATH);

        // Only set on first run; an empty system-language result is stored as "en".
        if (!PlayerPrefs.HasKey(TRANSLATOR_LOCALE))
        {
            string language = Instance.GetSystemLanguage();
            PlayerPrefs.SetString(TRANSLATOR_LOCALE, string.IsNullOrEmpty(language) ? "en" : language);
        }

        // Only fills an empty current language, but both reloads always run.
        string currentLanuage = QuadaNo.Localization.Instance.CurrentLanguage;
        if (string.IsNullOrEmpty(currentLanuage))
        {
            QuadaNo.Localization.Instance.CurrentLanguage = GetLocalizationLanguage();
        }
        QuadaNo.Localization.Instance.ReloadLoadingLanguage();
        QuadaNo.Localization.Instance.ReloadInGameLanguage();
    }

    /// <summary>
    /// Linear search by locale; returns the localized display name, or an empty string for an
    /// unknown locale.
    /// </summary>
    public string GetLanguageName(string locale)
    {
        for (int i = 0; i < m_Configuration.languages.Count; ++i)
        {
            if (m_Configuration.languages[i].locale == locale)
            {
                return I2.Loc.ScriptLocalization.Get(m_Configuration.languages[i].display);
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Unknown system language gives "en". Simplified Chinese is resolved from the SDK language
    /// string: "zh-Hans-CN" gives "zh-CN", "zh-HK" gives "zh-TW", and any other string gives
    /// "zh-TW". Other languages return the locale of the first configured entry with a matching
    /// SystemLanguage, or an empty string if none matches.
    /// </summary>
    public string GetSystemLanguage()
    {
        // windows debug mode 
        if (Application.systemLanguage == SystemLanguage.Unknown)
        {
            return "en";
        }

        for (int i = 0; i < m_Configuration.languages.Count; ++i)
        {
            // This check does not depend on i, so for Chinese the answer comes on the first pass.
            // With an empty language list the loop never runs, and even Chinese returns an empty
            // string.
            if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
            {
                string language = IxnelixSdkUtils.Instance.GetLanguage();

                // null
                if (string.IsNullOrEmpty(language))
                {
                    return "zh-CN";
                }

                // zh-HK
                if (language.Equals("zh-HK"))
                {
                    return "zh-TW";
                }

                // zh-TW
                if (language.Equals("zh-TW"))
                {
                    return "zh-TW";
                }

                // zh-CN
                if (language.Equals("zh-CN"))
                {
                    return "zh-CN";
                }

                // zh-Hans-CN
                if (language.StartsWith("zh-Hans"))
                {
                    return "zh-CN";
                }

                // zh-Hant-CN
                if (language.StartsWith("zh-Hant"))
                {
                    return "zh-TW";
                }
                
                // zh
                return "zh-TW";

            }
            else if (m_Configuration.languages[i].language == Application.systemLanguage)
            {
                return m_Configuration.languages[i].locale;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// 联盟头脑机翻语言
    /// </summary>
    public string GetAllianceLanguage()
    {
        // A device language with no match becomes "all".
        string language = GetSystemLanguage();
        return string.IsNullOrEmpty(language) ? "all" : language ;
    }

    /// <summary>
    /// 本地化语言
    /// </summary>
    public string GetLocalizationLanguage()
    {
        // Falls back to "en" when the system locale is not in the localization list, which
        // includes the empty result.
        string language = GetSystemLanguage();
        return Localization.Contains(language) ? language : "en";
    }

    /// <summary>
    /// 机器翻译语言
    /// </summary>
    public static string TranslateTarget
    {
        get{
            string target = PlayerPrefs.GetString(TRANSLATOR_LOCALE, "en");
            return target == "all" ? "en" : target;
        }
    }
}
