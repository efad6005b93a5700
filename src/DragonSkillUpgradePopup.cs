/*
 * Popup that shows one dragon skill group's current and next level, what the next level costs, and
 * the upgrade and reset buttons. OnShow stores the Parameter and calls Init, which runs UpdatUI
 * and then wires the two buttons. UpdatUI is the single refresh path and runs again after an item
 * use or a successful upgrade. It first calls InitData to reload the config rows and fill the
 * shared confirm flags, and the drawing methods after it only read those flags, so InitData must
 * come first. Reset goes through a purchase popup and closes this one on success, and OnClose
 * removes the listeners and releases every texture built here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class DragonSkillUpgradePopup : Popup
{
    /// <summary>
    /// Shop entry whose item is offered in the reset popup; OnResetBtnClicked resolves it to an
    /// item config through the shop data.
    /// </summary>
    private const string RESET_SINGLE_SHOP_ID = "shopitem_dragon_skill_reset_single";
    /// <summary>
    /// Effect prefab path, loaded on the first AddScreenVfx call and reused after that.
    /// </summary>
    private const string RESET_VFX_PATH = "Prefab/VFX/fx_dragon_xidian_02";

    /// <summary>
    /// Passed to OnShow; dragonSkillGroupID selects which skill group the popup shows.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public long dragonSkillGroupID;
    }

    public UILabel desLabel;
    public UILabel titleLabe;
    public UITexture iconTexture;
    public UILabel levelLabel;
    /// <summary>
    /// Requirement slots filled in order by DrawRequire: slot 0 is the dragon level, slots 1 to 3
    /// are the three config items, then light points, then dark points. DrawRequire stops when the
    /// array runs out.
    /// </summary>
    public DragonSkillRequire[] items;
    public UIButton resetSkillBtn;
    public UIButton upgradeBtn;
    public GameObject newskillUnlockGo;
    public UILabel upgradeLabel;
    public UILabel levelFullLabel;
    public GameObject fullGameobject;
    public GameObject contentGo;

    public UILabel extralLevel;

    public GameObject unlockGameobject;
    public UILabel unlockMessage;

    public ParticleSystem vfx;

    public IVfx currentScreenVfx;
    public UITable contentTable;

    //only visible when the skill group has a star level.
    public GameObject m_rootStarLevel;
    public  UILabel m_labelStarLevel;

    //property change panel.
    public DragonSkillPropertyChangeItem propertyChangeItemTemplate;
    public UITable propertyChangeTable;
    public UIScrollView propertyChangeScrollView;

    public UILabel maxLevel;
    public UILabel currentLevel, nextLevel;

    public GameObject rootLevelMax;
    public GameObject rootLevelNotMax;

    /// <summary>
    /// Rows cloned from propertyChangeItemTemplate; every UpdateProperyChangeItems call destroys
    /// them and rebuilds them.
    /// </summary>
    private List<DragonSkillPropertyChangeItem> _allPropertyChangeItem = new List<DragonSkillPropertyChangeItem>();

    private Parameter parameter;
    private long dragonSkillGroupID;

    /// <summary>
    /// Config row for the level above topLevelOfGroup; null when the group is already at its top
    /// level.
    /// </summary>
    ConfigDragonSkillMainInfo nextMainInfo;
    /// <summary>
    /// Row for topLevelOfGroup, clamped to at least level 1 so that a top level of 0 still resolves
    /// to a row.
    /// </summary>
    ConfigDragonSkillMainInfo currentMainInfo;

    public DragonSkillReward currentPower;
    public DragonSkillReward nextPower;

    ConfigDragonSkillGroupInfo skillGroupInfo = null;

    DragonController controller;
    DragonData myDragon;

    /// <summary>
    /// Each flag is true when the player meets one requirement of nextMainInfo; InitData sets them
    /// and ConfigBtns combines them. They are not recomputed when nextMainInfo is null, but
    /// ConfigBtns then disables upgrade through isTopLevelofGroup.
    /// </summary>
    bool levelConfirm;
    bool darkPointConfirm;
    bool lightPoitnConfirm;
    /// <summary>
    /// One flag per config item slot, in the same order as item_id1..3; a slot with count 0 counts
    /// as met.
    /// </summary>
    bool[] itemsConfirm = new bool[3];

    bool isTopLevelofGroup;
    int itemsAvailable = 0;
    /// <summary>
    /// Highest level in the group as reported by the controller; it can be 0, hence the clamp in
    /// InitData. Reset is enabled only when it exceeds 1.
    /// </summary>
    int topLevelOfGroup = 0;

    public void OnCloseButtonClick()
    {
        CloseSelf();
    }

    /// <summary>
    /// Opens the use-item popup for the light-point shop item; its callback reruns UpdatUI, so the
    /// counts and flags reflect the new total.
    /// </summary>
    public void OnGetMoreLightPointClick()
    {
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData("shopitem_dragon_light_small");
        var param = new ItemUseOrBuyPopup.Parameter();
        param.shop_id = info.internalId;
        param.type = ItemUseOrBuyPopup.Parameter.Type.UseItem;
        param.onUseOrBuyCallBack = useItemCallBack;
        UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
    }

    /// <summary>
    /// Same flow as the light-point button, using the dark-point shop item.
    /// </summary>
    public void OnGetMoreDarkPointClick()
    {
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData("shopitem_dragon_dark_small");
        ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
        param.shop_id = info.internalId;
        param.type = ItemUseOrBuyPopup.Parameter.Type.UseItem;
        param.onUseOrBuyCallBack = useItemCallBack;
        UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
    }
    /// <summary>
    /// Opens the in-app store and closes this popup instead of refreshing it.
    /// </summary>
    public void OnGetMoreItemsClick()
    {
        OperationTrace.TraceClickGetMoreButton(this.name);
        Utils.ShowIAPStore(null);
        CloseSelf();
    }

    void CloseSelf()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    /// <summary>
    /// Ignores both success and data and always reruns UpdatUI.
    /// </summary>
    void useItemCallBack(bool success, object data)
    {
        UpdatUI();
    }

    /// <summary>
    /// Draws once, then adds the upgrade and reset handlers; Dispose undoes the wiring.
    /// </summary>
    void Init()
    {
        UpdatUI();

        AddEventListener();
    }

    /// <summary>
    /// Clears the button handlers and releases every texture built through HandyBuild: the group
    /// icon, each requirement slot icon and both power icons.
    /// </summary>
    void Dispose()
    {
        RemoveEventListener();

        BuilderFactory.Instance.Release(iconTexture);

        for (int i = 0, count = items.Length; i < count; i++)
        {
            BuilderFactory.Instance.Release(items[i].iconTexture);
        }

        BuilderFactory.Instance.Release(currentPower.iconTextrue);
        BuilderFactory.Instance.Release(nextPower.iconTextrue);
    }

    /// <summary>
    /// Reloads the group's config rows for the current and next level and recomputes the
    /// requirement flags from the player's dragon and item bag.
    /// </summary>
    void InitData()
    {
        this.myDragon = PlayerData.inst.dragonData;
        this.controller = PlayerData.inst.dragonController;
        this.dragonSkillGroupID = this.parameter.dragonSkillGroupID;

        this.skillGroupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(dragonSkillGroupID);

        topLevelOfGroup = controller.GetTopLevelofGroup(dragonSkillGroupID, false);

        // Example: with a top level of 0, current uses level Max(1, 0) = 1 and next uses 0 + 1 =
        // 1, so both rows have the same level. The later level comparisons in the property panel
        // and in DrawReward handle that case.
        this.currentMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfoOfGrounpByLevel(dragonSkillGroupID, Mathf.Max(1, topLevelOfGroup), false);
        this.nextMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfoOfGrounpByLevel(dragonSkillGroupID, topLevelOfGroup + 1, false);
        // A missing next row marks the top level; UpdatUI then skips DrawRequire and ConfigBtns
        // disables upgrade.
        isTopLevelofGroup = nextMainInfo == null;



        if (nextMainInfo != null)
        {
            // Costs pass through the benefit calculator, so the compared amount can differ from
            // the raw config value; DrawRequire repeats the same calculation for display.
            int calc_light = ConfigManager.inst.DB_BenefitCalc.GetFinalData(nextMainInfo.light, "calc_dragon_light_cost");
            int calc_dark = ConfigManager.inst.DB_BenefitCalc.GetFinalData(nextMainInfo.dark, "calc_dragon_dark_cost");

            this.levelConfirm = nextMainInfo.req_dragon_level <= myDragon.Level;
            this.lightPoitnConfirm = calc_light <= myDragon.LightPoint;
            this.darkPointConfirm = calc_dark <= myDragon.DarkPoint;

            long[] itemsIds = new long[] { nextMainInfo.item_id1, nextMainInfo.item_id2, nextMainInfo.item_id3 };
            int[] itemsCount = new int[] { nextMainInfo.item_count1, nextMainInfo.item_count2, nextMainInfo.item_count3 };
            for (int i = 0, len = itemsIds.Length; i < len; i++)
            {
                // A count of 0 means the slot is unused and counts as met. For example, counts {5,
                // 0, 0} with 7 of the first item owned give flags {true, true, true}.
                if (itemsCount[i] > 0)
                {
                    var itemHasCount = ItemBag.Instance.GetItemCount(itemsIds[i]);
                    this.itemsConfirm[i] = itemsCount[i] <= itemHasCount;
                }
                else
                {
                    itemsConfirm[i] = true;
                }
            }
        }

        levelLabel.text = this.currentMainInfo.level.ToString();
    }

    /// <summary>
    /// True only when the group has no skill data yet and its config learn_method is above 0;
    /// ConfigBtns uses it to show the unlock marker and to switch the button text.
    /// </summary>
    bool NeedUnlockSkill
    {
        get
        {
            List<long> datas = DB.DBManager.inst.DB_DragonSkill.GetSkillDataByGroupId(dragonSkillGroupID);
            if (datas == null || datas.Count == 0)
            {
                if (this.skillGroupInfo.learn_method > 0)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Full refresh. The order matters: InitData sets the rows and flags that every later step
    /// reads, and contentTable.Reposition runs after the content has been shown or hidden.
    /// </summary>
    void UpdatUI()
    {
        InitData();

        UpdateProperyChangeItems();

        DrawLabel();

        // DrawRequire reads nextMainInfo without a null check, so it runs only below the top
        // level.
        if (!isTopLevelofGroup)
        {//not top level
            DrawRequire();
        }
        DrawReward();

        ConfigBtns();

        contentTable.Reposition();

        UpdateStarLevel();
    }

    #region Property Change Items

    /// <summary>
    /// 根据数据，重新创建，Item.
    /// </summary>
    void UpdateProperyChangeItems()
    {
        // The next-level column appears only when a next row with a different level exists. At the
        // top level, or when both rows resolve to level 1, only the max-level header shows.
        bool shouldShowNext = nextMainInfo != null && (nextMainInfo.level != currentMainInfo.level);
        if (shouldShowNext)
        {
            currentLevel.text = currentMainInfo != null ? string.Format("{0}{1}", Utils.XLAT("id_lv"), currentMainInfo.level) : string.Empty;
            nextLevel.text = nextMainInfo != null ? string.Format("{0}{1}", Utils.XLAT("id_lv"), nextMainInfo.level) : string.Empty;
        }
        else
        {
            maxLevel.text = currentMainInfo != null ? string.Format("{0}{1}", Utils.XLAT("id_lv"), currentMainInfo.level) : string.Empty;
        }
        rootLevelMax.SetActive(!shouldShowNext);
        rootLevelNotMax.SetActive(shouldShowNext);

        //remove old.
        foreach (DragonSkillPropertyChangeItem item in _allPropertyChangeItem)
        {
            if (item)
            {
                // Unity's Destroy is deferred to the end of the frame, so detaching first keeps
                // the dying row out of the table before Reposition lays it out.
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
        }

        _allPropertyChangeItem.Clear();

        // Two parallel lists with one entry per display row: a current benefit and its matching
        // next benefit, with null on either side when there is no match.
        List<Benefits.BenefitValuePair> currentPairs = new List<Benefits.BenefitValuePair>();
        List<Benefits.BenefitValuePair> nextPairs = new List<Benefits.BenefitValuePair>();

        if (currentMainInfo != null)
        {
            // Every current benefit gets a row with a null next placeholder, which the loop below
            // fills when the next level has the same property.
            var currentBenefits = currentMainInfo.benefit.GetBenefitsPairs(false);
            foreach (var item in currentBenefits)
            {
                currentPairs.Add(item);
                nextPairs.Add(null);
            }
        }

        if (nextMainInfo != null)
        {
            var nextBenefitList = nextMainInfo.benefit.GetBenefitsPairs(false);
            foreach (Benefits.BenefitValuePair nextBenefitValue in nextBenefitList)
            {
                //Index search.
                bool found = false;
                for (int i = 0; i < currentPairs.Count; ++i)
                {
                    // Matching is by property InternalID. For example, current {A, B} and next
                    // {B', C} give the rows (A, null), (B, B') and (null, C).
                    if (currentPairs[i] != null && currentPairs[i].propertyDefinition.InternalID == nextBenefitValue.propertyDefinition.InternalID)
                    {
                        found = true;
                        nextPairs[i] = nextBenefitValue;
                        break;
                    }
                }

                if (!found)
                {
                    currentPairs.Add(null);
                    nextPairs.Add(nextBenefitValue);
                }
            }
        }

        // Clones one row per pair; shouldShowNext tells the row whether to show the next column.
        for (int i = 0; i < currentPairs.Count; ++i)
        {
            GameObject go = Utils.DuplicateGOB(propertyChangeItemTemplate.gameObject);
            NGUITools.SetActive(go, true);
            DragonSkillPropertyChangeItem item = go.GetComponent<DragonSkillPropertyChangeItem>();
            item.SetData(currentPairs[i], nextPairs[i], shouldShowNext);
            _allPropertyChangeItem.Add(item);
        }

        // Lays the rebuilt rows out and scrolls back to the start.
        propertyChangeTable.Reposition();
        propertyChangeScrollView.ResetPosition();
    }

    #endregion

    /// <summary>
    /// Hidden by default; shown with the number only when the player's dragon data exists and the
    /// group's star level is above 0.
    /// </summary>
    void UpdateStarLevel()
    {
        m_rootStarLevel.SetActive(false);

        if (PlayerData.inst.dragonData != null)
        {
            int starLevel = PlayerData.inst.dragonData.GetSkillGroupStarLevel(skillGroupInfo.internalId);
            if (starLevel > 0)
            {
                m_rootStarLevel.SetActive(true);
                m_labelStarLevel.text = starLevel.ToString();
            }
        }
    }

    /// <summary>
    /// Fills the title, description and icon from the group config and switches between the
    /// max-level panel and the requirement content.
    /// </summary>
    void DrawLabel()
    {
        titleLabe.text = Utils.XLAT(skillGroupInfo.localization_name);
        desLabel.text = Utils.XLAT(skillGroupInfo.localization_description);

        BuilderFactory.Instance.HandyBuild(iconTexture, skillGroupInfo.IconPath, null);

        int level = this.currentMainInfo.level;
        int extralLevel = DBManager.inst.DB_Artifact.GetExtarLevel(PlayerData.inst.uid, skillGroupInfo.internalId);
        this.extralLevel.text = string.Empty;
        // The artifact extra level is shown as "+N" only when it is above 0; otherwise the label
        // stays empty.
        if (extralLevel > 0)
        {
            this.extralLevel.text = "+" + extralLevel;
            level += 1;
        }

        if (isTopLevelofGroup)
        {
            fullGameobject.SetActive(true);
            contentGo.SetActive(false);
            levelFullLabel.text = Utils.XLAT("dragon_skill_upgrade_max_level_description");

        }
        else
        {
            fullGameobject.SetActive(false);
            contentGo.SetActive(true);
        }

    }
    void DrawRequire()
    {
        int calc_light = ConfigManager.inst.DB_BenefitCalc.GetFinalData(nextMainInfo.light, "calc_dragon_light_cost");
        int calc_dark = ConfigManager.inst.DB_BenefitCalc.GetFinalData(nextMainInfo.dark, "calc_dragon_dark_cost");

        long[] itemsIds = new long[] { nextMainInfo.item_id1, nextMainInfo.item_id2, nextMainInfo.item_id3 };
        int[] itemsCount = new int[] { nextMainInfo.item_count1, nextMainInfo.item_count2, nextMainInfo.item_count3 };


        // Slot 0 always shows the dragon level requirement and never a get-more button; its icon
        // path comes from the required level.
        int index = 0;
        DragonSkillRequire item = items[index++];
        BuilderFactory.Instance.HandyBuild(item.iconTexture, DragonUtils.GetDragonIconPath(0, nextMainInfo.req_dragon_level, false), null);
        item.contentLabel.text = string.Format(Utils.XLAT("dragon_dragon_lv_num"), this.nextMainInfo.req_dragon_level);
        NGUITools.SetActive(item.confirmGameobjcet, this.levelConfirm);
        NGUITools.SetActive(item.unconfirmGameobject, !this.levelConfirm);
        NGUITools.SetActive(item.getMoreButton.gameObject, false);

        for (int i = 0, len = itemsIds.Length; i < len; i++)
        {
            // An early return leaves the remaining requirements undrawn when there are fewer slots
            // than requirements.
            if (index >= items.Length)
            {
                return;
            }
            item = items[index++];

            // A slot with count 0 is hidden but still uses up its index, so the light-point slot
            // is always slot 4.
            NGUITools.SetActive(item.gameObject, itemsCount[i] > 0);
            if (itemsCount[i] > 0)
            {
                var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemsIds[i]);

                BuilderFactory.Instance.HandyBuild(item.iconTexture, itemStaticInfo.ImagePath, null);

                long _itemHasCount = ItemBag.Instance.GetItemCount(itemsIds[i]);

                // The label reads owned/required. For example, 3 owned of 5 shows a red "3"
                // followed by "/5".
                item.contentLabel.text = ConfigColor(this.itemsConfirm[i], _itemHasCount) + "/" + itemsCount[i];
                NGUITools.SetActive(item.confirmGameobjcet, this.itemsConfirm[i]);
                NGUITools.SetActive(item.unconfirmGameobject, !this.itemsConfirm[i]);
                NGUITools.SetActive(item.getMoreButton.gameObject, !this.itemsConfirm[i]);
                // DrawRequire runs on every refresh, so clearing before adding keeps exactly one
                // handler on the button.
                item.getMoreButton.onClick.Clear();
                item.getMoreButton.onClick.Add(new EventDelegate(OnGetMoreItemsClick));
            }
        }

        if (index >= items.Length)
        {
            return;
        }
        item = items[index++];
        // Shown only when the benefit-adjusted light cost is above 0, with a get-more button while
        // the player is short.
        NGUITools.SetActive(item.gameObject, calc_light > 0);
        if (calc_light > 0)
        {
            BuilderFactory.Instance.HandyBuild(item.iconTexture, "Texture/Dragon/icon_dragon_power_light", null);
            item.contentLabel.text = ConfigColor(this.lightPoitnConfirm, this.myDragon.LightPoint) + "/" + calc_light;

            NGUITools.SetActive(item.confirmGameobjcet, this.lightPoitnConfirm);
            NGUITools.SetActive(item.unconfirmGameobject, !this.lightPoitnConfirm);
            NGUITools.SetActive(item.getMoreButton.gameObject, !this.lightPoitnConfirm);

            item.getMoreButton.onClick.Clear();
            item.getMoreButton.onClick.Add(new EventDelegate(OnGetMoreLightPointClick));
        }

        if (index >= items.Length)
        {
            return;
        }
        item = items[index++];
        // Same pattern as the light slot, using the dark cost and the dark point total.
        NGUITools.SetActive(item.gameObject, calc_dark > 0);
        if (calc_dark > 0)
        {
            BuilderFactory.Instance.HandyBuild(item.iconTexture, "Texture/Dragon/icon_dragon_power_dark", null);
            item.contentLabel.text = ConfigColor(this.darkPointConfirm, this.myDragon.DarkPoint) + "/" + calc_dark;

            NGUITools.SetActive(item.confirmGameobjcet, this.darkPointConfirm);
            NGUITools.SetActive(item.unconfirmGameobject, !this.darkPointConfirm);
            NGUITools.SetActive(item.getMoreButton.gameObject, !this.darkPointConfirm);

            item.getMoreButton.onClick.Clear();
            item.getMoreButton.onClick.Add(new EventDelegate(OnGetMoreDarkPointClick));
        }
    }

    /// <summary>
    /// Returns the count as plain text when met; otherwise it wraps the count in NGUI colour
    /// markup, so (false, 3) gives "[FF0000FF]3[-]".
    /// </summary>
    string ConfigColor(bool comfirm, long source)
    {
        if (!comfirm)
        {
            return "[FF0000FF]" + source + "[-]";
        }
        else
        {
            return source.ToString();
        }
    }

    /// <summary>
    /// Shows the current level's power, and the next level's power only when a next row with a
    /// different level exists, matching the property panel.
    /// </summary>
    void DrawReward()
    {
        if (currentMainInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(currentPower.iconTextrue, "Texture/Reward/icon_power", null);
            currentPower.contentLabel.text = Utils.XLAT("dragon_skill_total_bonus_name");
            currentPower.valueLabel.text = currentMainInfo.power.ToString();
        }
        if (nextMainInfo != null && currentMainInfo.level != nextMainInfo.level)
        {
            nextPower.gameObject.SetActive(true);
            BuilderFactory.Instance.HandyBuild(nextPower.iconTextrue, "Texture/Reward/icon_power", null);
            nextPower.contentLabel.text = Utils.XLAT("dragon_skill_next_rank_name");
            nextPower.valueLabel.text = nextMainInfo.power.ToString();
        }
        else
        {
            nextPower.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Upgrade is enabled only when every requirement flag holds and a next level exists. Reset is
    /// enabled only when topLevelOfGroup is above 1, and the unlock panel and message are always
    /// hidden.
    /// </summary>
    void ConfigBtns()
    {
        upgradeBtn.gameObject.SetActive(true);
        resetSkillBtn.gameObject.SetActive(true);
        this.upgradeBtn.isEnabled = levelConfirm
                                        && itemsConfirm[0] && itemsConfirm[1] && itemsConfirm[2]
                                        && lightPoitnConfirm && darkPointConfirm && !isTopLevelofGroup;
        NGUITools.SetActive(this.newskillUnlockGo, this.NeedUnlockSkill);
        this.upgradeLabel.text = NeedUnlockSkill ? Utils.XLAT("id_uppercase_unlock") : Utils.XLAT("dragon_skill_upgrade_button");
        this.resetSkillBtn.gameObject.SetActive(true);

        this.resetSkillBtn.isEnabled = (topLevelOfGroup > 1);

        unlockGameobject.SetActive(false);
        unlockMessage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the use-or-buy popup for the reset item with the group id as request data. Success
    /// plays a sound and closes this popup, and not having enough gold also closes it.
    /// </summary>
    public void OnResetBtnClicked()
    {
        Hashtable data = Utils.Hash("group_id", this.dragonSkillGroupID);
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(RESET_SINGLE_SHOP_ID);
        UseOrBuyAndUseItemPopup.Parameter _parameter = new UseOrBuyAndUseItemPopup.Parameter();
        _parameter.titleText = Utils.XLAT("dragon_skill_reset_skill_title");
        _parameter.btnText = Utils.XLAT("dragon_skill_reset_skill_button");
        _parameter.param = data;

        _parameter.itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
        _parameter.callback = OnHandlePayload;
        _parameter.goldNotEnoughCallback = OnGoldNotEnough;
        UIManager.inst.OpenPopup("UseOrBuyAndUseItemPopup", _parameter);
    }

    private void OnGoldNotEnough()
    {
        CloseSelf();
    }


    /// <summary>
    /// Only a successful result does anything; on failure this popup stays open unchanged.
    /// </summary>
    private void OnHandlePayload(bool ret, object data)
    {
        if (ret)
        {
            AudioManager.Instance.PlaySound("sfx_city_dragon_skill_reset_all", false);

            CloseSelf();
        }
    }


    /// <summary>
    /// Creates the screen effect once and reuses it; each call plays it on the UI 2D camera's
    /// transform.
    /// </summary>
    public void AddScreenVfx()
    {
        if (currentScreenVfx == null)
        {
            currentScreenVfx = VfxManager.Instance.Create(RESET_VFX_PATH);
        }

        currentScreenVfx.Play(UIManager.inst.ui2DCamera.transform);
    }

    /// <summary>
    /// Adds the handlers; RemoveEventListener clears every handler on both buttons, not only these.
    /// </summary>
    void AddEventListener()
    {
        this.upgradeBtn.onClick.Add(new EventDelegate(OnUpgradeBtnClicked));
        this.resetSkillBtn.onClick.Add(new EventDelegate(OnResetBtnClicked));
    }
    void RemoveEventListener()
    {
        this.upgradeBtn.onClick.Clear();
        this.resetSkillBtn.onClick.Clear();
    }

    /// <summary>
    /// Sends the upgrade for the next row's id; the button is enabled only when nextMainInfo
    /// exists. The callback plays the effect and sound and redraws, and the redraw reloads the new
    /// top level.
    /// </summary>
    void OnUpgradeBtnClicked()
    {
        PlayerData.inst.dragonController.UpgradeSkill(this.nextMainInfo.internalId, (obj) =>
        {
            vfx.Play();
            AudioManager.Instance.PlaySound("sfx_city_dragon_skill_upgrade", false);
            UpdatUI();
        });
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The template stays hidden so that only its clones appear in the table.
        propertyChangeItemTemplate.gameObject.SetActive(false);
        // The parameter must be set before Init, because InitData reads the group id from it.
        parameter = orgParam as Parameter;
        Init();
    }

    /// <summary>
    /// Dispose releases the handlers and textures acquired since OnShow.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        Dispose();
    }
}
