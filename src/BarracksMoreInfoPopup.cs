/*
 * Drives the popup that shows one unit's details: title, stat bars, type icons, stats, one-unit
 * cost, upkeep, bonus sources, and a dismiss (or, for fortress units, destroy) control. OnShow
 * passes the popup parameter to Initialize, which stores the unit before running the init steps,
 * since each reads it. The dismiss count is kept between 0 and the number of that unit the city
 * owns, and the input field, plus/minus buttons and slider all update it. Confirming sends
 * City:dismissTroops, and a success closes the popup and runs the caller's onClose.
 */
using UnityEngine;
using System;
using UI;
using DB;

/// <summary>
/// Serializable so its sprites, labels and bars can be wired in the Unity inspector through
/// stateOneAttribute.
/// </summary>
[Serializable]
public class UnitAttribute
{
    public BarracksGridBar health;
    public BarracksGridBar attack;
    public BarracksGridBar defense;
    public BarracksGridBar speed;

    public UISprite attackTypeIcon;
    public UISprite defenceTypeIcon;
    public UISprite strongTypeIcon1;
    public UISprite strongTypeIcon2;
    public UISprite weakTypeIcon1;
    public UISprite weakTypeIcon2;
    public UILabel strongVSLabel;
    public UILabel weakVSLabel;
}

public class BarracksMoreInfoPopup : UI.Popup
{
    public UILabel titleLabel;

    public UILabel generalTitleLabel;
    public UILabel describeLabel;

    public UILabel quantityNameLabel;
    public UILabel quantityLabel;
    public UILabel typeNameLabel;
    public UILabel typeLabel;
    public UILabel totalUpNamekeepLabel;
    public UILabel totalUpkeepLabel;
    public UILabel powerNameLabel;
    public UILabel powerLabel;
    public UILabel loadNameLabel;
    public UILabel loadLabel;

    public UILabel healthLabel;
    public UILabel attackLabel;
    public UILabel defenseLabel;
    public UILabel speedLabel;

    public UILabel healthValueLabel;
    public UILabel attackValueLabel;
    public UILabel defenseValueLabel;
    public UILabel speedValueLabel;

    public UILabel costTitleLabel;
    public BarracksResourcesComponent barracksResourcesComponent;
    public UILabel timeNameLabel;
    public UILabel timeLabel;
    public UILabel upKeepNameLabel;
    public UILabel upKeepLabel;

    public UILabel bonusesTittleLabel;
    public BarracksBennifitComponent[] bennifitComonents;

    public UnityEngine.GameObject upkeepIconTotal;
    public UnityEngine.GameObject upkeepIcon;

    public UILabel dismissTittleLabel;
    public UILabel dismissBtnLabel;

    public UISlider dismissSlider;
    public UILabel dismissNumLabel;
    public UIInput dismissInputLabel;
    public UILabel hintLabel1;
    public UILabel hintLabel2;
    public UILabel hintLabel3;
    public UILabel hintLabel4;

    /// <summary>
    /// Set in initDismiss to the city's owned count of this unit, and used as the upper bound for
    /// every dismiss control.
    /// </summary>
    private long MAX_DISMISS_COUNT;
    /// <summary>
    /// Number of units chosen to dismiss. It is always kept between 0 and MAX_DISMISS_COUNT.
    /// </summary>
    private long dismissCount;
    private Unit_StatisticsInfo TSC;
    private Action onClose;

