/*
 * Lets the player spend elixir items to refill the alliance's mana pool, bounded both by the
 * pool's capacity and by a separate alliance-wide elixir limit. Properties read everything live:
 * mana and limit from the player's alliance record, capacity from the temple building config, the
 * limit cap and join cooldown from game config, and the chosen amount from the progress bar.
 * UpdateUI redraws two label and slider pairs, the item icon, the progress bar range and the
 * button. It runs on show, on each selection change, and when the player's alliance record
 * changes. The give button enforces the join cooldown before sending the item-use request, and
 * success closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Restore mana popup.
/// </summary>
public class RestoreManaPopup : Popup
{
    [SerializeField]
    protected UILabel m_labelMana;
	[SerializeField]
	protected UISlider m_sliderManaCurrent;
	[SerializeField]
	protected UISlider m_sliderManaTarget;
    [SerializeField]
    protected UILabel m_labelElixirLimit;
    [SerializeField]
    protected UISlider m_sliderElixirLimitCurrent;
    [SerializeField]
    protected UISlider m_sliderElixirLimitTarget;
    [SerializeField]
    protected StandardProgressBar m_progressBar;
    [SerializeField]
    protected Icon m_itemIcon;
	[SerializeField]
	protected UIButton m_buttonRestore;

    protected ItemStaticInfo _ElixirItemInfo;

    protected long CurrentSelectCount
    {
        get
        {
            return m_progressBar.CurrentCount;
        }
    }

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
            // Integer division with no rounding up, so the elixir limit is never passed. Example:
            // cap 500, current 120 and 50 per item give 380/50 = 7.
            long limitCount = (MaxElixirLimitCount - CurrentElixirLimitCount) / ManaPointAddedPerElixir;
            long pointCount = (MaxManaPoint - CurrentManaPoint) / ManaPointAddedPerElixir;
            // Mana, unlike the limit, is rounded up so a last partial item can fill the pool.
            // Example: capacity 1000, current 930, 50 per item gives 70/50 = 1; 930+50 = 980 <
            // 1000, so 2. With the limit example above, the result is min(items held, 7, 2) = 2.
            if (CurrentManaPoint + (pointCount * ManaPointAddedPerElixir) < MaxManaPoint)
                pointCount++;
            return System.Math.Min(ElixirCount, System.Math.Min(limitCount, pointCount));
        }
    }

    /// <summary>
    /// Mana capacity is the temple building's Param1; it falls back to 100 when the player has no
    /// temple or its config is missing.
    /// </summary>
    protected int MaxManaPoint
    {
        get
        {
            DB.AllianceTempleData templeData = DBManager.inst.DB_AllianceTemple.GetMyAllianceTempleData();
            if (templeData != null)
            {
                AllianceBuildingStaticInfo altarStaticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(templeData.ConfigId);
                if (altarStaticInfo != null)
                    return (int)altarStaticInfo.Param1;
            }
            // Default
            return 100;
        }
    }

    protected long CurrentManaPoint
    {
        get
        {
            // 0 when the player has no alliance.
            DB.AllianceData allianceData = PlayerData.inst.allianceData;
            if (allianceData != null)
                return allianceData.manaPoint;
            return 0;
        }
    }

    protected long TargetManaPoint
    {
        get
        {
            return (CurrentManaPoint + CurrentSelectCount * ManaPointAddedPerElixir);
        }
    }

    protected int ManaPointAddedPerElixir
    {
        get
        {
            // Uses the same item key as ElixirItemInfo but looks it up on every call instead of
            // caching; 0 when the item is missing.
            string key = "item_alliance_temple_mana";
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(key);
            if (info != null)
                return (int)info.Value;
            return 0;
        }
    }

    protected int MaxElixirLimitCount
    {
        get
        {
            // Alliance-wide cap on elixir donations, from game config; 0 when the key is missing,
            // which keeps limitCount at zero or below and so allows no selection.
            GameConfigInfo limitConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("alliance_temple_donation_repletion_max");
            if (limitConfigInfo != null)
                return limitConfigInfo.ValueInt;
            return 0;
        }
    }

    protected long CurrentElixirLimitCount
    {
        get
        {
            DB.AllianceData allianceData = PlayerData.inst.allianceData;
            if (allianceData != null)
                return allianceData.elixirLimit;
            return 0;
        }
    }

    protected long TargetElixirLimitCount
    {
        get
        {
            // The limit gauge advances by the mana gain per item times the selected count, the
            // same step used for TargetManaPoint.
            return (CurrentElixirLimitCount + CurrentSelectCount * ManaPointAddedPerElixir);
        }
    }

    /// <summary>
    /// Gets the elixir resource item info
    /// </summary>
    /// <value>The elixir item info.</value>
    public ItemStaticInfo ElixirItemInfo
    {
        get
        {
            if (_ElixirItemInfo == null)
            {
                // Not stored when the lookup returns null, so later reads retry.
                _ElixirItemInfo = ConfigManager.inst.DB_Items.GetItem("item_alliance_temple_mana");
            }
            return _ElixirItemInfo;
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
        base.OnShow (orgParam);
        // Reset to zero so each opening starts with no selection and a disabled restore button.
        m_progressBar.CurrentCount = 0;
        m_progressBar.onValueChanged += OnSelectCountChanged;
        // Alliance record changes can alter mana and the elixir limit; OnAllianceDataChanged
        // handles them.
        DBManager.inst.DB_Alliance.onDataChanged += OnAllianceDataChanged;
        UpdateUI();
    }

    /// <summary>
    /// Raises the hide event.
    /// Unregister events
    /// </summary>
    /// <param name="orgParam">Popup parameter</param>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide (orgParam);
        DBManager.inst.DB_Alliance.onDataChanged -= OnAllianceDataChanged;
    }
    #endregion

    /// <summary>
    /// Raises the alliance data change event.
    /// </summary>
    /// <param name="allianceId">Alliance identifier.</param>
    protected void OnAllianceDataChanged(long allianceId)
    {
        // Changes to other alliances' records are ignored.
        if (allianceId == PlayerData.inst.allianceId)
            UpdateUI();
    }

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

    /// <summary>
    /// Updates the popup UI.
    /// </summary>
    protected void UpdateUI()
    {
        // Mana label
        m_labelMana.text = string.Format("{0}/{1}({2:0.00%})", 
            TargetManaPoint, 
            MaxManaPoint, 
            (float)TargetManaPoint / MaxManaPoint);

        // Mana Current
        m_sliderManaCurrent.value = (float)CurrentManaPoint / MaxManaPoint;

        // Mana Target
        m_sliderManaTarget.value = (float)TargetManaPoint / MaxManaPoint;

        // Limit label
        m_labelElixirLimit.text = string.Format("{0}/{1}({2:0.00%})", 
            TargetElixirLimitCount,
            MaxElixirLimitCount,
            (float)TargetElixirLimitCount / MaxElixirLimitCount);

        // Limit Current
        m_sliderElixirLimitCurrent.value = (float)CurrentElixirLimitCount / MaxElixirLimitCount;

        // Limit Target
        m_sliderElixirLimitTarget.value = (float)TargetElixirLimitCount / MaxElixirLimitCount;

        // Item Icon
        int pointAdded = ManaPointAddedPerElixir;
        Dictionary<string, string> para = new Dictionary<string, string>();
        // The description template receives the gain per item in both {0} and {1}, and the
        // cooldown hours in {2}.
        para.Add("0", pointAdded.ToString());
        para.Add("1", pointAdded.ToString());
        para.Add("2", CdInHours.ToString());
		string description = ScriptLocalization.GetWithPara("alliance_altar_use_elixir_description", para, true);
		m_itemIcon.SetData(ElixirItemInfo.ImagePath, new string[]{ElixirItemInfo.LocName, description, ElixirCount.ToString()});

        // Clamps the selection when the allowed maximum has dropped after alliance data or
        // inventory changes.
        m_progressBar.Init(System.Math.Min(CurrentSelectCount, MaxSelectCount), MaxSelectCount);
        m_buttonRestore.isEnabled = CurrentSelectCount > 0;
    }

    /// <summary>
    /// Raises the select count change event.
    /// </summary>
    /// <param name="count">Count.</param>
    protected void OnSelectCountChanged(long count)
    {
        UpdateUI();
    }

    /// <summary>
    /// On the give to priestess button clicked.
    /// </summary>
    public void OnGiveToPrietessButtonClicked()
    {
        // Stops quietly when the player has no alliance or is not in its member list.
        if (PlayerData.inst.allianceData == null) return;
        DB.AllianceMemberData memberData = PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid);
        if (memberData == null) return;

        int joinTime = NetServerTime.inst.ServerTimestamp - (int)memberData.joinTime;
        // Cooldown hours are converted to seconds and compared with the seconds since joining.
        // Inside the cooldown, a toast shows the minutes left, rounded up by adding one: 400 s
        // left gives 6 + 1 = 7.
        int cd = (int)(CdInHours * 60 * 60);
        if (joinTime <= cd)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", ((cd - joinTime) / 60 + 1).ToString());
            string message = ScriptLocalization.GetWithPara("toast_wait_time_remaining", para, true);
            UIManager.inst.toast.Show(message, null);
            return;
        }

        // Send restore mana request
        if (CurrentSelectCount > 0)
        {
            // Unlike the power-up request, no magic id is sent.
            Hashtable param = new Hashtable();
            param.Add("uid", PlayerData.inst.uid);
            param.Add("item_id", ElixirItemInfo.internalId);
            param.Add("city_id", PlayerData.inst.cityId);
            param.Add("amount", CurrentSelectCount);
            MessageHub.inst.GetPortByAction("Item:useConsumableItem").SendRequest(
                param, OnGriveToPrietessCallback, true);
        }
    }

    /// <summary>
    /// Raises the give to priestess callback event.
    /// </summary>
    /// <param name="result">Is success?</param>
    /// <param name="data">Data.</param>
    protected void OnGriveToPrietessCallback(bool result, object data)
    {
        // On failure the popup stays open.
        if (result)
            OnCloseButtonClicked();
    }

    /// <summary>
    /// Raises the close button click event.
    /// </summary>
    public void OnCloseButtonClicked()
    {
        UIManager.inst.ClosePopup (ID);
    }
}
