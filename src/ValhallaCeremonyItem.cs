/*
 * Shows one running alliance ceremony as a list row and lets the player donate to it. SetData
 * stores the ceremony record and looks up its config by SacrificeID. It then fills the fixed
 * labels, the initiator's name and portrait, the reward icons, the help progress and the end time,
 * and finally rebinds the buttons. While enabled, the row listens to the alliance-sacrifice data
 * store and re-runs SetData when the record with the same SacrificeKey changes, so server updates
 * refresh it. Update counts down each frame against server time, and the sacrifice button sends a
 * donate request after local checks.
 */
using UnityEngine;
using I2.Loc;
using DB;
using UI;
using System.Collections;

public class ValhallaCeremonyItem : MonoBehaviour
{
    /// <summary>
    /// Localization keys for the fixed labels, looked up in UpdateStaticInfo and Update.
    /// </summary>
    struct StringKey
    {
        public const string Initiator = "alliance_hero_hall_organizer_name";
        public const string InitiatorAcquired = "alliance_hero_hallorganizer_gets_name";
        public const string AllianceAcquired = "alliance_hero_hallalliance_gets_name";
        public const string ToSacrifice = "alliance_hero_hall_ceremony_once_rewards_description";
        public const string SacBtnText = "alliance_hero_hall_ceremony_offer_button";
        public const string Time = "alliance_hero_hall_time_remaining_status";
        public const string Status = "alliance_hero_hall_ceremony_finishes_in_status";
    }

    [Header("Tip Button")]
    public UIButton Tip_0;

    public UIButton Tip_1;

    public UIButton Tip_2;

    public UIButton Tip_3;

    [Header("Label")]
    public UILabel InitiatorAcquired;
    public UILabel AllianceAcquired;

    public UILabel ToSacrifice;
    public UILabel Time;
    public UILabel Times;

    [Header("Player")]
    public UILabel PlayerName;
    public UITexture Portrait;
    [Space(5)]
    [Header("Button & Bar")]
    public UIButton SacrificeBtn;
    public UILabel SacBtnText;
    public UILabel SacBtnCost;
    public UITexture SacBtnIcon;
    public UISlider MarchingProgress;
    public UILabel ProgressText;

    [Header("Initiator item icon")]
    [Space(5)]
    public UITexture ItemIcon_0;
    public UITexture ItemFrame_0;
    public UILabel ItemCount_0;

    [Header("Alliance item icon")]
    public UITexture ItemIcon_1;
    public UITexture ItemFrame_1;
    public UILabel ItemCount_1;

    public UITexture ItemIcon_2;
    public UITexture ItemFrame_2;
    public UILabel ItemCount_2;

    [Header("Sacrifice item icon")]
    public UITexture ItemIcon_3;
    public UILabel ItemCount_3;

    public UILabel StatusLable;

    /// <summary>
    /// The current ceremony record and its config are both replaced on every SetData call and are
    /// read by every update method and button handler.
    /// </summary>
    private DB.AllianceSacrificeData sacrificeData;
    private ValhallaAllianceSacrificeInfo sacrificeConfig;
    /// <summary>
    /// Server timestamp at which the ceremony ends, computed by UpdateCDTime; it holds -1 before
    /// SetData and again after the countdown passes zero.
    /// </summary>
    private long CDTimeValue = -1;
    /// <summary>
    /// Set when Unity destroys the object, so the donate reply, which can arrive later, skips
    /// touching the labels.
    /// </summary>
    private bool onDestroy;

    /// <summary>
    /// Subscribing only while enabled keeps disabled rows from reacting to store changes; OnDisable
    /// removes the same handler.
    /// </summary>
    void OnEnable()
    {
        DB.DBManager.inst.DB_AllianceSacrifice.OnDataChanged += OnItemChange;
    }

    void OnDisable()
    {
        DB.DBManager.inst.DB_AllianceSacrifice.OnDataChanged -= OnItemChange;
    }

    void OnDestroy()
    {
        onDestroy = true;
    }

