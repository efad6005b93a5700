/*
 * Keeps one process-wide table of localized strings, merged from JSON files on disk, and answers
 * lookups with optional right-to-left reshaping and placeholder substitution. The chosen language
 * is stored in PlayerPrefs. The Reload methods build the file path for that language, copy the
 * bundled Resources file to disk when it is missing, and merge the file's key/value pairs into the
 * table. Loading and in-game files merge into the same table, so a later file overwrites keys from
 * an earlier one, and debug mode makes every lookup return the key itself.
 */
using Oscar;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using ArabicSupport;
using Newtonsoft.Json;

namespace QuadaNo {
    public class Localization {
        private const string KOA_LANGUAGE = "ROB_LANGUAGE";

        public const string DEBUG_MODE_KEY = "Localization_DebugMode";

        /// <summary>
        /// The initial capacity of the term table, not a limit on its size.
        /// </summary>
        private const int CAPICITY = 15000;
        //语言从右向左
        public bool _isRight2Left = false;
        //调试模式
        private bool _debugMode = false;
        /// <summary>
        /// Language codes that read right to left; IsRTL matches them exactly, so "ar" matches but
        /// "AR" does not.
        /// </summary>
        protected string[] LanguagesRTL= {"ar-DZ", "ar", "ar-BH", "ar-EG", "ar-IQ", "ar-JO", "ar-KW", "ar-LB", "ar-LY", "ar-MA", "ar-OM", "ar-QA", "ar-SA", "ar-SY", "ar-TN", "ar-AE", "ar-YE", "he", "ur", "ji"};

        private Dictionary<string, string> _allTerms = new Dictionary<string, string>(CAPICITY);
        
        private static Localization _instance = null;

        /// <summary>
        /// The root folder on disk, under persistent data, for the downloaded or copied language
        /// files.
        /// </summary>
        public static readonly string LocalLanguagesPath = Application.persistentDataPath + "/GameAssets/Languages";
        
        //单件对象Instance
        public static Localization Instance {
            // The single instance is created on first access.
            get {
                if(null == _instance) {
                    _instance = new Localization();
                }
                return _instance;
            }
        } 
        //判断这个语言是否是RTL
        protected bool IsRTL(string Code) {
            return Array.IndexOf(LanguagesRTL, Code) >= 0;
        } 
        //是否从右向左
        public bool IsRight2Left {
            get {
                return _isRight2Left;
            }
        }
        //获取当前语言
        public string CurrentLanguage {
            get {
                // Reading the language also refreshes the RTL flag, so IsRight2Left is only
                // current after CurrentLanguage has been read or set; when nothing is stored, this
                // returns an empty string.
                string language = PlayerPrefs.GetString(KOA_LANGUAGE, string.Empty);
                _isRight2Left = IsRTL(language);
                return language;
            }
            set {
                PlayerPrefs.SetString(KOA_LANGUAGE, value);
                _isRight2Left = IsRTL(value);
                PlayerPrefs.Save();
            }
        }
        //使用原文
        public bool DebugMode {
            get {
                return _debugMode;
            }
            set {
                if(_debugMode != value) {
                    _debugMode = value;
                    // The value is written to PlayerPrefs only when it changes.
                    PlayerPrefs.SetInt(DEBUG_MODE_KEY, _debugMode? 1 : 0);
                }
            }
        }

        public static string GetLanguageFilePath(string language, bool isLoadingLanguage, bool fromResources = false)
        {
            // Disk paths end in .json, while Resources paths have no extension because
            // Resources.Load takes paths without one; "en" for loading gives
            // ".../Loading/language_en.json" on disk and
            // "GameAssets/Languages/Loading/language_en" in Resources.
            if (!fromResources) {
                if (isLoadingLanguage) {
                    return Path.Combine(LocalLanguagesPath, string.Format("Loading/language_{0}.json", language));
                } else {
                    return Path.Combine(LocalLanguagesPath, string.Format("InGame/language_{0}.json", language));
                }
            }

            if(isLoadingLanguage) {
                return Path.Combine("GameAssets/Languages", string.Format("Loading/language_{0}", language));
            } else {
                return Path.Combine("GameAssets/Languages", string.Format("InGame/language_{0}", language));
            }
        }

