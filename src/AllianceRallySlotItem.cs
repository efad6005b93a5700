/*
 * Shows one numbered row of the rally list, either the joined-march view or the empty or locked
 * view, by toggling the two content objects and passing data to the matching child. Refresh
 * forwards only to whichever view is current.
 */
using UnityEngine;
using System;
using DB;

public class AllianceRallySlotItem : MonoBehaviour
{
	public UILabel index;

    public GameObject emptyContent;
    public GameObject joinedContent;
 
	public AllianceRallyEmptySlotItem emtpyItem;
	public AllianceRallyJoinedSlotItem joinItem;

    public long MarchID { get; private set; }
    public Action OnOpenCallBackDelegate;
    private bool isEmpty = true;
    private int _req_lev = 0;
    public void SetData(int index, long march_id,RallyInfoData data)
    {
        this.MarchID = march_id;
        this.index.text = index.ToString();
        SetData(march_id, data);
    }

    public void SetData(long march_id, RallyInfoData data)
    {
        MarchID = march_id;
        NGUITools.SetActive(emptyContent, false);
        NGUITools.SetActive(joinedContent, true);
        emtpyItem.SetData(data);
        joinItem.SetData(march_id,data);
        // The callback is copied at this moment, so the container assigns OnOpenCallBackDelegate
        // before calling SetData.
        joinItem.OnOpenCallBackDelegate = OnOpenCallBackDelegate;
        isEmpty = false;
    }

    public void Empty(int index, RallyInfoData data)
    {
        MarchID = 0;
        isEmpty = true;
        emtpyItem.SetData(data);
		joinItem.Data = data;
		// Marks the slot as open, so a click reports "already joined" rather than the slot-limit
		// toast.
		joinItem.isLock = false;
        NGUITools.SetActive(emptyContent, true);
        NGUITools.SetActive(joinedContent, false);
        this.index.text = index.ToString();
        emtpyItem.UnLock();
    }

    public void Refresh()
    {
        if (!isEmpty) {
            joinItem.Refresh ();
        }
        if (isEmpty) {
            emtpyItem.Refresh();
        }
    }

    public void Clear()
    {
        OnOpenCallBackDelegate = null;
        NGUITools.SetActive(emptyContent, false);
        NGUITools.SetActive(joinedContent, false);
        joinItem.Clear();
    }

	/// <summary>
	/// Leaves isEmpty and MarchID as they were; on a freshly created row, joinItem.isLock is still
	/// true, so a click gives the slot-limit toast.
	/// </summary>
	public void Lock(int index, RallyInfoData data)
	{
		NGUITools.SetActive (emptyContent, true);
		NGUITools.SetActive (joinedContent, false);
		this.index.text = index.ToString ();
		joinItem.Data = data;
		emtpyItem.Lock ();
	}
}
