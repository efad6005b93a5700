/*
 * A single fortress slot row that is either empty or joined. It switches between emptyContent and
 * joinedContent and passes calls on to the matching sub-item. isEmpty decides whether Refresh goes
 * to the joined sub-item or the empty one.
 */
using System;
using UnityEngine;

public class AllianceFortressSlotItem : MonoBehaviour
{
    public UILabel index;

    public GameObject emptyContent;
    public GameObject joinedContent;

    public AllianceFortressEmptySlotItem emtpyItem;
    public AllianceFortressJoinedSlotItem joinItem;
    bool isEmpty = true;
    private long _marchId;

    public Action OnOpenCallBackDelegate;

    public long MarchId
    {
        get
        {
            return _marchId;
        }
    }

    /// <summary>
    /// Stores the march id and the 1-based row label, then fills the row as joined.
    /// </summary>
    public void SetData(int index, long march_id, string rally_id)
    {
        _marchId = march_id;
        this.index.text = index.ToString();

        SetData(march_id, rally_id);
    }

    public void CheckLeader()
    {
        if (joinItem != null)
        {
            joinItem.CheckLeader();
        }
    }

    /// <summary>
    /// Reads OnOpenCallBackDelegate at this point, so the caller must assign it beforehand.
    /// </summary>
    public void SetData(long march_id, string rally_id)
    {
        NGUITools.SetActive(emptyContent, false);
        NGUITools.SetActive(joinedContent, true);
        emtpyItem.SetData(rally_id);
        joinItem.SetData(march_id, rally_id);
        joinItem.OnOpenCallBackDelegate = this.OnOpenCallBackDelegate;
        isEmpty = false;
    }

    /// <summary>
    /// Resets the joined sub-item's lock, shows the unlocked empty content and labels the row. The
    /// rally id argument is not read.
    /// </summary>
    public void Empty(int index, long rally_id)
    {
        joinItem.isLock = false;
        NGUITools.SetActive(emptyContent, true);
        NGUITools.SetActive(joinedContent, false);
        this.index.text = index.ToString();

        emtpyItem.UnLock();
        isEmpty = true;

        CheckLeader();

    }

    public void Refresh()
    {
        if (!isEmpty)
        {
            joinItem.Refresh();
        }

        if (isEmpty)
        {
            emtpyItem.Refresh();
        }
    }

    public void Clear()
    {
        OnOpenCallBackDelegate = null;
        NGUITools.SetActive(emptyContent, false);
        NGUITools.SetActive(joinedContent, false);
        // Only the joined sub-item is cleared. The empty sub-item keeps its lock state until Lock
        // or UnLock is called.
        joinItem.Clear();
    }

    public void Lock(int index)
    {
        NGUITools.SetActive(emptyContent, true);
        NGUITools.SetActive(joinedContent, false);
        this.index.text = index.ToString();
        emtpyItem.Lock();
        isEmpty = true;
        CheckLeader();
    }
}
