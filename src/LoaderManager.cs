using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

/// <summary>
/// Sends the game's HTTP calls through the engine's WWW. Loader batches (Add) wait in one queue and
/// run a few at a time; server requests (RequestStart) bypass that queue and run one at a time,
/// until RequestManager reports them done. Each call gets its TimeOut per attempt; calls marked
/// AutoRetry are sent again up to MAX_RETRY times, each time through NetApi's rebuilt URL. The
/// polling runs as coroutines on RequestManager.
/// </summary>
public class LoaderManager
{
    /// <summary>
    /// Loader batches running at the same time; more wait in the queue.
    /// </summary>
    public const int MAX_LOADING = 4;
    public const int MAX_RETRY = 3;
    /// <summary>
    /// Seconds per attempt for calls that set no TimeOut (file downloads).
    /// </summary>
    public const int DEFAULT_TIME_OUT = 30;

    private class Waiting
    {
        public LoaderBatch batch;
        public bool recycle;
    }

    /// <summary>
    /// One call of a running batch: the WWW of its current attempt and when that attempt began.
    /// </summary>
    private class Call
    {
        public LoaderInfo info;
        public WWW www;
        public string url;
        public int attempt;
        public long startTicks;
        public bool done;
    }

    private static LoaderManager _inst;

    private readonly LinkedList<Waiting> _waiting = new LinkedList<Waiting>();
    private readonly List<LoaderBatch> _loading = new List<LoaderBatch>();
    private readonly Stack<LoaderInfo> _infoPool = new Stack<LoaderInfo>();
    private readonly Stack<LoaderBatch> _batchPool = new Stack<LoaderBatch>();
    private readonly Stopwatch _clock = Stopwatch.StartNew();

    private LoaderBatch _request;
    private bool _requestLocked;
    private bool _retryRequestNow;
    /// <summary>
    /// Raised by Dispose, so coroutines of an earlier session stop without reporting.
    /// </summary>
    private int _generation;

