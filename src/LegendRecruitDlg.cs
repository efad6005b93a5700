/*
 * Shows the detail dialog for one legend before it is recruited. OnShow reads the config id from
 * its parameter and looks up any owned legend record. It fills the icon, skills, level, XP bar,
 * power, silver cost and troop-type markers, then subscribes to user-data changes and a
 * once-per-second tick. Each tick decides again whether the recruit button shows, from the cost
 * check, the dragon_lair level requirement and whether the legend is already under recruitment.
 * Confirming checks silver and legend-slot limits before sending a "Legend:recruit" request;
 * OnHide releases textures and unsubscribes.
 */
using System;
using System.Collections;
using UnityEngine;
using DB;
using UI;
using I2.Loc;
using System.Collections.Generic;

public class LegendRecruitDlg : UI.Dialog
{
    public UITexture legendIcon;
    public LegendSkillNormalItem[] skills;
    /// <summary>
    /// Owned legend record for _legendConfigId, or null when the player does not have it; UpdateUI
    /// switches between the owned and config-only displays on this value.
    /// </summary>
    private DB.LegendData _legendData;
    public UILabel legendName;
    public UILabel legenLevel;
    public UILabel currentXp;
    public UILabel  power;
    public UIProgressBar upgradeProgressBar;
    private long _legendConfigId;
    public UILabel costSliver;
    public UIButton recruitButton;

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
    /// Cream tint used for the cost label when the player has enough silver; red is used otherwise.
    /// </summary>
    private Color normalColor = new Color(0.9411765f, 0.87058824f, 0.7411765f, 1);

    public class LegendRecruitDlgParameter : UI.Dialog.DialogParameter
    {
        public long legendConfigId = 0;

    }

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        LegendRecruitDlgParameter param = orgParam as LegendRecruitDlgParameter;
        // When the parameter is missing or of another type, the config id and legend data from the
        // previous show are kept.
        if (param != null)
        {
            _legendConfigId = param.legendConfigId;
            _legendData = DBManager.inst.DB_Legend.GetLegendDataByLegendID(_legendConfigId);
        }
        
