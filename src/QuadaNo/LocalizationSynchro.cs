/*
 * Brings the current language's loading and in-game string files up to the versions announced
 * remotely. SetLocalizationInfo must supply the URL prefix and both remote versions before
 * StartSync checks each kind. When a local version differs from the remote one, the local files
 * are deleted and the bundled version is used if present. If the versions still differ, the file
 * is downloaded through a loader batch, saved with its version file, and merged into Localization.
 * Finished becomes true once both kinds are settled, including after a failed download.
 */
using System;
using System.IO;
using UnityEngine;

namespace QuadaNo {

    public class LocalizationSynchro {

        /// <summary>
        /// These values are static, so what one instance sets applies to all of them.
        /// </summary>
        public static string RemoteUrlPrefix = string.Empty;
        public static string RemoteLoadingLanguageVersion = string.Empty;
        public static string RemoteIngameLanguageVersion = string.Empty;

        public static readonly string LANGUAGES_PATH = Path.Combine(Application.persistentDataPath, "GameAssets/Languages");
        public static readonly string LOADING_LANGUAGE_VERSION_PATH = "GameAssets/Languages/loading_version";
        public static readonly string INGAME_LANGUAGE_VERSION_PATH = "GameAssets/Languages/ingame_version";

        /// <summary>
        /// Set once the in-game language is settled; the next flag does the same for the loading
        /// language.
        /// </summary>
        private bool _languageCheckOk = false;
        private bool _loadingLanguageCheckOk = false;

        public void SetLocalizationInfo(string remotreUrlPrefix, string remoteLoadingLanguageVersion, string remoteInGameLanguageVersion)
        {
            RemoteUrlPrefix = remotreUrlPrefix;
            RemoteLoadingLanguageVersion = remoteLoadingLanguageVersion;
            RemoteIngameLanguageVersion = remoteInGameLanguageVersion;
        }

        public string GetRemoteVersion(bool isLoadingLanguage) {
            if (isLoadingLanguage) {
                return RemoteLoadingLanguageVersion;
            } else {
                return RemoteIngameLanguageVersion;
            }
        }

        public string GetRemoteLanguageUrl(string language, string version, bool isLoadingLanguage) 
        {
            if(isLoadingLanguage) {
                // Loading files use the prefix with "_loading" appended; prefix P, version 3 and
                // "en" give "P_loading/3/language_en.json", and the in-game form is
                // "P/3/language_en.json".
                return string.Format("{0}_loading/{1}/language_{2}.json", RemoteUrlPrefix, version, language);
            } else {
                return string.Format("{0}/{1}/language_{2}.json", RemoteUrlPrefix, version, language);
            }
        }

        public string GetVersionFilePath(string language, bool isLoadingLanguage)
        {
            if (isLoadingLanguage) {
                // The version is kept as plain text next to the language files, one file for each
                // language and kind.
                return Path.Combine(LANGUAGES_PATH, string.Format("loading_language_{0}_version.txt", language));
            } else {
                return Path.Combine(LANGUAGES_PATH, string.Format("language_{0}_version.txt", language));
            }
        }

        public string GetLanguageFilePath(string language, bool isLoadingLanguage)
        {
            return Localization.GetLanguageFilePath(language, isLoadingLanguage);
        }

        public string GetCurrentVersion(string language, bool isLoadingLanguage)
        {
            string versionFilePath = GetVersionFilePath(language, isLoadingLanguage);

            // Without a version file the version is empty, so the check treats it as different
            // from any non-empty remote version.
            if (File.Exists(versionFilePath)) {
                return File.ReadAllText(versionFilePath);
            } else {
                ValterenQuery.Logger.WarnChannel("LocalizationSynchro", "Cannot Read Current Version, Use Empty Version Number Instead");
                return string.Empty;
            }
        }

        public string GetPackageCachedVersion(string language, bool isLoadingLanguage) {
            if (isLoadingLanguage) {
                //loading语言
                TextAsset res = Resources.Load<TextAsset>(LOADING_LANGUAGE_VERSION_PATH);
                // The bundled version counts only when both the version text asset and that
                // language's bundled file exist; otherwise the result is empty.
                if (res && Localization.Instance.IsLanguageCached(language, isLoadingLanguage)) {
                    return res.text;
                }
            } else {
                TextAsset res = Resources.Load<TextAsset>(INGAME_LANGUAGE_VERSION_PATH);
                if (res && Localization.Instance.IsLanguageCached(language, isLoadingLanguage)) {
                    return res.text;
                }
            }

            return string.Empty;
        }

