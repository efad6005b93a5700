/*
 * Keeps one lazily created, shared copy of the lucky-archer state (a MarksmanData) and wraps the
 * "casino:" server actions that read or change it. Most requests send the player's uid, and on
 * success pass the reply Hashtable to Decode, which fills the shared data and then raises
 * onMarksmanDataUpdated. Derived properties combine that data with game config tables to give the
 * UI the refresh price, whether a refresh is free, the current shot step and its prop cost.
 * Initialize fetches data and subscribes to the payment push, and Dispose unsubscribes it and
 * drops the cached data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DB;

public class MarksmanPayload
{
    private static MarksmanPayload _instance = null;

    /// <summary>
    /// Null until first read through TempMarksmanData or the first Decode; Dispose sets it back to
    /// null, so the next read starts from an empty MarksmanData.
    /// </summary>
    private MarksmanData _tempMarksmanData = null;

    /// <summary>
    /// Invoked at the end of every Decode, so listeners only run once the new server state is
    /// already stored.
    /// </summary>
    public Action onMarksmanDataUpdated = null;

    public static MarksmanPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MarksmanPayload();
            }
            return _instance;
        }
    }

    public MarksmanData TempMarksmanData
    {
        get
        {
            if (_tempMarksmanData == null)
            {
                _tempMarksmanData = new MarksmanData();
            }
            return _tempMarksmanData;
        }
    }

    /// <summary>
    /// Free when the configured price is zero or below, or when the free-refresh allowance exceeds
    /// refreshes already used: with allowance 3 and RewardRefreshTimes 2 it is free, at 3 it costs
    /// gold.
    /// </summary>
    public bool IsRefreshFree
    {
        get
        {
            if (this.RefreshNeedGold <= 0)
            {
                return true;
            }
            var freeConfig = ConfigManager.inst.DB_GameConfig.GetData("lucky_archer_free_refresh");
            if (freeConfig != null && freeConfig.ValueInt > this.TempMarksmanData.RewardRefreshTimes)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Falls back to 0 when the config entry is missing, which IsRefreshFree then reports as a free
    /// refresh.
    /// </summary>
    public int RefreshNeedGold
    {
        get
        {
            var config = ConfigManager.inst.DB_GameConfig.GetData("lucky_archer_refresh_gold");
            if (config != null)
            {
                return config.ValueInt;
            }
            return 0;
        }
    }

    /// <summary>
    /// The step is the count of rewards already opened plus one: with two rewards whose
    /// RewardOpenedStep is above zero, the next shot is step 3.
    /// </summary>
    public int CurrentShotStep
    {
        get
        {
            var list = this.TempMarksmanData.RewardDataList.FindAll(x => x.RewardOpenedStep > 0);
            if (list != null)
            {
                return list.Count + 1;
            }
            return 1;
        }
    }

    /// <summary>
    /// The cost table is keyed by the step as a string; with no row for that step the cost is 0, so
    /// IsPropsEnough is true.
    /// </summary>
    public int NeedPropsCount2Shot
    {
        get
        {
            var info = ConfigManager.inst.DB_LuckyArcherStepCost.Get(this.CurrentShotStep.ToString());
            if (info != null)
            {
                return info.cost;
            }
            return 0;
        }
    }

    public bool IsPropsEnough
    {
        get { return this.TempMarksmanData.PropsCount >= this.NeedPropsCount2Shot; }
    }

    /// <summary>
    /// Keeps only groups with positive weight and a non-empty name; returns an empty list, never
    /// null, when the table is absent.
    /// </summary>
    public List<LuckyArcherGroupInfo> GetSelectableGroupInfo()
    {
        var allList = ConfigManager.inst.DB_LuckyArcherGroup.GetLuckyArcherGroupInfoList();
        if (allList != null)
        {
            return allList.FindAll(x => { return x.groupWeight > 0 && !string.IsNullOrEmpty(x.GroupName); });
        }
        return new List<LuckyArcherGroupInfo>();
    }

    /// <summary>
    /// The fetch here passes no callback, so it takes the loader path in RequestServerData.
    /// </summary>
    public void Initialize()
    {
        this.RequestServerData();
        MessageHub.inst.GetPortByAction("payment_success").AddEvent(this.OnPushPaymentSuccess);
    }

    public void Dispose()
    {
        _tempMarksmanData = null;
        MessageHub.inst.GetPortByAction("payment_success").RemoveEvent(this.OnPushPaymentSuccess);
    }

    /// <summary>
    /// Pressing OK runs UnlockMarksmanCallback, which opens the in-app store.
    /// </summary>
    public void ShowUnlockMarksmanScene()
    {
        var param = new CommonConfirmPopup.Parameter();
        param.title = Utils.XLAT("id_uppercase_confirmation");
        param.content = Utils.XLAT("tavern_lucky_archer_unlock_description");
        param.confirmButtonText = Utils.XLAT("tavern_lucky_archer_unlock_button");
        param.onOkayCallback += this.UnlockMarksmanCallback;
        UI.UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", param);
    }

    public void ShowMarksmanHelp()
    {
        var param = new Dictionary<string, string>();
        // Fills placeholder "0" of the help text with the prop's name.
        param.Add("0", Instance.TempMarksmanData.PropsName);
        UI.UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
        {
            id = "help_tavern_lucky_archer",
            descParam = param
        });
    }

    public void ShowRecordScene()
    {
        UI.UIManager.inst.OpenPopup("Marksman/MarksmanHistoryPopup", null);
    }

    public void ShowPropsNotEnoughConfirm()
    {
        UI.UIManager.inst.OpenPopup("Marksman/GetMorePropsPopup", new GetMorePropsPopup.Parameter()
        {
            itemId = TempMarksmanData.PropsId
        });
    }

    public void ShowMarksmanPickScene()
    {
        UI.UIManager.inst.OpenDlg("Marksman/MarksmanPickDlg", null, true, true, true);
    }

    /// <summary>
    /// Fetches fresh data first and then picks the dialog from OncePlayFinished; if the request
    /// fails no dialog opens.
    /// </summary>
    public void ShowFirstMarksmanScene()
    {
        this.RequestServerData((ret, data) =>
        {
            if (ret)
            {
                if (TempMarksmanData.OncePlayFinished)
                {
                    UI.UIManager.inst.OpenDlg("Marksman/MarksmanPickDlg", null, true, true, true);
                }
                else
                {
                    UI.UIManager.inst.OpenDlg("Marksman/MarksmanPlayDlg", null, true, true, true);
                }
            }
        });
    }

    public void StartMarksman(Action<bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("casino:luckyStart").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                var hash = data as Hashtable;
                Decode(hash);
            }
            if (callback != null) { callback(ret, data); }
        }, true);
    }

    public void OpenMarksmanByIndex(int index, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("index", index);
        MessageHub.inst.GetPortByAction("casino:luckyOpen").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                var hash = data as Hashtable;
                Decode(hash);
            }
            if (callback != null) { callback(ret, data); }
        }, true);
    }

    /// <summary>
    /// Sends no body and does not Decode the reply, so stored data stays as it was until another
    /// request refreshes it.
    /// </summary>
    public void OpenBatchMarksman(Action<bool, object> callback)
    {
        MessageHub.inst.GetPortByAction("casino:luckyBatchOpen").SendRequest(null, (bool ret, object data) =>
        {
            if (callback != null) { callback(ret, data); }
        }, true);
    }

    /// <summary>
    /// group_id is sent only when positive, so the default -1 or a 0 leaves it out; restart adds
    /// start=1.
    /// </summary>
    public void RefreshMarksmanRewards(long groupId = -1, bool restart = false, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        if (groupId > 0)
        {
            postData.Add("group_id", groupId);
        }
        if (restart)
        {
            postData.Add("start", 1);
        }
        MessageHub.inst.GetPortByAction("casino:luckyRefresh").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                var hash = data as Hashtable;
                Decode(hash);
            }
            if (callback != null) { callback(ret, data); }
        }, true);
    }

    /// <summary>
    /// With a callback the request goes through SendRequest and the caller is told the result;
    /// without one it goes through SendLoader and only onMarksmanDataUpdated reports success.
    /// </summary>
    public void RequestServerData(Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        if (callback != null)
        {
            MessageHub.inst.GetPortByAction("casino:getLuckyInfo").SendRequest(postData, (bool ret, object data) =>
            {
                if (ret)
                {
                    var hash = data as Hashtable;
                    Decode(hash);
                }
                if (callback != null) { callback(ret, data); }
            }, true);
        }
        else
        {
            MessageHub.inst.GetPortByAction("casino:getLuckyInfo").SendLoader(postData, (bool ret, object data) =>
            {
                if (ret)
                {
                    var hash = data as Hashtable;
                    Decode(hash);
                }
            }, false, false);
        }

    }

    /// <summary>
    /// Compares the last path segment with the current texture's name to skip rebuilding:
    /// "a/b/arrow" is rebuilt only if the texture is not already named "arrow".
    /// </summary>
    public void FeedMarksmanTexture(UITexture texture, string textureImagePath)
    {
        string[] arr = textureImagePath.Split(new Char[] { '/' });
        if (texture == null || arr == null)
        {
            return;
        }

        if (texture.mainTexture == null || texture.mainTexture.name != arr[arr.Length - 1])
            BuilderFactory.Instance.HandyBuild(texture, textureImagePath);
    }

    private void UnlockMarksmanCallback()
    {
        OperationTrace.TraceClickGetMoreButton("Marksman/MarksmanPickDlg");
        Utils.ShowIAPStore(null);
    }

    /// <summary>
    /// Creates the data object if missing, so a push can be decoded even before anything read
    /// TempMarksmanData.
    /// </summary>
    public void Decode(Hashtable data)
    {
        if (_tempMarksmanData == null) { _tempMarksmanData = new MarksmanData(); }
        _tempMarksmanData.Decode(data);
        if (onMarksmanDataUpdated != null) { onMarksmanDataUpdated(); }
    }

    /// <summary>
    /// Marks the feature as unlocked locally on payment, without a new server fetch.
    /// </summary>
    private void OnPushPaymentSuccess(object result)
    {
        TempMarksmanData.CanMarksmanOpen = true;
    }
}
