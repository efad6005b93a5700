/*
 * Handles every finished loader and request batch. OnCallback notifies observers, passes responses
 * carrying data to OnResult and all others to OnFailure, then releases deferred requests and the
 * next serial backend loader. OnResult decodes the body and requires a JSON object. CheckResult
 * maps the "ok" code to a handler that lets the message reach MessageHub, shows maintenance,
 * data-error, retry or toast UI, or falls back to failure handling. Failed requests end in a
 * restart prompt, while failed loaders reach their callbacks with Ret false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;
using DB;

public partial class RequestManager
{
    void OnCallback(LoaderInfo info)
    {
        // Observers are told before the result is handled. Success here means only that response
        // data arrived, not that the server accepted the call.
        CheckObserver(info.Action, info.ResData != null);
        if (info.ResData != null)
        {
            OnResult(info);
        }
        else
        {
            OnFailure(info);
        }
        // The preload action is removed before the waitRequest check, so the last preload callback
        // releases the deferred request.
        if (_preloadLoaderCaches.Contains(info.Action))
        {
            _preloadLoaderCaches.Remove(info.Action);
        }
        if (waitRequest && LoaderFinish)
        {
           SendRequest();
        }
    
        // Only the action just finished leaves the serial list. If others remain, the stored batch
        // of the new head is handed to LoaderManager; for example, list [A,B,C] becomes [B,C]
        // after A finishes, and B is sent.
        if (_backendLoaderList.Contains(info.Action))
        {
            _backendLoaderList.Remove(info.Action);
            backendLoaderDict.Remove(info.Action);
            if (_backendLoaderList.Count > 0)
            {
                string next = _backendLoaderList[0];
                LoaderManager.inst.Add(backendLoaderDict[next],false,false);
            }
        }
    }

    void OnRequestFinished(LoaderBatch obj)
    {
        // Loader batches are ignored here. For a request, the block is lifted once the queue is
        // below MAX_REQUESGT, and the next queued request starts if allowed.
        if (obj.Type == REQUEST_TYPE)
        {
            LoaderManager.inst.ReuqestDone();
            if (requestQueue.Count < MAX_REQUESGT && startBlock)
            {
                startBlock = false;
                assistant.CancelBlock();
            }
            assistant.HideSystemBlocker(obj);
            if (LoaderManager.inst.RequestEnAble)
            {
                if (requestQueue.Count != 0)
                {
                    LoaderManager.inst.RequestStart(requestQueue.Dequeue(), true);
                }
            }
        }
    }

    void OnResult(LoaderInfo info)
    {
        string json = Encryptor.LoaderDecode(info);
        Hashtable ht = null;
        // A body that doesn't start with '{' is logged with at most its first 20 characters and
        // leaves ht null, which CheckResult treats as failure.
        if (string.IsNullOrEmpty(json))
        {
            Logger.error("[Illegal JSON]Json content is null.");
        }
        else if (json[0] != '{')
        {
            Logger.error(string.Format("[Illegal JSON]{0}[Action]{1}[Type]{2}", json.Substring(0, Math.Min(json.Length, 20)), info.Action, info.Type));
        }
        else
        {
            ht = Utils.Json2Object(json, true) as Hashtable;
        }

        bool needToHandler = true;
        // CheckResult resets needToHandler to true. Codes 2 and 3 clear it because their handlers
        // already show restart UI.
        if (CheckResult(ht, info, ref needToHandler))
        {
            MessageInfo msgInfo = MessageHub.inst.PopMsgInfo();
            msgInfo.Action = info.Action;
            msgInfo.Callback = info.OnCallback;
            msgInfo.Ret = true;
            if (ht.ContainsKey("time") && ht["time"] != null)
            {
                msgInfo.TimeStamp = Utils.TryParseLong(ht,"time");
            }
            if (ht.ContainsKey("data"))
            {
                msgInfo.Data = ht["data"];
            }
            if (ht.ContainsKey("payload"))
            {
                msgInfo.Payload = ht["payload"];
            }
            // status error message
            if (ht.ContainsKey("ok"))
            {
                // With ok = 0 the message still reaches MessageHub, but with Ret false. The error
                // shown is built from payload errno and errmsg, or is "unknown error" when the
                // payload is missing.
                if (ht["ok"].ToString() == "0")
                {
                    msgInfo.Ret = false;
                    Hashtable payload = ht["payload"] as Hashtable;
                    if (payload == null)
                    {
                        ShowError(info.Action, "unknown error");
                    }
                    else if (payload.ContainsKey("errmsg"))
                    {
                        var errmsgString = string.Format("{0} {1}", payload["errno"].ToString(), payload["errmsg"].ToString());
                        ShowError(info.Action, errmsgString);
                    }
                }
            }
            MessageHub.inst.OnMessage(msgInfo);
        }
        else if (needToHandler)//load data error or  session invalid
        {
            // On ok = 4, a clone of the info is kept and a retry tip offered, with RetryFail as
            // its action. Other failures step SeqNum back and go through OnFailure.
            if (info.ErrorMsg == "ok = 4")//logout
            {
                this.info = info.Clone();
                NetWorkDetector.Instance.RetryTip(RetryFail, null, null);
            }
            else
            {
                NetApi.inst.SeqNum--;//seqnum current count
                OnFailure(info);
            }
        }
    }

    /// <summary>
    /// Steps SeqNum back again and resends the saved call through the entry point matching its
    /// type. It then clears the saved info, so a second confirm does nothing.
    /// </summary>
    void RetryFail()
    {
        if (info != null)
        {
            NetApi.inst.SeqNum--;
            if (info.Type == LOADER_TYPE)
            {
                SendLoader(info.Action, info.PostData, info.OnCallback, true);
            }
            else
            {
                SendRequest(info.Action, info.PostData, info.OnCallback);
            }
            info = null;
        }
    }
    
    void OnFailure(LoaderInfo info)
    {
        // Nothing is reported before GameEngine is ready.
        if (!GameEngine.IsReady())
            return;

        // A failed request leads to a restart prompt only when it timed out or carries an error
        // message. A failed loader is delivered to its callback with Ret false.
        if (info.Type == REQUEST_TYPE)
        {
            if (info.IsTimeOut || info.ErrorMsg != null)
            {
                ShowRetry(info.Action, info.ErrorMsg);
            }
        }
        else
        {
            MessageInfo msgInfo = MessageHub.inst.PopMsgInfo();
            msgInfo.Action = info.Action;
            msgInfo.Callback = info.OnCallback;
            msgInfo.Ret = false;
            MessageHub.inst.OnMessage(msgInfo);
        }
    }

    void ReSendRequest()
    {
        LoaderManager.inst.RequestRetry();
    }

    /// <summary>
    /// Skipped once _isRestart is set. The failure is reported to RUM only if NetWorkDetector is
    /// not already ready to restart; the restart prompt is shown either way.
    /// </summary>
    void ShowRetry(string action, string errmsg)
    {
        if (_isRestart)
        {
            return;
        }
        var tipInfo = ScriptLocalization.Get("network_error_timeout_description",true);
        if (!NetWorkDetector.Instance.IsReadyRestart())
        {
            NetWorkDetector.Instance.SendRestartGameError2RUM(NetWorkDetector.RestartErrorType.Request, action, errmsg);
        }
        NetWorkDetector.Instance.RestartGame(tipInfo, true);
    }

    void ShowError(string action, string errmsg)
    {
        if (_isRestart)
        {
            return;
        }
        MessageHub.inst.OnError(action, errmsg);

    }

    /// <summary>
    /// Returns true only for ok codes 0 and 1, when the message should reach MessageHub. A null
    /// table or a missing ok returns false and leaves needToHandler true. Unknown codes store "ok =
    /// N" in ErrorMsg.
    /// </summary>
    bool CheckResult(Hashtable ht, LoaderInfo info, ref bool needToHandler)
    {
        needToHandler = true;

        // unknown error
        if (ht == null)
        {
            return false;
        }
        if (!ht.ContainsKey("ok"))
        {
            return false;
        }

        switch (ht["ok"].ToString())
        {
            case "0"://action error
                return HandleException0(ht);
            case "1"://session error
                return HandleException1(ht);
            case "2"://game version error
                needToHandler = false;
                info.ErrorMsg = "server_maintenance";
                return HandleException2(ht);
            case "3"://data error
                needToHandler = false;
                return HandleException3(info.Action,ht);
            case "4"://version error
                info.ErrorMsg = "ok = 4";
                return HandleException4(ht);
            case "9"://custom error
                return HandleException9(ht);
            default:
                info.ErrorMsg = "ok = " + ht["ok"].ToString();
                return false;
        }
    }

    /// <summary>
    /// The count for this errno is updated through DatabaseTools, and its remainder modulo 10
    /// chooses the popup. A remainder of 0 pauses the tutorial and shows the popup, 1 shows
    /// nothing, and any other shows it without pausing; counts 10, 11 and 12 give these three
    /// cases. The method always returns true.
    /// </summary>
    bool HandleException0(Hashtable ht)
    {
        var payload = ht["payload"] as Hashtable;
        if (UIManager.inst != null && payload != null && payload.ContainsKey("errno"))
        {
            int count = 0;
            DatabaseTools.UpdateData(payload["errno"].ToString(),ref count);
            switch (count % EXCEPTION_0_MAX_COUNT)
            {
                case EXCEPTION_0_DEFAULT:
                    TutorialManager.Instance.Pause();
                    UIManager.inst.ShowSystemBlocker("CommonBlocker", new CommonBlocker.Parameter
                    {
                        type = CommonBlocker.CommonBlockerType.confirmation,
                        displayType = (int)CommonConfirmationPopup.CommonConfirmationPopupType.Normal,
                        title = Utils.XLAT("exception_title"),
                        buttonEventText = Utils.XLAT("exception_button"),
                        descriptionText = ScriptLocalization.Get(string.Format("exception_{0}", payload["errno"].ToString()),true),
                        buttonEvent = null
                    });
                    break;
                case EXCEPTION_0_WITHOUT_POPUP:
                    //do nothing
                    break;
                default:
                    UIManager.inst.ShowSystemBlocker("CommonBlocker", new CommonBlocker.Parameter
                    {
                        type = CommonBlocker.CommonBlockerType.confirmation,
                        displayType = (int)CommonConfirmationPopup.CommonConfirmationPopupType.Normal,
                        title = Utils.XLAT("exception_title"),
                        buttonEventText = Utils.XLAT("exception_button"),
                        descriptionText = ScriptLocalization.Get(string.Format("exception_{0}", payload["errno"].ToString()),true),
                        buttonEvent = null
                    });
                    break;
            }
        }
        return true;
    }

    bool HandleException1(Hashtable ht)
    {
        return true;
    }

    /// <summary>
    /// Reads the maintenance start time, in Unix seconds, from msg and builds minute-based texts
    /// that round up; for example, 125 seconds left gives 3 minutes. These texts are then replaced
    /// by a date text made of the start's month, day and short time, and RestartOrQuitGame shows
    /// that text with no button text.
    /// </summary>
    bool HandleException2(Hashtable ht)
    {
        Dictionary<string, string> para = new Dictionary<string, string>();
        int startTime = 0;
        if (ht.ContainsKey("msg"))
        {
            var ts = ht["msg"].ToString();
            int.TryParse(ts, out startTime);
        }
        int durationSec = 0;
        if (startTime > 0)
        {
            durationSec = (int)(startTime - Utils.ClientSideUnixUTCSeconds);
            if (durationSec > 0)
            {
                var diff = durationSec/60;
                if (durationSec % 60 > 0)
                {
                    ++diff;
                }
                para.Add("0",diff.ToString());
            }
        }
        var infoKey = ScriptLocalization.Get("server_maintenance_time_title",true);
        var infoText = ScriptLocalization.GetWithPara("server_maintenance_time_description", para,true);
        string infoBtnText = null;
        if (durationSec <= 0)
        {
            durationSec = Mathf.Abs(durationSec);
            var diff = durationSec / 60;
            if (durationSec % 60 > 0)
            {
                ++diff;
            }
            para.Clear();
            para.Add("0",diff.ToString());
            infoText = ScriptLocalization.GetWithPara("toast_server_not_open_yet", para,true);

            infoBtnText = ScriptLocalization.Get("event_server_ready_login",true);
        }

        DateTime dt = Utils.ServerTime2DateTime(startTime);
        para.Clear();
        para.Add("0", dt.Month.ToString());
        para.Add("1", dt.Day.ToString());
        para.Add("2", dt.ToString("t"));
        infoKey = ScriptLocalization.Get("server_maintenance_time_title",true);
        infoText = ScriptLocalization.GetWithPara("load_event_37wan_start_date", para, true);
        infoBtnText = null;

        if (!NetWorkDetector.Instance.IsReadyRestart())
        {
            NetWorkDetector.Instance.SendRestartGameError2RUM(NetWorkDetector.RestartErrorType.Maintenance,string.Empty,string.Empty);
        }
        NetWorkDetector.Instance.RestartOrQuitGame(infoText, infoKey,infoBtnText);
        return false;
    }

    /// <summary>
    /// When msg is present, it replaces the default prefix as the reported error text. The player
    /// is then sent to restart or quit with a data-sync message.
    /// </summary>
    bool HandleException3(string action, Hashtable ht)
    {
        var errMsg = "server msg = ";
        if (ht.ContainsKey("msg"))
        {
            errMsg = ht["msg"].ToString();
        }
        string infoKey = ScriptLocalization.Get("data_error_title",true);
        string infoText = ScriptLocalization.Get("data_error_sync_description",true);
        if (!NetWorkDetector.Instance.IsReadyRestart())
        {
            NetWorkDetector.Instance.SendRestartGameError2RUM(NetWorkDetector.RestartErrorType.ServerError, action, errMsg);
        }
        NetWorkDetector.Instance.RestartOrQuitGame(infoText, infoKey,null);
        return false;
    }

    bool HandleException4(Hashtable ht)
    {
        return false;
    }

    /// <summary>
    /// The toast text key comes from data through DatabaseTools, and each entry of data.params
    /// becomes parameter "0", "1" and so on. A non-empty text is toasted for 3 seconds. Returning
    /// false lets OnResult fall through to failure handling.
    /// </summary>
    bool HandleException9(Hashtable ht)
    {
        string keyInfo = string.Empty;
        if (ht.ContainsKey("data"))
        {
            Hashtable data = ht["data"] as Hashtable;
            if (data != null)
            {
                DatabaseTools.UpdateData(data, "key", ref keyInfo);
                Dictionary<string, string> para = new Dictionary<string, string>();
                if (data.ContainsKey("params"))
                {
                    ArrayList paramsTemp = data["params"] as ArrayList;
                    for (int i = 0; i < paramsTemp.Count; ++i)
                    {
                        para.Add(i.ToString(), paramsTemp[i].ToString());
                    }
                }
                var info = ScriptLocalization.GetWithPara(keyInfo, para,true);
                if (!string.IsNullOrEmpty(info))
                {
                    UIManager.inst.toast.Show(info, null, 3f, true);
                }
            }
        }
        return false;
    }
}
