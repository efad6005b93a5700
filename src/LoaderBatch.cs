using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A group of HTTP calls that LoaderManager sends together. processEvent fires for each call as it
/// ends, finishedEvent once when the last one has ended. A batch with BlockScreen shows the
/// full-screen wait while it runs.
/// </summary>
public class LoaderBatch
{
    private readonly List<LoaderInfo> _infos = new List<LoaderInfo>();

    public event Action<LoaderInfo> processEvent;
    public event Action<LoaderBatch> finishedEvent;

    public int Type { get; set; }

    public bool BlockScreen { get; set; }

    public List<LoaderInfo> Infos
    {
        get { return _infos; }
    }

    public void Add(LoaderInfo info)
    {
        if (info != null && !_infos.Contains(info))
        {
            _infos.Add(info);
        }
    }

    /// <summary>
    /// Adds a call posting postData to url, found later under action.
    /// </summary>
    public LoaderInfo Add(string action, string url, Hashtable postData, bool blockScreen, int timeOut, bool autoRetry)
    {
        LoaderInfo info = LoaderManager.inst.PopInfo();
        info.Action = action;
        info.URL = url;
        info.PostData = postData;
        info.Type = Type;
        info.BlockScreen = blockScreen;
        info.TimeOut = timeOut;
        info.AutoRetry = autoRetry;
        if (blockScreen)
        {
            BlockScreen = true;
        }
        Add(info);
        return info;
    }

    /// <summary>
    /// Adds a download of url, found later under key (the local file path it is meant for).
    /// </summary>
    public LoaderInfo AddAsset(string key, string url)
    {
        LoaderInfo info = LoaderManager.inst.PopInfo();
        info.Action = key;
        info.URL = url;
        info.PostData = null;
        info.Type = Type;
        info.AutoRetry = true;
        Add(info);
        return info;
    }

    /// <summary>
    /// The call added under action, or null when the batch holds none.
    /// </summary>
    public LoaderInfo GetResultInfo(string action)
    {
        for (int i = 0; i < _infos.Count; i++)
        {
            if (_infos[i].Action == action)
            {
                return _infos[i];
            }
        }
        return null;
    }

    public void OnProcess(LoaderInfo info)
    {
        if (processEvent != null)
        {
            processEvent(info);
        }
    }

    public void OnFinished()
    {
        if (finishedEvent != null)
        {
            finishedEvent(this);
        }
    }

    /// <summary>
    /// Empties the batch for reuse; its calls go back to the pool by the caller.
    /// </summary>
    public void Reset()
    {
        _infos.Clear();
        processEvent = null;
        finishedEvent = null;
        Type = 0;
        BlockScreen = false;
    }
}
