/*
 * Popup that shows the ore situation of one alliance building: recommended and current ore, the
 * plunder rate, and scaled benefits for defenders and attackers. OnShow reads the tile from its
 * parameter, loads the config rates and the piecewise-linear coefficients once, subscribes to the
 * one-second oscillator and builds the item pools. UpdateUI then reruns on each tick until OnHide
 * unsubscribes. Each refresh recomputes the ratio of current to recommended ore, which decides the
 * loss-rate display, the overload suffix, the hint colour and the factor applied to every base
 * benefit.
 */
using static Benefits;
using DB;
using I2.Loc;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceWarOreDetailPopup : Popup
{
    [SerializeField]
    UILabel _labelRecommandCount;

    [SerializeField]
    UILabel _labelCurrentCount;

    [SerializeField]
    UILabel _labelLostSpeed;

    [SerializeField]
    UILabel _labelCountTip;

    [SerializeField]
    UIGrid _tableDefenderBenefit;

    [SerializeField]
    UIGrid _tableAttackerBenefit;
    
    [SerializeField]
    AllianceWarBenefitItem _defenderBenefitItem;

    [SerializeField]
    AllianceWarBenefitItem _attackerBenefitItem;

    /// <summary>
    /// The pools reuse benefit rows across the per-second refreshes instead of creating new ones
    /// each tick.
    /// </summary>
    GameObjectPool _defenderBenefitItemPool;
    GameObjectPool _attackerBenefitItemPool;
    Parameter _parameter;

    /// <summary>
    /// Base benefit values from the init benefit config; each refresh multiplies them by a factor
    /// for each side.
    /// </summary>
    List<BenefitValuePair> _allBenefits = new List<BenefitValuePair>();
    /// <summary>
    /// Reused placeholder map for localized strings, cleared before each use because keys "0" and
    /// "1" are added again.
    /// </summary>
    Dictionary<string, string> _stringParameter = new Dictionary<string, string>();
    
    double _robbingRate;
    double _miniRate;
    long _robbingFrequency;
    string _robbingFrequencyStr;
    /// <summary>
    /// The k and b pairs define two linear pieces for the benefit factor: the first applies when
    /// current/recommended is at most 1, the second when it is above 1.
    /// </summary>
    double _attackerK1;
    double _attackerB1;
    double _attackerK2;
    double _attackerB2;
    double _defenderK1;
    double _defenderB1;
    double _defenderK2;
    double _defenderB2;

    List<AllianceWarBenefitItem> _allDefenderBenefit = new List<AllianceWarBenefitItem>();
    List<AllianceWarBenefitItem> _allAttackeBenefit = new List<AllianceWarBenefitItem>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _parameter = orgParam as Parameter;

        // The templates are hidden so that only pooled copies show in the grids.
        _defenderBenefitItem.gameObject.SetActive(false);
        _attackerBenefitItem.gameObject.SetActive(false);

        var initBenefit = ConfigManager.inst.DB_AllianceWarfareInitBenefit.GetInitBenefit();
        _allBenefits = initBenefit.benefits.GetBenefitsPairs();

        string robbingRateKey = "alliance_warfare_ore_robbing_rate";
        if (ActivityManager.Intance.PeakednessBattle.IsOpend)
        {
            robbingRateKey = "anniversary_2_alliance_warfare_ore_robbing_rate";
        }

        _robbingRate = ConfigManager.inst.DB_GameConfig.GetDoubleValue(robbingRateKey, 0);
        _miniRate = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_ore_rate_min", 0);
        _robbingFrequency = ConfigManager.inst.DB_GameConfig.GetLongValue("alliance_warfare_ore_robbing_frequency", 0);
        // Built once, for example 30 becomes "30S", and reused as parameter 1 of the loss-rate
        // string.
        _robbingFrequencyStr = string.Format("{0}S", _robbingFrequency);

        _attackerK1 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_attacker_benefit_k1", 0);
        _attackerB1 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_attacker_benefit_b1", 0);
        _attackerK2 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_attacker_benefit_k2", 0);
        _attackerB2 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_attacker_benefit_b2", 0);

        _defenderK1 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_defender_benefit_k1", 0);
        _defenderB1 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_defender_benefit_b1", 0);
        _defenderK2 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_defender_benefit_k2", 0);
        _defenderB2 = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_defender_benefit_b2", 0);

        // Removed again in OnHide, so the popup refreshes every second only while it is shown.
        Oscillator.Instance.secondEvent += OnSecondTick;

        _defenderBenefitItemPool = new GameObjectPool();
        _defenderBenefitItemPool.Initialize(_defenderBenefitItem.gameObject, _tableDefenderBenefit.gameObject);
        _attackerBenefitItemPool = new GameObjectPool();
        _attackerBenefitItemPool.Initialize(_attackerBenefitItem.gameObject, _tableAttackerBenefit.gameObject);
        
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Oscillator.Instance.secondEvent -= OnSecondTick;
    }

    public void OnButtonCloseClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnSecondTick(int delta)
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        // Without a tile, UpdateUI leaves every label and benefit list untouched.
        if (_parameter.tileData == null)
            return;

        long currentCount = AllianceBuildUtils.GetAllianceBuildingLeftOreAmount(_parameter.tileData);
        long recommandCount = AllianceBuildUtils.GetAllianceBuildingRecommandOreAmount(_parameter.tileData);
        long lostSpeed = AllianceBuildUtils.GetAllianceBuildingOreLostSpeed(_parameter.tileData);


        // At or under the minimum ratio the loss rate is shown as 0; for example, 20 left of 100
        // is 0.2, which is under a minimum of 0.3.
        if (currentCount / (double)recommandCount <= _miniRate)
            lostSpeed = 0;

        long countDelta = currentCount - recommandCount;

        _stringParameter.Clear();
        _stringParameter.Add("0", recommandCount.ToString());
        _labelRecommandCount.text = ScriptLocalization.GetWithPara("alliance_war_recommended_amount_status", _stringParameter);

        _stringParameter.Clear();
        _stringParameter.Add("0", currentCount.ToString());
        string currentCountStr = ScriptLocalization.GetWithPara("alliance_war_current_amount_status", _stringParameter);
        // Only an overload gets the red suffix; for example, 130 left against 100 recommended
        // appends the overload text with 30.
        if (countDelta > 0)
        {
            _stringParameter.Clear();
            _stringParameter.Add("0", countDelta.ToString());
            currentCountStr += string.Format("([FF0000]{0}[-])", ScriptLocalization.GetWithPara("alliance_wr_overload_name", _stringParameter));
        }

        _labelCurrentCount.text = currentCountStr;

        _stringParameter.Clear();
        _stringParameter.Add("0", lostSpeed.ToString());
        _stringParameter.Add("1", _robbingFrequencyStr);
        _labelLostSpeed.text = ScriptLocalization.GetWithPara("alliance_war_plundered_rate_status", _stringParameter);

        UpdateDefenderBenefit(currentCount, recommandCount);
        UpdateAttackerBenefit(currentCount, recommandCount);

        // Equal amounts show no hint; above the recommendation a red attack hint appears, and
        // below it a green defend hint.
        if (currentCount == recommandCount)
            _labelCountTip.text = string.Empty;
        else
            _labelCountTip.text = currentCount > recommandCount ? ColorConstant.FormatWithColor(Utils.XLAT("alliance_warfare_mines_attack_hint"), ColorConstant.Red) : ColorConstant.FormatWithColor(Utils.XLAT("alliance_warfare_mines_defend_hint"), ColorConstant.Green);
    }

    /// <summary>
    /// Returns the previous rows to the pool, then rebuilds one row per base benefit.
    /// </summary>
    public void UpdateDefenderBenefit(long currentCount, long recommandCount)
    {
        for(int i = 0; i < _allDefenderBenefit.Count; ++i)
        {
            _allDefenderBenefit[i].gameObject.SetActive(true);
            _defenderBenefitItemPool.Release(_allDefenderBenefit[i].gameObject);
        }
        _allDefenderBenefit.Clear();

        // For example, 50 left of 100 gives 0.5, so the factor is 0.5*k1+b1; at 150 it is
        // 1.5*k2+b2. The result is held between 0 and 2 before it scales each benefit.
        double facotr = currentCount / (double)recommandCount;

        if (facotr <= 1)
            facotr = facotr * _defenderK1 + _defenderB1;
        else
            facotr = facotr * _defenderK2 + _defenderB2;

        facotr = Clamp(facotr, 0, 2);

        foreach (var pair in _allBenefits)
        {
            var child = _defenderBenefitItemPool.AddChild(_tableDefenderBenefit.gameObject);
            child.SetActive(true);

            var item = child.GetComponent<AllianceWarBenefitItem>();
            item.SetData(pair.propertyDefinition, pair.value * facotr);

            _allDefenderBenefit.Add(item);
        }
        // Lays out the newly added children in the grid.
        _tableDefenderBenefit.Reposition();
    }

    public void UpdateAttackerBenefit(long currentCount, long recommandCount)
    {
        for (int i = 0; i < _allAttackeBenefit.Count; ++i)
        {
            _allAttackeBenefit[i].gameObject.SetActive(false);
            _attackerBenefitItemPool.Release(_allAttackeBenefit[i].gameObject);
        }
        _allAttackeBenefit.Clear();

        // Same piecewise factor as the defender side but with attacker coefficients, so the two
        // sides can scale benefits differently for the same ore ratio.
        double facotr = currentCount / (double)recommandCount;

        if (facotr <= 1)
            facotr = facotr * _attackerK1 + _attackerB1;
        else
            facotr = facotr * _attackerK2 + _attackerB2;

        facotr = Clamp(facotr, 0, 2);

        foreach (var pair in _allBenefits)
        {
            var child = _attackerBenefitItemPool.AddChild(_tableAttackerBenefit.gameObject);
            child.SetActive(true);

            var item = child.GetComponent<AllianceWarBenefitItem>();
            item.SetData(pair.propertyDefinition, pair.value * facotr);

            _allAttackeBenefit.Add(item);
        }
        _tableAttackerBenefit.Reposition();
    }

    /// <summary>
    /// Applies the lower bound first, then the upper, so -0.3 becomes 0 and 2.7 becomes 2.
    /// </summary>
    public double Clamp(double value, double min, double max)
    {
        value = value < min ? min : value;
        value = value > max ? max : value;
        return value;
    }


    /// <summary>
    /// Carries the tile whose ore state the popup shows; a null tile leaves the popup unfilled.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public TileData tileData;
    }
}
