using System;
using System.Collections;
using UnityEngine;
using UI;

/// <summary>
/// Base of the boot steps (login, extra data, ...). A runner calls Start, which prepares a fresh
/// LoaderBatch and calls Prepare; the step adds its calls to batch and hands it to LoaderManager,
/// and OnAllFileFinish runs when they have all ended. A step ends with Finish (finishedEvent tells
/// the runner) and is torn down with Dispose. A call that got no reply makes the base offer a
/// retry, which runs Retry.
/// </summary>
public abstract class LoadBaseState
{
    private readonly int _step;
    private bool _isDestroy;
    private bool _isFinish;

    /// <summary>
    /// The calls of the current attempt; replaced by ResetBatch.
    /// </summary>
    protected LoaderBatch batch;

    /// <summary>
    /// Raised once by Finish.
    /// </summary>
    public event Action<LoadBaseState> finishedEvent;

    protected LoadBaseState() : this(0)
    {
    }

    protected LoadBaseState(int step)
    {
        _step = step;
    }

    /// <summary>
    /// The step's place in the runner's order.
    /// </summary>
    public int Step
    {
        get { return _step; }
    }

    public abstract string Key { get; }

    /// <summary>
    /// The loading phase the splash bar shows while this step runs.
    /// </summary>
    protected virtual SplashDataConfig.Phase CurrentPhase
    {
        get { return SplashDataConfig.Phase.None; }
    }

    protected bool IsDestroy
    {
        get { return _isDestroy; }
    }

    protected Preloader Preloader
    {
        get { return Preloader.inst; }
    }

    public void Start()
    {
        if (_isDestroy)
        {
            return;
        }
        ResetBatch();
        RefreshProgress();
        Prepare();
    }

    protected virtual void Prepare()
    {
    }

    /// <summary>
    /// Starts the step over with a fresh batch.
    /// </summary>
    protected virtual void Retry()
    {
        ResetBatch();
        Prepare();
    }

    /// <summary>
    /// Replaces batch with an empty one whose end is reported to OnAllFileFinish; a batch still
    /// running reports to nobody.
    /// </summary>
    protected void ResetBatch()
    {
        if (batch != null)
        {
            batch.finishedEvent -= OnBatchFinished;
        }
        batch = LoaderManager.inst.PopBatch();
        batch.finishedEvent += OnBatchFinished;
    }

    /// <summary>
    /// A call to url that its result is found under (by action), with the default timeout and
    /// retries; the step adds it to batch.
    /// </summary>
    protected LoaderInfo GetLoaderInfo(string action, string url)
    {
        LoaderInfo info = LoaderManager.inst.PopInfo();
        info.Action = action;
        info.URL = url;
        info.Type = batch != null ? batch.Type : 0;
        info.TimeOut = RequestManager.MAX_TIME_OUT;
        info.AutoRetry = true;
        return info;
    }

    private void OnBatchFinished(LoaderBatch finished)
    {
        if (_isDestroy || finished != batch)
        {
            return;
        }
        OnAllFileFinish(finished);
    }

    /// <summary>
    /// Offers a retry when any call of the batch got no reply.
    /// </summary>
    protected virtual void OnAllFileFinish(LoaderBatch batch)
    {
        for (int i = 0; i < batch.Infos.Count; i++)
        {
            LoaderInfo info = batch.Infos[i];
            if (info.ResData == null)
            {
                D.error("[{0}] {1} failed: {2}", Key, info.Action, info.IsTimeOut ? "timeout" : info.ErrorMsg);
                NetWorkDetector.Instance.RetryTip(Retry, null, null);
                return;
            }
        }
    }

    /// <summary>
    /// Whether the reply of info reads as a JSON table; if not, a retry is offered.
    /// </summary>
    protected bool CheckResult(LoaderInfo info)
    {
        string json = Encryptor.LoaderDecode(info);
        if (!string.IsNullOrEmpty(json) && json[0] == '{' && Utils.Json2Object(json, true) is Hashtable)
        {
            return true;
        }
        D.error("[{0}] {1} answered no JSON table", Key, info.Action);
        NetWorkDetector.Instance.RetryTip(Retry, null, null);
        return false;
    }

    protected virtual void Finish()
    {
        if (_isFinish)
        {
            return;
        }
        _isFinish = true;
        if (finishedEvent != null)
        {
            finishedEvent(this);
        }
    }

    /// <summary>
    /// Moves the splash bar to this step's phase.
    /// </summary>
    protected void RefreshProgress()
    {
        RefreshProgress(SplashDataConfig.GetValue(CurrentPhase));
    }

    protected void RefreshProgress(float value)
    {
        if (UIManager.inst == null || UIManager.inst.splashScreen == null)
        {
            return;
        }
        UIManager.inst.splashScreen.SetValue(value);
        UIManager.inst.splashScreen.SetMessage(SplashDataConfig.GetTipFromPhaseKey(CurrentPhase));
    }

    public void Dispose()
    {
        if (_isDestroy)
        {
            return;
        }
        _isDestroy = true;
        if (batch != null)
        {
            batch.finishedEvent -= OnBatchFinished;
        }
        finishedEvent = null;
        OnDispose();
    }

    protected virtual void OnDispose()
    {
    }
}