    public UnitAttribute stateOneAttribute = new UnitAttribute();
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        Parameter param = orgParam as Parameter;
        base.OnShow(orgParam);
        this.Initialize(param.TSC, param.buildingID, param.onClose);
    }

    /// <summary>
    /// The init calls all read this.TSC, so it must be assigned first.
    /// </summary>
    public void Initialize(Unit_StatisticsInfo TSC, long buildingID, Action onClose)
    {
        this.TSC = TSC;
        this.onClose = onClose;
        initTitle();
        initAttribut();
        initInfo();
        initCost();
        initBonuses();
        initDismiss();
    }

    /// <summary>
    /// Parses the typed text as an Int32. Non-numeric text becomes 0 and too-large text becomes the
    /// maximum. The finally block then clamps and writes the value back to both input and slider.
    /// For example, with 200 owned, "250" gives 200 and slider 1.0, and "abc" gives 0.
    /// </summary>
    public void OndismissInputChange()
    {
        long dissmissCnt = 0;
        try
        {
            dissmissCnt = System.Convert.ToInt32(dismissInputLabel.value);
        }
        catch (System.FormatException e)
        {
            dissmissCnt = 0;
        }
        catch (System.OverflowException o)
        {
            dissmissCnt = MAX_DISMISS_COUNT;
        }
        finally
        {
            dismissCount = (long)Mathf.Clamp(dissmissCnt, 0, MAX_DISMISS_COUNT);
            dismissInputLabel.value = dismissCount.ToString();
            dismissSlider.value = (float)dismissCount / MAX_DISMISS_COUNT;
        }
    }

    /// <summary>
    /// Steps up by one, capped at the owned count, and moves the slider to count/max.
    /// </summary>
    public void OnDismissPlusClick()
    {
        dismissCount = Math.Min(MAX_DISMISS_COUNT, dismissCount + 1);
        dismissSlider.value = (float)dismissCount / MAX_DISMISS_COUNT;
        dismissNumLabel.text = dismissCount.ToString();
    }

    /// <summary>
    /// Steps down by one, never below zero.
    /// </summary>
    public void OndismissMinusClick()
    {
        dismissCount = Math.Max(0, dismissCount - 1);
        dismissSlider.value = (float)dismissCount / MAX_DISMISS_COUNT;
        dismissNumLabel.text = dismissCount.ToString();
    }

    /// <summary>
    /// Converts the slider fraction to a count by rounding up, capped at the maximum. For example,
    /// max 200 at 0.333 gives ceil(66.6) = 67. The label changes only when the count actually
    /// changes.
    /// </summary>
    public void OnSliderValueChange()
    {
        if (dismissCount != Math.Min(Mathf.CeilToInt(MAX_DISMISS_COUNT * dismissSlider.value), MAX_DISMISS_COUNT))
        {
            dismissCount = Math.Min(Mathf.CeilToInt(MAX_DISMISS_COUNT * dismissSlider.value), MAX_DISMISS_COUNT);
            dismissNumLabel.text = dismissCount.ToString();
        }
    }

    public void OnClose()
    {
        base.Close(null);
    }

    /// <summary>
    /// Closes this popup by ID, then invokes the onClose passed in the parameter.
    /// </summary>
    public void CloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
        onClose();
    }

    private void initTitle()
    {
        // Trap units get the trap-details title. Every other type uses the troop title.
        if (TSC.Type == "trap")
        {
            titleLabel.text = I2.Loc.ScriptLocalization.Get("id_uppercase_trap_details");
        }
        else
        {
            titleLabel.text = I2.Loc.ScriptLocalization.Get("id_uppercase_troop_details");
        }

        generalTitleLabel.text = I2.Loc.ScriptLocalization.Get("id_uppercase_general");
        costTitleLabel.text = I2.Loc.ScriptLocalization.Get("id_uppercase_cost");

        hintLabel1.text = I2.Loc.ScriptLocalization.Get("barracks_detail_no_bonuses");
        hintLabel2.text = I2.Loc.ScriptLocalization.Get("barracks_detail_no_bonuses");
        hintLabel3.text = I2.Loc.ScriptLocalization.Get("barracks_detail_no_bonuses");
        hintLabel4.text = I2.Loc.ScriptLocalization.Get("barracks_detail_no_bonuses");
    }

    /// <summary>
    /// Fills the general section from the current city's owned count of this unit and the unit's
    /// config stats.
    /// </summary>
    private void initInfo()
    {
        long troopCounts = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.GetTroopsCount(TSC.ID);

        quantityNameLabel.text = I2.Loc.ScriptLocalization.Get("barracks_quantity");
        quantityLabel.text = Utils.FormatThousands(troopCounts.ToString());
        typeNameLabel.text = I2.Loc.ScriptLocalization.Get("barracks_type");
        typeLabel.text = I2.Loc.ScriptLocalization.Get("id_uppercase_" + TSC.Type);
        // Total upkeep is Upkeep × owned count, truncated to long and shown as a cost. For
        // example, 0.5 × 301 = 150.5 gives "-150". When Upkeep is zero or less, the row and its
        // icon are hidden.
        if (TSC.Upkeep > 0)
        {
            totalUpkeepLabel.gameObject.SetActive(true);
            totalUpNamekeepLabel.gameObject.SetActive(true);
            upkeepIconTotal.SetActive(true);
            totalUpNamekeepLabel.text = I2.Loc.ScriptLocalization.Get("barracks_total_upkeep");
            totalUpkeepLabel.text = "-" + Utils.FormatThousands(((long)(TSC.Upkeep * troopCounts)).ToString());
        }
        else
        {
            totalUpkeepLabel.gameObject.SetActive(false);
            totalUpNamekeepLabel.gameObject.SetActive(false);
            upkeepIconTotal.SetActive(false);
        }

        powerNameLabel.text = I2.Loc.ScriptLocalization.Get("barracks_power");
        powerLabel.text = Utils.FormatThousands(TSC.Power.ToString());
        loadNameLabel.text = I2.Loc.ScriptLocalization.Get("barracks_load");
        loadLabel.text = Utils.FormatThousands(TSC.GatherCapacity.ToString());

        healthLabel.text = I2.Loc.ScriptLocalization.Get("barracks_health");
        attackLabel.text = I2.Loc.ScriptLocalization.Get("barracks_attack");
        defenseLabel.text = I2.Loc.ScriptLocalization.Get("barracks_defense");
        speedLabel.text = I2.Loc.ScriptLocalization.Get("barracks_speed");

        // The numeric stat labels are optional in the prefab, so each is filled only if assigned.
        if (healthValueLabel != null)
        {
            healthValueLabel.text = TSC.Health_Level.ToString();
        }
        if (attackValueLabel != null)
        {
            attackValueLabel.text = TSC.Attack_Level.ToString();
        }
        if (defenseValueLabel != null)
        {
            defenseValueLabel.text = TSC.Defense_Level.ToString();
        }
        if (speedValueLabel != null)
        {
            speedValueLabel.text = TSC.Speed_Level.ToString();
        }
    }

    private void initAttribut()
    {
        stateOneAttribute.health.SetValue(TSC.Health_Level);
        stateOneAttribute.attack.SetValue(TSC.Attack_Level);
        stateOneAttribute.speed.SetValue(TSC.Speed_Level);
        stateOneAttribute.defense.SetValue(TSC.Defense_Level);
        // Sprite names are built from config values. The unit's strengths are shown with
        // defense-type icons and its weaknesses with attack-type icons.
        stateOneAttribute.attackTypeIcon.spriteName = "icon_attack_type_" + TSC.AttackType;
        stateOneAttribute.strongTypeIcon1.spriteName = "icon_defense_type_" + TSC.Strength_1;
        stateOneAttribute.strongTypeIcon2.spriteName = "icon_defense_type_" + TSC.Strength_2;
        stateOneAttribute.defenceTypeIcon.spriteName = "icon_defense_type_" + TSC.DefenseType;
        stateOneAttribute.weakTypeIcon1.spriteName = "icon_attack_type_" + TSC.Weakness_1;
        stateOneAttribute.weakTypeIcon2.spriteName = "icon_attack_type_" + TSC.Weakness_2;

        stateOneAttribute.strongVSLabel.text = I2.Loc.ScriptLocalization.Get("barracks_strong");
        stateOneAttribute.weakVSLabel.text = I2.Loc.ScriptLocalization.Get("barracks_weak");
    }

    private void initCost()
    {
        // Shows the cost of training a single unit against the city's current stock.
        this.barracksResourcesComponent.UpdateCostResources(TSC.BenefitCostWood(1), TSC.BenefitCostSilver(1), TSC.BenefitCostFood(1), TSC.BenefitCostOre(1), false);

        if (TSC.Upkeep > 0)
        {
            upKeepNameLabel.gameObject.SetActive(true);
            upKeepLabel.gameObject.SetActive(true);
            upkeepIcon.SetActive(true);
            upKeepNameLabel.text = I2.Loc.ScriptLocalization.Get("barracks_upkeep");
            // Per-unit upkeep, shown untruncated, unlike the total in initInfo.
            upKeepLabel.text = "-" + TSC.Upkeep.ToString();
        }
        else
        {
            upKeepNameLabel.gameObject.SetActive(false);
            upKeepLabel.gameObject.SetActive(false);
            upkeepIcon.SetActive(false);
        }

        timeNameLabel.text = I2.Loc.ScriptLocalization.Get("barracks_time");
        timeLabel.text = Utils.ConvertSecsToString(TSC.Training_Time);
    }

    /// <summary>
    /// Each of the four bonus components is bound to a fixed source by array index, so the array
    /// needs at least four entries.
    /// </summary>
    private void initBonuses()
    {
        bonusesTittleLabel.text = I2.Loc.ScriptLocalization.Get("id_uppercase_bonuses");
        bennifitComonents[0].bennifitSource = BarracksBennifitSource.HERO_SKILL;
        bennifitComonents[0].UpdateUI(TSC.Troop_Class_ID);
        bennifitComonents[1].bennifitSource = BarracksBennifitSource.RESEARCH;
        bennifitComonents[1].UpdateUI(TSC.Troop_Class_ID);
        bennifitComonents[2].bennifitSource = BarracksBennifitSource.BUILDING;
        bennifitComonents[2].UpdateUI(TSC.Troop_Class_ID);
        bennifitComonents[3].bennifitSource = BarracksBennifitSource.OTHERS;
        bennifitComonents[3].UpdateUI(TSC.Troop_Class_ID);
    }

    /// <summary>
    /// Fortress units use destroy wording, and others use dismiss. The count starts at zero each
    /// time, and the slider is enabled and handled only when the city owns at least one. The slider
    /// count is recalculated when a drag finishes.
    /// </summary>
    private void initDismiss()
    {
        string content = TSC.FromBuildingType == "fortress" ? "id_uppercase_destroy" : "id_uppercase_dismiss";
        dismissTittleLabel.text = I2.Loc.ScriptLocalization.Get(content);
        dismissBtnLabel.text = I2.Loc.ScriptLocalization.Get(content);

        MAX_DISMISS_COUNT = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).cityTroops.GetTroopsCount(TSC.ID);

        dismissSlider.value = 0;
        dismissCount = 0;
        dismissNumLabel.text = dismissCount.ToString();
        if (MAX_DISMISS_COUNT > 0)
        {
            dismissSlider.enabled = true;
            dismissSlider.onDragFinished += OnSliderValueChange;
        }
        else
        {
            dismissSlider.enabled = false;
        }
    }

    /// <summary>
    /// Does nothing while the count is zero. Otherwise it opens a confirmation popup, and only its
    /// yes button sends the request.
    /// </summary>
    public void OnDismissBtnClick()
    {
        if (dismissCount > 0)
        {
            string title = TSC.FromBuildingType == "fortress" ? "barracks_uppercase_destroy" : "barracks_uppercase_dismiss";
            string content = TSC.FromBuildingType == "fortress" ? "destroy_traps_question" : "dismiss_troops_question";

            var param = new DismissTroopConfirmPopup.Parameter();
            param.titleKey = title;
            param.contentKey = content;
            param.okKey = "id_uppercase_yes";
            param.noKey = "id_uppercase_no";
            param.okCallback = new Action(this.OnCancelYesPressed);
            param.noCallBack = new Action(this.OnCancelNoPressed);
            param.unit = TSC;
            UIManager.inst.OpenPopup("DismissTroopConfirmPopup", param);
        }
    }

    /// <summary>
    /// Sends the city ID and a single-entry map from this unit's ID to dismissCount. On success the
    /// popup closes through CloseHandler, and a failed reply leaves it open.
    /// </summary>
    private void OnCancelYesPressed()
    {
        MessageHub.inst.GetPortByAction("City:dismissTroops").SendRequest(Utils.Hash(
            "city_id", CityManager.inst.GetCityID(),
            "troops", Utils.Hash(TSC.ID, dismissCount)
        ),
        delegate (bool bSuccess, object data)
        {
            if (bSuccess)
            {

                CloseHandler();

            }
            else
            {

            }
        }, true);
    }

    private void OnCancelNoPressed()
    {

    }

    /// <summary>
    /// Passed to OnShow. TSC is required, and onClose is invoked when a dismissal succeeds.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public Unit_StatisticsInfo TSC;
        public long buildingID;
        public Action onClose;
    }
}