    /// <summary>
    /// Entry point for a row, which must run before Update shows a real countdown or the buttons
    /// respond. When no config exists for the SacrificeID it returns early and leaves the earlier
    /// contents in place.
    /// </summary>
    public void SetData(DB.AllianceSacrificeData sacrificeData)
    {
        onDestroy = false;
        this.sacrificeData = sacrificeData;
        this.sacrificeConfig = ConfigManager.inst.DB_AllianceSacrifice.Get(sacrificeData.SacrificeID);
        if (this.sacrificeData == null || this.sacrificeConfig == null)
            return;
        UpdateStaticInfo();
        UpdatePlayerInfo();
        UpdateRewardsInfo();
        UpdateSacrificeInfo();
        UpdateCDTime();
        AddButtonEvent();
    }

    /// <summary>
    /// Store events fire for every ceremony, so only a change with this row's SacrificeKey rebinds
    /// it, and the new record replaces the old one.
    /// </summary>
    private void OnItemChange(DB.AllianceSacrificeData data)
    {
        if (sacrificeData.SacrificeKey.Equals(data.SacrificeKey))
            SetData(data);
    }

    /// <summary>
    /// Fills the localized labels, the cost on the sacrifice button and the button's enabled state.
    /// It is also re-run after each donate reply, so the cost color follows the item count after
    /// spending.
    /// </summary>
    public void UpdateStaticInfo()
    {
        InitiatorAcquired.text = ScriptLocalization.Get(StringKey.InitiatorAcquired);
        AllianceAcquired.text = ScriptLocalization.Get(StringKey.AllianceAcquired);
        ToSacrifice.text = ScriptLocalization.Get(StringKey.ToSacrifice);
        SacBtnText.text = ScriptLocalization.Get(StringKey.SacBtnText);
        StatusLable.text = ScriptLocalization.Get(StringKey.Status);

        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(this.sacrificeConfig.sacrifice_item_id);
        if (info != null)
        {
            BuilderFactory.Instance.HandyBuild(SacBtnIcon, info.ImagePath, null);
            // The cost keeps the normal color tag unless the bag holds fewer items than one
            // donation needs; for example, 2 owned against a cost of 3 puts the warning tag before
            // the number.
            string color = "[F4B52DFF]";
            if (ItemBag.Instance.GetItemCount(this.sacrificeConfig.sacrifice_item_id) < this.sacrificeConfig.sacrifice_item_value)
                color = "[FF0000]";
            SacBtnCost.text = color + this.sacrificeConfig.sacrifice_item_value.ToString();
        }

        // The ceremony's initiator cannot donate to their own ceremony. Both the visual state and
        // the collider are switched, so the disabled button also ignores clicks.
        if (sacrificeData.UID == PlayerData.inst.uid)
        {
            SacrificeBtn.state = UIButtonColor.State.Disabled;
            SacrificeBtn.GetComponent<BoxCollider>().enabled = false;
        }
        else
        {
            SacrificeBtn.state = UIButtonColor.State.Normal;
            SacrificeBtn.GetComponent<BoxCollider>().enabled = true;
        }
    }

    /// <summary>
    /// Looks up the initiator in the user store; if that user is not cached, the name and portrait
    /// keep their previous values.
    /// </summary>
    public void UpdatePlayerInfo()
    {
        var info = DB.DBManager.inst.DB_User.Get(sacrificeData.UID);
        if (info != null)
        {
            PlayerName.text = info.userName;
            CustomIconLoader.Instance.requestCustomIcon(Portrait, info.PortraitIconPath, info.Icon);
        }
    }

