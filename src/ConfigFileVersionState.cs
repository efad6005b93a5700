using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Boot step that brings the config data files in line with the config version the manifest
/// names. The version of the files on hand is kept in "local_config_version" beside them
/// (BuildConfig.CONFIG_FOLDER). When the versions differ, the step fetches the version list
/// (VersionList.json: file name to MD5 of its text) from the CDN, downloads the files whose MD5
/// differs from the local copy, checks each against its MD5 and writes it, and records the new
/// version last. A manifest that names no config version leaves the shipped files as they are.
/// </summary>
public class ConfigFileVersionState : LoadBaseState
{
    public const string LOCAL_VERSION_FILE = "local_config_version";
    public const string VERSION_LIST = "VersionList.json";

    private Hashtable _versionList;

    public ConfigFileVersionState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "ConfigFileVersionState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.ConfigFileVersion;
        }
    }

    public static string LocalVersion
    {
        get
        {
            string path = Path.Combine(BuildConfig.CONFIG_FOLDER, LOCAL_VERSION_FILE);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
    }

    protected override void Prepare()
    {
        _versionList = null;
        string remote = NetApi.inst.ConfigFilesVersion;
        if (string.IsNullOrEmpty(remote) || remote == LocalVersion)
        {
            D.Log("[{0}] config files are current ({1})", Key, string.IsNullOrEmpty(remote) ? "shipped" : remote);
            Finish();
            return;
        }
        if (NetApi.inst.AssetsAddrs == null || NetApi.inst.AssetsAddrs.Count == 0)
        {
            D.error("[{0}] config version {1} is named but the manifest has no CDN; the shipped files stay", Key, remote);
            Finish();
            return;
        }
        D.Log("[{0}] config version {1} -> {2}", Key, LocalVersion, remote);
        batch.AddAsset(VERSION_LIST, NetApi.inst.BuildConfigUrl(VERSION_LIST));
        LoaderManager.inst.Add(batch);
    }

    protected override void OnAllFileFinish(LoaderBatch batch)
    {
        base.OnAllFileFinish(batch);
        for (int i = 0; i < batch.Infos.Count; i++)
        {
            if (batch.Infos[i].ResData == null)
            {
                return;
            }
        }
        if (_versionList == null)
        {
            ReadVersionList(batch.GetResultInfo(VERSION_LIST));
        }
        else
        {
            SaveFiles(batch);
        }
    }

    /// <summary>
    /// Queues the download of every listed file whose local copy is missing or differs.
    /// </summary>
    private void ReadVersionList(LoaderInfo info)
    {
        _versionList = Utils.Json2Object(Utils.ByteArray2String(info.ResData), true) as Hashtable;
        if (_versionList == null)
        {
            D.error("[{0}] {1} is not a version list", Key, VERSION_LIST);
            NetWorkDetector.Instance.RetryTip(Retry, null, null);
            return;
        }
        List<string> changed = new List<string>();
        foreach (DictionaryEntry entry in _versionList)
        {
            string name = entry.Key.ToString();
            string path = LocalPath(name);
            if (path == null)
            {
                D.error("[{0}] {1} lists a file outside the config folder: {2}", Key, VERSION_LIST, name);
                continue;
            }
            if (!File.Exists(path) || Utils.GetMD5HashString(File.ReadAllText(path)) != Convert.ToString(entry.Value))
            {
                changed.Add(name);
            }
        }
        if (changed.Count == 0)
        {
            SaveVersion();
            return;
        }
        ResetBatch();
        for (int i = 0; i < changed.Count; i++)
        {
            batch.AddAsset(changed[i], NetApi.inst.BuildConfigUrl(changed[i]));
        }
        LoaderManager.inst.Add(batch);
    }

    /// <summary>
    /// Writes the downloaded files; one that does not match its MD5 is fetched again.
    /// </summary>
    private void SaveFiles(LoaderBatch batch)
    {
        for (int i = 0; i < batch.Infos.Count; i++)
        {
            LoaderInfo info = batch.Infos[i];
            if (Utils.GetMD5HashString(Utils.ByteArray2String(info.ResData)) != Convert.ToString(_versionList[info.Action]))
            {
                D.error("[{0}] {1} does not match its MD5", Key, info.Action);
                NetWorkDetector.Instance.RetryTip(Retry, null, null);
                return;
            }
        }
        for (int i = 0; i < batch.Infos.Count; i++)
        {
            Utils.WriteFile(LocalPath(batch.Infos[i].Action), batch.Infos[i].ResData);
        }
        D.Log("[{0}] {1} config file(s) updated", Key, batch.Infos.Count);
        SaveVersion();
    }

    private void SaveVersion()
    {
        Utils.WriteFile(Path.Combine(BuildConfig.CONFIG_FOLDER, LOCAL_VERSION_FILE), System.Text.Encoding.UTF8.GetBytes(NetApi.inst.ConfigFilesVersion));
        Finish();
    }

    /// <summary>
    /// The local path of a listed file; null for names that lead out of the config folder.
    /// </summary>
    private static string LocalPath(string name)
    {
        string folder = Path.GetFullPath(BuildConfig.CONFIG_FOLDER) + Path.DirectorySeparatorChar;
        string path = Path.GetFullPath(Path.Combine(BuildConfig.CONFIG_FOLDER, name));
        return path.StartsWith(folder, StringComparison.Ordinal) && path.Length > folder.Length ? path : null;
    }
}
