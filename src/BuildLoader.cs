/*
 * Downloads build-time data synchronously, blocking the calling thread by polling each WWW request
 * with Thread.Sleep. StartSycLoad wipes the config folder, disposes NetApi, fetches the manifest
 * into NetApi.inst.Manifest, then pulls the config version list and every listed config file with
 * an MD5 check, then the language files, and finally writes the config version file. Config and
 * manifest failures throw FileLoadException, which stops the sequence before the version file is
 * written. All local writes under the config folder pass through GeneratePath, which rejects names
 * that resolve outside it.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections;
using UnityEngine;

public class BuildLoader : MonoBehaviour 
{
	/// <summary>
	/// Cached by inst, which reuses a BuildLoader already in the scene before creating a new
	/// GameObject for one.
	/// </summary>
	private static BuildLoader _inst;
    private Hashtable config_ht;
    private Hashtable map_ht;
    private Hashtable bundle_ht;

	public static BuildLoader inst
	{
		get 
		{
			if(_inst == null)
			{
				BuildLoader loader = GameObject.FindObjectOfType<BuildLoader>();
				if(loader == null)
				{
					GameObject loaderObject = new GameObject();		
					loader = loaderObject.AddComponent<BuildLoader>();
				}
				_inst = loader;
			}
			return _inst;
		}
		
	}
    /// <summary>
    /// The folder is cleared first so files from an earlier run cannot survive beside newly
    /// downloaded ones.
    /// </summary>
    public void StartSycLoad(string server,string languageServer)
    {  
	    ClearBuildFolder ();
		NetApi.inst.Dispose ();
		WWW www = new WWW(server);
		Debug.Log("StartSycLoad -------- " + server);
		// Blocks until the request finishes; every download in this class waits the same way
		// except LoadMainGameObject.
		while (!www.isDone)
		{
			Thread.Sleep(20);
		}
		Debug.Log("StartSycLoad error message -------- " + www.error);
		string data = Utils.ByteArray2String(www.bytes);
		// Parsed before the error check, so success requires both an empty error and a non-null
		// parse result.
		object manifest = Utils.Json2Object(data, true);
		if(string.IsNullOrEmpty(www.error) && manifest != null)
		{
			NetApi.inst.Manifest = manifest as Hashtable;
			// Order matters: LoadRemoteLanguage only logs when its request fails, so the version
			// file is still written then, but a failed config download or an exhausted language
			// retry throws first and skips it.
			LoadRemoteConfigVersionListSyc();
			LoadRemoteLanguage(languageServer);
			byte[] content = Encoding.UTF8.GetBytes(NetApi.inst.ConfigFilesVersion);
	        Utils.WriteFile(GeneratePath("local_config_version"), content);
		}
	    else 
		{
	    	Debug.Log("StartSycLoad error .........");
	        throw new System.IO.FileLoadException();
	    } 
    }

    private	void LoadRemoteConfigVersionListSyc()
    {    
    	WWW www = new WWW(NetApi.inst.BuildConfigUrl("VersionList.json"));
		while (!www.isDone)	
		{
			Thread.Sleep(20);
		}
		if((string.IsNullOrEmpty(www.error)))
		{
    		String data = Utils.ByteArray2String(www.bytes);
	        object versionList = Utils.Json2Object(data, true);
			// The raw list is saved before the parse result is checked, so the file exists even
			// when the method then throws.
			Utils.WriteFile(string.Format("{0}/{1}", BuildConfig.CONFIG_FOLDER, "ConfigVersionList.json"), www.bytes);
	        if(versionList != null) 
			{	        
	            // Maps each config file name to its expected MD5, which LoadConfigFilesSyc checks
	            // against.
	            config_ht = versionList as Hashtable;
	            LoadConfigFilesSyc();
	        } 
			else 
			{
		    	Debug.Log("StartSycLoad error .........");
	            throw new System.IO.FileLoadException();
	        }
	    } 
		else 
		{
	    	Debug.Log("StartSycLoad error .........");
	        throw new System.IO.FileLoadException();
	    }
    }

    public void LoadRemoteLanguage (string languageServer)
    {
        Debug.Log ("LoadRemoteLanguage BEGIN");
        // Fixed request parameters; nothing in this method varies them per call.
        var infoParam = new Hashtable
        {
            {"client_version", "1"},
            {"sys_lang", "en-US"},
            {"client_full_version", "1.0.0"},
            {"client_lang", "zh-CN"},
            {"os", "editor_ios"}
        };
        var data = new Hashtable
        {
            {"method", "manifest"},
            {"class", "call"},
            {"req_id", "1526024819093.63"},
            {"params", infoParam},
        };
        var dataValue = Utils.Object2Json(data);
        var bytes = System.Text.Encoding.UTF8.GetBytes(dataValue);
        var www = new WWW(languageServer, bytes, NetApi.inst.Headers);
        while (!www.isDone)	
		{
			Thread.Sleep(20);
		}
        // Set only when the response carries payload.translate; otherwise the error is logged and
        // the method returns without throwing.
        bool hasLoadRemoteLanguage = false;
		if(string.IsNullOrEmpty(www.error))
        {
            var hashTable = Utils.Json2Object(www.text, true) as Hashtable;
            if (hashTable != null && (hashTable.ContainsKey ("payload"))) {
                var payload = hashTable ["payload"] as Hashtable;
                if (payload != null && (payload.ContainsKey ("translate"))) {
                    LoadLanguageFileSync (payload ["translate"] as Hashtable);
                    hasLoadRemoteLanguage = true;
                }
            }
        }
        if (hasLoadRemoteLanguage == false)
        {
            Debug.Log ("LoadRemoteLanguage ERROR : " + www.error);
        }
        Debug.Log ("LoadRemoteLanguage END");
    }

    private void LoadLanguageFileSync (Hashtable translateInfo)
    {
        // Twenty loading-screen languages and nine in-game ones, each downloaded to its own folder
        // below.
        var loadingFiles = new string[] { "en", "ru", "de", "fr", "ko", "ja", "it", "zh-CN", "zh-TW", "pl", "pt", "nl", "id", "th", "no", "sv", "es", "tr", "ar", "vi" };
        var ingameFiles = new string[] { "en", "ru", "de", "fr", "ja", "zh-CN", "pt", "es", "tr"};
        var synchroWithStartGame = new QuadaNo.LocalizationSynchro ();
        // translateInfo must contain base_url, loading_version and game_version; a missing key
        // yields null from the Hashtable and ToString then throws NullReferenceException.
        synchroWithStartGame.SetLocalizationInfo(
            translateInfo ["base_url"].ToString (),
            translateInfo ["loading_version"].ToString (),
            translateInfo ["game_version"].ToString ());
        // The true/false flag picks loading versus in-game, and the same flag is passed to
        // GetRemoteLanguageUrl below.
        var loadingVersion = synchroWithStartGame.GetRemoteVersion (true);
        var ingameVersion = synchroWithStartGame.GetRemoteVersion (false);
        foreach (var langty in loadingFiles) {
            var fileUrl = synchroWithStartGame.GetRemoteLanguageUrl (langty, loadingVersion, true);
            var fileName = string.Format ("{0}/GameAssets/Languages/Loading/language_{1}.json", BuildConfig.LANGUAGE_CACHE_FOLDER, langty);
            DownloadAndSave (fileUrl, fileName);
        }
        foreach (var langty in ingameFiles) {
            var fileUrl = synchroWithStartGame.GetRemoteLanguageUrl (langty, ingameVersion, false);
            var fileName = string.Format ("{0}/GameAssets/Languages/InGame/language_{1}.json", BuildConfig.LANGUAGE_CACHE_FOLDER, langty);
            DownloadAndSave (fileUrl, fileName);
        }
        string loadingVersionFile = string.Format ("{0}/{1}", BuildConfig.LANGUAGE_CACHE_FOLDER, "GameAssets/Languages/loading_version.txt");
        string ingameVersionFile = string.Format ("{0}/{1}", BuildConfig.LANGUAGE_CACHE_FOLDER, "GameAssets/Languages/ingame_version.txt");
        // Written after all 29 downloads, and DownloadAndSave throws on failure, so these files
        // appear only when every language file was saved.
        System.IO.File.WriteAllText (loadingVersionFile, loadingVersion);
        System.IO.File.WriteAllText (ingameVersionFile, ingameVersion);

    }

    /// <summary>
    /// Each pass spends one retry, so the default allows ten attempts; currTryTime is the attempt
    /// number logged, e.g. success on the third attempt logs "Try 3". A maxRetryTimes of zero or
    /// less makes no request and throws at once.
    /// </summary>
    private void DownloadAndSave (string url, string savePath, int maxRetryTimes = 10)
    {
        int currTryTime = 1;
        while (maxRetryTimes > 0) {
            maxRetryTimes -= 1;
            var www = new WWW(url);
            while (!www.isDone)	
            {
                Thread.Sleep(20);
            }
            if (string.IsNullOrEmpty (www.error)) {
                var savePathInfo = new System.IO.FileInfo (savePath);
                // Creates the parent folders so WriteAllBytes does not fail on a fresh cache path.
                if (!System.IO.Directory.Exists (savePathInfo.DirectoryName)) {
                    System.IO.Directory.CreateDirectory (savePathInfo.DirectoryName);
                }
                System.IO.File.WriteAllBytes (savePath, www.bytes);
                Debug.Log (string.Format ("Cache Remote File(Try {2}) : {0}=>{1}", url, savePath, currTryTime));
                return;
            } else {
                currTryTime += 1;
            }
        }
        throw new Exception (string.Format ("Load Langugage File Error: {0}", url));
    }

    private	void LoadRemoteMapVersionListSyc()
    {
    }

    private void LoadRemoteBundleVersionListSyc()
    {
        // The bundle list comes from the local asset server, not from the config URL used for
        // configs.
        WWW www = new WWW(NetApi.inst.BuildAssetLocalServerUrl("VersionList.json"));
        while (!www.isDone)
		{
            Thread.Sleep(20);
        }
        string data = Utils.ByteArray2String(www.bytes);
        object bundleList = Utils.Json2Object(data, true);
		// Saved whatever the parse result; a null list skips the bundle downloads without an
		// error.
		Utils.WriteFile(GeneratePath("BundleVersionList.json"), www.bytes);
        if(bundleList != null)
		{
            bundle_ht = bundleList as Hashtable;
            LoadBundleFilesSyc();
        }
    }

    private void LoadConfigFilesSyc()
    {
        // A null config_ht skips all downloads but still continues to the map version step.
        if(config_ht != null)
        {
            string key = null;
            IDictionaryEnumerator enumerator = config_ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
                bool saved = false;
                // Up to 20 attempts per file; a network error or an MD5 mismatch tries again, and
                // after 20 failures FileLoadException stops the whole load.
                for (int i = 0; i < 20; i++)
                {
 					key = enumerator.Key.ToString();
 					string md5 = enumerator.Value.ToString();
					WWW www = new WWW(NetApi.inst.BuildConfigUrl(key));
					Debug.Log(NetApi.inst.BuildConfigUrl(key) + "  is loading ....");
                    while (!www.isDone)
                    {
                        Thread.Sleep(20);
                    }
                    if (string.IsNullOrEmpty(www.error))
                    {
                        // The hash is taken over the bytes converted to a string and compared with
                        // the listed value by exact, case-sensitive string equality.
                        if (Utils.GetMD5HashString(Utils.ByteArray2String(www.bytes)) == md5)
                        {
                            Utils.WriteFile(GeneratePath(key), www.bytes);
                            saved = true;
                            break;
                        }
                        else
                        {
                            Debug.Log("checking config file " + key + " fail....");
                        }
                    }
                }
                if (!saved)
                {
                    throw new System.IO.FileLoadException();
                }
            }
        }
        LoadRemoteMapVersionListSyc();
    }
    
    private void LoadMapFilesSyc()
    {
    }

    private void LoadBundleFilesSyc()
    {
        if(bundle_ht != null)
        {
            string key = null;
            IDictionaryEnumerator enumerator = bundle_ht.GetEnumerator();
            while (enumerator.MoveNext())
            {
 				key = enumerator.Key.ToString();
 				if(key.Contains(".assetbundle") &&  key.Contains("static+"))
				{              		
					StartCoroutine(LoadMainGameObject(key));
					continue;
 				}
 				if(key.Contains(".assetbundle") &&  key.Contains("ota+"))
				{              		
					continue;
 				}
				WWW www = new WWW(NetApi.inst.BuildAssetLocalServerUrl(key));
				while (!www.isDone)
				{
					Thread.Sleep(20);
				}
				Utils.WriteFile(GeneratePath(key), www.bytes);
            }
        }
    }

    IEnumerator LoadMainGameObject(string path)
    {
		// Yielding the WWW resumes after the download finishes; the coroutine needs this
		// component's GameObject to stay active to reach the write.
		WWW bundle = new WWW(NetApi.inst.BuildBundleUrl(path));
        yield return bundle;
		Utils.WriteFile(GeneratePath(path), bundle.bytes);
    }

    /// <summary>
    /// Returns the relative path under CONFIG_FOLDER but throws FileLoadException when the name
    /// resolves outside that folder, e.g. "../x", or to the folder itself, e.g. ".".
    /// </summary>
    private string GeneratePath(string fileName)
    {
        string path = string.Format ("{0}/{1}", BuildConfig.CONFIG_FOLDER,fileName);
        string baseDir = System.IO.Path.GetFullPath (string.Format ("{0}/", BuildConfig.CONFIG_FOLDER));
        // The trailing separator stops a sibling folder whose name merely starts with the same
        // text from passing the prefix test, e.g. "Config2" against "Config".
        if (!baseDir.EndsWith (System.IO.Path.DirectorySeparatorChar.ToString ()) &&
            !baseDir.EndsWith (System.IO.Path.AltDirectorySeparatorChar.ToString ()))
        {
            baseDir += System.IO.Path.DirectorySeparatorChar;
        }
        string fullPath = System.IO.Path.GetFullPath (path);
        // Ordinal comparison matches paths exactly, without culture rules.
        if (!fullPath.StartsWith (baseDir, StringComparison.Ordinal) || fullPath.Length <= baseDir.Length)
        {
            Debug.Log("GeneratePath invalid file name: " + fileName);
            throw new System.IO.FileLoadException();
        }
        return path;
    }

	private void ClearBuildFolder()
	{
		// Deletes the folder recursively and recreates it empty, so later writes have a place to
		// go.
		var dirInfo = new System.IO.DirectoryInfo (BuildConfig.CONFIG_FOLDER);
		if (dirInfo.Exists) {
			dirInfo.Delete (true);
		}
		dirInfo.Create ();
	}
}
