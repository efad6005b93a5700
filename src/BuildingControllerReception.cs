/**************************************************
 * 
 * 建筑控制器:登记员
 * 
 * 
 * **************************************************/

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BuildingControllerReception : BuildingControllerNew
{
    /// <summary>
    /// Parent transform under which the chest collection icon is opened.
    /// </summary>
    public Transform bigtimerchestroot;
    /// <summary>
    /// Set in OnDestroy and checked in the loader callback, so a reply that arrives after the
    /// object is destroyed does nothing.
    /// </summary>
    private bool _dispose;
    
    #region resource
    private CollectionUI cui;
    /// <summary>
    /// Chest config row looked up by "drop_id"; while it is null, tapping the icon opens nothing.
    /// </summary>
    private BigTimerChestInfo cbtc;
    private long remiantime;
    /// <summary>
    /// Absolute end time in the units of NetServerTime.inst.ServerTimestamp; the popup and the
    /// per-second check both measure remaining time against it.
    /// </summary>
    private long endtime;
    #endregion

    /// <summary>
    /// The building controller.
    /// 为了统一加入建筑状态
    /// </summary>
    public override void InitBuilding()
    {
        // Besides the base setup, this subscribes to selection and to the chest push, then asks
        // the server once whether a chest icon should be shown.
        base.InitBuilding();
        //在登记员这一体系的建筑中添加按钮处理

        onBuildingSelected += OnBuildingSelected;
        MessageHub.inst.GetPortByAction("big_timer_chest").AddEvent(OnBigTimerChestArrive);

        //请求检查并显示大神秘宝箱图标
        HubPort p = MessageHub.inst.GetPortByAction("gift:getBigTimeChest");
        // A reply table that holds a "ret" key is not treated as chest data, so no icon is shown
        // for it.
        p.SendLoader(null, delegate(bool success, object obj) {
            if (_dispose) {
                return;
            }
            if (success && obj != null) {
                if(!(obj as Hashtable).Contains("ret"))
                    OpenCollectionUI (obj as Hashtable);
            }
        }, true, false);
    }

    #region BigTimerChest
    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
        
        // The Oscillator may already be gone during teardown, hence the availability check before
        // unsubscribing.
        if(Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
        // Unsubscribing here and destroying the icon means a disposed controller gets no further
        // pushes and leaves no icon behind.
        MessageHub.inst.GetPortByAction("big_timer_chest").RemoveEvent(OnBigTimerChestArrive);
        if (null != cui) {
            GameObject.Destroy(cui.gameObject);
            cui = null;
        }
    }

    void OnDestroy() {
        _dispose = true;
    }

    void OnBigTimerChestArrive(object obj)
    {
        Hashtable data = obj as Hashtable;
        if (data != null)
        {
            OpenCollectionUI(data);
        }
    }
    /// <summary>
    /// Entered both from the init request and from server pushes, so each call rebuilds the icon
    /// data and restarts the countdown.
    /// </summary>
    void OpenCollectionUI(Hashtable ht)
    {
        GameObject container = AssetManager.Instance.HandyLoad("Prefab/City/TimeRemainAttachment", null) as GameObject;
        TimeRemainAttachment.TRAData trdata = new TimeRemainAttachment.TRAData();
        trdata.remainTime = Utils.TryParseLong(ht, "expiration");
        remiantime = trdata.remainTime;
        // The payload's "expiration" is a remaining duration; adding it to the current server time
        // gives a fixed end, e.g. expiration 3600 at server time 1000 gives endTime 4600.
        trdata.endTime = NetServerTime.inst.ServerTimestamp + trdata.remainTime;
        endtime = trdata.endTime;
        cbtc = ConfigManager.inst.DB_BigTimerChest.GetData(ht["drop_id"].ToString());
        
        CityCircleBtnPara ccbp = new CityCircleBtnPara(
            AtlasType.Gui_2
            , "big_timer_icon"
            , "id_gold_speedup"
            , new EventDelegate(new EventDelegate.Callback(OpenCollectionPopup))
            , true
            , null
            , container
            , trdata
            , false
            , null
            );
        // Keeps the icon after a tap, so the popup can be opened again until the chest is opened
        // or time runs out.
        ccbp.closeAfterClick = false;
        CollectionUI t = CollectionUIManager.Instance.OpenCollectionUI(bigtimerchestroot, ccbp, CollectionUI.CollectionType.TrainSoldier);
        if (null != t) {
            cui = t;
            cui.SetSmallCollider();
        }
        // Starts the per-second countdown that removes the icon once endtime has passed.
        AddEventHandler();
    }
    void OpenCollectionPopup()
    {
        if (null == cbtc) {
            return;
        }
        long itemid = cbtc.reward_id;
        int itemcount = cbtc.reward_value;
        // The remaining time is recomputed from endtime when the popup opens rather than read from
        // remiantime.
        UI.Popup p = UI.UIManager.inst.OpenPopup("BigTimerChestCollectPopup", new BigTimerChestCollectPopup.Parameter(){
            itemId = itemid,
            itemCount = itemcount,
            time = endtime - NetServerTime.inst.ServerTimestamp,
            endTime = endtime,
        });
        var bigtimerpop = p as BigTimerChestCollectPopup;
        if (null != bigtimerpop) {
            // Opening the chest from the popup closes the icon and stops the countdown.
            bigtimerpop.onChestOpen = CloseCollectionUI;
        }
    }
    void CloseCollectionUI() {
        if (null != cui) {
            cui.Close();
        }
        RemoveEventHandler();
    }

    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }
    void OnSecond(int time)
    {
        // With endtime 4600, server time 4601 gives -1, so the icon closes and the handler
        // unsubscribes itself.
        remiantime = endtime - NetServerTime.inst.ServerTimestamp;
        if (remiantime <= 0)
            CloseCollectionUI();
    }
    void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
    }
    #endregion
    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        base.AddActionButton(ref ftl);
        // The "sign" entry is appended after the base buttons.
        ftl.Add(CCBPair["sign"]);
    }
    void OnBuildingSelected()
    {
        // Click tracking runs only outside the editor; the BIFormat object is serialized to JSON
        // and sent as a "clickbuilding" event.
        if (!Application.isEditor)
        {
            BIClick d_c1 = new BIClick
            {
                key = "Reception",
                value = "click"
            };
            BIFormat addAllianceFormat = new BIFormat
            {
                d_c1 = d_c1
            };
            var serializedMapString = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(addAllianceFormat);
            Ixnelix.IxnelixBi.Instance.TraceEvent("clickbuilding", serializedMapString);
        }

        AudioManager.Instance.StopAndPlaySound("sfx_city_click_signin_rewards");
        UI.UIManager.inst.OpenPopup("Sign/SignPopup", null);

    }
}
