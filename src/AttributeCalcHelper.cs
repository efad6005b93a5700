/*
 * Turns knight attributes into final numbers from config rows and benefits. GetPropertyKey names
 * an attribute in benefit ids, and GetAttributeType maps a property id back to an attribute.
 * CalcKnightAttribute reads the level base, applies flat and percent bonuses through
 * CalcAttributeOutBattle, and adds the primary-attribute shares. Battle values build on that
 * result, and the dungeon reader caps stored health or mana at it. The class holds no state, so
 * its results depend only on the arguments and the config tables read.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>
/// Dragon knight attribute arithmetic.
/// Out of battle: (base + flat bonus) x (1 + percent bonus), the bonuses being the knight's benefits
/// for "prop_dragon_knight_&lt;attribute&gt;_base_value" and "..._percent" (equipment, talents). The
/// knight's base values come from its level row; attack, magic, defence, health and mana also gain
/// the property-rate share of its strength, intelligence, armor and constitution.
/// In battle: the out-of-battle value x (1 + the percent of its buffs); flat buff values are added
/// by the attribute itself.
/// The knight's current health and mana in the dungeon are the "health" and "mp" values of its
/// server attributes (full when not sent).
/// </summary>
public class AttributeCalcHelper
{
    /// <summary>
    /// Created on first use; the instance holds no fields, so every call reads current data.
    /// </summary>
    private static AttributeCalcHelper _instance;

    public static AttributeCalcHelper Instance
    {
        get
        {
            if (_instance == null)
                _instance = new AttributeCalcHelper();
            return _instance;
        }
    }

    #region attribute names

    /// <summary>
    /// The benefit key part of an attribute ("attack" for Damge, ...).
    /// </summary>
    public static string GetPropertyKey(DragonKnightAttibute.Type type)
    {
        // These spellings are the ones used inside benefit ids, for example "intelligent" rather
        // than "intelligence". Types not listed give an empty key, which the bonus helpers treat
        // as no bonus.
        switch (type)
        {
            case DragonKnightAttibute.Type.Strong: return "strength";
            case DragonKnightAttibute.Type.Intelligence: return "intelligent";
            case DragonKnightAttibute.Type.Constitution: return "constitution";
            case DragonKnightAttibute.Type.Armor: return "armor";
            case DragonKnightAttibute.Type.Damge: return "attack";
            case DragonKnightAttibute.Type.MagiceDamge: return "magic";
            case DragonKnightAttibute.Type.Defense: return "defence";
            case DragonKnightAttibute.Type.Health: return "health";
            case DragonKnightAttibute.Type.MP: return "mana";
            case DragonKnightAttibute.Type.Speed: return "speed";
            case DragonKnightAttibute.Type.Rebund: return "rebound";
            case DragonKnightAttibute.Type.HPEff: return "health_recovery";
            case DragonKnightAttibute.Type.MPEff: return "mana_recovery";
            case DragonKnightAttibute.Type.StaminaEff: return "stamina";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// The attribute a property (by its id) changes.
    /// </summary>
    public static DragonKnightAttibute.Type GetAttributeType(string propertyId)
    {
        if (string.IsNullOrEmpty(propertyId))
            return DragonKnightAttibute.Type.None;
        // The order of tests matters because names overlap.
        // "prop_dragon_knight_health_recovery_percent" matches HPEff before "health" is tried, and
        // an id containing both "magic" and "attack" gives MagiceDamge.
        string id = propertyId.ToLowerInvariant();
        if (id.Contains("health_recovery")) return DragonKnightAttibute.Type.HPEff;
        if (id.Contains("mana_recovery")) return DragonKnightAttibute.Type.MPEff;
        if (id.Contains("strength")) return DragonKnightAttibute.Type.Strong;
        if (id.Contains("intelligent") || id.Contains("intelligence")) return DragonKnightAttibute.Type.Intelligence;
        if (id.Contains("constitution")) return DragonKnightAttibute.Type.Constitution;
        if (id.Contains("armor")) return DragonKnightAttibute.Type.Armor;
        if (id.Contains("magic")) return DragonKnightAttibute.Type.MagiceDamge;
        if (id.Contains("attack")) return DragonKnightAttibute.Type.Damge;
        if (id.Contains("defence") || id.Contains("defense")) return DragonKnightAttibute.Type.Defense;
        if (id.Contains("health")) return DragonKnightAttibute.Type.Health;
        if (id.Contains("mana")) return DragonKnightAttibute.Type.MP;
        if (id.Contains("speed")) return DragonKnightAttibute.Type.Speed;
        if (id.Contains("rebound")) return DragonKnightAttibute.Type.Rebund;
        if (id.Contains("stamina")) return DragonKnightAttibute.Type.StaminaEff;
        return DragonKnightAttibute.Type.None;
    }

    #endregion

    #region bonuses

    private static float FlatBonus(DragonKnightAttibute.Type type, DragonKnightData dkData)
    {
        if (dkData == null)
            return 0f;
        string key = GetPropertyKey(type);
        // For example, Damge reads the benefit "prop_dragon_knight_attack_base_value".
        return string.IsNullOrEmpty(key) ? 0f : dkData.GetBenefitValue("prop_dragon_knight_" + key + "_base_value");
    }

    private static float PercentBonus(DragonKnightAttibute.Type type, DragonKnightData dkData)
    {
        if (dkData == null)
            return 0f;
        string key = GetPropertyKey(type);
        return string.IsNullOrEmpty(key) ? 0f : dkData.GetBenefitValue("prop_dragon_knight_" + key + "_percent");
    }

    private static float BuffPercent(DragonKnightAttibute.Type type, List<BattleBuff> buffs)
    {
        float percent = 0f;
        if (buffs == null)
            return percent;
        for (int i = 0; i < buffs.Count; i++)
        {
            // Null entries and buffs of other types are skipped; the percents of all matching
            // buffs add up.
            if (buffs[i] != null && buffs[i].Type == type)
                percent += buffs[i].Percent;
        }
        return percent;
    }

    #endregion

    #region calculations

    public int CalcAttributeOutBattle(float baseValue, DragonKnightAttibute.Type type, bool isEvil, List<BattleBuff> buffs, DragonKnightData dkData)
    {
        if (dkData == null)
            return Mathf.RoundToInt(baseValue);
        // With base 100, flat bonus 20 and percent 0.1, the value is (100 + 20) * 1.1 = 132.
        float value = (baseValue + FlatBonus(type, dkData)) * (1f + PercentBonus(type, dkData));
        return Mathf.RoundToInt(value);
    }

    public int CalcAttributeInBattleFromOutBattle(float outBattleValue, DragonKnightAttibute.Type type, bool isEvil, List<BattleBuff> buffs, DragonKnightData dkData)
    {
        // Rounds up, so 133 with buffs of 0.25 gives 166.25, which becomes 167.
        return Mathf.CeilToInt(outBattleValue * (1f + BuffPercent(type, buffs)));
    }

    public int CalcAttributeInBattle(float baseValue, DragonKnightAttibute.Type type, bool isEvil, List<BattleBuff> buffs, DragonKnightData dkData)
    {
        // The out-of-battle value is rounded to an int before the buff percent is applied.
        int outValue = CalcAttributeOutBattle(baseValue, type, isEvil, buffs, dkData);
        return CalcAttributeInBattleFromOutBattle(outValue, type, isEvil, buffs, dkData);
    }

    /// <summary>
    /// The share the buffs add to the attribute in battle.
    /// </summary>
    public float GetAttributePercent(DragonKnightAttibute.Type type, bool isEvil, List<BattleBuff> buffs, DragonKnightData dkData)
    {
        return BuffPercent(type, buffs);
    }

    /// <summary>
    /// A value run through a benefit calculation row, with the given benefits (property short key
    /// to value) as its parameters.
    /// </summary>
    public int GetFinalData(int baseValue, string calcId, Dictionary<string, float> benefits)
    {
        BenefitCalcInfo info = ConfigManager.inst.DB_BenefitCalc.GetData(calcId);
        // A missing calculation row returns the base unchanged.
        if (info == null)
            return baseValue;
        float p1 = SumBenefits(info.param1, benefits);
        float p2 = SumBenefits(info.param2, benefits);
        float result;
        switch (info.formula)
        {
            case BenefitCalcInfo.Formula.FORMULA_1:
                result = BenefitCalcInfo.BenefitFormula1(baseValue, p1, p2);
                break;
            case BenefitCalcInfo.Formula.FORMULA_3:
                // FORMULA_3 chains the two formulas: formula 1 applies only p1, then formula 2
                // applies only p2 to that result.
                result = BenefitCalcInfo.BenefitFormula2(BenefitCalcInfo.BenefitFormula1(baseValue, p1, 0f), 0f, p2);
                break;
            case BenefitCalcInfo.Formula.FORMULA_4:
                result = BenefitCalcInfo.BenefitFormula4(baseValue, p1, p2);
                break;
            default:
                // Every other formula, FORMULA_2 included, goes through formula 2.
                result = BenefitCalcInfo.BenefitFormula2(baseValue, p1, p2);
                break;
        }
        return Mathf.RoundToInt(result);
    }

    private static float SumBenefits(string[] propertyIds, Dictionary<string, float> benefits)
    {
        float sum = 0f;
        if (propertyIds == null || benefits == null)
            return sum;
        for (int i = 0; i < propertyIds.Length; i++)
        {
            if (string.IsNullOrEmpty(propertyIds[i]))
                continue;
            // Each listed property is matched by its short key first, then by the raw id, and adds
            // at most once per listing.
            PropertyDefinition def = ConfigManager.inst.DB_Properties[propertyIds[i]];
            float value;
            if (def != null && benefits.TryGetValue(def.ShortKey, out value))
                sum += value;
            else if (benefits.TryGetValue(propertyIds[i], out value))
                sum += value;
        }
        return sum;
    }

    #endregion

    #region the player's own knight

    /// <summary>
    /// The knight's base value of an attribute at its level.
    /// </summary>
    public int GetLevelBaseValue(DragonKnightAttibute.Type type, DragonKnightData dkData)
    {
        if (dkData == null)
            return 0;
        DragonKnightLevelInfo level = ConfigManager.inst.DB_DragonKnightLevel.GetByLevel(dkData.Level);
        // A level with no row gives 0 for every attribute.
        if (level == null)
            return 0;
        switch (type)
        {
            case DragonKnightAttibute.Type.Strong: return level.strength;
            case DragonKnightAttibute.Type.Intelligence: return level.intelligent;
            case DragonKnightAttibute.Type.Armor: return level.armor;
            case DragonKnightAttibute.Type.Constitution: return level.constitution;
            case DragonKnightAttibute.Type.Damge: return level.attack;
            case DragonKnightAttibute.Type.Defense: return level.defence;
            case DragonKnightAttibute.Type.Health: return level.health;
            case DragonKnightAttibute.Type.MP: return level.mana;
            case DragonKnightAttibute.Type.MagiceDamge: return level.magic;
            case DragonKnightAttibute.Type.HPEff: return level.healthRecovery;
            case DragonKnightAttibute.Type.MPEff: return level.manaRecovery;
            // Speed, Rebund and StaminaEff have no level column and start from 0.
            default: return 0;
        }
    }

    /// <summary>
    /// Out-of-battle value of a knight's attribute, with the property-rate share of its primary
    /// attributes for the derived ones.
    /// </summary>
    public int CalcKnightAttribute(DragonKnightAttibute.Type type, DragonKnightData dkData)
    {
        float value = CalcAttributeOutBattle(GetLevelBaseValue(type, dkData), type, false, null, dkData);
        if (dkData != null)
        {
            // Each primary adds its share only to attack, magic, defence, health and mana; for the
            // primaries themselves PrimaryShare returns 0.
            value += PrimaryShare(type, DragonKnightAttibute.Type.Strong, "strength", dkData);
            value += PrimaryShare(type, DragonKnightAttibute.Type.Intelligence, "intelligent", dkData);
            value += PrimaryShare(type, DragonKnightAttibute.Type.Armor, "armor", dkData);
            value += PrimaryShare(type, DragonKnightAttibute.Type.Constitution, "constitution", dkData);
        }
        // The shares add as floats and are rounded once, here.
        return Mathf.RoundToInt(value);
    }

    private float PrimaryShare(DragonKnightAttibute.Type type, DragonKnightAttibute.Type primary, string rateId, DragonKnightData dkData)
    {
        // The rate row is looked up by the primary's name, such as "strength".
        DragonKnightPropertyRateStaticInfo rate = ConfigManager.inst.DBDragonKnightPropertyRate.GetData(rateId);
        if (rate == null)
            return 0f;
        float factor;
        switch (type)
        {
            case DragonKnightAttibute.Type.Damge: factor = rate.Attack; break;
            case DragonKnightAttibute.Type.MagiceDamge: factor = rate.Magic; break;
            case DragonKnightAttibute.Type.Defense: factor = rate.Defence; break;
            case DragonKnightAttibute.Type.Health: factor = rate.Health; break;
            case DragonKnightAttibute.Type.MP: factor = rate.Mana; break;
            default: return 0f;
        }
        if (factor == 0f)
            return 0f;
        // The primary's own out-of-battle value, bonuses included, times the factor. For example,
        // 50 strength at an Attack rate of 2 adds 100 attack.
        return CalcAttributeOutBattle(GetLevelBaseValue(primary, dkData), primary, false, null, dkData) * factor;
    }

    public int CalcDragonKnightAttribute(DragonKnightAttibute.Type type)
    {
        return CalcKnightAttribute(type, PlayerData.inst.dragonKnightData);
    }

    public int DragonKnightOutBattleHealthAttribute
    {
        get { return CalcDragonKnightAttribute(DragonKnightAttibute.Type.Health); }
    }

    /// <summary>
    /// The knight's current health or mana in the dungeon (uid 0: the player's own knight).
    /// </summary>
    public int GetCurrentAttibuteValueInDungen(DragonKnightAttibute.Type type, long uid = 0)
    {
        // uid 0 or below reads the player's own knight; a positive uid reads that knight from the
        // local DB.
        DragonKnightData dkData = uid > 0 ? DBManager.inst.DB_DragonKnight.Get(uid) : PlayerData.inst.dragonKnightData;
        int max = CalcKnightAttribute(type, dkData);
        if (dkData == null)
            return max;
        int current = dkData.GetAttibute(type);
        // With a max of 500, a stored 0 or 620 reads as 500 and a stored 300 reads as 300; a
        // stored value of 0 therefore shows as full.
        if (current <= 0 || current > max)
            return max;
        return current;
    }

    #endregion
}
