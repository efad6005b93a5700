/*
 * Dialog for upgrading a building's glory level. OnShow takes the building from its parameter,
 * focuses the camera on the selected building and calls UpdateUI, which first rebuilds the benefit
 * rows from the glory config (also setting _buildingGloryMainInfo to the entry for the building's
 * type and current glory level) and then fills the header, level labels, item icons and cost from
 * that entry. The upgrade button sends a City:upgradeGlory request when the player holds enough of
 * the required item and, on success, shows the level-up popup and redraws; otherwise it opens a
 * confirmation box that can lead to the store. Benefit rows are pooled and released on hide and
 * before each rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Kingdoms;
using UI;
using UnityEngine;
using DB;

public class BuildingGloryUpgradeDlg : Dialog
{
    [SerializeField]
    private UIWidget _pivotWidget;

    [SerializeField]
    private UILabel _labelPanelTitle;

    [SerializeField]
    private UILabel _labelCurrentLevel;

    [SerializeField]
    private UILabel _labelNextLevel;

    [SerializeField]
    private UISprite _spriteArrow;

    [SerializeField]
    private UILabel _labelLevelProgress;

	[SerializeField]
	private UILabel _labelLevelMax;

    [SerializeField]
    private UILabel _labelLevelLimit;

    [SerializeField]
    private UITexture _textureButtonProps;

    [SerializeField]
    private UILabel _labelButtonPropsCount;

    [SerializeField]
    private UIButton _buttonUpgradeGlory;

    [SerializeField]
    private UITexture _textureProps;

    [SerializeField]
    private UILabel _labelPropsCount;

    [SerializeField]
    private UIScrollView _scrollView;

    [SerializeField]
    private UITable _table;

    [SerializeField]
    private GameObject _itemPrefab;

    [SerializeField]
    private GameObject _itemRoot;


    /// <summary>
    /// Live benefit rows keyed by their position in the current glory entry's benefit list;
    /// ClearData hands them all back to the pool.
    /// </summary>
    private Dictionary<int, BuildingGlorySlot> _itemDict = new Dictionary<int, BuildingGlorySlot>();

    private GameObjectPool _itemPool = new GameObjectPool();

    /// <summary>
    /// The building being shown; while it is null, UpdateUI and the upgrade action do nothing.
    /// </summary>
    private CityManager.BuildingItem _buildingItem;

    /// <summary>
    /// Glory config entry for the building's type at its current glory level, set in
    /// ShowGloryContent; null when no entry matches, in which case ShowMainContent fills only the
    /// title.
    /// </summary>
    private BuildingGloryMainInfo _buildingGloryMainInfo;

    /// <summary>
    /// Captured so the count label can go back to its own colour after being tinted red for a
    /// shortfall.
    /// </summary>
    private Color _buttonPropsCountOriginColor;


    public class Parameter : Dialog.DialogParameter
    {
        public CityManager.BuildingItem buildingItem;
    }

    protected bool IsPropsEnough
    {
        get
        {
            // True only when a next level exists and the held quantity of that level's required
            // item reaches its required count; with no next entry it is false.
            if (_buildingGloryMainInfo != null 
                && _buildingGloryMainInfo.NextBuildingGloryMainInfo != null
                && GetPropsCount(_buildingGloryMainInfo.NextBuildingGloryMainInfo.reqItemId) >= _buildingGloryMainInfo.NextBuildingGloryMainInfo.ReqItemCount)
            {
                return true;
            }

            return false;
        }
    }

    protected bool IsUpgradeLimit
    {
        get
        {
            // Missing building or glory data counts as limited.
            if (_buildingItem == null || _buildingGloryMainInfo == null)
            {
                return true;
            }
            // Below max glory, a building level under the next entry's minimum blocks the upgrade,
            // e.g. building level 9 against a minimum of 10 is limited.
            if (!_buildingGloryMainInfo.IsMaxGlory && _buildingItem.mLevel < _buildingGloryMainInfo.NextBuildingGloryMainInfo.ReqBuildingMinLevel)
            {
                return true;
            }

            return false;
        }
    }

    protected string PropsName
    {
        get
        {
            // Uses the current entry's required item, not the next level's; an empty string
            // results when either lookup fails.
            if (_buildingGloryMainInfo != null)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(_buildingGloryMainInfo.reqItemId);
                if (itemInfo != null)
                {
                    return itemInfo.LocName;
                }
            }

            return string.Empty;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            _buildingItem = param.buildingItem;
        }

        // The pool has to be set up before UpdateUI generates rows from it.
        _itemPool.Initialize(_itemPrefab, _itemRoot);

        // Read before UpdateUI can tint the label red, so the stored colour is the label's own.
        _buttonPropsCountOriginColor = _labelButtonPropsCount.color;
        // Relies on a building controller being currently selected.
        CitadelSystem.inst.FocusConstructionBuilding(BuildingController.mSelectedBuildingController.gameObject, _pivotWidget, 0f);

        UpdateUI();

        if (_buildingItem != null)
        {
            // Writes 1 to a per-player key made from building id and building level, e.g.
            // "building_glory_upgrade_5_12"; a successful upgrade writes 0 to the same key.
            PlayerPrefsEx.SetIntByUid(string.Format("building_glory_upgrade_{0}_{1}", _buildingItem.mBuildingId, _buildingItem.mLevel), 1);
        }
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        // Returns the pooled rows so the next show starts empty.
        ClearData();
    }

    /// <summary>
    /// On glory help button pressed.
    /// </summary>
    public void OnGloryHelpBtnPressed()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        // The help text receives the item name as its "0" placeholder.
        param.Add("0", PropsName);

        UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
        {
            id = "help_construction_prestige",
            descParam = param
        });
    }

    /// <summary>
    /// Gets the more props pressed.
    /// </summary>
    public void GetMorePropsPressed()
    {
        List<IAPStorePackage> availableStorePackages = IAPStorePackagePayload.Instance.GetAvailablePackages();
        IAPPackageGroupInfo targetGroup = null;
        // Nothing happens when no packages are available or no glory entry is loaded; otherwise
        // the store opens on the package group whose id equals the entry's iapPackageId, or on its
        // default view when none matches.
        if (availableStorePackages != null && availableStorePackages.Count > 0 && _buildingGloryMainInfo != null)
        {
            for(int i = 0; i < availableStorePackages.Count; i++)
            {
                if (availableStorePackages[i].group.internalId == _buildingGloryMainInfo.iapPackageId)
                {
                    targetGroup = availableStorePackages[i].group;
                    break;
                }
            }

            // The click is traced only when the store is about to open.
            OperationTrace.TraceClickGetMoreButton(name);

            if (targetGroup == null)
            {
                Utils.ShowIAPStore();
            }
            else
            {
                Utils.ShowIAPStore(new IAPStoreDialog.Parameter()
                {
                    groupId = targetGroup.internalId.ToString()
                });
            }
        }
    }

    /// <summary>
    /// On upgrade building glory button pressed.
    /// </summary>
    public void UpgradeBuildingGloryPressed()
    {
        if (_buildingItem == null)
        {
            return;
        }

        if (IsPropsEnough)
        {
            Hashtable param1 = new Hashtable();
            param1.Add("uid", PlayerData.inst.uid);
            param1.Add("city_id", _buildingItem.mCityId);
            param1.Add("building_id", _buildingItem.mBuildingId);

            // Level and power gain are taken before the request is sent, so the popup shows the
            // values from the moment of the press.
            long originGloryLevel = _buildingItem.mGloryLevel;
            long addedPower = 0;
            if (_buildingGloryMainInfo != null && _buildingGloryMainInfo.NextBuildingGloryMainInfo != null)
            {
                addedPower = _buildingGloryMainInfo.NextBuildingGloryMainInfo.power;
            }

            // Only a successful response does anything; a failed one leaves the dialog as it was.
            MessageHub.inst.GetPortByAction("City:upgradeGlory").SendRequest(param1, (bool ret, object data) =>
            {
                if (ret)
                {
                    AudioManager.Instance.StopAndPlaySound("sfx_city_dragon_skill_upgrade");
                    UIManager.inst.OpenPopup("BuildingGlory/BuildingGloryLevelUpPopup", new BuildingGloryLevelUpPopup.Parameter()
                    {
                        originLevel = originGloryLevel,
                        addedPower = addedPower
                    });

                    if (_buildingItem != null)
                    {

                        // Resets the flag that OnShow set to 1 for this building id and building
                        // level.
                        PlayerPrefsEx.SetIntByUid(string.Format("building_glory_upgrade_{0}_{1}", _buildingItem.mBuildingId, _buildingItem.mLevel), 0);
                    }

                    // Redraws from the building's glory level as it stands when the response
                    // arrives.
                    UpdateUI();
                }
            }, true);
        }
        else
        {
            // With too few items, a two-button box opens through the priority popup queue, and its
            // handler runs GetMorePropsPressed.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", PropsName);

            string title = Utils.XLAT("id_uppercase_insufficient_items");
            string content = ScriptLocalization.GetWithPara("toast_prestige_insufficient_item", param);
            string yesContent = Utils.XLAT("event_lucky_draw_get_more_free_button");
            string okContent = Utils.XLAT("id_uppercase_okay");

            ChooseConfirmationBox.Parameter parameter = new ChooseConfirmationBox.Parameter();
            parameter.title = title;
            parameter.message = content;
            parameter.yesOrOklabel_left = yesContent;
            parameter.nolabel_right = okContent;
            parameter.buttonState = ChooseConfirmationBox.ButtonState.bothBtn;
            parameter.yesOrOkHandler_right = GetMorePropsPressed;
            UIManager.inst.priorityPopupQueue.OpenPopup("BuildingGlory/CommonChoosePopup", parameter, 100);
        }
    }

    private void UpdateUI()
    {
        // Order matters: ShowGloryContent sets _buildingGloryMainInfo, which ShowMainContent then
        // reads.
        ShowGloryContent();

        ShowMainContent();
    }

    private void ShowMainContent()
    {
        if (_buildingItem == null)
        {
            return;
        }

        // Building config is keyed by the building type and level joined with an underscore.
        BuildingInfo buildingInfo = ConfigManager.inst.DB_Building.GetData(string.Format("{0}_{1}", _buildingItem.mType, _buildingItem.mLevel));
        if (buildingInfo != null)
        {
            _labelPanelTitle.text = Utils.XLAT(buildingInfo.Building_LOC_ID);
        }

        // At max glory the arrow, the current and next level labels and the upgrade button hide,
        // and the single max label shows in their place.
        if (_buildingGloryMainInfo != null)
        {
            // sprite glory level gap
            NGUITools.SetActive(_spriteArrow.gameObject, !_buildingGloryMainInfo.IsMaxGlory);

            // Current Level
            NGUITools.SetActive(_labelCurrentLevel.gameObject, !_buildingGloryMainInfo.IsMaxGlory);
            // Next Level
            NGUITools.SetActive(_labelNextLevel.gameObject, !_buildingGloryMainInfo.IsMaxGlory);

            // Max Level
            NGUITools.SetActive(_labelLevelMax.gameObject, _buildingGloryMainInfo.IsMaxGlory);

            // Upgrade Button
            NGUITools.SetActive(_buttonUpgradeGlory.gameObject, !_buildingGloryMainInfo.IsMaxGlory);

            // Num
            _labelCurrentLevel.text = _labelLevelMax.text = string.Format("{0}{1}", Utils.XLAT("id_lv"), _buildingGloryMainInfo.level.ToString());

            // Both labels first get the level prefix and number; at max the max label also gets
            // the maxed text in parentheses, e.g. level 10 reads as prefix, 10, then the maxed
            // text.
            if (_buildingGloryMainInfo.IsMaxGlory)
            {
                _labelLevelMax.text = string.Format("{0}({1})", _labelLevelMax.text, Utils.XLAT("id_uppercase_maxed"));
            }

            // Next level text and its building-level requirement come from the following entry, so
            // both are skipped when there is none.
            if (_buildingGloryMainInfo.NextBuildingGloryMainInfo != null)
            {
                _labelNextLevel.text = string.Format("{0}{1}", Utils.XLAT("id_lv"), _buildingGloryMainInfo.NextBuildingGloryMainInfo.level.ToString());

                Dictionary<string, string> p = new Dictionary<string, string>();
                p.Add("0", _buildingGloryMainInfo.NextBuildingGloryMainInfo.ReqBuildingMinLevel.ToString());
                _labelLevelLimit.text = ScriptLocalization.GetWithPara("construction_prestige_upgrade_requirement", p);
            }

            // Lv X required
            NGUITools.SetActive(_labelLevelLimit.gameObject, IsUpgradeLimit);
            // The requirement line is visible exactly when the button is disabled.
            _buttonUpgradeGlory.isEnabled = !IsUpgradeLimit;

            // Total level
            _labelLevelProgress.text = string.Format("{2}{0}/{1}", _buildingItem.mGloryLevel, _buildingGloryMainInfo.BuildingGloryMaxLevel, Utils.XLAT("construction_prestige_level"));

            // Props count
            ItemStaticInfo propInfo = null;
            if (_buildingGloryMainInfo.IsMaxGlory)
            {
                propInfo = ConfigManager.inst.DB_Items.GetItem(_buildingGloryMainInfo.reqItemId);// Use max level's item info.
            }
            else
            {
                // Below max the icon comes from the next level's required item, the item the
                // upgrade consumes.
                propInfo = ConfigManager.inst.DB_Items.GetItem(_buildingGloryMainInfo.NextBuildingGloryMainInfo.reqItemId);
            }

            if (propInfo != null)
            {
                BuilderFactory.Instance.HandyBuild(_textureButtonProps, propInfo.ImagePath, null);
                BuilderFactory.Instance.HandyBuild(_textureProps, propInfo.ImagePath, null);


                // Shows how many of that item the player holds, with thousands separators.
                _labelPropsCount.text = Utils.FormatThousands(GetPropsCount(propInfo.internalId).ToString());
            }

            // reqItemCount
            if (_buildingGloryMainInfo.NextBuildingGloryMainInfo != null && _buildingGloryMainInfo.NextBuildingGloryMainInfo.ReqItemCount > 0)
            {
                // A required count of 0, or no next level, shows the free text instead of a
                // number.
                _labelButtonPropsCount.text = _buildingGloryMainInfo.NextBuildingGloryMainInfo.ReqItemCount.ToString();
            }
            else
            {
                _labelButtonPropsCount.text = Utils.XLAT("id_uppercase_free");
            }

            // Red marks a shortfall of the required item.
            _labelButtonPropsCount.color = IsPropsEnough ? _buttonPropsCountOriginColor : Color.red;
        }
    }

    private void ShowGloryContent()
    {
        if (_buildingItem == null)
        {
            return;
        }

        // Old rows go back to the pool before new ones are generated, so rows never pile up across
        // redraws.
        ClearData();

        List<BuildingGloryMainInfo> glories = ConfigManager.inst.DB_BuildingGloryMain.GetBuildingGloryMainInfoList();
        if (glories != null)
        {
            // Narrows the whole glory table to this building type, then picks the entry whose
            // level equals the building's glory level.
            glories = glories.FindAll(x => x.BuildingType == _buildingItem.mType);
            if (glories != null)
            {
                BuildingGloryMainInfo glory;
                _buildingGloryMainInfo = glory = glories.Find(x => x.level == _buildingItem.mGloryLevel);

                if (glory != null && glory.benefits != null)
                {
                    // Each current benefit is paired with the same benefit id in the following
                    // entry.
                    BuildingGloryMainInfo curBuildingGloryNext = ConfigManager.inst.DB_BuildingGloryMain.GetNextBuildingGloryInfo(glory.internalId);
                    List<Benefits.BenefitValuePair> slotBenefits = glory.benefits.GetBenefitsPairs();
                    List<Benefits.BenefitValuePair> slotNextBenefits = curBuildingGloryNext != null ? curBuildingGloryNext.benefits.GetBenefitsPairs() : null;

                    for (int i = 0; i < slotBenefits.Count; i++)
                    {
                        BuildingGlorySlot slot = null;

                        if (slotNextBenefits != null)
                        {
                            // Holds the matching benefit's value from the following entry and is
                            // passed as the row's next value; an id absent from that entry gets 0.
                            float curBenefitValue = 0f;
                            // Find next building benefit from next building glory
                            for (int j = 0; j < slotNextBenefits.Count; j++)
                            {
                                if (slotBenefits[i].internalID == slotNextBenefits[j].internalID)
                                {
                                    curBenefitValue = slotNextBenefits[j].value;
                                    break;
                                }
                            }

                            // A following entry exists here, so whether the next value shows
                            // depends on the current entry's IsMaxGlory flag.
                            slot = GenerateSlot(slotBenefits[i].internalID, slotBenefits[i].value, curBenefitValue, glory.IsMaxGlory);
                        }
                        else
                        {
                            // With no following entry the row is built as max glory, so only its
                            // current value shows.
                            slot = GenerateSlot(slotBenefits[i].internalID, slotBenefits[i].value, 0f, true);
                        }

                        // Keys are list positions and stay unique within one rebuild; ClearData
                        // has to run first, or Add would throw on a repeated key.
                        _itemDict.Add(i, slot);
                    }
                }
            }
        }

        Reposition();
    }

    private void ClearData()
    {
        foreach (KeyValuePair<int, BuildingGlorySlot> kvp in _itemDict)
        {
            GameObject obj = kvp.Value.gameObject;
            // Rows are deactivated before release so none stays visible under the item root; the
            // pool's own Clear runs only after every row is released.
            obj.SetActive(false);

            _itemPool.Release(obj);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        // Forces the table to lay out the new rows at once, then returns the scroll view to its
        // start.
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private BuildingGlorySlot GenerateSlot(long benefitId, float curBenefitValue, float nextBenefitValue, bool isMaxGlory)
    {
        // Pooled rows are taken under the item root and switched on, since released rows are left
        // inactive.
        GameObject obj = _itemPool.AddChild(_itemRoot);
        obj.SetActive(true);

        BuildingGlorySlot slot = obj.GetComponent<BuildingGlorySlot>();
        slot.SetData(benefitId, curBenefitValue, nextBenefitValue, isMaxGlory);

        return slot;
    }

    public long GetPropsCount(long propsId)
    {
        // Holding no record of the item counts as 0.
        ConsumableItemData consumableItemData = DBManager.inst.DB_Item.Get(propsId);
        if (consumableItemData != null)
        {
            return consumableItemData.quantity;
        }

        return 0;
    }
}
