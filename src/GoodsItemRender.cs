/*
 * A goods slot that shows a trade item's icon, toggles its selected and mask overlays, and raises
 * ItemSelectEvent with itself when clicked.
 */
using UnityEngine;
using System;

public class GoodsItemRender : MonoBehaviour {
    public ItemIconRenderer icon;
    public GameObject selected;
    public GameObject mask;

    //events
    public Action<GoodsItemRender> ItemSelectEvent;

    //data
    private TradeAssistanceMainInfo mainInfo;

    public TradeAssistanceMainInfo MainInfo
    {
        get { return mainInfo; }
    }

    /// <summary>
    /// Write-only. It shows or hides the selected overlay.
    /// </summary>
    public bool Select
    {
        set
        {
            Utils.SetActive(selected, value);
        }
    }

    public void FeedData(TradeAssistanceMainInfo main)
    {
        mainInfo = main;
        icon.SetData(mainInfo.itemId, string.Empty);
    }

    public void ShowMask(bool show)
    {
        Utils.SetActive(mask, show);
    }

    public void OnInfoBtnClicked()
    {
        icon.OnClickHandler();
    }

    public void OnItemClicked()
    {
        if (ItemSelectEvent != null)
        {
            ItemSelectEvent(this);
        }
    }
}
