/*
 * Shows the detail of one rally, found by the id in the open parameter. OnOpen stores the id, and
 * ResetData builds a RallyInfoData, hooks its init-complete and prepare-fail events, then calls
 * Refresh. When init completes, a defence of a target that is not an alliance building first
 * requests the reinforce list; otherwise RereshUI runs at once, filling the info panel and slot
 * container and then subscribing to database and war-manager events. Every failure path sets
 * needClose with a close time 0.1 s ahead, and Update closes the dialog once that time passes.
 */
using UnityEngine;
using System.Collections;
using DB;
using UI;

public class AllianceRallyDetailPopUp : Dialog
{
	/// <summary>
	/// Open parameter carrying the rally id; a parameter of any other type makes the dialog close
	/// itself.
	/// </summary>
	public class Parameter : Dialog.DialogParameter
	{
		public long data_id;
	}

    public AllianceRallyInfo info;
	public AllianceRallySlotContainer container;

    /// <summary>
    /// needClose and closeTime form a deferred close: failure paths set them, and Update checks
    /// them each frame.
    /// </summary>
    bool needClose = false;
    float closeTime = 0f;
	long dataId;
    /// <summary>
    /// Set by OnDestroy so that a reply arriving after the object is gone does not touch info or
    /// container.
    /// </summary>
    bool isDestroy = false;

    RallyInfoData Data
    {
        get;
        set;
    }

    public override void OnOpen (UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter data = orgParam as Parameter;
        // A missing or wrong-typed parameter does not close at once; Update closes the dialog
        // about 0.1 s later.
        if (data == null)
        {
            needClose = true;
            closeTime = Time.time + 0.1f;
            return;
        }
		dataId = data.data_id;
        ResetData();
    }

    private void NeedToGetWarList()
    {
        // War data is loaded only when no dialog is on the stack.
        if (UIManager.inst.dialogStackCount == 0 )
        {
            PlayerData.inst.allianceWarManager.LoadDatas();
        }
    }

    private void ResetData()
    {
        Data = RallyInfoData.Create(dataId);
        if (Data == null)
        {
            needClose = true;
            closeTime = Time.time + 0.1f;
            return;
        }
        NeedToGetWarList();

        // Handlers are attached before Refresh so that a completion or failure raised during
        // Refresh is still caught.
        Data.OnInitCompleteHandler += HandlerDataCallBack;
        Data.OnPrepareFail += OnParseDataFail;
        Data.Refresh();
    }

	void OnDestroy()
	{
		isDestroy = true;
	}

    void OnParseDataFail()
    {
        needClose = true;
        closeTime = Time.time + 0.1f;
    }

    void HandlerDataCallBack()
    {
        // Both handlers are one-shot; later refreshes come from the database and war-manager
        // events added in RereshUI.
        Data.OnInitCompleteHandler -= HandlerDataCallBack;
        Data.OnPrepareFail -= OnParseDataFail; 
        if(Data.IsDefense)
        {
            if(!Data.TargetIsAllianceBuild)
            {
                Hashtable data = new Hashtable();
                data["uid"] = PlayerData.inst.uid;
                data["opp_uid"] = Data.TargetID;
                // The reply's success flag is ignored by OnReinforceDataFresh, so the UI is drawn
                // whether or not the request succeeds.
                MessageHub.inst.GetPortByAction("PVP:getReinforceList").SendRequest(data, OnReinforceDataFresh,true);
            }else{
                RereshUI();
            }     
        }
        else
        {
            RereshUI();
        }
    }

    void RereshUI()
    {
		if (!isDestroy)
		{
			info.SetData (Data);
			this.container.SetData (Data);
			AddEventHandler ();
		}
    }

    void OnReinforceDataFresh(bool success, object result)
    {
      RereshUI();
    }

	public override void OnClose (UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
		Clear ();
		RemoveEventHandler ();
	}

    /// <summary>
    /// just for btn callback.
    /// </summary>
    public void OnCloseHandler()
    {
        UIManager.inst.CloseDlg();
    }