        public bool IsLanguageCached(string language, bool isLoadingLanguage) {
            string pathInResources = Localization.GetLanguageFilePath(language, isLoadingLanguage, true);
            // A language counts as cached only if its text asset is bundled in Resources.
            TextAsset res = Resources.Load<TextAsset>(pathInResources);
            return (res != null);
        }

        protected void CopyTextFileFromResources(string pathInResources, string destPath) {
            TextAsset res = Resources.Load<TextAsset>(pathInResources);
            if (res) {
                FileInfo fileInfo = new FileInfo(destPath);
                if (!Directory.Exists(fileInfo.DirectoryName)) {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }
                File.WriteAllBytes(destPath, res.bytes);
            } else {
                // When the resource is absent nothing is written, and the later merge finds no
                // file and logs that.
                Debug.Log(string.Format("Copy From Resources Failed. {0} => {1}", pathInResources, destPath));
            }
        }

        public void ReloadLoadingLanguage()
        {
            string languageFilePath = GetLanguageFilePath(CurrentLanguage, true);

            // An existing file on disk is used as is; the bundled copy is only a fallback.
            if (!File.Exists(languageFilePath)) {
                string pathInResources = GetLanguageFilePath(CurrentLanguage, true, true);
                CopyTextFileFromResources(pathInResources, languageFilePath);
            }

            MergeWithJsonFile(languageFilePath);
        }

        public void ReloadInGameLanguage()
        {
            string languageFilePath = GetLanguageFilePath(CurrentLanguage, false);

            if (!File.Exists(languageFilePath)) {
                string pathInResources = GetLanguageFilePath(CurrentLanguage, false, true);
                CopyTextFileFromResources(pathInResources, languageFilePath);
            }

            MergeWithJsonFile(languageFilePath);
        }

        public void ClearAll()
        {
            // Replaces the table with a fresh one at the initial capacity, dropping all terms.
            _allTerms = new Dictionary<string, string>(CAPICITY);
        }
        
        protected void MergeWithJsonFile(string jsonFilePath)
        {
            if (!File.Exists(jsonFilePath)) {
                Logger.LogChannel("Localization", "Can Not Load Json File {0}", jsonFilePath);
                return;
            }
            
            string jsonText = File.ReadAllText(jsonFilePath);
            
            MergeWithJsonText(jsonText);
        }
        
        protected void MergeWithJsonText(string jsonText)
        {
            try {
                // PopulateObject adds keys to the existing dictionary and overwrites duplicates;
                // invalid JSON is logged and the exception is not rethrown.
                JsonConvert.PopulateObject(jsonText, _allTerms);
            } catch {
                Logger.Error("Localization::MergeWithJsonText() Error: Json Text Not Valid.");
            }
        }
        
        //查询语言接口
        public string Get(string key, bool FixForRTL = true)
        {
            //显示key
            if(DebugMode) return key;

            string value = string.Empty;
            // A missing key returns the key itself, while a null or empty key yields an empty
            // string.
            if (!string.IsNullOrEmpty(key) && !_allTerms.TryGetValue(key, out value)) {
                value = key;
            }

            if (IsRight2Left && FixForRTL) {
                // After reshaping for RTL, one reversed placeholder sequence is rewritten back to
                // its expected form.
                value = ArabicFixer.Fix(value, false, false);
                value = value.Replace("}.{NO", "{NO.}");
            }
            return value;
        }
        
        //带参数的查询语言接口
        public string GetWithPara(string key, Dictionary<string, string> param)
        {
            string _value = Get(key, true);
            
            foreach(KeyValuePair<string, string> pair in param) {	
                // Named placeholders: the key "name" replaces every "{name}", so "Hi {name}" with
                // name = Ann becomes "Hi Ann".
                string _paramKey = '{' + pair.Key + '}';
                _value = _value.Replace(_paramKey, pair.Value);
            }
            
            return _value;
        }

        public string GetWithMultyContents(string key, bool FixForRTL = true, params string[] param)
        {
            string _value = Get(key, FixForRTL);

            // Positional placeholders: param[0] fills "{0}", so "Lv {0}" with "5" becomes "Lv 5";
            // substitution happens after any RTL reshaping.
            for(int i = 0; i < param.Length; i++)
            {
                string _paramKey = '{' + i.ToString() + '}';
                _value = _value.Replace(_paramKey, param[i]);
            }

            return _value;
        }

    }
}
