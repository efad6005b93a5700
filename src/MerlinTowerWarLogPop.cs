/*
 * Battle-log popup with two tabs: a war log list, and an enemy (revenge) list that supports
 * multi-select deletion. MerlinTowerWarLogData judges ally and enemy from the local player's uid.
 * MerlinTowerWarLogRevengeData decodes one revenge entry from a server hashtable. The popup
 * fetches logs on open and whenever the payload raises its refresh event; each fetch callback
 * rebuilds the pooled log slots and hands the revenge data to the enemy list. _deleteList holds
 * the current selection, which the per-item callback and the select-all toggle keep in step with
 * the bottom bar.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UI;
using UnityEngine;
using System.Collections;

public class MerlinTowerWarLogData : AllianceWarManager.LogData
{
    public override bool isStarter
    {
        get
        {
            // True when the local player owns the entry, that is, when the local player started
            // the fight.
            return owner.uid == PlayerData.inst.uid;
        }
    }

    public override bool isAllyWin
    {
        get
        {
            // True when the winner id is the local player's uid.
            return win_id == PlayerData.inst.uid;
        }
    }

    public override AllianceWarManager.LogData.AllianceWarPlayerData enemy
    {
        get
        {
            // Returns whichever side the local player is not: target when the player is the owner,
            // otherwise owner.
            if (owner.uid == PlayerData.inst.uid)
                return target;
            return owner;
        }
    }

    public override AllianceWarManager.LogData.AllianceWarPlayerData ally
    {
        get
        {
            // Mirrors enemy, so ally and enemy always split owner and target between them.
            if (owner.uid == PlayerData.inst.uid)
                return owner;
            return target;
        }
    }
}

public class MerlinTowerWarLogRevengeData
{
    public long uid = 0;
    public long k = 0;
    public string allianceTag;
    public string name;
    public long reward;
    /// <summary>
    /// The -1 defaults mark values the decoded data did not set.
    /// </summary>
    public long mineLevel = -1;
    public long mineId;
    public long pageIndex = -1;
    public long index = -1;
    public long endTime;
    public long item_id;
    public long count;
    public long id;

    public string Location
    {
        get
        {
            // Falls back to the unoccupied-mine text only when both page and index are -1 or less;
            // otherwise it formats the mine level and page.
            if (pageIndex <= -1 && index <= -1)
                return Utils.XLAT("tower_unoccupied_mine_name");//空闲矿点
            return Utils.XLAT("tower_mine_seized_info_subtitle", 0, mineLevel, 1, pageIndex);
        }
    }

    public bool Decode(object orgData)
    {
        // Returns false without touching any field when the payload is not a hashtable; otherwise
        // each field is passed to UpdateData under its key from Params.
        var info = orgData as Hashtable;
        if (info == null)
            return false;

        DB.DatabaseTools.UpdateData(info, Params.USER_ID, ref uid);
        DB.DatabaseTools.UpdateData(info, Params.USER_NAME, ref name);
        DB.DatabaseTools.UpdateData(info, Params.ALLIANCE_TAG, ref allianceTag);
        DB.DatabaseTools.UpdateData(info, Params.KID, ref k);
        DB.DatabaseTools.UpdateData(info, Params.END_TIME, ref endTime);
        DB.DatabaseTools.UpdateData(info, Params.ITEM_ID, ref item_id);
        DB.DatabaseTools.UpdateData(info, Params.COUNT, ref count);
        DB.DatabaseTools.UpdateData(info, Params.PAGE, ref pageIndex);
        DB.DatabaseTools.UpdateData(info, Params.INDEX, ref index);
        DB.DatabaseTools.UpdateData(info, Params.MINE_LEVEL, ref mineLevel);
        DB.DatabaseTools.UpdateData(info, Params.MINE_ID, ref mineId);
        DB.DatabaseTools.UpdateData(info, Params.ID, ref id);

        return true;
    }

    public string FullName
    {
        get
        {
            // Example: name "Hero", tag "ABC" and k 12 give "[ABC]Hero.K12"; an empty tag and k 0
            // give just "Hero".
            var rteStr = name;
            if (!string.IsNullOrEmpty(allianceTag))
                rteStr = string.Format("[{0}]{1}", allianceTag, name);
            if (k > 0)
                rteStr = rteStr + ".K" + k;
            return rteStr;
        }
    }

    /// <summary>
    /// Server keys that Decode reads.
    /// </summary>
    public struct Params
    {
        public const string USER_ID = "uid";
        public const string USER_NAME = "uname";
        public const string ALLIANCE_TAG = "atag";
        public const string KID = "k";
        public const string END_TIME = "end_time";
        public const string ITEM_ID = "item_id";
        public const string COUNT = "count";
        public const string PAGE = "page";
        public const string ID = "id";
        public const string INDEX = "index";
        public const string MINE_LEVEL = "mine_level";
        public const string MINE_ID = "mine_id";
    }
}

public class MerlinTowerWarLogPop : Popup
{

	public AllianceWarLogSlot normlLogSlot;
	public GameObject logContent;
	public GameObject enemyContent;
    public MerlinTowerWarRevengeList enemyList;
	public GameObject deleteBt;
    public UILabel delectedCount;

    public UIGrid normalTable;
    public UIScrollView normalScrollview;
    /// <summary>
    /// Set in OnDestroy so that a fetch callback arriving afterward skips the rebuild.
    /// </summary>
    private bool _isDestroy = false;
	/// <summary>
	/// Select-all state, flipped by OnSelectedAll and reset by OnHideButtom.
	/// </summary>
	private bool _selected = false;

    public GameObject selectedGo;

	public UIButtonBar buttonBar;
	public GameObject buttom;

	/// <summary>
	/// Leaves selection mode: deselects every enemy row, drops pending deletions and hides the
	/// bottom bar.
	/// </summary>
	public void OnHideButtom()
	{
		_selected = false;
         enemyList.SelectedAll(_selected);
        selectedGo.SetActive(_selected);
        _deleteList.Clear();
		buttom.gameObject.SetActive(false);
	}

	/// <summary>
	/// Ids of revenge entries picked for deletion, kept free of duplicates by OnItemSelected.
	/// </summary>
	List<long> _deleteList = new List<long>();
	GameObjectPool _pool = new GameObjectPool();
	List<AllianceWarLogSlot> _slots = new List<AllianceWarLogSlot>();
	public override void OnOpen(UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);
		var param = orgParam as Parameter;
		_pool.Initialize(normlLogSlot.gameObject, gameObject);

		buttonBar.OnSelectedHandler = OnButtonBar;
		// The starting tab comes from the Parameter's PageIndex, or 0 (logs) when none is given;
		// the handler is called directly so the content matches the bar.
		buttonBar.SelectedIndex = param != null ? param.PageIndex : 0;
		OnButtonBar(buttonBar.SelectedIndex);
		buttom.gameObject.SetActive(false);
        enemyList.OnCloseLogPopup = OnCloseHandler;
        // Removed again in OnClose; each refresh triggers a new fetch.
        MerlinTowerPayload.Instance.OnTriggerRefresh+=FecthData;
        FecthData();
	}

	void OnButtonBar(int index)
	{
	    // Index 0 shows the logs and index 1 the enemy list; any other index hides both.
	    logContent.SetActive(index == 0);
	    enemyContent.SetActive(index == 1);
	}

	public void OnItemSelected(long id, bool selected)
	{
	    if (selected)
	    {
            if(!_deleteList.Contains(id))
                _deleteList.Add(id);
	    }
	    else
	    {
            if(_deleteList.Contains(id))
                _deleteList.Remove(id);
        }

		// Any selection change shows the bottom bar, and the select-all mark turns on only when
		// every revenge entry is selected, for example 3 of 3.
		buttom.gameObject.SetActive(true);
	    delectedCount.text = "(" + _deleteList.Count + ")";
        selectedGo.SetActive(_deleteList.Count == MerlinTowerPayload.Instance.RevengesData.Count);
    }

	public void OnSelectedAll()
	{
		// When turned on, every revenge entry id is queued; when turned off, the selection is
		// emptied.
		_selected = !_selected;
        enemyList.SelectedAll(_selected);
        selectedGo.SetActive(_selected);
        _deleteList.Clear();
	    if (_selected)
	    {
	        for (int i = 0; i < MerlinTowerPayload.Instance.RevengesData.Count; i++)
	        {
	            _deleteList.Add(MerlinTowerPayload.Instance.RevengesData[i].id);
	        }
	    }

        delectedCount.text = "(" + _deleteList.Count + ")";
    }

	public void OnDelete()
	{
	    MerlinTowerPayload.Instance.OnDeleteEnemyFromList(_deleteList);
    }

    private void FecthData()
    {
        // UpdateUI runs as the completion callback, which may come after the popup is gone; hence
        // the _isDestroy check.
        MerlinTowerPayload.Instance.OnFetchBattleLogs(UpdateUI);
    }

    void OnDestroy()
	{
        _isDestroy = true;
	}

	private void Clear()
	{
		// Returns every log slot to the pool and clears the enemy list before a rebuild.
		for (int i = 0; i < _slots.Count; i++)
		{
			_pool.Release(_slots[i].gameObject);
		}
        enemyList.Clear();
        _slots.Clear();
	}

	private AllianceWarLogSlot GetSlot()
	{
		// Slots are placed under the grid and tracked in _slots so that Clear can release them.
		Transform parent = Container.transform;

		GameObject go = _pool.AddChild(parent.gameObject);
		go.SetActive(true);

		AllianceWarLogSlot slot = go.GetComponent<AllianceWarLogSlot>();
		_slots.Add(slot);

		return slot;
	}

	private List<MerlinTowerWarLogData> GetDatas()
	{
        return MerlinTowerPayload.Instance.WarLogs;
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
	{
		base.OnClose(orgParam);
		// Detaches the handlers set in OnOpen, so later refreshes no longer reach this popup.
		buttonBar.OnSelectedHandler = null;
        enemyList.Dispose();
        _pool.Clear();
        MerlinTowerPayload.Instance.OnTriggerRefresh-=FecthData;
    }

	private AllianceWarLogSlot Slot
	{
		get
		{
			return normlLogSlot;
		}
	}

	private UIGrid Container
	{
		get
		{
			return normalTable;
		}
	}

	private UIScrollView ScrollView
	{
		get
		{
			return normalScrollview;
		}
	}

	private void UpdateUI()
	{
		if (_isDestroy)
			return;

		Clear();
		var datas = GetDatas();

	    for (int i = 0; i < datas.Count; i++)
		{
			AllianceWarLogSlot slot = GetSlot();
			slot.Setup(datas[i]);
		}

        Container.repositionNow = true;
        Container.Reposition();
        // The scroll reset waits 0.01 seconds instead of running right after the grid reposition.
        Utils.ExecuteInSecs(0.01f, () =>
        {
            ScrollView.ResetPosition();
        });

        // The item callback is set again on every rebuild, before the enemy list receives its
        // data.
        enemyList.OnItemClick = OnItemSelected;
        enemyList.SetData(MerlinTowerPayload.Instance.RevengesData);
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void OnRevengeFinish()
	{
		UpdateUI();
	}

    public class Parameter : PopupParameter
    {
        public int PageIndex;
    }
}
