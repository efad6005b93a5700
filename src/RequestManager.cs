/*
 * Sends client calls to the game server through LoaderManager in two ways. SendLoader posts a
 * class/method body directly: listed preload actions act as a gate for the first request, and
 * listed backend actions are handed over one at a time. SendRequest wraps the action in a
 * call/commit envelope and queues it. Queued batches start whenever LoaderManager reports
 * RequestEnAble, including after each finished request. Every batch reports to OnCallback, which
 * notifies the observers registered for that action and then releases deferred requests or the
 * next backend loader. Awake keeps a single instance in inst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using DB;
using I2.Loc;
using UI;
using UnityEngine;
using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public partial class RequestManager : MonoBehaviour
{
    /// <summary>
    /// Queue length at which SendRequest raises a full-screen block; OnRequestFinished lifts it
    /// once the queue drops below this value again.
    /// </summary>
    private const int MAX_REQUESGT = 3;
    /// <summary>
    /// Timeout given to every loader, and to requests whose info has no positive timeout.
    /// </summary>
    public const int MAX_TIME_OUT = 5;

    /// <summary>
    /// Divisor for the per-errno count in HandleException0. The remainder picks the popup
    /// behaviour, so counts 10 and 20 behave like 0.
    /// </summary>
    public const int EXCEPTION_0_MAX_COUNT = 10;//exception_0 max count
    public const int EXCEPTION_0_DEFAULT = 0;//default exception_0
    public const int EXCEPTION_0_WITHOUT_POPUP = 1;//without exception_0 popup 

    /// <summary>
    /// Type tags written to LoaderInfo and LoaderBatch. OnRequestFinished acts only on
    /// REQUEST_TYPE, and RetryFail and OnFailure branch on these tags.
    /// </summary>
    private const int REQUEST_TYPE = 1;
    private const int LOADER_TYPE = 2;

    private int _counter;
    private bool _isRestart;

    /// <summary>
    /// Request batches waiting to start, in first-in first-out order.
    /// </summary>
    private Queue<LoaderBatch> requestQueue;
    /// <summary>
    /// Backend batches still waiting their turn, keyed by action and kept in step with
    /// _backendLoaderList.
    /// </summary>
    private Dictionary<string, LoaderBatch> backendLoaderDict;

    private RequestAssistant assistant;
    /// <summary>
    /// Set when the first request is deferred behind preload loaders. OnCallback sends that request
    /// once LoaderFinish turns true.
    /// </summary>
    private bool waitRequest;
    private bool waitLoader;
    /// <summary>
    /// Copy of a response that came back with ok = 4, kept until RetryFail resends it.
    /// </summary>
    private LoaderInfo info;
    private static Dictionary<string, int> cvt;

    private Dictionary<string, List<Action<string, bool>>> _observers = new Dictionary<string, List<Action<string, bool>>>();
    /// <summary>
    /// Preload actions currently in flight. While this list is not empty, LoaderFinish is false and
    /// the first request may be deferred.
    /// </summary>
    List<string> _preloadLoaderCaches = new List<string>();
    /// <summary>
    /// Backend actions in order: element 0 is the one dispatched and the rest wait in
    /// backendLoaderDict. _backendLoaderSet holds every backend action sent since Init, and
    /// OnCallback never empties it.
    /// </summary>
    List<string> _backendLoaderList = new List<string>();
    HashSet<string> _backendLoaderSet = new HashSet<string>();

    public static RequestManager inst;
    /// <summary>
    /// True while the queue-length block is shown, so OnRequestFinished cancels only a block raised
    /// by SendRequest.
    /// </summary>
    bool startBlock;

    /// <summary>
    /// Actions whose pending loaders can hold back the first request while SeqNum is still 1.
    /// </summary>
    public static List<string> preloadLoader = new List<string>()
    { 
        "player:loadUserBank" , "gift:getBigTimeChest" , "Wishing:loadData" , "Mail:getUnReadCount" , "Player:getPaymentLevel" , "Alliance:loadWarList" , "legend:getHeroList"
    };

    /// <summary>
    /// Actions sent serially: only one of them is handed to LoaderManager at a time, and OnCallback
    /// releases the next.
    /// </summary>
    public static List<string> backendLoader = new List<string>()
    {
        "Alliance:checkFirstJoinAlliance", "casino:getDiyInfo", "Wonder:getKingdomBuffList", "Activity:getSuperLoginState", "PaymentReturn:getPaymentReturnInfo", "casino:getLuckyInfo", "player:paymentPackage", "activity:loginCheckSingleActivityState", "AllianceTech:getResearches", "Chat:getInitChatRooms", "PVP:getWatchTowerEvents", "player:checkShieldingPay", "anniversary:getKingsConflictList"
    };

    /// <summary>
    /// Registers a handler for an action. A handler already in the list is not added twice, so it
    /// fires once per callback.
    /// </summary>
    public void AddObserver(string action, Action<string, bool> handler)
    {
        List<Action<string, bool>> list = null;
        if (_observers.ContainsKey(action))
        {
            list = _observers[action];
        }
        else
        {
            list = new List<Action<string, bool>>();
            _observers.Add(action, list);
        }
        if (!list.Contains(handler))
        {
            list.Add(handler);
        }
    }

    /// <summary>
    /// Drops the action's entry once its last handler is removed.
    /// </summary>
    public void RemoveObserver(string action, Action<string, bool> handler)
    {
        List<Action<string, bool>> list = null;
        if (_observers.ContainsKey(action))
        {
            list = _observers[action];
            if (list.Contains(handler))
            {
                list.Remove(handler);
            }
            if (list.Count == 0)
            {
                _observers.Remove(action);
            }
        }
    }

    /// <summary>
    /// Invokes every handler for the action in registration order, passing the success flag
    /// computed in OnCallback.
    /// </summary>
    void CheckObserver(string action, bool success)
    {
        if (_observers.ContainsKey(action))
        {
            List<Action<string, bool>> list = _observers[action];
            for (int i = 0; i < list.Count; i++)
            {
                list[i](action, success);
            }
        }
    }

    /// <summary>
    /// The first instance becomes inst and initialises; a later instance logs an error and leaves
    /// its own queues uninitialised.
    /// </summary>
    void Awake()
    {
        if (inst != null)
        {
            UnityEngine.Debug.LogError("There is should be only one RequestManager object");
            return;
        }
        inst = this;
        Init();
    }

    private void Init()
    {
        requestQueue = new Queue<LoaderBatch>();
        backendLoaderDict = new Dictionary<string, LoaderBatch>();
        NetApi.inst.SeqNum = 1;
        assistant = new RequestAssistant();
        _preloadLoaderCaches.Clear();
        _backendLoaderList.Clear();
        _backendLoaderSet.Clear();
    }

    void OnDestroy()
    {
        if (inst == this)
            inst = null;
    }

    /// <summary>
    /// Resets the sequence number, the restart flag, the observers and the assistant, but leaves
    /// queues and loader lists untouched.
    /// </summary>
    public void Dispose()
    {
        NetApi.inst.SeqNum = 1;
        _isRestart = false;
        _observers.Clear();
        assistant = new RequestAssistant();
    }

    public void SendLoader(string action, Hashtable postData = null, Action<bool, object> callback = null, bool autoRetry = true, bool useStack = false)
    {
        // The action must split into exactly two parts. For example, "player:loadUserBank" gives
        // class player and method loadUserBank, while "a:b:c" or "a" is rejected through
        // MessageHub.
        string[] temp = action.Split(':');
        if (temp == null || temp.Length != 2)
        {
            MessageHub.inst.OnError(action, "is not server action");
            return;
        }
        // Preload actions are tracked here and removed in OnCallback, so LoaderFinish stays false
        // while any preload action is pending.
        if (preloadLoader.Contains(action) && !_preloadLoaderCaches.Contains(action))
            _preloadLoaderCaches.Add(action);
        if (postData == null)
        {
            postData = new Hashtable();
        }
        // Token and version are written into the caller's own table, which then becomes the params
        // of the body.
        postData["token"] = NetApi.inst.Token;
        postData["client_version"] = NativeManager.inst.AppMajorVersion;
        Hashtable postBody = new Hashtable();
        postBody["class"] = temp[0];
        postBody["method"] = temp[1];
        postBody["params"] = postData;

        LoaderInfo loaderInfo = LoaderManager.inst.PopInfo();
        loaderInfo.Action = action;
        loaderInfo.Type = LOADER_TYPE;
        loaderInfo.TimeOut = MAX_TIME_OUT;
        loaderInfo.AutoRetry = autoRetry;
        loaderInfo.URL = NetApi.inst.BuildApiUrl(string.Empty);
        loaderInfo.PostData = postBody;
        loaderInfo.OnCallback = callback;
        LoaderBatch batch = LoaderManager.inst.PopBatch();//request batch does not need to cache
        batch.Type = loaderInfo.Type;
        batch.Add(loaderInfo);
        batch.processEvent += OnCallback;
        // The first backend action queued while the list is empty goes out at once. Later ones
        // wait in backendLoaderDict until OnCallback finishes the head and sends the next.
        if (backendLoader.Contains(action))//backend serial request
        {
            // For an action seen before: if it waits behind the head, its waiting batch is
            // discarded and the new one sent directly. If it is the head, the new call is not
            // dispatched. If it has already finished, it is sent directly.
            if (_backendLoaderSet.Contains(action))
            {
                if (_backendLoaderList.Contains(action))
                {
                    if (_backendLoaderList[0] != action)//not to request
                    {
                        _backendLoaderList.Remove(action);
                        backendLoaderDict.Remove(action);
                        LoaderManager.inst.Add(batch, useStack,false);//add to the tail of queue
                    }
                }
                else
                {
                    LoaderManager.inst.Add(batch, useStack,false);//add to the tail of queue
                }
            }
            else
            {
                _backendLoaderSet.Add(action);
                if (_backendLoaderList.Count == 0)
                {
                    LoaderManager.inst.Add(batch, useStack,false);//firstly add to the tail of queue
                }
                _backendLoaderList.Add(action);
                backendLoaderDict.Add(action, batch);
            }
        }
        else
        {
            LoaderManager.inst.Add(batch, useStack,false);
        }
    }

    public void SendRequest(string action, Hashtable postData = null, Action<bool, object> callback = null, bool blockScreen = true)
    {
        string[] temp = action.Split(':');
        if (temp == null || temp.Length != 2)
        {
            MessageHub.inst.OnError(action, "not server action");
            return;
        }
        LoaderInfo loaderInfo = LoaderManager.inst.PopInfo();
        Hashtable serverData = new Hashtable();
        serverData["op"] = action;
        serverData["args"] = postData;
        serverData["token"] = NetApi.inst.Token;

        serverData["cv"] = NetApi.inst.ConfigFilesVersion;
        serverData["bvg"] = NetApi.inst.BundlesVersionG;
        serverData["bvr"] = NetApi.inst.BundlesVersionR;
        serverData["os"] = NativeManager.inst.GetOS();
        serverData["fpid"] = AccountManager.Instance.IxnelixID;
        serverData["session_key"] = AccountManager.Instance.SessionKey;
        serverData["client_version"] = NativeManager.inst.AppMajorVersion;

        Hashtable postBody = new Hashtable();
        postBody["class"] = "call";
        postBody["method"] = "commit";
        postBody["params"] = serverData;
        postBody["race_mode"] = PlayerPrefsEx.GetInt("RaceMode",0);
        
        loaderInfo.Action = action;
        loaderInfo.Type = REQUEST_TYPE;
        // The info from PopInfo may already hold a timeout; only a non-positive one is replaced.
        if (loaderInfo.TimeOut <= 0)
        {
            loaderInfo.TimeOut = MAX_TIME_OUT;
        }
        loaderInfo.AutoRetry = true;
        loaderInfo.URL = NetApi.inst.BuildApiUrl(string.Empty);
        loaderInfo.PostData = postBody;
        loaderInfo.OnCallback = callback;
        loaderInfo.BlockScreen = blockScreen;
        LoaderBatch batch = LoaderManager.inst.PopBatch();
        batch.Type = loaderInfo.Type;
        batch.BlockScreen = blockScreen;
        batch.Add(loaderInfo);
        batch.processEvent += OnCallback;
        batch.finishedEvent += OnRequestFinished;
        assistant.ShowSystemBlocker(batch);
        requestQueue.Enqueue(batch);
        
        // Exact equality: the block is raised when the third batch is queued, and
        // OnRequestFinished clears it once the queue is back to 2.
        if (requestQueue.Count == MAX_REQUESGT)
        {
            startBlock = true;
            assistant.Block();
        }
        //first
        if (NetApi.inst.SeqNum == 1)
        {
            // While SeqNum is still 1 and preload loaders are pending, a finished tutorial defers
            // the request through waitRequest. Otherwise the request starts right away.
            if (!LoaderFinish)
            {
                if (TutorialManager.Instance.CheckTutorialIsFinish())
                {
                    waitRequest = true;
                }
                else
                {
                    SendRequest();
                }
            }
            else
            {
                SendRequest();
            }
        }
        else
        {
            SendRequest();
        }
    }

    //loader-preloader-callback-request
    bool LoaderFinish
    {
        get
        {
            if (_preloadLoaderCaches.Count == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Clears the deferral flag and starts the oldest queued batch if LoaderManager allows
    /// requests. If it doesn't, the batch stays queued for OnRequestFinished.
    /// </summary>
    private void SendRequest()
    {
        waitRequest = false;
        if (LoaderManager.inst.RequestEnAble && requestQueue.Count != 0)
        {
            LoaderManager.inst.RequestStart(requestQueue.Dequeue(), true);
        }
    }
    private void PushRequestBatch(LoaderInfo info)
    {
    }
}
