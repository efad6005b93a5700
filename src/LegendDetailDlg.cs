/*
 * Detail dialog for one owned legend: icon, skills, level and XP bar, troop type icons, story, and
 * a skill point counter that recovers over time. OnShow takes the LegendData from its parameter,
 * builds the UI and subscribes to user data, legend data and the per-second oscillator. OnHide
 * releases textures and unsubscribes. Skill points are recomputed locally by FixElapseTime from
 * the server recovery timestamp, at one point per _onePointKillTime and capped at MAX_POINT.
 * Actions such as buying points, adding XP, upgrading skills or disbanding go through popups or
 * MessageHub requests, and any change to this legend triggers a full UpdateUI.
 */
using UnityEngine;
using DB;
using System.Collections;
using System;
using UI;
using I2.Loc;

public class LegendDetailDlg : Dialog
{
    public class LegendDetailDlgParameter : Dialog.DialogParameter
    {
        public LegendData legendData;
    }

    /// <summary>
    /// Shop item id passed to the buy-and-use popup when the player runs out of skill points.
    /// </summary>
    private const string ADD_POINt_SMALL = "shopitem_hero_skill_point";

    public UITexture legendIcon;
    public LegendSkillItem[] skills;
    private LegendData _legendData;

    public UILabel remainTime;
    public UILabel remainSkillPoint;

    public UILabel legendName;
    public UILabel legenLevel;
    public UILabel currentXp;
    public UILabel maxXp;
    public UILabel power;

    public UIProgressBar upgradeProgressBar;
    public GameObject recoverContainer;
    public UIButton dismissButton;

    public GameObject content;
    public GameObject skillInfo;
    public UILabel skillDetailTitle;
    public UILabel skillDetail;

    public GameObject skillList;
    public GameObject legendHistory;

    public GameObject skillListNormalBt;
    public GameObject skillListSelectedBt;
    public GameObject legendHistroyNormalBt;
    public GameObject legendHistroySelectedBt;

    public GameObject infantry;
    public GameObject ranged;
    public GameObject cavalry;
    public GameObject siege;

    public UIGrid grid;
    public UILabel legendStroy;

    public UILabel title;

    /// <summary>
    /// Starts at -1 so the first assignment of 0 in OnShow counts as a change and runs
    /// ChangeTabContent.
    /// </summary>
    private int _selectedIndex = -1;
    /// <summary>
    /// Cap on skill points. The recovery interval below is derived from it, so changing it also
    /// changes the per-point time.
    /// </summary>
    private static int MAX_POINT = 20;
    /// <summary>
    /// 20 * 60 = 1200, the interval one skill point takes to recover, in the same units as
    /// skillPointRecoverTime and ServerTimestamp.
    /// </summary>
    private int _onePointKillTime = MAX_POINT * 60;


    public override void OnShow(UIControler.UIParameter orgParam)
    {
        // If the parameter is not a LegendDetailDlgParameter, _legendData keeps its previous
        // value, and UpdateUI reads it unconditionally.
        LegendDetailDlgParameter param = orgParam as LegendDetailDlgParameter;
        if (param != null)
        {
            _legendData = param.legendData;
        }

        // The UI is built before the handlers are attached, and the tab is chosen only after
        // base.OnShow.
        UpdateUI();
        AddEventHandler();

        base.OnShow(orgParam);

        SelectedIndex = 0;
    }

    public void OnSkillInfoClick(long skillid)
    {
    }

    public void OnCloseSkillInfo()
    {
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Clear releases the icon and skill textures; RemoveEventHandler must mirror
        // AddEventHandler, or the handlers would pile up over repeated shows.
        Clear();
        RemoveEventHandler();
    }

    #region Add point
    public void OnAddBtnPress()
    {
        BuySkillPoint();
    }

    private void BuySkillPoint()
    {
        // Opens the shop's buy-and-use popup for the skill point item; useItemCallBack only shows
        // a toast on success.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(ADD_POINt_SMALL);
        StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer parater = new StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer();
        parater.shopStaticInfo = info;
        parater.onUsecallBackFun = useItemCallBack;
        UIManager.inst.OpenPopup("BuyAndUsePopup", parater);
    }

