/*
 * Dialog where the player picks one ceremony type and starts it. On open it registers button
 * handlers and a user-store listener, then loads every ceremony config sorted by internalId. It
 * builds one selectable reward cell per config in a grid and selects the first config when nothing
 * is selected. Each selection asks the server for that ceremony's cooldown end and refreshes the
 * title, cost explanation and reward counts, and Update then counts the cooldown down. Starting a
 * ceremony checks selection, cooldown and valor coin locally, sends the start request and leaves
 * the dialog when the reply arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using DB;
using UI;
using System.Linq;

public class ValhallaCeremonyReadyDlg : UI.Dialog
{
    /// <summary>
    /// Localization keys for the dialog; TipsHead and Explain_Need hold the same key.
    /// </summary>
    struct StringKey
    {
        public const string Tile = "alliance_hero_hall_organize_ceremony_title";
        public const string RewardTile = "alliance_hero_hall_ceremony_finish_rewards_description";
        public const string RewardTileAlliance = "alliance_hero_hall_ceremony_finish_alliance_rewards_description";
        public const string NeedPay = "alliance_hero_hall_ceremony_must_spend_name";
        public const string GetMore = "alliance_hero_hall_ceremony_get_more_button";
        public const string NeedPayExplain = "alliance_hero_hall_ceremony_finish_helper_rewards_description";
        public const string Explain_Need = "alliance_hero_hall_ceremony_finish_must_spend_description";
        public const string CdTime = "alliance_hero_hall_cooldown_status";
        public const string Ceremony = "alliance_hero_hall_begin_ceremony_button";
        public const string TipsHead = "alliance_hero_hall_ceremony_finish_must_spend_description";
        public const string Tips = "alliance_hero_hall_ceremony_finish_must_spend_description_plus";
        public const string Status = "alliance_hero_hall_ceremony_finishes_in_status";
    }

    [Header("Static label")]
    public UILabel Tile;

    public UILabel RewardTile;
    public UILabel RewardTileAlliance;
    public UILabel NeedPayExplain;
    public UILabel NeedPay;//must spend

    [Header("Item GameObejct")]
    public GoodsSimpleItem ItemTemplate;

    public Transform GridRoot;

    public GoodsSimpleItem AllianceItem_2;

    public UITexture item_icon_0;
    public UILabel item_name_0;
    public UILabel item_count_0;
    public UIButton item_info_button_0;

    public UITexture item_icon_1;
    public UILabel item_name_1;
    public UILabel item_count_1;
    public UIButton item_info_button_1;

    public UITexture item_icon_2;
    public UILabel item_name_2;
    public UILabel item_count_2;
    public UIButton item_info_button_2;

    [Header("Tips")]
    public UILabel Explain_NeedHead;
    public UITexture Explain_Texture;
    public UILabel Explain_NeedTail;
    public UILabel Explain_Count;

    [Header("Button")]
    public UIButton GetMoreBtn;
    public UIButton CeremonyBtn;
    public UILabel CeremonyLabel;
    public UIButton CloseBtn;
    public UIButton GoBackBtn;

    [Header("CD")]
    public UILabel CDTime;
    public UILabel StatusLable;
    public UIButton ItemTips;

    /// <summary>
    /// Cells instantiated from ItemTemplate under GridRoot, which are destroyed and rebuilt on
    /// every UpdateWarpContent.
    /// </summary>
    private List<GoodsSimpleItem> rewardList;
    /// <summary>
    /// Neither SelectIndex nor SelectSacrifice is reset by OnOpen. If the same instance opens
    /// again, the old selection is kept and the rebuilt grid highlights the cell at SelectIndex.
    /// </summary>
    private int SelectIndex = 0;
    private ValhallaAllianceSacrificeInfo SelectSacrifice;
    /// <summary>
    /// Server timestamp at which the selected ceremony's cooldown ends; -1 means no countdown is
    /// running and makes Update idle.
    /// </summary>
    private long CDTimeValue = -1;
    private readonly int maxCacheItemCount = 14;
    private List<ValhallaAllianceSacrificeInfo> sacrificeInfoList;

    /// <summary>
    /// Registers the handlers, then builds the grid. Building may select the first config, which
    /// starts the cooldown request and fills the labels.
    /// </summary>
    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        AddOrRemoveFunctionEvent(true);
        UpdateWarpContent();
    }

    /// <summary>
    /// Removes what OnOpen added, so reopening the dialog does not attach the handlers twice.
    /// </summary>
    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        AddOrRemoveFunctionEvent(false);
    }

    /// <summary>
    /// Asks the server for the selected ceremony's cooldown end. On success the returned value
    /// becomes CDTimeValue and Update takes over; a value already in the past, such as 0, shows as
    /// ready on the next frame and is reset to -1. On failure the ready text is written at once,
    /// with the config's cd_time appended in parentheses.
    /// </summary>
    void UpdateCDTime()
    {
        if (SelectSacrifice == null)
            return;
        Hashtable param = new Hashtable();
        param["uid"] = PlayerData.inst.uid;
        param["sacrifice_id"] = SelectSacrifice.internalId;
        MessageHub.inst.GetPortByAction("AllianceHallvalor:getSacrificeCdTime").SendLoader(param, (bool ret, object sourceData) =>
        {
            if (ret)
            {
                var data = sourceData as Hashtable;
                long time = 0;
                DatabaseTools.UpdateData(data, "ret", ref time);
                CDTimeValue = time;
            }
            else
            {
                if (CDTimeValue >= -1)
                    CDTime.text = "[FFD700]" + ScriptLocalization.GetWithMultyContents(StringKey.CdTime, true, "00:00") + string.Format("(+{0})", Utils.FormatCeremonyCDTime(SelectSacrifice.cd_time));
            }
        }, true, true);
    }

    /// <summary>
    /// Runs each frame while a countdown is active. With an end of 5000 and a server time of 4700
    /// it shows the remaining 300 seconds formatted; after the end it shows the ready text plus the
    /// cd_time the ceremony would add, then stops by storing -1.
    /// </summary>
    void Update()
    {
        if (CDTimeValue == -1 || CDTime == null)
            return;
        int timestamp = NetServerTime.inst.ServerTimestamp;
        if (CDTimeValue - timestamp < 0)
        {
            if (CDTimeValue != -1)
            {
                CDTime.text = "[FFD700]" + ScriptLocalization.GetWithMultyContents(StringKey.CdTime, true, "00:00") + string.Format("(+{0})", Utils.FormatCeremonyCDTime(SelectSacrifice.cd_time));
                CDTimeValue = -1;
            }
            return;
        }
        CDTime.text = "[FF0000]" + ScriptLocalization.GetWithMultyContents(StringKey.CdTime, true, Utils.FormatTime(CDTimeValue - timestamp, false, false, true));
    }

    /// <summary>
    /// Fills the fixed labels, then, when a ceremony is selected, the cost explanation built from
    /// its duration and sacrifice item.
    /// </summary>
    private void UpdateStaticInfo()
    {
        Tile.text = ScriptLocalization.Get(StringKey.Tile);
        RewardTileAlliance.text = ScriptLocalization.Get(StringKey.RewardTileAlliance);
        NeedPay.text = ScriptLocalization.Get(StringKey.NeedPay);
        NeedPayExplain.text = ScriptLocalization.Get(StringKey.NeedPayExplain);
        CeremonyLabel.text = ScriptLocalization.Get(StringKey.Ceremony);
        // The title gets 1 and the number of ceremony configs, for example 1 and 3 when three
        // configs exist.
        RewardTile.text = string.Format(Utils.XLAT(StringKey.RewardTile), 1, sacrificeInfoList.Count);

        if (SelectSacrifice == null)
            return;
        var cdText = Utils.FormatCeremonyCDTime(SelectSacrifice.duration);
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(this.SelectSacrifice.sacrifice_item_id);
        Explain_NeedHead.text = ScriptLocalization.GetWithMultyContents(StringKey.Explain_Need, true, cdText, info.LocName);
        BuilderFactory.Instance.HandyBuild(Explain_Texture, info.ImagePath, null);
        // The total number of items needed is the per-donation value times max_time; for example,
        // 5 times 4 shows x20.
        Explain_Count.text = "[FFFF00]x" + SelectSacrifice.sacrifice_item_value * SelectSacrifice.max_time + "  [-]";
        Explain_NeedTail.text = ScriptLocalization.Get(StringKey.Tips);

        StatusLable.text = ScriptLocalization.Get(StringKey.Status);
    }

    /// <summary>
    /// Rebuilds the cell grid from config. Old cells are hidden and destroyed before the list is
    /// cleared, so repeated calls leave no stale cells. Each cell gets the first reward of its
    /// config and calls OnRewardsPressed with that config and its index when tapped.
    /// </summary>
    private void UpdateWarpContent()
    {
        sacrificeInfoList = ConfigManager.inst.DB_AllianceSacrifice.GetAll();
        sacrificeInfoList = sacrificeInfoList.OrderBy(item => item.internalId).ToList();
        if (rewardList == null)
            rewardList = new List<GoodsSimpleItem>();
        for (int j = 0; j < rewardList.Count; j++)
        {
            if (rewardList[j] != null)
            {
                rewardList[j].gameObject.SetActive(false);
                GameObject.Destroy(rewardList[j].gameObject);
            }
        }
        rewardList.Clear();
        for (int i = 0; i < sacrificeInfoList.Count; i++)
        {
            var item = CreateItem(i);
            var info = sacrificeInfoList[i];
            var reward = info.rewards.GetRewardsFirst();
            // A config without a first reward ends the rebuild here, before the grid is
            // repositioned or a default is selected.
            if (reward == null)
                return;
            item.gameObject.name = "item_index:" + i;
            item.SetData(reward.internalID, reward.value.ToString(), OnRewardsPressed, info, i, i == SelectIndex);

        }
        // The grid is repositioned only after all cells are parented, so it lays them out in one
        // pass.
        var grid = GridRoot.GetComponent<UITable>();
        grid.repositionNow = true;
        grid.Reposition();
        // When nothing is selected yet, the first config in internalId order is selected and fully
        // displayed through the same path as a tap.
        if (SelectSacrifice == null)
        {
            SelectIndex = 0;
            SelectSacrifice = sacrificeInfoList[SelectIndex];
            OnRewardsPressed(SelectSacrifice, SelectIndex);
        }
    }

    /// <summary>
    /// Instantiates a template copy and records it in rewardList so later rebuilds can destroy it.
    /// Its local position and scale are reset after parenting so the grid controls the layout.
    /// </summary>
    private GoodsSimpleItem CreateItem(int index)
    {
        var item = GameObject.Instantiate(ItemTemplate);
        rewardList.Add(item);
        item.gameObject.SetActive(true);
        item.transform.SetParent(GridRoot);
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        return item;
    }

    /// <summary>
    /// Selection handler for the cells and for the default choice. It stores the config and index,
    /// then requests the cooldown and refreshes the explanation and reward counts.
    /// </summary>
    private void OnRewardsPressed(object data, int index)
    {
        SelectSacrifice = data as ValhallaAllianceSacrificeInfo;
        SelectIndex = index;
        UpdateCDTime();
        UpdateStaticInfo();
        UpdateSacrificeInfo();
    }

    /// <summary>
    /// Shows the prestige and crystal amounts from the selected config, and the player's valor coin
    /// against the sponsor cost.
    /// </summary>
    private void UpdateSacrificeInfo()
    {
        BuilderFactory.Instance.HandyBuild(item_icon_0, ValhallaPayload.Instance.SacrificePrestigeImagePath, null);
        item_name_0.text = ValhallaPayload.Instance.SacrificePrestigeName;
        item_count_0.text = SelectSacrifice.prestige.ToString();
        BuilderFactory.Instance.HandyBuild(item_icon_1, ValhallaPayload.Instance.SacrificeCrystalImagePath, null);
        item_name_1.text = ValhallaPayload.Instance.SacrificeCrystalName;
        item_count_1.text = this.SelectSacrifice.sacrifice_crystal_price.ToString();
        BuilderFactory.Instance.HandyBuild(item_icon_2, ValhallaPayload.Instance.ValorCoinImagePath, null);
        item_name_2.text = ValhallaPayload.Instance.ValorCoinName;
        UpdateCurrency(PlayerData.inst.uid);
    }

    /// <summary>
    /// Runs local checks in order: a selection exists, no cooldown is pending, and the player's
    /// valor coin covers sponsor_cost_value. Each failure shows a toast and sends nothing.
    /// </summary>
    private void OnCeremonyBtnPress()
    {
        if (SelectSacrifice == null)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_ceremony_rewards_not_picked"));
            return;
        }
        // A positive CDTimeValue means a countdown end is stored; Update resets it to -1 once that
        // end passes, which lets this check through.
        if (CDTimeValue > 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_ceremony_still_in_cooldown"));
            return;
        }
        long uservalor = PlayerData.inst.userData.ValorCoin;
        int needValue = this.SelectSacrifice.sponsor_cost_value;
        if (needValue > uservalor)
        {
            string tip = ScriptLocalization.GetWithMultyContents("toast_alliance_hero_hall_ceremony_requirements_not_met", true, ValhallaPayload.Instance.ValorCoinName);
            UIManager.inst.toast.Show(tip);
            return;
        }

        Hashtable fromData = new Hashtable();
        fromData["uid"] = PlayerData.inst.uid;
        fromData["sacrifice_id"] = this.SelectSacrifice.internalId;

        // The dialog goes back on any reply, and only a successful start posts an alliance chat
        // message with the player's name.
        MessageHub.inst.GetPortByAction("AllianceHallvalor:startSacrifice").SendRequest(fromData, (bool ret, object sourceData) =>
        {
            OnBackKeyPress();
            if (ret)
            {
                ChatMessageManager.SendAllianceMessage(ChatMessageManager.AllianceMessageType.startsacrifice, PlayerData.inst.userData.userName);
            }
        }, true);
    }

    private void OnGetMoreBtnPressed()
    {
        UIManager.inst.OpenDlg("Valhalla/ValhallaStoreSmelterDlg");
    }

    /// <summary>
    /// Info buttons 0 to 2 show custom tooltips for prestige, crystals and valor coin, each
    /// anchored to its matching icon.
    /// </summary>
    private void OnItemInfoButton_0()
    {
        Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty,
            ValhallaPayload.Instance.SacrificePrestigeName,
            Utils.XLAT("item_alliance_hero_honor_description"),
            ValhallaPayload.Instance.SacrificePrestigeImagePath,
            "Texture/Equipment/frame_equipment_5"),
            item_icon_0.transform);
    }

    private void OnItemInfoButton_1()
    {
        Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty,
            ValhallaPayload.Instance.SacrificeCrystalName,
            Utils.XLAT("item_alliance_hero_hall_crystals_description"),
            ValhallaPayload.Instance.SacrificeCrystalImagePath,
            "Texture/Equipment/frame_equipment_5"),
            item_icon_1.transform);
    }

    private void OnItemInfoButton_2()
    {
        Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty,
            ValhallaPayload.Instance.ValorCoinName,
            Utils.XLAT("item_alliance_hero_coin_description"),
            ValhallaPayload.Instance.ValorCoinImagePath,
            "Texture/Equipment/frame_equipment_5"),
            item_icon_2.transform);
    }

    /// <summary>
    /// Listens to user-store changes but reacts only to the local player's record. It shows
    /// held/needed valor coin, such as 30/50, prefixed with the warning color tag when the held
    /// amount is below the cost.
    /// </summary>
    private void UpdateCurrency(long userId)
    {
        if (PlayerData.inst.uid != userId)
            return;
        string color = PlayerData.inst.userData.ValorCoin < SelectSacrifice.sponsor_cost_value ? "[FF0000]" : string.Empty;
        item_count_2.text = color + PlayerData.inst.userData.ValorCoin + "/" + SelectSacrifice.sponsor_cost_value.ToString();
    }

    /// <summary>
    /// Shows the standard item tip for the selected ceremony's sacrifice item, anchored at the
    /// explanation icon.
    /// </summary>
    private void OnItemTipsPressed()
    {
        Utils.ShowItemTip(SelectSacrifice.sacrifice_item_id, Explain_Texture.transform, 0, 0, 0);
    }

    /// <summary>
    /// Passing true attaches every button handler and the user-store listener, and passing false
    /// detaches exactly the same set, so the two calls must stay paired.
    /// </summary>
    private void AddOrRemoveFunctionEvent(bool add)
    {
        if (add)
        {
            EventDelegate.Add(this.ItemTips.onClick, OnItemTipsPressed);
            EventDelegate.Add(this.CloseBtn.onClick, OnCloseBtnPreesed);
            EventDelegate.Add(this.CeremonyBtn.onClick, OnCeremonyBtnPress);
            EventDelegate.Add(this.GetMoreBtn.onClick, this.OnGetMoreBtnPressed);
            EventDelegate.Add(this.GoBackBtn.onClick, this.OnBackKeyPress);
            EventDelegate.Add(this.item_info_button_0.onClick, OnItemInfoButton_0);
            EventDelegate.Add(this.item_info_button_1.onClick, OnItemInfoButton_1);
            EventDelegate.Add(this.item_info_button_2.onClick, OnItemInfoButton_2);
            DB.DBManager.inst.DB_User.onDataChanged += UpdateCurrency;
        }
        else
        {
            DB.DBManager.inst.DB_User.onDataChanged -= UpdateCurrency;
            EventDelegate.Remove(this.CloseBtn.onClick, OnCloseBtnPreesed);
            EventDelegate.Remove(this.CeremonyBtn.onClick, OnCeremonyBtnPress);
            EventDelegate.Remove(this.GetMoreBtn.onClick, this.OnGetMoreBtnPressed);
            EventDelegate.Remove(this.GoBackBtn.onClick, this.OnBackKeyPress);
            EventDelegate.Remove(this.item_info_button_0.onClick, OnItemInfoButton_0);
            EventDelegate.Remove(this.item_info_button_1.onClick, OnItemInfoButton_1);
            EventDelegate.Remove(this.item_info_button_2.onClick, OnItemInfoButton_2);
            EventDelegate.Remove(this.ItemTips.onClick, OnItemTipsPressed);
        }
    }

    /// <summary>
    /// The close button closes the current dialog through UIManager, while the back button uses
    /// OnBackKeyPress.
    /// </summary>
    private void OnCloseBtnPreesed()
    {
        UIManager.inst.CloseDlg();
    }
}
