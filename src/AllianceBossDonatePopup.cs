/*
 * Popup for donating one boss-energy item to the alliance portal, with a donation cooldown that
 * can be cleared for gold. On show it subscribes to portal data changes and the per-second tick,
 * asks the server for the cooldown, and fills the reward labels and the energy bar. The donate
 * button first checks that the player owns the energy item. It then offers the gold clear popup
 * while the cooldown blocks donating, opens the trial list when the portal is already full, or
 * sends the donation. Server replies set canDonate and currentCdTime, which the tick uses to draw
 * the remaining cooldown.
 */
using System;
using UnityEngine;
using UI;
using DB;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class AllianceBossDonatePopup : Popup
{
    public UILabel coolDownTime;
    public UILabel coolDownDesc;
    public UILabel energyCount;
    public UILabel allianceFund;
    public UILabel allianceHonor;
    public UILabel donateEnergyCount;
    public UILabel progTextLabel;
    public UIProgressBar progressBar;

    public Action OnRefreshHandler;
    
    /// <summary>
    /// Starts true, so a press before the cooldown reply arrives sends a donation directly.
    /// </summary>
    private bool canDonate = true;
    /// <summary>
    /// Keeps the gold popup from opening twice; cleared when that popup is confirmed or closed.
    /// </summary>
    private bool displayClearCD = false;
    /// <summary>
    /// Server timestamp at which the cooldown ends; the time left is this value minus the current
    /// server time.
    /// </summary>
    private long currentCdTime = 0;
    /// <summary>
    /// Original label colours, captured on show so that red warnings can be undone.
    /// </summary>
    private Color timeTextColor;
    private Color energyCountTextColor;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Both colours are captured only when coolDownTime is assigned; otherwise they keep their
        // default values.
        if (coolDownTime != null)
        {
            timeTextColor = coolDownTime.color;
            energyCountTextColor = donateEnergyCount.color;
        }
        // The cooldown request is asynchronous, so the OnCooldownTextUpdate call right after it
        // draws from the values held so far, and the reply redraws.
        AddEventHandler();
        UpdateDonateCooldownStatus();
        OnCooldownTextUpdate(0);
        ShowDonatePanelDetails();
        // Closes the popup and opens the trial list at once if the portal energy already equals
        // the maximum.
        UpdateCurrentPanelDetail();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnDonateBtnPressed()
    {
        // When the item config is missing, the stock check is skipped entirely.
        ItemStaticInfo EnergyItem = ConfigManager.inst.DB_Items.GetItem("item_alliance_boss_energy");
      
        if (EnergyItem != null)
        {
            ConsumableItemData data = DBManager.inst.DB_Item.Get(EnergyItem.internalId);
            // Having no item record counts the same as a quantity of zero.
            if ((data != null && data.quantity < 1L) || (data == null))
            {
                donateEnergyCount.color = Color.red;
                string title = ScriptLocalization.Get("alliance_portal_uppercase_name", true);
                string desc = ScriptLocalization.Get("alliance_portal_items_not_enough_description", true);
                desc = string.Format(desc, EnergyItem.LocName);
                string okay = ScriptLocalization.Get("id_okay", true);
                UIManager.inst.ShowConfirmationBox(title, desc, okay, null, ChooseConfirmationBox.ButtonState.OK_CENTER);
                return;
            }
            donateEnergyCount.color = energyCountTextColor;
        }

        if (!canDonate)
        {
            if (! displayClearCD)
            {
                displayClearCD = true;

                long emeraldAmount = 0;
                GameConfigInfo clearDonateCostInfo = ConfigManager.inst.DB_GameConfig.GetData("alliance_donate_cd_second_per_gold");
                int clearDonateCost = 1;
                if (clearDonateCostInfo != null)
                {
                    clearDonateCost = clearDonateCostInfo.ValueInt;
                }
                // Seconds left: an end of 1000 and a server time of 940 give 60, which goes with
                // the per-gold config (1 when the config is missing) to ItemBag.CalculateCost.
                long coolDownTime = currentCdTime - NetServerTime.inst.ServerTimestamp;
                emeraldAmount = ItemBag.CalculateCost(coolDownTime, clearDonateCost);
                GoldConsumePopup.Parameter parameter = new GoldConsumePopup.Parameter();
                parameter.confirmButtonClickEvent += ConfirmCallback;
                // Lacking gold runs this popup's own close; cancelling runs OnPopupCloseHandler,
                // which allows the offer again.
                parameter.confirmButtonGoldNotEnoughClickEvent += OnCloseBtnPressed;
                parameter.closeButtonCallbackEvent += OnPopupCloseHandler;
                parameter.lefttime = coolDownTime;
                parameter.goldNum = emeraldAmount;
                parameter.unitprice = clearDonateCost;

                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("num", emeraldAmount.ToString());
                parameter.description = ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", para, true);
                UIManager.inst.OpenPopup("GoldConsumePopup", parameter);

            }
        }
        else
        {
            AlliancePortalData portalData = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
            int MaxEnergy = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_energy_max").ValueInt;
            if (portalData != null)
            {
                // A full portal opens the trial list instead of donating.
                if (portalData.CurrentEnergy >= MaxEnergy)
                {
                    UIManager.inst.OpenDlg("Alliance/AllianceBossTrialListDlg");
                    UIManager.inst.ClosePopup(ID);
                }
                else
                {
                    Hashtable postData = new Hashtable();
                    postData.Add("uid", PlayerData.inst.uid);
                    postData.Add("building_id", portalData.PortalId);
                    // The reply goes to DonateCallback.
                    RequestManager.inst.SendRequest("alliance:donateAllianceBoss", postData, DonateCallback);
                }
            }
        }
    }

    private void UpdateDonateCooldownStatus()
    {
        // Asks for the cooldown in the portal's kingdom; with no cached portal data, nothing is
        // sent.
        AlliancePortalData portalData = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        if (portalData == null) return;
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("kingdom_id", portalData.WorldId);
        MessageHub.inst.GetPortByAction("alliance:loadBossCdTime").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                Hashtable result = data as Hashtable;
                long cd = 0;
                long canDonationTime = 0;
                if (result != null && result["cool_down"] != null)
                {
                    DatabaseTools.UpdateData(result["cool_down"] as Hashtable, "cd", ref cd);
                    DatabaseTools.UpdateData(result["cool_down"] as Hashtable, "can_donation", ref canDonationTime);
                    // can_donation is the earliest time donating is allowed, so a value still in
                    // the future blocks donating, while cd is the end time shown as the countdown.
                    canDonate = canDonationTime < NetServerTime.inst.ServerTimestamp;
                    currentCdTime = cd;
                }
                // Redraws even when the reply has no cool_down, in which case the earlier values
                // stay in place.
                OnCooldownTextUpdate(0);
            }
        }, true);
    }

    private void DonateCallback(bool success, object result)
    {
        if (success)
        {
            // A successful donation reply carries the new cooldown; after applying it, the popup
            // may jump to the trial list if energy has reached the maximum.
            Hashtable resultInfo = result as Hashtable;
            long cd = 0;
            long canDonationTime = 0;
            if (resultInfo != null && resultInfo["cool_down"] != null)
            {
                DatabaseTools.UpdateData(resultInfo["cool_down"] as Hashtable, "cd", ref cd);
                DatabaseTools.UpdateData(resultInfo["cool_down"] as Hashtable, "can_donation", ref canDonationTime);
                canDonate = canDonationTime < NetServerTime.inst.ServerTimestamp;
                currentCdTime = cd;
            }
            OnCooldownTextUpdate(0);
            UpdateCurrentPanelDetail();
        }
    }

    /// <summary>
    /// donate complete , and auto goto boss list
    /// </summary>
    private void UpdateCurrentPanelDetail()
    {
        AlliancePortalData portalData = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        int MaxEnergy = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_energy_max").ValueInt;
        if (portalData != null)
        {
            // Only exact equality triggers the jump, while OnDonateBtnPressed uses >= for the same
            // comparison.
            if (portalData.CurrentEnergy == MaxEnergy)
            {
                UIManager.inst.OpenDlg("Alliance/AllianceBossTrialListDlg");
                UIManager.inst.ClosePopup(ID);
            }
        }
    }

    private void OnPopupCloseHandler()
    {
        displayClearCD = false;
    }

    private void ConfirmCallback()
    {
        // The flag is cleared first so the gold offer can appear again; on success the owner is
        // told through OnRefreshHandler and the cooldown is reloaded from the server.
        displayClearCD = false;
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        RequestManager.inst.SendRequest("alliance:clearDonateBossCdTime", postData, (ret, result) =>
        {
            if (ret)
            {
                if (OnRefreshHandler != null)
                {
                    OnRefreshHandler();
                }
                UpdateDonateCooldownStatus();
            }
        });
    }

    /// <summary>
    /// The optional argument comes from the data-changed event; when it is null, the cached portal
    /// data is read instead.
    /// </summary>
    private void ShowDonatePanelDetails(AlliancePortalData alliancePortalData = null)
    {
        int donateEnergy = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_energy_max").ValueInt;
        int donateFund = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_fund").ValueInt;
        int donateHonor = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_honor").ValueInt;
        ItemStaticInfo energyItem = ConfigManager.inst.DB_Items.GetItem("item_alliance_boss_energy");
        // Shows the item's Value field, not the quantity the player owns.
        energyCount.text = Utils.FormatThousands(energyItem != null ? energyItem.Value.ToString() : "0");
        allianceFund.text = Utils.FormatThousands(donateFund.ToString());
        allianceHonor.text = Utils.FormatThousands(donateHonor.ToString());
        // Each donation uses one item, so the count is a fixed "1", turned red when the player has
        // none.
        donateEnergyCount.text = "1";
        if (energyItem != null)
        {
            ConsumableItemData data = DBManager.inst.DB_Item.Get(energyItem.internalId);
            if ((data != null && data.quantity < 1L) || (data == null))
            {
                donateEnergyCount.color = Color.red;
            }
            else
            {
                donateEnergyCount.color = energyCountTextColor;
            }

        }

        AlliancePortalData portalData = alliancePortalData != null ? alliancePortalData : DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        // With no portal data the energy counts as 0, so the label reads 0 over the maximum and
        // the bar is empty.
        int currentEnergy = portalData != null ? (int)portalData.CurrentEnergy : 0;
        progTextLabel.text = string.Format("{0}/{1}", Utils.FormatThousands(currentEnergy.ToString()), Utils.FormatThousands(donateEnergy.ToString()));
        progressBar.value = currentEnergy / (float)donateEnergy;
    }

    private void OnCooldownTextUpdate(int time)
    {
        // The int from the tick is unused; the time left is recomputed from server time on each
        // call, so it counts down without further requests.
        if (coolDownTime == null || coolDownDesc == null) return;
        long timeLeft = currentCdTime - NetServerTime.inst.ServerTimestamp;
        if (timeLeft > 0)
        {
            coolDownTime.text = Utils.FormatTime(timeLeft, true, false, true);
            NGUITools.SetActive(coolDownTime.gameObject, true);
            NGUITools.SetActive(coolDownDesc.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(coolDownTime.gameObject, false);
            NGUITools.SetActive(coolDownDesc.gameObject, false);
        }
        // The label is red while canDonate is false and uses its original colour otherwise.
        coolDownTime.color = canDonate ? timeTextColor : Color.red;
    }
    
    private void OnPortalDataUpdate(AlliancePortalData apd)
    {
        ShowDonatePanelDetails(apd);
    }

    private void AddEventHandler()
    {
        // Paired with RemoveEventHandler, which OnHide calls.
        DBManager.inst.DB_AlliancePortal.onDataChanged += OnPortalDataUpdate;
        Oscillator.Instance.secondEvent += OnCooldownTextUpdate;
    }
    
    private void RemoveEventHandler()
    {
        DBManager.inst.DB_AlliancePortal.onDataChanged -= OnPortalDataUpdate;
        if(Oscillator.IsAvailable) Oscillator.Instance.secondEvent -= OnCooldownTextUpdate;
    }

}
