/*
 * Builds the rally slot list from RallyInfoData and keeps it live. An attack rally gets one filled
 * slot per march in list order, then EmptySlot empty slots, then a single locked slot. A defense
 * lists its marches sorted by start time, with no empty or locked slots. After building, the
 * container subscribes to a per-second tick plus rally and march change events. A rally change
 * sets needRefresh, and Update rebuilds the whole list on the next frame, while removal of the
 * rally closes the dialog. Handlers come off in Clear, in OnDisable and before each re-subscribe.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UI;

public class AllianceRallySlotContainer : MonoBehaviour {
    public AllianceRallySlotItem itemPrefab;

    public UIScrollView scroll;
    public UITable tabel;
    /// <summary>
    /// SetData checks this to skip building the list after the object has been destroyed.
    /// </summary>
    bool isDestroy = false;

    /// <summary>
    /// RallyDataChanged sets this, Update acts on it, and SetData clears it.
    /// </summary>
    bool needRefresh = false;

    private RallyInfoData Data { get; set; }

    private List<AllianceRallySlotItem> items = new List<AllianceRallySlotItem>();
    /// <summary>
    /// Keyed by march id for attack rallies only. A duplicate march id in the list would make
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<long, AllianceRallySlotItem> itemsDic = new Dictionary<long, AllianceRallySlotItem>();
    private Queue<AllianceRallySlotItem> emptyItems = new Queue<AllianceRallySlotItem>();
    private void OnDestroy(){
		isDestroy = true;
	}

    public void SetData(RallyInfoData data)
    {
        Data = data;
        needRefresh = false;

		if (isDestroy) {
			return;		// it's comming in async, so this maybe happend after dlg close
		}

        Clear();
        List<DB.MarchData> list = Data.MarchList;

        if (!Data.IsDefense)
        {
            // Slot numbers run across all three kinds. With 3 marches and 2 free places, the
            // filled slots are 1–3, the empty ones 4–5 and the locked one 6.
            int index = 0;
            for (int i = 0; i < list.Count; ++i)
            {
                index++;
                AllianceRallySlotItem item = GetItem();
				item.OnOpenCallBackDelegate = OnOpenHandler;
                item.SetData(index, list[i].marchId, Data);
                items.Add(item);
                itemsDic.Add(list[i].marchId, item);
            }

            long emptyCount = Data.EmptySlot;

            for (int i = 0; i < emptyCount; ++i)
            {
                index++;
                AllianceRallySlotItem item = GetItem();
                item.Empty(index, Data);
                items.Add(item);
                emptyItems.Enqueue(item);
            }

            AllianceRallySlotItem lastLockItem = GetItem();
            index++;
            lastLockItem.Lock(index,Data);
            items.Add(lastLockItem);
        }
        else
        {
            // This sorts Data.MarchList in place, so the rally data's own list order changes too.
            list.Sort(CompareByTime);

            for (int i = 0; i < list.Count; ++i)
            {
                AllianceRallySlotItem item = GetItem();
                items.Add(item);
                item.OnOpenCallBackDelegate = OnOpenHandler;
                item.SetData(i + 1, list[i].marchId, Data);
            }
        }

        tabel.Reposition();
        // The scroll reset waits briefly so it applies after the table has repositioned.
        Utils.ExecuteInSecs(0.01f, delegate()
        {
            scroll.ResetPosition();
        });

        AddEventHandler();
    }

    private int CompareByTime(DB.MarchData a,DB.MarchData b)
    {
        return a.startTime.CompareTo(b.startTime);
    }


    void AddEventHandler()
    {
		// Removing first keeps repeated SetData calls from subscribing the same handlers twice.
		RemoveEventHandler ();
		Oscillator.Instance.secondEvent += RefreshUI;
		DB.DBManager.inst.DB_Rally.onRallyDataChanged += RallyDataChanged;
		DB.DBManager.inst.DB_Rally.onRallyTargetDataRemove += OnRallyDataRemove;
		DB.DBManager.inst.DB_March.onDataChanged += OnMarchDataChanged;
    }

	void OnRallyDataRemove(long rallyId)
	{
		if (rallyId == Data.DataID) {
			RemoveEventHandler();
			// Handlers come off before leaving, so the closing dialog gets no more callbacks for a
			// rally that no longer exists.
			UIManager.inst.BackToPreDlg(null, null);
		}
	}

	void Update()
	{
		if (needRefresh) {
			// Data.Reset runs before the rebuild; SetData then clears needRefresh, so one change
			// causes one rebuild.
			Data.Reset ();
			SetData (Data);
		}
	}

	void RallyDataChanged(long rally_id)
	{
		if (Data.DataID == rally_id) {
			needRefresh = true;
		}
	}

	void OnMarchDataChanged(long marchID)
	{
		// Only the first item with this march id is updated. Empty and locked rows have MarchID 0
		// and do not match real marches.
		for (int i = 0; i < items.Count; ++i) {
			AllianceRallySlotItem item = items[i];
            if (item.MarchID == marchID)
            {
                item.SetData(marchID, Data);
                break;
            }
		}
	}


	/// <summary>
	/// Called once a second; the time argument is ignored, and each row decides for itself what to
	/// refresh.
	/// </summary>
	void RefreshUI(int time)
	{
		for (int i = 0; i < items.Count; ++i) {
			items[i].Refresh();
		}
	}

	void OnDisable()
    {
		RemoveEventHandler ();
	}

	void RemoveEventHandler()
	{
        // The engine singletons are touched only when ready, and the Oscillator only when
        // available.
        if (GameEngine.IsReady())
        {
            if (Oscillator.IsAvailable)
                Oscillator.Instance.secondEvent -= RefreshUI;
            DB.DBManager.inst.DB_Rally.onRallyDataChanged -= RallyDataChanged;
            DB.DBManager.inst.DB_Rally.onRallyTargetDataRemove -= OnRallyDataRemove;
            DB.DBManager.inst.DB_March.onDataChanged -= OnMarchDataChanged;
        }
	}

	void OnOpenHandler()
	{
		tabel.repositionNow = true;
		tabel.Reposition ();
	}

    AllianceRallySlotItem GetEmptyItem()
    {
        if (emptyItems.Count > 0)
        {
            return emptyItems.Dequeue();
        }

        return null;
    }

    /// <summary>
    /// Each call clones a fresh row under the table; rows are not reused between rebuilds.
    /// </summary>
    AllianceRallySlotItem GetItem()
    {
        GameObject go = Utils.DuplicateGOB(itemPrefab.gameObject, tabel.transform);
        AllianceRallySlotItem item = go.GetComponent<AllianceRallySlotItem>();
        NGUITools.SetActive(go,true);
        return item;
    }
	
	public void Clear()
	{
        itemsDic.Clear();
		RemoveEventHandler ();
		for (int i = 0; i < items.Count; ++i) {
			items[i].Clear();
			NGUITools.SetActive(items[i].gameObject, false);
			// Rows are moved out of the table before destruction, so the next Reposition no longer
			// places them among its children.
			items[i].gameObject.transform.parent = this.transform;
			Destroy(items[i]);
		}
		items.Clear ();
	}
}
