using System;
using System.Collections.Generic;
using System.Globalization;
using DB;
using UnityEngine;

/// <summary>Player, alliance, march and job queries, and benefit descriptions.</summary>
public static partial class Utils
{
    /// <summary>The player's alliance rank (1 to 5), 0 outside an alliance.</summary>
    static long PlayerAllianceTitle()
    {
        if (PlayerData.inst.allianceId == 0 || PlayerData.inst.allianceData == null)
            return 0;
        AllianceMemberData member = PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid);
        return member != null ? member.title : 1;
    }

    public static bool IsR5Member()
    {
        return PlayerAllianceTitle() == (long)AllianceManager.Rank.R5;
    }

    public static bool IsR4Member()
    {
        return PlayerAllianceTitle() == 4;
    }

    /// <summary>Level the player's alliance has researched on its dragon altar (temple) line, 0 when none.</summary>
    public static int GetPlayerAllianceTempleLevel()
    {
        if (PlayerData.inst.allianceId == 0)
            return 0;
        AllianceTechData tech = DBManager.inst.DB_AllianceTech.GetCurAllicenTechByType("alliance_temple_level_1");
        AllianceTechInfo info = tech != null ? ConfigManager.inst.DB_AllianceTech.GetItem(tech.researchId) : null;
        return info != null ? info.Level : 0;
    }

    /// <summary>Job event of a boost's timer: the JobEvent named JOB_BOOST_ and the boost type in capitals.</summary>
    public static JobEvent BoostType2JobEvent(BoostType type)
    {
        JobEvent e;
        return Enum.TryParse("JOB_BOOST_" + type.ToString().ToUpperInvariant(), out e) ? e : JobEvent.JOB_UNKNOWN;
    }

    /// <summary>Whether a boost of that type is running.</summary>
    public static bool CheckBoostIsStart(BoostType type)
    {
        JobHandle job = JobManager.Instance.GetSingleJobByClass(BoostType2JobEvent(type));
        return job != null && !job.IsFinished();
    }

    /// <summary>A train job whose trainee is no troop of the unit table is the dragon hatching.</summary>
    public static bool IsDragonHatchingJob(JobHandle job)
    {
        if (job == null || job.GetJobEvent() != JobEvent.JOB_TRAIN_TROOP)
            return false;
        System.Collections.Hashtable data = job.Data as System.Collections.Hashtable;
        object troopClass = data != null ? data["troop_class"] : null;
        return troopClass == null || ConfigManager.inst.DB_Unit_Statistics.GetData(troopClass.ToString()) == null;
    }

    /// <summary>Whether another player's attack or scout is on its way to the player.</summary>
    public static bool IsSomeoneAttackMe()
    {
        MarchData.MarchType[] hostile =
        {
            MarchData.MarchType.attack, MarchData.MarchType.city_attack, MarchData.MarchType.scout,
            MarchData.MarchType.rally_attack, MarchData.MarchType.gve_rally_attack, MarchData.MarchType.rab_rally_attack
        };
        foreach (MarchData.MarchType type in hostile)
        {
            foreach (long marchId in DBManager.inst.DB_March.GetTargetListByType(type))
            {
                MarchData march = DBManager.inst.DB_March.Get(marchId);
                if (march != null && !march.IsReturn)
                    return true;
            }
        }
        return false;
    }

    /// <summary>Whether the player has troops out on the kingdom map (alliance-war marches aside).</summary>
    public static bool IsMarchInCurrentKingdom()
    {
        return DBManager.inst.DB_March.GetUsedMarchSlotCount(false) > 0;
    }

    /// <summary>Whether other players' reinforcements are in (or on their way to) the player's city.</summary>
    public static bool IsHelpedMarchInEmbassy()
    {
        foreach (MarchData march in DBManager.inst.DB_March.GetReinforceByUid(PlayerData.inst.uid))
        {
            if (march.ownerUid != PlayerData.inst.uid && !march.IsReturn)
                return true;
        }
        return false;
    }

    /// <summary>Wall defence below which the burning wall shows cracks (game config "wall_defence_limit", 0 when unset).</summary>
    public static double GetWallDefenceLimit()
    {
        GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("wall_defence_limit");
        return info != null ? info.Value : 0;
    }

    /// <summary>
    /// Whether an altar spell may target the tile; when not, message gets the localization key
    /// telling what to choose. A rival-altar spell needs another alliance's altar, area spells take
    /// any tile, other spells a player city: a foe's for harmful spells, an ally's (or the
    /// player's own) for the rest.
    /// </summary>
    public static bool CanSpellToTargetTile(TempleSkillInfo skill, TileData tile, ref string message)
    {
        long myAlliance = PlayerData.inst.allianceId;
        if (skill.TargetType == "ops_alliance_temple")
        {
            bool ok = tile.TileType == TileType.AllianceTemple && tile.AllianceID != myAlliance;
            if (!ok)
                message = "alliance_altar_cast_spell_choose_enemy_altar_desc";
            return ok;
        }
        if (skill.TargetArea > 1)
            return true;
        bool isCity = tile.TileType == TileType.City && tile.OwnerID != 0;
        bool isAlly = myAlliance != 0 && tile.AllianceID == myAlliance || tile.OwnerID == PlayerData.inst.uid;
        if (skill.IsHarmfull == 1)
        {
            if (isCity && !isAlly)
                return true;
            message = "alliance_altar_cast_spell_choose_enemy_desc";
            return false;
        }
        if (isCity && isAlly)
            return true;
        message = "alliance_altar_cast_spell_choose_ally_desc";
        return false;
    }

    /// <summary>Localized name of the dragon's tendency.</summary>
    public static string GetDragonTendencyDesc(DragonData dragon)
    {
        ConfigDragonTendencyBoostInfo info = ConfigManager.inst.DB_ConfigDragonTendencyBoost.GetData(dragon.tendency);
        return info != null ? XLAT(info.localization) : dragon.tendency.ToString();
    }

    /// <summary>A benefit value as its format shows it: "+1,200", "+15%"; seconds as a duration.</summary>
    public static string GetBenefitValueString(PropertyDefinition.FormatType format, double value)
    {
        string sign = value >= 0 ? "+" : "-";
        double abs = Math.Abs(value);
        switch (format)
        {
            case PropertyDefinition.FormatType.Integer:
                return sign + FormatThousands(((long)abs).ToString());
            case PropertyDefinition.FormatType.Percent:
                return sign + (abs * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%";
            case PropertyDefinition.FormatType.Seconds:
                return sign + ConvertSecsToString(abs);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// The value string in the positive colour when the value helps the player, otherwise in the
    /// negative colour; reverseColor is for stats where lower is better.
    /// </summary>
    public static string GetBenefitDescription(PropertyDefinition.FormatType format, double value, bool reverseColor, Color32 positive, Color32 negative)
    {
        bool good = (value >= 0) != reverseColor;
        return GetColoredString(GetBenefitValueString(format, value), good ? positive : negative);
    }

    /// <summary>Benefits by property id as "Name +value" parts joined by spaces.</summary>
    public static string GetBenefitsDesc(Dictionary<int, float> benefits)
    {
        List<string> parts = new List<string>();
        if (benefits != null)
        {
            foreach (KeyValuePair<int, float> pair in benefits)
            {
                PropertyDefinition def = ConfigManager.inst.DB_Properties[pair.Key];
                if (def != null)
                    parts.Add(def.Name + " " + GetBenefitValueString(def.Format, pair.Value));
            }
        }
        return string.Join(" ", parts.ToArray());
    }

    /// <summary>The value string of the first benefit (empty when there is none).</summary>
    public static string GetBenefitsOneDesc(Dictionary<int, float> benefits)
    {
        if (benefits != null)
        {
            foreach (KeyValuePair<int, float> pair in benefits)
            {
                PropertyDefinition def = ConfigManager.inst.DB_Properties[pair.Key];
                return def != null ? GetBenefitValueString(def.Format, pair.Value) : pair.Value.ToString(CultureInfo.InvariantCulture);
            }
        }
        return string.Empty;
    }

    /// <summary>A hero set bonus: one "Name +value" line per benefit.</summary>
    public static string GetParliamentSuitGroupBenefitDesc(List<Benefits.BenefitValuePair> benefits)
    {
        List<string> lines = new List<string>();
        foreach (Benefits.BenefitValuePair pair in benefits)
        {
            if (pair.propertyDefinition != null)
                lines.Add(pair.propertyDefinition.Name + " " + GetBenefitValueString(pair.propertyDefinition.Format, pair.value));
        }
        return string.Join("\n", lines.ToArray());
    }

    /// <summary>Condition of a set tier: "(n heroes of the set)".</summary>
    public static string GetParliamentSuitGroupCondition(ParliamentSuitGroupInfo suitGroup, int tier)
    {
        return XLAT("parliament_suit_group_condition", "0", suitGroup.AllSuitRequirement[tier], "1", suitGroup.Name);
    }

    /// <summary>Condition of a set tier naming the set's heroes.</summary>
    public static string GetParliamentSuitGroupConditionWithHeroName(ParliamentSuitGroupInfo suitGroup, int tier)
    {
        List<string> names = new List<string>();
        List<ParliamentHeroInfo> heroes = ConfigManager.inst.DB_ParliamentHero.GetParliamentHerosBySuit((int)suitGroup.internalId);
        if (heroes != null)
        {
            foreach (ParliamentHeroInfo hero in heroes)
                names.Add(hero.Name);
        }
        return XLAT("parliament_suit_group_condition_heroes", "0", suitGroup.AllSuitRequirement[tier], "1", suitGroup.Name, "2", string.Join(", ", names.ToArray()));
    }

    /// <summary>A legend skill's effect value, as its display property formats it.</summary>
    public static string GetSkillValueDesc(LegendSkillInfo skill)
    {
        float value = skill.value;
        if (skill.Benefits != null && skill.Benefits.ContainsKey(skill.Display_Effect_InternalID))
            value = skill.Benefits[skill.Display_Effect_InternalID];
        PropertyDefinition def = ConfigManager.inst.DB_Properties[skill.Display_Effect_InternalID];
        return def != null ? GetBenefitValueString(def.Format, value) : value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The player's equipped items of a bag.</summary>
    public static List<InventoryItemData> GetAllEquipedItemData(BagType bagType)
    {
        return new List<InventoryItemData>(DBManager.inst.GetInventory(bagType).GetEquippedItemsByID(PlayerData.inst.uid));
    }

    /// <summary>
    /// What a swap of one equipped item for another changes: the old item's benefits go, the new
    /// one's come, and the set resonance (by the weakest enhancement of a full set) may change.
    /// Either item may be null (equipping into an empty slot, or taking off).
    /// </summary>
    public static void GetEquipmentBenefitChangedInfo(BagType bagType, InventoryItemData newEquip, InventoryItemData oldEquip,
        out List<Benefits.BenefitValuePair> removed, out List<Benefits.BenefitValuePair> added,
        out ConfigEquipmentSuitEnhanceInfo addSuitEnhance, out ConfigEquipmentSuitEnhanceInfo delSuitEnhance)
    {
        removed = EquipmentBenefits(bagType, oldEquip);
        added = EquipmentBenefits(bagType, newEquip);
        List<InventoryItemData> before = GetAllEquipedItemData(bagType);
        List<InventoryItemData> after = new List<InventoryItemData>(before);
        if (newEquip != null)
        {
            before.RemoveAll(i => i.itemId == newEquip.itemId);
            after.RemoveAll(i => i.itemId == newEquip.itemId);
        }
        if (oldEquip != null)
        {
            after.RemoveAll(i => i.itemId == oldEquip.itemId);
            if (!before.Exists(i => i.itemId == oldEquip.itemId))
                before.Add(oldEquip);
        }
        if (newEquip != null)
            after.Add(newEquip);
        SuitEnhanceChange(bagType, before, after, out addSuitEnhance, out delSuitEnhance);
    }

    /// <summary>What re-equipping a whole outfit changed: benefits of items gone and come, and the resonance.</summary>
    public static void GetEquipmentBenefitChangeInfoAfterReequipAll(BagType bagType, List<InventoryItemData> oldEquipped, List<InventoryItemData> newEquipped,
        out List<Benefits.BenefitValuePair> removed, out List<Benefits.BenefitValuePair> added,
        out ConfigEquipmentSuitEnhanceInfo removedSuitEnhance, out ConfigEquipmentSuitEnhanceInfo addedSuitEnhance)
    {
        removed = new List<Benefits.BenefitValuePair>();
        added = new List<Benefits.BenefitValuePair>();
        foreach (InventoryItemData item in oldEquipped)
            if (!newEquipped.Exists(i => i.itemId == item.itemId))
                removed.AddRange(EquipmentBenefits(bagType, item));
        foreach (InventoryItemData item in newEquipped)
            if (!oldEquipped.Exists(i => i.itemId == item.itemId))
                added.AddRange(EquipmentBenefits(bagType, item));
        SuitEnhanceChange(bagType, oldEquipped, newEquipped, out addedSuitEnhance, out removedSuitEnhance);
    }

    /// <summary>After an equipped item's enhancement: the resonance now reached and the one before, both null when unchanged.</summary>
    public static void GetEquipmentBenefitChangeInfoAfterEnhancement(BagType bagType, InventoryItemData enhanced,
        out ConfigEquipmentSuitEnhanceInfo newSuitEnhance, out ConfigEquipmentSuitEnhanceInfo oldSuitEnhance)
    {
        List<InventoryItemData> equipped = GetAllEquipedItemData(bagType);
        ConfigEquipmentSuitEnhanceInfo now = SuitEnhance(bagType, equipped, 0, 0);
        ConfigEquipmentSuitEnhanceInfo before = SuitEnhance(bagType, equipped, enhanced.itemId, 1);
        newSuitEnhance = now != before ? now : null;
        oldSuitEnhance = now != before ? before : null;
    }

    static List<Benefits.BenefitValuePair> EquipmentBenefits(BagType bagType, InventoryItemData item)
    {
        if (item == null)
            return new List<Benefits.BenefitValuePair>();
        ConfigEquipmentPropertyInfo info = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(item.internalId, item.enhanced);
        return info != null && info.benefits != null ? info.benefits.GetBenefitsPairs() : new List<Benefits.BenefitValuePair>();
    }

    /// <summary>Resonance of a full set of six: the tier of its weakest enhancement (one item's level lowered by lower, for "before").</summary>
    static ConfigEquipmentSuitEnhanceInfo SuitEnhance(BagType bagType, List<InventoryItemData> equipped, long loweredItemId, int lower)
    {
        if (equipped.Count < 6)
            return null;
        long min = long.MaxValue;
        foreach (InventoryItemData item in equipped)
            min = Math.Min(min, item.itemId == loweredItemId ? item.enhanced - lower : item.enhanced);
        return ConfigManager.inst.DB_EquipmentSuitEnhance.GetLessEqual(min, bagType);
    }

    static void SuitEnhanceChange(BagType bagType, List<InventoryItemData> before, List<InventoryItemData> after,
        out ConfigEquipmentSuitEnhanceInfo gained, out ConfigEquipmentSuitEnhanceInfo lost)
    {
        ConfigEquipmentSuitEnhanceInfo was = SuitEnhance(bagType, before, 0, 0);
        ConfigEquipmentSuitEnhanceInfo now = SuitEnhance(bagType, after, 0, 0);
        gained = now != was ? now : null;
        lost = now != was ? was : null;
    }
}