    /// <summary>
    /// Slot 0 shows the first configured reward item, slots 1 and 2 show prestige and crystals in a
    /// quality-5 frame, and slot 3 shows valor coin per donation. When the config has no first
    /// reward, none of the slots are updated, including the fixed ones.
    /// </summary>
    public void UpdateRewardsInfo()
    {
        var reward = this.sacrificeConfig.rewards.GetRewardsFirst();
        if (reward == null)
            return;

        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(reward.internalID);
        if (info != null)
        {
            BuilderFactory.Instance.HandyBuild(ItemIcon_0, info.ImagePath, null);
            Utils.SetItemBackground(ItemFrame_0, reward.internalID);
            ItemCount_0.text = reward.value.ToString();
        }

        BuilderFactory.Instance.HandyBuild(ItemFrame_1, Utils.GetQualityImagePath(5), null);
        BuilderFactory.Instance.HandyBuild(ItemIcon_1, ValhallaPayload.Instance.SacrificePrestigeImagePath, null);
        ItemCount_1.text = this.sacrificeConfig.prestige.ToString();
        BuilderFactory.Instance.HandyBuild(ItemFrame_2, Utils.GetQualityImagePath(5), null);
        BuilderFactory.Instance.HandyBuild(ItemIcon_2, ValhallaPayload.Instance.SacrificeCrystalImagePath, null);
        ItemCount_2.text = this.sacrificeConfig.sacrifice_crystal_price.ToString();

        BuilderFactory.Instance.HandyBuild(ItemIcon_3, ValhallaPayload.Instance.ValorCoinImagePath, null);
        // The valor coin shown per donation is the sponsor's total cost split over max_time
        // donations; for example, 100 over 5 gives 20, the same amount the donate reply animates.
        ItemCount_3.text = (this.sacrificeConfig.sponsor_cost_value / this.sacrificeConfig.max_time) + string.Empty;
    }

    public void UpdateSacrificeInfo()
    {
        // The float cast keeps the fraction, so 3 helps out of 10 needed gives a bar value of 0.3
        // and the text 3/10.
        MarchingProgress.value = sacrificeData.HelpTimes / (float)sacrificeData.HelpTotalNeed;
        ProgressText.text = sacrificeData.HelpTimes + "/" + sacrificeData.HelpTotalNeed;

        // The initiator sees a self-limit message instead of a counter. Other players see
        // times/limit, which turns to the warning color once Times reaches individual_max_time.
        if (sacrificeData.UID == PlayerData.inst.uid)
            Times.text = "[ff0000]" + Utils.XLAT("toast_hero_hall_sacrifice_self_limit");
        else
        {
            string color = sacrificeData.Times < this.sacrificeConfig.individual_max_time ? string.Empty : "[ff0000]";
            Times.text = Utils.XLAT("alliance_hero_hall_ceremony_offer_limit_title") + color + sacrificeData.Times + "/" + this.sacrificeConfig.individual_max_time;
        }
    }

    void UpdateCDTime()
    {
        // The end time is the ceremony's creation time plus its configured duration; for example,
        // CTime 1000 with duration 3600 ends at 4600.
        CDTimeValue = sacrificeData.CTime + sacrificeConfig.duration;
    }

    /// <summary>
    /// Runs every frame. With an end of 4600 and a server time of 4000 it shows the 600 remaining
    /// seconds formatted; once past the end it shows 00:00 and stores -1.
    /// </summary>
    void Update()
    {
        int timestamp = NetServerTime.inst.ServerTimestamp;
        if (CDTimeValue - timestamp < 0)
        {
            CDTimeValue = -1;
            Time.text = "00:00";
            return;
        }
        string timeText = Utils.FormatTime(CDTimeValue - timestamp, true, false, true);
        Time.text = string.Format(ScriptLocalization.Get(StringKey.Time), timeText);
    }

