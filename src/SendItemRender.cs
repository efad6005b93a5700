/*
 * Shows one marketplace entry as an icon with its still-outstanding quantity and reports clicks
 * through ItemSelectEvent; Select toggles the highlight object.
 */
using System;
using UnityEngine;
using DB;

public class SendItemRender : MonoBehaviour
{
    public MutualAidItemIconRender iconRender;
    public GameObject selected;
    private long itemId;
    private MarketPlaceData marketData;
    public Action<SendItemRender> ItemSelectEvent;
    public MarketPlaceData MarketData
    {
        get
        {
            return marketData;
        }
    }

    public bool Select
    {
        set
        {
            Utils.SetActive(selected, value);
        }
    }

    public void SetData(MarketPlaceData marketData)
    {
        this.marketData = marketData;
        itemId = this.marketData.ItemId;
        // The outstanding amount is ItemNum minus ReceiveNum, narrowed to int: for example, 10
        // requested and 3 received shows 7.
        iconRender.SetData(itemId, (int)(this.marketData.ItemNum - this.marketData.ReceiveNum));
    }

    public void OnItemClicked()
    {
        if (ItemSelectEvent != null)
            ItemSelectEvent(this);
    }
}
