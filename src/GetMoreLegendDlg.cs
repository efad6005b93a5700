/*
 * Popup that offers the next legend slot for gold. OnOpen works out the next slot from the legend
 * table and compares it with the configured slot total and the player's gold. It then either shows
 * a blocking message with the buy button hidden, or shows the slot's price and keeps the caller's
 * refresh callback. Pressing the button rechecks gold and sends an unlock request naming the city,
 * the dragon_lair building and the player. The reply closes the popup and runs the stored
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;
using DB;
using UI;
using I2.Loc;

public class GetMoreLegendDlg : Popup 
{
    public UILabel m_ItemName;
    public UILabel m_Description;
    public UILabel m_Price;
    public UIButton m_GetButton;

    private int maxSlots;
    /// <summary>
    /// Gold cost of the next slot. OnOpen sets it only when a next slot exists, and
    /// OnGetButtonPressed compares gold against it.
    /// </summary>
    private int buyprice;

    

    

    public delegate void UpdateHandler();

    /// <summary>
    /// Run after the unlock reply so the opener can redraw. OnOpen sets it only in the affordable
    /// case, so it stays null in both blocking cases.
    /// </summary>
    public UpdateHandler RefreshHandler;

    public class GetMoreSlotDialogParamer : Popup.PopupParameter
    {
        public UpdateHandler RefreshHandler;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        int nextSlot = DBManager.inst.DB_Legend.GetSlotNum();
        // With GetSlotNum returning 3, the candidate is slot 4 and the config key looked up below
        // is legend_slot_4.
        nextSlot++;

        UserData userdata = DBManager.inst.DB_User.Get(PlayerData.inst.uid);

        long currgold = userdata.currency.gold;

        maxSlots = ConfigManager.inst.DB_LegendSlots.GetTotalNum();
        // First block: the candidate is past the configured total, e.g. 5 with a total of 4. The
        // else-if then looks up the candidate's gold price, stores it in buyprice and blocks when
        // gold is below it. buyprice therefore stays unset whenever the limit is hit.
        if (nextSlot > maxSlots)
        {
            m_Description.text = string.Format("We can't build more slots!");
            m_Description.fontSize = int.Parse("72");
            m_GetButton.gameObject.SetActive(false);
        }
        else if (currgold < (buyprice = ConfigManager.inst.DB_LegendSlots.GetLegendSlotInfo(string.Format("legend_slot_{0}", nextSlot.ToString())).Gold))
        {
            m_Description.text = string.Format("We need more Gold!");
            m_Description.fontSize = int.Parse("72");
            m_GetButton.gameObject.SetActive(false);
        }
        else
        {
            // Only the affordable case keeps the refresh callback, shows the price and leaves the
            // button active.
            GetMoreSlotDialogParamer param = orgParam as GetMoreSlotDialogParamer;
            RefreshHandler = param.RefreshHandler;
            m_Price.text = buyprice.ToString();
        }
    }

    private int GetTotalNum()
    {
        int toatlnum = 0;
        List<CityMapData> listbd = DBManager.inst.DB_CityMap.GetByUid_CityId(PlayerData.inst.uid, PlayerData.inst.cityId);
        
        foreach (CityMapData cd in listbd)
        {
            List<InBuildingData> listifodata = cd.inBuildingData;
            for (int i = 0; i < listifodata.Count; i++)
            {
                if (listifodata[i].type == "slot_num")
                {
                    DatabaseTools.UpdateData(listifodata[i].value, ref toatlnum);
                    break;
                }
            }
        }

        return toatlnum;   
    }

    private void UnlockLegendSlot()
    {
        BuildingController bc = CitadelSystem.inst.GetBuildingByType("dragon_lair");
        
        var args = new Hashtable();
        args.Add("city_id", PlayerData.inst.cityId);
        args.Add("building_id", bc.mBuildingItem.mID);
        args.Add("uid", PlayerData.inst.uid);

        MessageHub.inst.GetPortByAction("Legend:unlockTavernSlot").SendRequest(args, UNLOCKCALLBACK);
    }

    public void OnGetButtonPressed()
    {
        // Gold is read again here, so the check uses the balance at press time rather than the one
        // seen in OnOpen.
        UserData userdata = DBManager.inst.DB_User.Get(PlayerData.inst.uid);

        long currgold = userdata.currency.gold;

        if (currgold < buyprice)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("We need more gold!", true));
        }
        else
        {
            UnlockLegendSlot();
        }
        
    }

    void UNLOCKCALLBACK(bool success, object result)
    {
        if (success)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_unlocktravernslot_success", true));
        }
        
        // The popup closes whether the request succeeded or not; only the toast depends on
        // success.
        OnCloseBtnPress();
        
        if (RefreshHandler != null)
        {
            RefreshHandler();
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    public void OnCloseBtnPress()
    {
        UIManager.inst.CloseTopPopup();
    }

}
