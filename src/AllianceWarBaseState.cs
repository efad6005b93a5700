/*
 * Base for the panels of an alliance war event, each showing one phase. Show either draws at once
 * or first fetches activity info from the server and draws when the reply arrives. In both cases
 * the panel then redraws itself once per second through the shared second event until Hide
 * unsubscribes. SetAllianceWarData and SetStateManager must be called before Show, because
 * UpdateUI reads the data and the reply handler hands fresh data to the manager.
 */
using UnityEngine;
using System;
using System.Collections;

public abstract class AllianceWarBaseState : MonoBehaviour
{
    public const string INSTRUCTION = "alliance_warfare_event_description";

    public UILabel state;
    public UILabel instruction;

    protected AllianceWarActivityData allianceWarData;

    private AllianceWarStateManager stateManager;
    private bool needRequestData;

    public abstract void UpdateUI();

    public virtual void Show(bool requestData = false)
    {
        // Remembered so the reply handler knows whether it still owes the first draw.
        needRequestData = requestData;
        if (requestData)
        {
            RequestData();
        }
        else
        {
            Init();
        }
        AddEventHandler();
    }

    private void Init()
    {
        this.gameObject.SetActive(true);
        UpdateUI();
    }

    public virtual void Hide()
    {
        this.gameObject.SetActive(false);
        RemoveEventHandler();
    }

    public void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += Process;
    }

    public void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= Process;
    }

    public void Process(int time = 0)
    {
        UpdateUI();
    }

    public void RequestData(bool blockScreen = true)
    {
        RequestData(OnRequestDataCallback, blockScreen);
    }

    public void SetStateManager(AllianceWarStateManager manager)
    {
        stateManager = manager;
    }

    public void SetAllianceWarData(AllianceWarActivityData data)
    {
        allianceWarData = data;
    }

    public virtual void RefreshDataAfterReqeustCallback()
    {
        
    }

    /// <summary>
    /// Sends the activity info request with no payload. The callback runs only on success, so after
    /// a failed request a panel shown with requestData true never reaches Init.
    /// </summary>
    private void RequestData(System.Action<bool, object> callback, bool blockScreen = true)
    {
        MessageHub.inst.GetPortByAction("AC:getActivityInfo").SendRequest(null, (bool ret, object data) =>
        {
            if (ret)
            {
                if(null != callback)
                   callback(ret, data);
            }
        }, blockScreen);
    }


    private void OnRequestDataCallback(bool ret, object data)
    {
        if (ret)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // reply arriving after the panel was destroyed is dropped.
            if (null == this)
            {
                return;
            }
            // The reply is decoded into the shared activity object, which then becomes this
            // panel's data. It is also pushed to the manager so its per-second phase check reads
            // the new values.
            ActivityManager.Intance.allianceWar.Decode(data as Hashtable);
            allianceWarData = ActivityManager.Intance.allianceWar;
            stateManager.UpdateData(allianceWarData);

            if (needRequestData)
            {
                Init();
                RefreshDataAfterReqeustCallback();
            }
        }
    }
}