    public static LoaderManager inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new LoaderManager();
            }
            return _inst;
        }
    }

    /// <summary>
    /// Nothing to prepare: the queues start empty and Dispose empties them at the end of a session.
    /// Calls queued before Init (GameEngine starts PlayerData first) keep running.
    /// </summary>
    public void Init()
    {
    }

    public void Dispose()
    {
        Clear();
    }

    private void Clear()
    {
        _generation++;
        _waiting.Clear();
        _loading.Clear();
        _request = null;
        _requestLocked = false;
        _retryRequestNow = false;
    }

    public LoaderInfo PopInfo()
    {
        if (_infoPool.Count > 0)
        {
            return _infoPool.Pop();
        }
        return new LoaderInfo();
    }

    public LoaderBatch PopBatch()
    {
        if (_batchPool.Count > 0)
        {
            return _batchPool.Pop();
        }
        return new LoaderBatch();
    }

    /// <summary>
    /// Queues a batch: at the tail, or with useStack at the head so it runs next. With recycle the
    /// batch and its calls go back to the pool once finishedEvent has run; callers that keep or
    /// resend the batch pass false.
    /// </summary>
    public void Add(LoaderBatch batch, bool useStack = false, bool recycle = true)
    {
        if (batch == null)
        {
            return;
        }
        Waiting entry = new Waiting { batch = batch, recycle = recycle };
        if (useStack)
        {
            _waiting.AddFirst(entry);
        }
        else
        {
            _waiting.AddLast(entry);
        }
        StartNext();
    }

    /// <summary>
    /// True while no server request holds the request slot.
    /// </summary>
    public bool RequestEnAble
    {
        get { return !_requestLocked; }
    }

    /// <summary>
    /// Sends a server request at once. With lockRequest the request slot stays taken until
    /// ReuqestDone, so requests go out one after another.
    /// </summary>
    public void RequestStart(LoaderBatch batch, bool lockRequest)
    {
        if (batch == null)
        {
            return;
        }
        if (lockRequest)
        {
            _requestLocked = true;
        }
        _request = batch;
        _retryRequestNow = false;
        NetApi.inst.SeqNum++;
        if (!Run(batch, false, true))
        {
            _request = null;
            _requestLocked = false;
        }
    }

    public void ReuqestDone()
    {
        _requestLocked = false;
        _request = null;
    }

    /// <summary>
    /// Sends the calls of the running request again right away, as a fresh first attempt.
    /// </summary>
    public void RequestRetry()
    {
        if (_request != null)
        {
            _retryRequestNow = true;
        }
    }

    private void StartNext()
    {
        while (_loading.Count < MAX_LOADING && _waiting.Count > 0)
        {
            Waiting next = _waiting.First.Value;
            if (RequestManager.inst == null)
            {
                D.error("[LoaderManager] no RequestManager to run the loaders on; {0} batch(es) wait", _waiting.Count);
                return;
            }
            _waiting.RemoveFirst();
            _loading.Add(next.batch);
            Run(next.batch, next.recycle, false);
        }
    }

    private bool Run(LoaderBatch batch, bool recycle, bool isRequest)
    {
        if (RequestManager.inst == null)
        {
            D.error("[LoaderManager] no RequestManager to run the request on");
            return false;
        }
        RequestManager.inst.BeginCoroutine(RunBatch(batch, recycle, isRequest, _generation));
        return true;
    }

    private IEnumerator RunBatch(LoaderBatch batch, bool recycle, bool isRequest, int generation)
    {
        // RequestManager blocks the screen for its own requests, so only loader batches do it here.
        bool block = batch.BlockScreen && !isRequest;
        if (block)
        {
            RequestManager.inst.ShowFullScreenBlock();
        }

        List<Call> calls = new List<Call>();
        List<LoaderInfo> infos = new List<LoaderInfo>(batch.Infos);
        for (int i = 0; i < infos.Count; i++)
        {
            Call call = new Call { info = infos[i], url = infos[i].URL };
            call.info.ClearResult();
            calls.Add(call);
            Post(call);
        }

        bool retryTipShown = false;
        int pending = calls.Count;
        while (pending > 0)
        {
            yield return null;
            if (generation != _generation)
            {
                yield break;
            }

            if (isRequest && _retryRequestNow && _request == batch)
            {
                _retryRequestNow = false;
                for (int i = 0; i < calls.Count; i++)
                {
                    if (!calls[i].done)
                    {
                        calls[i].attempt = 0;
                        calls[i].url = calls[i].info.URL;
                        Post(calls[i]);
                    }
                }
                continue;
            }

            for (int i = 0; i < calls.Count; i++)
            {
                Call call = calls[i];
                if (call.done)
                {
                    continue;
                }
                LoaderInfo info = call.info;
                bool failed = false;
                if (call.www.isDone)
                {
                    if (string.IsNullOrEmpty(call.www.error))
                    {
                        info.ResData = call.www.bytes;
                        info.ErrorMsg = null;
                        info.IsTimeOut = false;
                    }
                    else
                    {
                        info.ErrorMsg = call.www.error;
                        info.IsTimeOut = false;
                        failed = true;
                    }
                }
                else if (Elapsed(call) > TimeOutOf(info))
                {
                    info.ErrorMsg = null;
                    info.IsTimeOut = true;
                    failed = true;
                }
                else
                {
                    continue;
                }

                if (failed && info.AutoRetry && call.attempt < MAX_RETRY)
                {
                    call.attempt++;
                    call.url = NetApi.inst.ReBuildUrl(call.url, call.attempt);
                    if (isRequest && !retryTipShown)
                    {
                        retryTipShown = true;
                        RequestManager.inst.ShowRetryTip();
                    }
                    Post(call);
                    continue;
                }

                call.done = true;
                pending--;
                batch.OnProcess(info);
                if (generation != _generation)
                {
                    yield break;
                }
            }
        }

        if (block)
        {
            RequestManager.inst.HideFullScreenBlock();
        }
        if (!isRequest)
        {
            _loading.Remove(batch);
        }
        batch.OnFinished();
        if (generation != _generation)
        {
            yield break;
        }
        if (recycle && !isRequest)
        {
            Recycle(batch, infos);
        }
        if (!isRequest)
        {
            StartNext();
        }
    }

    private void Post(Call call)
    {
        LoaderInfo info = call.info;
        info.ClearResult();
        if (info.PostData == null)
        {
            call.www = new WWW(call.url);
        }
        else
        {
            byte[] body = Encoding.UTF8.GetBytes(Utils.Object2Json(info.PostData));
            info.Encrypted = info.ForceEncrypt || NetApi.inst.Encrypted;
            Dictionary<string, string> headers = NetApi.inst.Headers;
            if (info.Encrypted)
            {
                body = Encryptor.Encode(body);
                headers = NetApi.inst.EncryptHeaders;
            }
            call.www = new WWW(call.url, body, headers);
        }
        call.startTicks = _clock.ElapsedTicks;
    }

    private double Elapsed(Call call)
    {
        return (double)(_clock.ElapsedTicks - call.startTicks) / Stopwatch.Frequency;
    }

    private static int TimeOutOf(LoaderInfo info)
    {
        return info.TimeOut > 0 ? info.TimeOut : DEFAULT_TIME_OUT;
    }

    private void Recycle(LoaderBatch batch, List<LoaderInfo> infos)
    {
        for (int i = 0; i < infos.Count; i++)
        {
            infos[i].Reset();
            _infoPool.Push(infos[i]);
        }
        batch.Reset();
        _batchPool.Push(batch);
    }
}
