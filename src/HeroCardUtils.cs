/*
 * Static helpers for legend heroes in the parliament feature, combining static config tables with
 * the player's card records. Some send server requests to load heroes or to appoint and resign a
 * hero at a position. The rest derive values such as max level, stars, fragment and experience
 * costs, suit counts and availability flags. Missing config usually falls back to 0, 1, false or
 * an empty string rather than throwing. Most lookups go from hero id to hero config to its quality
 * row, keyed by the quality as a string.
 */
using System;
using System.Collections;
using DB;
using UnityEngine;

public class HeroCardUtils
{
    /*
     * 加载英灵数据
     */
    public static void LoadHeroCardData(System.Action<bool, object> callback = null)
    {
        MessageHub.inst.GetPortByAction("legend:getHeroList").SendRequest(null, callback);
    }

    /*
     * 加载英灵数据
     */
    public static void LoadHeroCardDataByLoader()
    {
        // Skips loading only when the parliament is still locked and the player has no alliance
        // (allianceId 0 or below).
        if (!IsParliamentUnlocked() && PlayerData.inst.allianceId <= 0)
        {
            return;
        }
        MessageHub.inst.GetPortByAction("legend:getHeroList").SendLoader(null, null, true, false);
    }

    /*
     * 任命
     */
    public static void AppointPosition(long uid, long legendId, int position, Action<bool, object> callback = null)
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("uid", uid);
        hashtable.Add("legend_id", legendId);
        hashtable.Add("position", position);
        MessageHub.inst.GetPortByAction("Legend:appointLegend").SendRequest(hashtable, callback);
    }

    /*
     * 卸任
     */
    public static void ResignPosition(long uid, int position, Action<bool, object> callback = null)
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("uid", uid);
        hashtable.Add("position", position);
        MessageHub.inst.GetPortByAction("Legend:resignLegend").SendRequest(hashtable, callback);
    }

    public static string GetHeroTitle(long legendId)
    {
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo != null)
        {
            // The hero's ParliamentPosition, as a string, keys the parliament table whose Name is
            // the title.
            var parliamentInfo = ConfigManager.inst.DB_Parliament.Get(parliamentHeroInfo.ParliamentPosition.ToString());
            if (parliamentInfo != null)
            {
                return parliamentInfo.Name;
            }
        }
        return string.Empty;
    }

    public static int GetHeroMaxLevel(long legendId)
    {
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo != null)
        {
            var hqi = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
            if (hqi != null)
            {
                return hqi.maxLevel;
            }
        }
        // Falls back to 1 when the hero or its quality row is missing.
        return 1;
    }

    public static int GetHeroMaxStars(long legendId)
    {
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo != null)
        {
            var hqi = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
            if (hqi != null)
            {
                return hqi.maxStar;
            }
        }
        return 1;
    }

    public static long GetCurrentStars(long legendId)
    {
        // Prefers the player's own card record; unowned heroes report their quality's initial
        // star, and 1 if config is missing.
        LegendCardData legendCardData = DBManager.inst.DB_LegendCard.GetLegendCardData(PlayerData.inst.uid, legendId);
        if (legendCardData != null)
        {
            return legendCardData.Star;
        }

        // hero not loaded from server
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo != null)
        {
            var hqi = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
            if (hqi != null)
            {
                return hqi.initialStar;
            }
        }

        return 1;
    }

    /*
     * 检查英灵是否已到满星
     */
    public static bool IsHeroStarFull(long legendId)
    {
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo != null)
        {
            var hqi = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
            if (hqi != null)
            {
                long currentStar = GetCurrentStars(legendId);
                return hqi.maxStar <= currentStar;
            }
        }
        // Without config the hero never counts as full.
        return false;
    }

    public static long GetCurrentFragments(long legendId)
    {
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo != null)
        {
            // Reads the chip count from the hero's config entry, not from the player's card data.
            return parliamentHeroInfo.ChipCount;
        }
        return 0;
    }

    public static int GetNextStarFragments(long legendId)
    {
        // The star table is keyed by the current star count as a string, so this is the chip cost
        // of the next star.
        var starInfo = ConfigManager.inst.DB_ParliamentHeroStar.Get(GetCurrentStars(legendId).ToString());
        if (starInfo != null)
        {
            return starInfo.nextStarChipReq;
        }
        return 0;
    }

    /*
   * 操作英灵增加经验
   */
    public static void HeroCardAddExp(LegendCardData legendCardData, long addExp, ref long newLevel, ref long newExp)
    {
        if (legendCardData == null)
        {
            // On null both ref outputs keep the caller's values.
            return;
        }
        newLevel = legendCardData.Level;
        newExp = legendCardData.CurrentLevelXP + addExp; // 从当前级别累积经验开始升级
        long legendId = legendCardData.LegendId;
        // Spends exp level by level while below max and while the exp covers the next level's
        // cost. Example: level 1 with 30 current exp plus 100 added gives 130; if the cost from
        // level 1 is 80 and from level 2 is 100, it ends at level 2 with 50 left. Reaching max
        // level breaks out and keeps the leftover exp in newExp. A zero cost from missing config
        // lets the level rise without spending exp.
        while (newLevel < GetHeroMaxLevel(legendId) && newExp >= GetRequiredExpToNextLevel(legendId, newLevel))
        {
            newExp = newExp - GetRequiredExpToNextLevel(legendId, newLevel);
            newLevel += 1;
            if (GetHeroMaxLevel(legendId) == newLevel)
                break;
        }
    }

    /*
     * 获取当前级别升级所需经验
     */
    public static long GetRequiredExpToNextLevel(long legendId, long level)
    {
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo == null) return 0;
        var parliamentHeroQualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
        if (parliamentHeroQualityInfo == null) return 0;
        // The cost of leaving a level is read from the row for level + 1, scaled by the quality's
        // expReqRate and rounded up. Example: requireExp 100 with a rate of 1.25 gives 125.
        var heroLevelInfo = ConfigManager.inst.DB_ParliamentHeroLevel.GetByLevel(level + 1);
        if (heroLevelInfo == null) return 0;
        return Mathf.CeilToInt(heroLevelInfo.requireExp * parliamentHeroQualityInfo.expReqRate);
    }

    /*
     * 获取当前套装生效个数
     */
    public static int GetCurrentHeroSuitActiveCount(long legendId)
    {
        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendId);
        if (parliamentHeroInfo != null)
        {
            // Counts the player's cards that hold a position and share this hero's suit group; the
            // hero itself is counted only if it is assigned.
            var legendCardDataList = DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
            if (legendCardDataList != null)
            {
                int count = 0;
                for (int i = 0, len = legendCardDataList.Count; i < len; i++)
                {
                    var data = legendCardDataList[i];
                    var info = ConfigManager.inst.DB_ParliamentHero.Get(data.LegendId);
                    if (data.PositionAssigned
                        && info != null
                        && info.heroSuitGroup == parliamentHeroInfo.heroSuitGroup)
                    {
                        count += 1;
                    }
                }
                return count;
            }
        }
        return 0;
    }
    /// <summary>
    /// Same count as GetCurrentHeroSuitActiveCount, but for a suit group id given directly.
    /// </summary>
    public static int GetSuitActiveCount(long suitGroupId)
    {
        int count = 0;
        var legendCardDataList = DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
        foreach(var data in legendCardDataList)
        {
            if (!data.PositionAssigned) continue;
            var info = ConfigManager.inst.DB_ParliamentHero.Get(data.LegendId);
            if (info == null) continue;
            if (info.heroSuitGroup == suitGroupId)
            {
                count += 1;
            }
        }
        return count;
    }

    public static bool ShouldPositionShowPlus(ParliamentInfo info)
    {
        // A position shows a plus when the stronghold meets its unlock level and at least one
        // legend is listed for that position.
        bool castleLevelReached = PlayerData.inst.CityData.mStronghold.mLevel >= info.unlockLevel;
        bool hasHeroAvailable = DBManager.inst.DB_LegendCard.GetLegendListByPosition(info.GetPosition()).Count > 0;
        return castleLevelReached && hasHeroAvailable;
    }

    public static bool HasFreeSummon()
    {
        var legendTempleData = DBManager.inst.DB_LegendTemple.GetLegendTempleData();
        if (legendTempleData != null)
        {
            // FreeCD holds timestamps; any entry at or before the server time means a free summon
            // is ready.
            foreach (var item in legendTempleData.FreeCD)
            {
                if (item.Value <= NetServerTime.inst.ServerTimestamp)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool IsPositionAssigned(int position)
    {
        var heros = DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
        if (heros != null)
        {
            // Matches on OriginPosition, and the card must also be flagged as assigned.
            var hero = heros.Find(x => ((x.OriginPosition == position)) && x.PositionAssigned);
            return hero != null;
        }
        return false;
    }

    public static bool HasParliamentPositionAssign()
    {
        var parliamentInfoList = ConfigManager.inst.DB_Parliament.GetParliamentInfoList();
        if (parliamentInfoList != null)
        {
            // True when some position could take a hero (see ShouldPositionShowPlus) but nobody
            // holds it.
            var item = parliamentInfoList.Find(x => ShouldPositionShowPlus(x) && !IsPositionAssigned(x.GetPosition()));
            return item != null;
        }
        return false;
    }

    public static bool HasHeroInventoryAvailable()
    {
        var allConfigHeroes = ConfigManager.inst.DB_ParliamentHero.GetParliamentHeroInfoList();
        if (allConfigHeroes == null) return false;
        for (int i = 0, imax = allConfigHeroes.Count; i < imax; i++)
        {
            var cardData = DBManager.inst.DB_LegendCard.GetLegendCardData(PlayerData.inst.uid, allConfigHeroes[i].internalId);
            long chipCount = allConfigHeroes[i].ChipCount;
            // Owned heroes qualify for a star upgrade when chips cover the next star's cost, stars
            // are not full, a star row exists and the card level reaches that row's nextNeedLevel.
            // Unowned heroes qualify when chips cover the quality's summon cost. The first
            // qualifying hero returns true.
            if (cardData != null)
            {
                var starInfo = ConfigManager.inst.DB_ParliamentHeroStar.Get(GetCurrentStars(cardData.LegendId).ToString());
                if ( chipCount >= GetNextStarFragments(cardData.LegendId)
                    && !IsHeroStarFull(cardData.LegendId)
                    && starInfo != null
                    && cardData.Level >= starInfo.nextNeedLevel)
                {
                    return true;
                }
            }
            else
            {
                var qualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(allConfigHeroes[i].quality.ToString());
                if (qualityInfo != null)
                {
                    if (chipCount >= qualityInfo.summonChipsReq)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Maps the active count to the suit threshold it has reached, given thresholds in suits.
    /// Example with {2, 4, 6}: 1 is below the first and returns 1, 4 matches and returns 4, 5
    /// returns 4 from the step before 6, and 7 passes every entry and returns 7 itself. A null or
    /// empty array returns the count unchanged.
    /// </summary>
    public static int GetStartSuitCount(int currentActiveSuitCount, int[] suits)
    {
        if(suits != null && suits.Length > 0)
        {
            if(currentActiveSuitCount < suits[0])
            {
                return currentActiveSuitCount;
            }
            else
            {
                for (int i = 0; i < suits.Length; i++)
                {
                    if (currentActiveSuitCount == suits[i])
                    {
                        return suits[i];
                    }
                    else if(currentActiveSuitCount < suits[i] && i > 0)
                    {
                        return suits[i - 1];
                    }
                }
            }
        }

        return currentActiveSuitCount;
    }

    public static bool IsParliamentUnlocked()
    {
        var conf = ConfigManager.inst.DB_GameConfig.GetData("parliament_unlock_level");
        // Locked only when the config entry exists and its level is above the stronghold level; a
        // missing entry counts as unlocked.
        if (conf != null && conf.ValueInt > PlayerData.inst.CityData.mStronghold.mLevel)
        {
            return false;
        }
        return true;
    }
}
