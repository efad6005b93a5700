/*
 * Shows how far the alliance's current power-up spell has been charged and lets the player spend
 * elixir items to raise it. Every figure is read live through properties: the spell record from
 * the alliance magic database, its cap from the temple skill config, the gain per item from the
 * elixir item config, and the chosen amount from the progress bar. UpdateUI redraws the label,
 * sliders, icon and button from those values and re-limits the progress bar. It runs on show, on
 * each progress bar change, and when the matching spell record changes. The use button checks the
 * join cooldown before sending the item-use request, and a successful reply closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Power up popup.
/// </summary>
public class PowerUpPopup : Popup
{
    [SerializeField]
    protected UILabel m_labelPower;
	[SerializeField]
	protected UISlider m_sliderPowerCurrent;
	[SerializeField]
	protected UISlider m_sliderPowerTarget;
	[SerializeField]
	protected StandardProgressBar m_progressBar;
	[SerializeField]
	protected Icon m_itemIcon;
    [SerializeField]
    protected UIButton m_buttonPowerUp;

    /// <summary>
    /// Cache for the elixir item config, filled on the first read of ElixirItemInfo.
    /// </summary>
    protected ItemStaticInfo _ElixirItemInfo;

    /// <summary>
    /// Looked up again on every read, so each property built on it reflects the latest database
    /// state; it is null when no power-up is in progress.
    /// </summary>
    protected DB.AllianceMagicData CurrentPowerUpMagicData
    {
        get
        {
            return DBManager.inst.DB_AllianceMagic.GetCurrentPowerUpSkill();
        }
    }

    protected long CurrentSelectCount
    {
        get
        {
            return m_progressBar.CurrentCount;
        }
    }

    /// <summary>
    /// Number of elixir items the player holds; 0 when the item has no inventory record.
    /// </summary>
    protected long ElixirCount
    {
        get
        {
            DB.ConsumableItemData itemData = DBManager.inst.DB_Item.Get(ElixirItemInfo.internalId);
            if (itemData != null)
                return itemData.quantity;
            return 0;
        }
    }

    protected long MaxSelectCount
    {
        get
        {
            // This is float division, because PowerAddedPerElixir is a float. The result is
            // truncated and then rounded up below, so a final partial item that tops off the spell
            // is still allowed. Example: max 1000, current 250 and 100 per item give 7.5,
            // truncated to 7; 7*100+250 = 950 < 1000, so the count becomes 8, then it is capped by
            // the items held.
            long maxCount = (long)((MaxPower - CurrentPower) / PowerAddedPerElixir);
            if (maxCount * PowerAddedPerElixir + CurrentPower < MaxPower)
                maxCount++;
            return System.Math.Min(ElixirCount, maxCount);
        }
    }

    /// <summary>
    /// Donation cap from the temple skill config of the current spell; 0 when there is no spell or
    /// no config entry.
    /// </summary>
    protected int MaxPower
    {
        get
        {
            if (CurrentPowerUpMagicData != null)
            {
                TempleSkillInfo skillInfo = ConfigManager.inst.DB_TempleSkill.GetById(CurrentPowerUpMagicData.ConfigId);
                if (skillInfo != null)
                    return skillInfo.MaxDonation;
            }
            return 0;
        }
    }

    protected long CurrentPower
    {
        get
        {
            if (CurrentPowerUpMagicData != null)
            {
                return CurrentPowerUpMagicData.Donation;
            }
            return 0;
        }
    }

    protected long TargetPower
    {
        get
        {
            // Power the spell would reach after using the selected count; the product is computed
            // in float and truncated back to long.
            return (long)(CurrentPower + CurrentSelectCount * PowerAddedPerElixir);
        }
    }

    protected float PowerAddedPerElixir
    {
        get
        {
            return ElixirItemInfo.Value;
        }
    }

    /// <summary>
    /// Hours a member must have been in the alliance before donating, read from game config; 0 when
    /// the key is missing, which removes the wait.
    /// </summary>
    protected double CdInHours
    {
        get
        {
            GameConfigInfo configInfo = ConfigManager.inst.DB_GameConfig.GetData("alliance_temple_mana_donation_join_cd");
            if (configInfo != null)
                return (double)configInfo.Value;
            return 0;
        }
    }

    #region Popup override
    /// <summary>
    /// Raises the show event.
    /// Register events
    /// </summary>
    /// <param name="orgParam">Popup parameter</param>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Selection starts at zero on each show, so the use button stays disabled until the player
        // picks an amount.
        m_progressBar.CurrentCount = 0;
        m_progressBar.onValueChanged += OnSelectCountChanged;
        // Spell record changes can move the current power or end the power-up, and
        // OnMagicDataChanged handles both.
        DBManager.inst.DB_AllianceMagic.onDataChanged += OnMagicDataChanged;
        UpdateUI();
    }

    /// <summary>
    /// Raises the hide event.
    /// Unregister events
    /// </summary>
    /// <param name="orgParam">Popup parameter</param>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_AllianceMagic.onDataChanged -= OnMagicDataChanged;
    }
    #endregion

    /// <summary>
    /// Raises the magic data change event.
    /// </summary>
    /// <param name="magicData">Magic data.</param>
    protected void OnMagicDataChanged(DB.AllianceMagicData magicData)
    {
        var currentPowerUp = CurrentPowerUpMagicData;
        // No power up magic
        if (currentPowerUp == null)
        {
            // When no power-up spell remains there is nothing to charge, so the popup closes
            // itself.
            OnCloseButtonClicked();
            return;
        }

        // Changes to other magic records do not affect this popup, so only an update to the
        // current spell's id triggers a redraw.
        if (currentPowerUp.MagicId == magicData.MagicId)
            UpdateUI();
    }

    /// <summary>
    /// Gets the elixir resource item info
    /// </summary>
    /// <value>The elixir item info.</value>
    public ItemStaticInfo ElixirItemInfo
    {
        get
        {
            // A null lookup result is not cached, so the next read queries the config again.
            if (_ElixirItemInfo == null)
            {
                _ElixirItemInfo = ConfigManager.inst.DB_Items.GetItem("item_alliance_temple_mana");
            }
            return _ElixirItemInfo;
        }
    }

    /// <summary>
    /// Updates the popup UI.
    /// </summary>
    protected void UpdateUI()
    {
        // Magic label
        m_labelPower.text = string.Format("{0}/{1}({2:0.00%})", 
            TargetPower, 
            MaxPower, 
            (float)TargetPower / MaxPower);

        // Power Current
        m_sliderPowerCurrent.value = (float)CurrentPower / MaxPower;

        // Power Target
        m_sliderPowerTarget.value = (float)TargetPower / MaxPower;

        // Item Icon
        Dictionary<string, string> para = new Dictionary<string, string>();
        // Fills the description's placeholders {0} and {1} with the gain per item and the cooldown
        // hours.
        para.Add("0", PowerAddedPerElixir.ToString());
        para.Add("1", CdInHours.ToString());
		string description = ScriptLocalization.GetWithPara("alliance_altar_spell_power_up_desc", para, true);
		m_itemIcon.SetData(ElixirItemInfo.ImagePath, new string[]{ElixirItemInfo.LocName, description, ElixirCount.ToString()});

        // Clamping the selection to the new maximum keeps it valid when inventory or spell data
        // has lowered the limit since the last redraw.
        m_progressBar.Init(System.Math.Min(CurrentSelectCount, MaxSelectCount), MaxSelectCount);
        m_buttonPowerUp.isEnabled = CurrentSelectCount > 0;
    }

    /// <summary>
    /// Raises the select count change event.
    /// </summary>
    /// <param name="count">Count.</param>
    protected void OnSelectCountChanged(long count)
    {
        // Each slider move redraws the target values, so the label and target slider follow the
        // selection.
        UpdateUI();
    }

    /// <summary>
    /// On the power up button clicked.
    /// </summary>
    public void OnUseButtonClicked()
    {
        var powerUpSkill = CurrentPowerUpMagicData;
        // Returns silently when the power-up has ended, when the player has no alliance, or when
        // the player is not in its member list.
        if (powerUpSkill == null) return;
        
        if (PlayerData.inst.allianceData == null) return;
        DB.AllianceMemberData memberData = PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid);
        if (memberData == null) return;

        // Seconds elapsed since the player joined, compared against the cooldown converted from
        // hours to seconds.
        int joinTime = NetServerTime.inst.ServerTimestamp - (int)memberData.joinTime;
        int cd = (int)(CdInHours * 60 * 60);
        if (joinTime <= cd)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            // Remaining wait in whole minutes, rounded up by adding one. Example: a 24-hour
            // cooldown is 86400 s; after 86000 s, 400 s remain, 400/60 = 6, shown as 7.
            para.Add("0", ((cd - joinTime) / 60 + 1).ToString());
            string message = ScriptLocalization.GetWithPara("toast_wait_time_remaining", para, true);
            UIManager.inst.toast.Show(message, null);
            return;
        }

        // Send power up request
        if (CurrentSelectCount > 0)
        {
            Hashtable param = new Hashtable();
            param.Add("uid", PlayerData.inst.uid);
            param.Add("item_id", ElixirItemInfo.internalId);
            param.Add("city_id", PlayerData.inst.cityId);
            param.Add("amount", CurrentSelectCount);
            // magic_id ties the consumed items to the current power-up spell.
            param.Add("magic_id", powerUpSkill.MagicId);
            MessageHub.inst.GetPortByAction("Item:useConsumableItem").SendRequest(
                param, OnPowerUpCallback, true);
        }
    }

    /// <summary>
    /// Raises the power up callback event.
    /// </summary>
    /// <param name="result">Is success?</param>
    /// <param name="data">Data.</param>
    protected void OnPowerUpCallback(bool result, object data)
    {
        // Only success closes the popup; on failure it stays open with its current selection.
        if (result)
            OnCloseButtonClicked();
    }

    /// <summary>
    /// Raises the use callback event.
    /// </summary>
    /// <param name="result">Is success?</param>
    /// <param name="data">Data.</param>
    protected void OnUseCallback(bool result, object data)
    {
        if (result)
        {
            
        }
    }

    /// <summary>
    /// Raises the close button click event.
    /// </summary>
    public void OnCloseButtonClicked()
    {
        UIManager.inst.ClosePopup (ID);
    }
}
