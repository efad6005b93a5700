/*
 * One numbered row that shows either an empty slot or a joined march, forwarding march data, the
 * AC flag and the open callback to its child items.
 */
using System;
using UnityEngine;

public class AllianceBuildingConstructSlotItem : MonoBehaviour
{
    public UILabel index;

    public GameObject emptyContent;

    public GameObject joinedContent;

    public AllianceBuildingConstructEmptySlotItem emtpyItem;

    public AllianceBuildingConstructJoinedSlotItem joinItem;

    public Action OnOpenCallBackDelegate;

    private bool isEmpty = true;

    public void SetData(int index, long march_id, bool isAcMarch = false)
    {
        this.index.text = index.ToString();
        this.SetData(march_id, isAcMarch);
    }

    public void CheckLeader()
    {
        if (joinItem != null)
        {
            joinItem.CheckLeader();
        }
    }

    public void SetData(long march_id, bool isAcMarch = false)
    {
        NGUITools.SetActive(emptyContent, false);
        NGUITools.SetActive(joinedContent, true);
        emtpyItem.isAcMarch = isAcMarch;
        joinItem.SetData(march_id, isAcMarch);
        // Copies the callback as it is now, so it must be assigned before this call, as the
        // container does.
        joinItem.OnOpenCallBackDelegate = OnOpenCallBackDelegate;
        isEmpty = false;
    }

    public void Empty(int index, long rally_id)
    {
        NGUITools.SetActive(emptyContent, true);
        NGUITools.SetActive(joinedContent, false);
        this.index.text = index.ToString();
    }

    /// <summary>
    /// Hides both contents and clears the callbacks here and on the joined item.
    /// </summary>
    public void Clear()
    {
        OnOpenCallBackDelegate = null;
        NGUITools.SetActive(emptyContent, false);
        NGUITools.SetActive(joinedContent, false);
        joinItem.Clear();
    }
}