        // UpdateUI runs first because it shows the button whenever the legend is not under
        // recruitment, and UpdateRecruitButton can then hide it again for cost or level.
        UpdateUI();
        UpdateRecruitButton();
        base.OnShow(orgParam);
        AddEventHandler();
        // On the first show _selectedIndex is -1, so this assignment differs and the setter opens
        // the skill tab; later shows switch back to it if the history tab was left open.
        SelectedIndex = 0;
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
        RemoveEventHandler();
    }

    public void OnDisbandBtnPress()
    {
    }

    /// <summary>
    /// Checks run in order. A silver shortfall opens the silver resource flow. A full legend count
    /// shows a toast when slots are also at maximum, or otherwise opens the GetMoreLegend popup.
    /// The recruit request is sent only when all of these checks pass.
    /// </summary>
    public void ConfirmReCruitLegend()
    {
        LegendInfo info = ConfigManager.inst.DB_Legend.GetLegendInfo(_legendConfigId);
        if (!info.cost.IsSilverEnough())
        {
            GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.SILVER);
            return;
        }
        if (DBManager.inst.DB_Legend.IsMaxLegendCount())
        {
            if (DBManager.inst.DB_Legend.IsMaxSlot())
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("legend_max_slot",true), null, 3.0f);
                return;
            }
            GetMoreLegendDlg.GetMoreSlotDialogParamer param = new GetMoreLegendDlg.GetMoreSlotDialogParamer();
            UIManager.inst.OpenPopup("GetMoreLegend", param);

            return;
        }
        
        // The request payload names the player's city, the tavern building, the legend config and
        // the user id; the reply goes to RecruiteCallBack.
        Hashtable hashtable = new Hashtable();
        hashtable.Add("city_id", PlayerData.inst.cityId);
        hashtable.Add("building_id", CityManager.inst.mTavern.mID);
        hashtable.Add("legend_config_id", _legendConfigId);
        hashtable.Add("uid", PlayerData.inst.uid);

        MessageHub.inst.GetPortByAction("Legend:recruit").SendRequest(hashtable, RecruiteCallBack, true);
    }

    /// <summary>
    /// Runs on show and again every second from Process, so the button follows silver and building
    /// changes while the dialog is open.
    /// </summary>
    private void UpdateRecruitButton()
    {
        var resources = PlayerData.inst.playerCityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);
        var songinInfo = ConfigManager.inst.DB_Legend.GetLegendInfo(_legendConfigId);
        // This flag ends up meaning "recruit allowed": the gold field compared
        // against silver, plus the building level below.
        bool canRecruit = songinInfo.gold <= (long)resources;
        // Example: if the legend requires dragon_lair level 5 and the lair is level 4, canRecruit
        // becomes false; with no lair built the level stays 0, so any nonzero requirement hides
        // the button.
        int requireLevel = GetRequirementBuildingLevel(songinInfo);
        var dragonBuilding = CitadelSystem.inst.GetBuildingByType("dragon_lair");
        long dragonLairLevel = 0;
        if (null != dragonBuilding)
        {
            dragonLairLevel = dragonBuilding.mBuildingItem.mLevel;
        }

        canRecruit = canRecruit && !(dragonLairLevel < requireLevel);

        // While the legend is under recruitment, the button keeps the hidden state UpdateUI gave
        // it.
        if (!DBManager.inst.DB_Legend.CheckLegendIsUnderRecruit(_legendConfigId))
        {
            NGUITools.SetActive(recruitButton.gameObject, canRecruit);
        }
    }

    /// <summary>
    /// Returns the level of the first requirement whose building config has type dragon_lair;
    /// unknown ids and other building types are skipped, and 0 is returned when none match.
    /// </summary>
    private int GetRequirementBuildingLevel(LegendInfo legendInfo)
    {
        List<Requirements.RequireValuePair> requireBuilings = legendInfo.require.RequireBuildings();
        int requireLevel = 0;
        foreach (Requirements.RequireValuePair pair in requireBuilings)
        {
            BuildingInfo building = ConfigManager.inst.DB_Building.GetData(pair.internalID);
            if (building == null)
            {
                continue;
            }
            if ("dragon_lair" != building.Type)
            {
                continue;
            }
            return building.Building_Lvl;
        }
        return requireLevel;
    }

    private void RecruiteCallBack(bool success, object result)
    {
        // On failure nothing happens and the dialog stays open.
        if (!success)
        {
            return;
        }
        UIManager.inst.BackToPreDlg();
        String template = ScriptLocalization.Get("toast_summon_success",true);
        // The legend name comes from the label UpdateUI filled and goes into the localized
        // template's first placeholder.
        template = string.Format(template, legendName.text);
        UIManager.inst.toast.Show(template, null , 3.0f);
    }

    /// <summary>
    /// Releases the built icon texture and clears each skill item; UpdateUI calls this first, so a
    /// refresh starts from released textures.
    /// </summary>
    void Clear()
    {
        BuilderFactory.Instance.Release(legendIcon);
        foreach (var skill in skills)
        {
            skill.Clear();
        }
    }

    void AddEventHandler()
    {
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        Oscillator.Instance.secondEvent += Process;
    }

    void RemoveEventHandler()
    {
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= Process;
    }

    void Process(int time)
    {
        UpdateRecruitButton();
    }

    void OnUserDataChanged(long uid)
    {
        UpdateUI();
    }

    public void OnTimeInfoPress()
    {
    }

    /// <summary>
    /// -1 means no tab is chosen yet, so the first assignment of 0 differs and triggers
    /// ChangeTabContent.
    /// </summary>
    int _selectedIndex = -1;

    public void SelectedSkillList()
    {
        SelectedIndex = 0;
    }

    public void SelectedLegendHistory()
    {
        SelectedIndex = 1;
    }

    /// <summary>
    /// The setter reacts only to a change, so re-selecting the current tab does no work.
    /// </summary>
    public int SelectedIndex
    {
        
        get { return _selectedIndex; }
        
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
    /// Index 0 shows the skill list and its highlighted button; any other value shows the legend
    /// history.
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

    private void UpdateUI()
    {
        Clear();

        title.text = ScriptLocalization.Get("hero_altar_uppercase_hero", true);

        List<DB.LegendData> underRecruits = DBManager.inst.DB_Legend.GetTotalUnderRecruitLegends();
        NGUITools.SetActive(recruitButton.gameObject, !DBManager.inst.DB_Legend.CheckLegendIsUnderRecruit(_legendConfigId));
        string path = Utils.GetUITextPath();
        LegendInfo info = ConfigManager.inst.DB_Legend.GetLegendInfo(_legendConfigId);

        // Starts from the config base power. For an unowned legend each configured skill's power
        // is added below; for an owned one it is replaced by the stored Power.
        long totalPower = info.power;

        BuilderFactory.Instance.HandyBuild(legendIcon, info.Image, null);

        int index = 0;

        ArrayList skillinfo =  info.Skills;

        // An owned legend shows its learned skills; otherwise the config skill list is parsed.
        // Both fill skills[] from index 0 in order, so the array needs at least as many items as
        // there are skills.
        if (_legendData != null)
        {
            for (int i = 0; i < _legendData.Skills.Length; i++)
            {
                LegendSkillInfo legendSkillInfo = ConfigManager.inst.DB_LegendSkill.GetSkillInfo(_legendData.Skills[i]);
                LegendSkillNormalItem item = skills[index];
                item.SetData(legendSkillInfo);
                index++;
            }
        }
        else
        {
            foreach (var id in skillinfo)
            {
                long skillId = 0;
                // Config skill entries arrive as objects; an entry whose text is not an integer is
                // skipped and does not take a slot.
                bool success = Int64.TryParse(id.ToString(), out skillId);

                if (success)
                {
                    LegendSkillInfo legendSkillInfo = ConfigManager.inst.DB_LegendSkill.GetSkillInfo(skillId);
                    if (_legendData == null)
                    {
                        // Example: base power 1000 with two skills of power 150 and 200 shows
                        // 1350.
                        totalPower += legendSkillInfo.power;
                    }

                    LegendSkillNormalItem item = skills[index];
                    item.SetData(legendSkillInfo);
                    index++;
                }
            }
        }


        legendName.text = info.Loc_Name;

        long upgradePointRequirement = 0;
        long currentPointXp = 0;
        if (_legendData != null)
        {
            currentPointXp = _legendData.Xp;
            totalPower = _legendData.Power;
        }

        // Level and next-level XP come from the point table; an unowned legend has 0 XP here, so
        // the level for 0 XP is shown.
        int level = ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(currentPointXp, out upgradePointRequirement);
        legenLevel.text = level.ToString();

        // When the table gives no positive requirement, an owned legend uses its own XP as the
        // target, so 5000 XP reads "5000/5000" with a full bar.
        if (upgradePointRequirement <= 0 && _legendData != null)
        {
            upgradePointRequirement = _legendData.Xp;
        }

        float sliderProgress = 0;
        // An unowned legend keeps the bar at 0, which also avoids dividing by a zero requirement.
        if (upgradePointRequirement > 0 && _legendData != null)
        {
            sliderProgress = _legendData.Xp / ((float) upgradePointRequirement);
        }
        upgradeProgressBar.value = sliderProgress;
        currentXp.text = currentPointXp.ToString() + "/" + upgradePointRequirement.ToString();
        power.text = totalPower.ToString();

        costSliver.text = info.cost.silver.ToString();

        if (info.cost.IsSilverEnough())
        {
            costSliver.color = normalColor;
        }
        else
        {
            costSliver.color = Color.red;
        }

        // Each troop-type marker is active only when the config value for that type is positive;
        // the grid is then repositioned to lay out the markers.
        NGUITools.SetActive(infantry, (info.Infantry > 0));
        NGUITools.SetActive(ranged, (info.Ranged > 0));
        NGUITools.SetActive(cavalry, (info.Cavalry > 0));
        NGUITools.SetActive(siege, (info.Siege > 0));

        legendStroy.text = info.Loc_Desc;
        grid.repositionNow = true;
        grid.Reposition();
    }
}