    private void useItemCallBack(bool success, object results)
    {
        if (success)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_addskillpoint_success", true), null, 3.0f, false);
        }
    }

    public void AddExp()
    {
        // A marching legend cannot be given XP; the same guard protects disbanding and skill
        // upgrades.
        if (DBManager.inst.DB_Legend.CheckLegendIsMarching(_legendData.LegendID))
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_legend_marching", true), null, 3f, false);
            return;
        }

        LegendAddExpAndDevourDialog.Parameter parameter = new LegendAddExpAndDevourDialog.Parameter();
        parameter.legendData = _legendData;
        UIManager.inst.OpenDlg("Legend/LegendAddExpAndDevourDialog", parameter, true, true, true);
    }

    /// <summary>
    /// Sent with no callback; the view refreshes through the legend data change event rather than
    /// through a response here.
    /// </summary>
    public void OnAddSkillPointPress(long skillId, int cout)
    {
        Hashtable postData = new Hashtable();
        postData.Add("skill_id", skillId);
        postData.Add("legend_id", _legendData.LegendID);
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("point_amount", cout);
        MessageHub.inst.GetPortByAction("Legend:assignSkillPoint").SendRequest(postData, null, true);
    }
    #endregion

    #region dismiss
    public void OnDisbandBtnPress()
    {
        if (DBManager.inst.DB_Legend.CheckLegendIsMarching(_legendData.LegendID)) {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_legend_marching", true), null, 3f, false);
            return;
        }
        string description = ScriptLocalization.Get("hero_altar_dismis_hero_description", true);
        string rightButtonText = ScriptLocalization.Get("confirm_disband_yesbtlabel", true);
        string leftButtonText = ScriptLocalization.Get("confirm_disband_notlabel", true);
        string title = ScriptLocalization.Get("hero_altar_uppercase_dismiss_hero", true);
        // Only the right button confirms the disband; the left button has no handler and simply
        // closes the popup.
        UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
        {
            setType = DoubleButtonPopup.SetType.DescriptionChangeToAccount,
            title = title,
            leftButtonText = leftButtonText,
			leftButtonClickEvent = null,
            rightButtonText = rightButtonText,
            rightButtonClickEvent = ConfirmDisbandLegend,
            description = description
        });

    }

    private void ConfirmDisbandLegend()
    {
        // The building id comes from the dragon lair, while the city id comes from CityManager.
        BuildingController controler = CitadelSystem.inst.GetBuildingByType("dragon_lair");

        Hashtable request = new Hashtable();
        request.Add("city_id", CityManager.inst.GetCityID());
        request.Add("building_id", controler.mBuildingID);
        request.Add("legend_id", _legendData.LegendID);
        request.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("Legend:disband").SendRequest(request, DismissCallBack, true);
    }

    private void DismissCallBack(bool success, object result)
    {
        if (success)
        {
            // On success the button is disabled and the dialog returns to the previous one, since
            // this legend no longer exists.
            dismissButton.isEnabled = false;
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_dismisslegend_success", true), null, 3f, false);
            UIManager.inst.BackToPreDlg(null, null);
        }
    }
    #endregion


    #region skill upgrade

    /// <summary>
    /// Checks run in order: marching, recruited, enough skill points (otherwise the buy flow
    /// opens), enough silver (otherwise the silver HUD opens), then the upgrade request.
    /// </summary>
    private void OnUpgradeSkill(long skillId)
    {
        if (DBManager.inst.DB_Legend.CheckLegendIsMarching(_legendData.LegendID)) {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_legend_marching", true), null, 3f, false);
            return;
        }

        if (!DBManager.inst.DB_Legend.CheckLegendIsUnderRecruit(_legendData.LegendID)) {
            string description = ScriptLocalization.Get("legend_no_recruit", true);

            string buttonText = ScriptLocalization.Get("legend_detail_oklabel", true);
            string title = ScriptLocalization.Get("legend_detail_titlelabel", true);
            UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
            {
                setType = SingleButtonPopup.SetType.SheDuiTarget,
                title = title,
                buttonText = buttonText,
                description = description
            });
            return;
        }

        LegendSkillInfo skillInfo = ConfigManager.inst.DB_LegendSkill.GetSkillInfo((int)skillId);
        // For example, a skill needing 3 points while the player has 2 opens the purchase popup
        // instead of sending the request.
        if (skillInfo.skillPoints > PlayerData.inst.userData.skillPoint)
        {
            OnAddBtnPress();
            return;
        }

        if (!skillInfo.cost.IsSilverEnough())
        {
            GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.SILVER);
            return;
        }

        Hashtable request = new Hashtable();
        request.Add("skill_id", skillId);
        request.Add("legend_id", _legendData.LegendID);
        request.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("Legend:upgradeSkill").SendRequest(request, UpgardeSkillCallBack, true);
    }

    private void UpgardeSkillCallBack(bool success, object result)
    {
        if (success)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_legendupgradeskill_success", true), null, 3f, false);
        }
    }

    #endregion

    private void Clear()
    {
        BuilderFactory.Instance.Release(legendIcon);
        foreach (LegendSkillItem item in skills)
        {
            item.Clear();
        }
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        // The per-second event drives the recovery countdown through Process.
        Oscillator.Instance.secondEvent += Process;
        DBManager.inst.DB_Legend.onDataChanged += AddLegendDataChangeHandler;
    }

    /// <summary>
    /// Legend change events carry an id; only changes to the shown legend rebuild the UI.
    /// </summary>
    private void AddLegendDataChangeHandler(long legendId)
    {
        if (_legendData.LegendID == legendId)
        {
            UpdateUI();
        }
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        DBManager.inst.DB_Legend.onDataChanged -= AddLegendDataChangeHandler;

        // The oscillator may already be gone during teardown, so it is checked before
        // unsubscribing.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
    }

    private void Process(int time)
    {
        UpdateRemainTime();
    }

    /// <summary>
    /// Skill points are recomputed from the timestamps before being shown, because FixElapseTime
    /// overwrites the stored value.
    /// </summary>
    private void OnUserDataChanged(long uid)
    {
        FixElapseTime();
        remainSkillPoint.text = PlayerData.inst.userData.skillPoint.ToString();
    }

    public void OnTimeInfoPress()
    {
    }
    #region Tab Content Methods
    public void SelectedSkillList()
    {
        SelectedIndex = 0;
    }
    public void SelectedLegendHistory()
    {
        SelectedIndex = 1;
    }

    /// <summary>
    /// The setter only acts on a real change, so selecting the current tab again does nothing.
    /// </summary>
    public int SelectedIndex
    {
        get
        {
            return _selectedIndex;
        }
        protected set
        {
            if (_selectedIndex != value)
            {
                _selectedIndex = value;
                ChangeTabContent();
            }
        }
    }
    /// <summary>
    /// Index 0 shows the skill list, and any other value shows the history tab.
    /// </summary>
    private void ChangeTabContent()
    {
        if (SelectedIndex == 0)
        {
            NGUITools.SetActive(skillList.gameObject, true);
            NGUITools.SetActive(legendHistory.gameObject, false);
            NGUITools.SetActive(skillListSelectedBt.gameObject, true);
            NGUITools.SetActive(legendHistroySelectedBt.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(skillList.gameObject, false);
            NGUITools.SetActive(legendHistory.gameObject, true);
            NGUITools.SetActive(skillListSelectedBt.gameObject, false);
            NGUITools.SetActive(legendHistroySelectedBt.gameObject, true);
        }
    }
    #endregion

    #region UI UPDATE

    private void UpdateUI()
    {
        // Previous textures are released first, because the icon and skill items are built anew on
        // every refresh.
        Clear();
        title.text = ScriptLocalization.Get("hero_check_title", true);
        String uiPath = Utils.GetUITextPath();
        // Disbanding is allowed only when CheckLegendIsAviable returns true for this legend.
        dismissButton.isEnabled = DBManager.inst.DB_Legend.CheckLegendIsAviable(_legendData.LegendID);
        LegendInfo legendInfo = ConfigManager.inst.DB_Legend.GetLegendInfo(_legendData.LegendID);
        LegendPointInfo pointInfo = ConfigManager.inst.DB_LegendPoint.GetLegendPointInfo((int)_legendData.LegendID);


        BuilderFactory.Instance.HandyBuild(legendIcon, legendInfo.Image, null, true, false, string.Empty);

        if (_legendData.Skills != null)
        {
            // Skill items are matched by position, so skills must hold at least as many entries as
            // the legend has skill ids.
            for (int i = 0; i < _legendData.Skills.Length; i++)
            {
                LegendSkillInfo skillInfo = ConfigManager.inst.DB_LegendSkill.GetSkillInfo(_legendData.Skills[i]);
                LegendSkillItem skillItem = skills[i];
                skillItem.SetData(skillInfo, _legendData);
                skillItem.UpdagteSkillHandler = OnUpgradeSkill;
            }
        }


        FixElapseTime();
        remainSkillPoint.text = PlayerData.inst.userData.skillPoint.ToString();

        remainTime.text = string.Empty;
        // Time left until all points are recovered. For example, 1500 remaining gives 1500 % 1200
        // = 300 until the next point. An exact multiple leaves the label empty here, unlike
        // UpdateRemainTime.
        long time = PlayerData.inst.userData.skillPointRecoverTime - NetServerTime.inst.ServerTimestamp;
        if (time > 0)
        {
            NGUITools.SetActive(recoverContainer, true);
            time = time % _onePointKillTime;
            if (time > 0)
            {
                remainTime.text = Utils.FormatTime((int)time, false, false, true);
            }
        }
        else
        {
            NGUITools.SetActive(recoverContainer, false);
        }


        legendName.text = legendInfo.Loc_Name;

        long xpForNextLevel = 0;
        // GetLegendLevelByXP returns the level and outputs the XP for the next level. When that
        // output is zero or less, current XP is used instead, so the bar is full and the label
        // reads Xp/Xp.
        int levle = ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(_legendData.Xp, out xpForNextLevel);
        legenLevel.text = levle.ToString();
        if (xpForNextLevel <= 0)
        {
            xpForNextLevel = _legendData.Xp;
        }

        float value = 0;
        // Avoids dividing by zero when both XP values are zero, leaving the bar empty.
        if (xpForNextLevel > 0)
        {
            value = _legendData.Xp / (float)xpForNextLevel;
        }
        upgradeProgressBar.value = value;

        currentXp.text = _legendData.Xp.ToString() + "/" + xpForNextLevel.ToString();
        power.text = _legendData.Power.ToString();
        // Each troop type icon is shown only when the legend config gives that type a positive
        // value.
        NGUITools.SetActive(infantry, legendInfo.Infantry>0);
        NGUITools.SetActive(ranged, legendInfo.Ranged>0);
        NGUITools.SetActive(cavalry, legendInfo.Cavalry>0);
        NGUITools.SetActive(siege, legendInfo.Siege>0);

        legendStroy.text = legendInfo.Loc_Desc;

        // Forces the grid to lay out again after icons were toggled and text replaced.
        grid.repositionNow = true;
        grid.Reposition();
    }

    /// <summary>
    /// Derives current points from the time left, rounding missing points up. For example, 1500
    /// left with a 1200 interval gives 1 with a remainder of 300, so 2 are missing and skillPoint
    /// becomes 18. No time left means 20. The result overwrites the value in PlayerData.
    /// </summary>
    private void FixElapseTime()
    {
        long time = PlayerData.inst.userData.skillPointRecoverTime - NetServerTime.inst.ServerTimestamp;
        int elapsePoint = MAX_POINT;
        if (time > 0)
        {
            elapsePoint = (int)time / _onePointKillTime;
            if (time % _onePointKillTime > 0)
            {
                elapsePoint++;
            }
        }
        else
        {
            elapsePoint = 0;
        }

        PlayerData.inst.userData.skillPoint = MAX_POINT - elapsePoint;
    }

    /// <summary>
    /// Per-second refresh. When the remainder is exactly zero and points are below the cap, it
    /// shows a full interval. When recovery is complete, it clears and hides the countdown. It then
    /// recomputes the points.
    /// </summary>
    private void UpdateRemainTime()
    {
        long time = PlayerData.inst.userData.skillPointRecoverTime - NetServerTime.inst.ServerTimestamp;

        if (time > 0)
        {
            NGUITools.SetActive(recoverContainer, true);

            time = time % _onePointKillTime;
            if (time > 0)
            {
                remainTime.text = Utils.FormatTime((int)time, false, false, true);
            }
            else if (PlayerData.inst.userData.skillPoint < MAX_POINT)
            {
                remainTime.text = Utils.FormatTime(_onePointKillTime, false, false, true);
            }
        }
        else
        {
            remainTime.text = string.Empty;
            NGUITools.SetActive(recoverContainer, false);
        }

        FixElapseTime();
        remainSkillPoint.text = PlayerData.inst.userData.skillPoint.ToString();
    }

    #endregion
}