    /// <summary>
    /// Runs local checks in order before any request: the new-member protection window, enough
    /// items in the bag, then the per-player donation limit. The first failing check shows a toast
    /// and stops.
    /// </summary>
    public void OnSacrificeBtnPressed()
    {
        long protectTime = ConfigManager.inst.DB_GameConfig.GetData("alliance_sacrifice_new_member_time_limit").ValueLong;
        AllianceData alliance = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
        AllianceMemberData member = alliance != null ? alliance.members.Get(PlayerData.inst.uid) : null;
        // Members whose time since joining is below the configured limit are blocked, and the
        // toast shows the limit divided by 3600, so 86400 becomes 24. A player not found in the
        // alliance skips this check.
        if (member != null && NetServerTime.inst.ServerTimestamp - member.joinTime < protectTime)
        {
            UIManager.inst.toast.Show(string.Format(Utils.XLAT("toast_hero_hall_sacrifice_limit"), protectTime / 60 / 60), null, 3);
            return;
        }

        if (ItemBag.Instance.GetItemCount(this.sacrificeConfig.sacrifice_item_id) < this.sacrificeConfig.sacrifice_item_value)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_alliance_hero_hall_ceremony_sacrifice_no_item"), null, 3);
            return;
        }
        if (sacrificeData.Times == this.sacrificeConfig.individual_max_time)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_alliance_hero_hall_ceremony_sacrifice_time_limit"), null, 3);
            return;
        }
        // The request carries the donor, the ceremony's initiator and the ceremony config id.
        Hashtable fromData = new Hashtable();
        fromData["uid"] = PlayerData.inst.uid;
        fromData["opp_uid"] = sacrificeData.UID;
        fromData["sacrifice_id"] = sacrificeData.SacrificeID;

        // On success the reply plays the valor-coin collect effect for the per-donation amount,
        // computed as in UpdateRewardsInfo. On any reply the cost and button state are refreshed,
        // unless the row was destroyed in the meantime.
        MessageHub.inst.GetPortByAction("AllianceHallvalor:sacrificeDonate").SendRequest(fromData, (bool ret, object sourceData) =>
        {
            if (ret)
            {
                ValhallaPayload.Instance.ShowCollectEffect(ValhallaPayload.Instance.ValorCoinImagePath, this.sacrificeConfig.sponsor_cost_value / this.sacrificeConfig.max_time);
            }

            if (!onDestroy)
                UpdateStaticInfo();
        }, true);
    }

    /// <summary>
    /// Clearing each onClick first keeps repeated SetData calls from stacking duplicate handlers.
    /// </summary>
    private void AddButtonEvent()
    {
        Tip_0.onClick.Clear();
        EventDelegate.Add(Tip_0.onClick, OnTip0Pressed);
        Tip_1.onClick.Clear();
        EventDelegate.Add(Tip_1.onClick, OnTip1Pressed);
        Tip_2.onClick.Clear();
        EventDelegate.Add(Tip_2.onClick, OnTip2Pressed);
        Tip_3.onClick.Clear();
        EventDelegate.Add(Tip_3.onClick, OnTip3Pressed);
        SacrificeBtn.onClick.Clear();
        EventDelegate.Add(SacrificeBtn.onClick, OnSacrificeBtnPressed);
    }

    /// <summary>
    /// Tips 1 to 3 show custom tooltips for prestige, crystals and valor coin, built from the names
    /// and images in ValhallaPayload and anchored to the pressed button.
    /// </summary>
    private void OnTip3Pressed()
    {
        Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty,
            ValhallaPayload.Instance.ValorCoinName,
            Utils.XLAT("item_alliance_hero_coin_description"),
            ValhallaPayload.Instance.ValorCoinImagePath,
            "Texture/Equipment/frame_equipment_5"),
            Tip_3.transform);
    }

    private void OnTip2Pressed()
    {
        Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty,
            ValhallaPayload.Instance.SacrificeCrystalName,
            Utils.XLAT("item_alliance_hero_hall_crystals_description"),
            ValhallaPayload.Instance.SacrificeCrystalImagePath,
            "Texture/Equipment/frame_equipment_5"),
            Tip_2.transform);
    }

    private void OnTip1Pressed()
    {
        Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty,
            ValhallaPayload.Instance.SacrificePrestigeName,
            Utils.XLAT("item_alliance_hero_honor_description"),
            ValhallaPayload.Instance.SacrificePrestigeImagePath,
            "Texture/Equipment/frame_equipment_5"),
            Tip_1.transform);
    }

    /// <summary>
    /// Tip 0 shows the standard item tip for the first reward, and does nothing when the config has
    /// none.
    /// </summary>
    private void OnTip0Pressed()
    {
        var reward = this.sacrificeConfig.rewards.GetRewardsFirst();
        if (reward == null)
            return;
        Utils.ShowItemTip(reward.internalID, Tip_0.transform, 0, 0, 0);
    }
}