        public void SetCurrentVersion(string language, bool isLoadingLanguage, string version)
        {
            string versionFilePath = GetVersionFilePath(language, isLoadingLanguage);
            File.WriteAllText(versionFilePath, version);
        }

        public string GetCurrentLanguage() {
            return Localization.Instance.CurrentLanguage;
        }

        public void StartSync()
        {
            // Resetting both flags first keeps Finished false until this round has settled.
            _languageCheckOk = false;
            _loadingLanguageCheckOk = false;

            CheckLanguagesVersion(true);
            CheckLanguagesVersion(false);
        }

        public bool Finished {
            get {
                return _loadingLanguageCheckOk && _languageCheckOk;
            }
        }

        protected void CheckLanguagesVersion(bool isLoadingLanguage) {
            string language = GetCurrentLanguage();
            string remoteVersion = GetRemoteVersion(isLoadingLanguage);
            string currentVersion = GetCurrentVersion(language, isLoadingLanguage);
            // On a mismatch, the stale version and language files are removed, so the fallback or
            // download starts fresh.
            if (currentVersion != remoteVersion) {
                string versionFilePath = GetVersionFilePath(language, isLoadingLanguage);
                if(File.Exists(versionFilePath)) {
                    File.Delete(versionFilePath);
                }

                string languageFilePath = GetLanguageFilePath(language, isLoadingLanguage);
                if(File.Exists(languageFilePath)) {
                    File.Delete(languageFilePath);
                }

                // Falls back to the bundled version: with remote "12" and bundle "12" no download
                // is needed, but with bundle "10" the file is still downloaded.
                currentVersion = GetPackageCachedVersion(language, isLoadingLanguage);
                if(!string.IsNullOrEmpty(currentVersion)) {
                    SetCurrentVersion(language, isLoadingLanguage, currentVersion);
                }
            }

            Logger.Log("SyncLanguagesState - curren language {0} : current {3} langugage version is {1}, remove version is {2}", language, currentVersion, remoteVersion, (isLoadingLanguage? "loading": "ingame"));

            // When up to date, in-game strings are merged now, but loading strings are not
            // reloaded here.
            if(currentVersion == remoteVersion) {
                if (isLoadingLanguage) {
                    _loadingLanguageCheckOk = true;
                } else {
                    Localization.Instance.ReloadInGameLanguage();
                    _languageCheckOk = true;
                }

                return;
            }
            
            string languageFile = GetLanguageFilePath(language, isLoadingLanguage);
            string languageUrl = GetRemoteLanguageUrl(language, remoteVersion, isLoadingLanguage);

            // The download is queued, and the flags are set later, in the finishedEvent callback.
            LoaderBatch nextBatch = LoaderManager.inst.PopBatch();
            nextBatch.AddAsset(languageFile, languageUrl);
            nextBatch.finishedEvent += (b => {
                LoaderInfo loaderInfo = b.GetResultInfo(languageFile);
                if(loaderInfo != null && loaderInfo.ResData != null) {
                    Logger.Log("SyncLanguagesState - download success");
                    FileInfo fileInfo = new FileInfo(languageFile);
                    if(!Directory.Exists(fileInfo.DirectoryName)) {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }
                    // The version file is written only after the language file has been saved.
                    File.WriteAllBytes(languageFile, loaderInfo.ResData);
                    SetCurrentVersion(language, isLoadingLanguage, remoteVersion);

                    if (isLoadingLanguage) {
                        Localization.Instance.ReloadLoadingLanguage();
                        _loadingLanguageCheckOk = true;
                    } else {
                        Localization.Instance.ReloadInGameLanguage();
                        _languageCheckOk = true;
                    }
                } else {
                    //中途个下载失败
                    Logger.WarnChannel("LocalizationSynchro", "SyncLanguagesState - download failed: " + languageUrl);
                    // A failure still marks this kind as settled so Finished can turn true, but
                    // the language file is left unreplaced.
                    if (isLoadingLanguage) {
                        _loadingLanguageCheckOk = true;
                    } else {
                        _languageCheckOk = true;
                    }
                }
            });
            LoaderManager.inst.Add(nextBatch);
        }

    }
}