	private void Clear()
	{
		this.info.Clear ();
		this.container.Clear ();
	}

	private void AddEventHandler()
	{
        // Removing first keeps repeated RereshUI calls, such as one per march change, from
        // stacking duplicate subscriptions.
        RemoveEventHandler();
		DBManager.inst.DB_Rally.onRallyDataRemove += this.OnRallyDataRemove;
		// March removal shares this handler, which reacts only when the removed id equals dataId.
		DBManager.inst.DB_March.onDataRemove += this.OnRallyDataRemove;

        PlayerData.inst.allianceWarManager.OnRefreshRallyDetail += OnRereshUI;

        DBManager.inst.DB_March.onDataChanged += onMarchDataChanged;
        // Fortress and temple changes are watched only while defending an alliance building;
        // RemoveEventHandler tests the same condition on Data, so the two tests must stay matched.
        if(Data.TargetIsAllianceBuild && Data.IsDefense)
        {
            DBManager.inst.DB_AllianceFortress.onDataChanged += OnAllianceBuildChange;
            DBManager.inst.DB_AllianceTemple.onDataChanged += OnAllianceTempleBuildChange;
        }
    }

    void onMarchDataChanged(long id)
    {
        MarchData data = DBManager.inst.DB_March.Get(id);
        if (data != null)
        {
            // Refreshes when a reinforce march to the rallied city turns to returning, and again
            // if the id is also in Data.MarchList, so one change can redraw twice.
            if (data.type == MarchData.MarchType.reinforce && data.targetCityId == Data.TargetCityID && data.state == MarchData.MarchState.returning)
            {
                RereshUI();
            }
            for (int i = 0; i < Data.MarchList.Count; i++)
            {
                MarchData marchData = Data.MarchList[i];
                if (marchData != null && marchData.marchId == id)
                {
                    RereshUI();
                    break;
                }
            }
        }
    }
	
    void OnAllianceBuildChange(DB.AllianceFortressData data)
    {
        RereshUI();
    }
    void OnAllianceTempleBuildChange(DB.AllianceTempleData data)
    {
        RereshUI();
    }

    /// <summary>
    /// Full rebuild: clears the panels, drops every subscription, including those on the old Data,
    /// then creates new Data for the same dataId.
    /// </summary>
    void OnRereshUI()
	{
		Clear ();
		RemoveEventHandler ();
		ResetData ();
	}

	void OnRallyDataRemove(long rally_id)
	{
		// Leaves through BackToPreDlg rather than CloseDlg when the shown rally or march
		// disappears.
		if (rally_id == dataId)
		{
			UIManager.inst.BackToPreDlg();
		}
	}

	private void RemoveEventHandler()
	{
		DBManager.inst.DB_Rally.onRallyDataRemove -= this.OnRallyDataRemove;
		DBManager.inst.DB_March.onDataRemove -= this.OnRallyDataRemove;
	
        PlayerData.inst.allianceWarManager.OnRefreshRallyDetail -= OnRereshUI;

        DBManager.inst.DB_March.onDataChanged -= onMarchDataChanged;
        // Data can be null here when ResetData found no rally and OnClose runs afterwards.
        if (Data != null && Data.TargetIsAllianceBuild && Data.IsDefense)
        {
            DBManager.inst.DB_AllianceFortress.onDataChanged -= OnAllianceBuildChange;
            DBManager.inst.DB_AllianceTemple.onDataChanged -= OnAllianceTempleBuildChange;
        }

        if (Data != null)
        {
            // Drops pending init and fail handlers in case the dialog closes before the data
            // finished preparing.
            Data.OnInitCompleteHandler -= HandlerDataCallBack;
            Data.OnPrepareFail -= OnParseDataFail;
        }
    }

    public void Update()
    {
        if (needClose && Time.time >= closeTime)
        {
            needClose = false;
            UIManager.inst.CloseDlg();
        }
    }
}
