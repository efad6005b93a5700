/*
 * Static helpers for hero summoning. Summon posts a temple summon request and wraps the reply in a
 * HeroRecruitPayload. GetRecruitText builds the legend slot's tip from the activity config and the
 * player's pity counter. GetSummonCount reduces the special summon count to a position within a
 * 10-summon cycle.
 */
using DB;
using I2.Loc;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;


public static class HeroRecruitUtils
{
    public static void Summon(int type, bool free, System.Action<bool, HeroRecruitPayload> callback)
    {
        // Posted keys: "type" and "free" (1 or 0).
        Hashtable postData = new Hashtable();
        postData["type"] = type;
        postData["free"] = free ? 1 : 0;

        MessageHub.inst.GetPortByAction("Legend:templeSummon").SendRequest(postData, (bool success, object data) =>
        {
            // The payload is built whether or not the request succeeded; the callback gets the
            // success flag separately.
            HeroRecruitPayload payload = new HeroRecruitPayload();
            payload.Initialize(data);
            if (callback != null)
            {
                callback(success, payload);
            }
        }, true);
    }

    public static string GetRecruitText(int type)
    {
        // Only the legend summon type has tip text.
        if (type != (int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND)
        {
            return string.Empty;
        }

        ParliamentHeroSummonGroupInfo summonInfo = ConfigManager.inst.DB_ParliamentHeroSummonGroup.Get(((int)HeroRecruitData.SUMMON_TYPE.SUMMON_TYPE_LEGEND).ToString());
        ParliamentHeroInfo heroInfo = ConfigManager.inst.DB_ParliamentHero.Get(summonInfo.activityHero);
        //调用后台的时区将字符串转为long型时间戳
        long endTime = Utils.DateTime2ServerTime(summonInfo.activityEndTime);

        // While the activity runs, the tips name the activity hero.
        if (NetServerTime.inst.ServerTimestamp <= endTime)
        {
            // A count of 9 means the next summon is the tenth of the cycle, so the guaranteed tip
            // is shown.
            if (GetSummonCount() == THE_LAST_TIME)
            {
                Dictionary<string, string> parasDesc = new Dictionary<string, string>();
                parasDesc["0"] = heroInfo.Name;
                return ScriptLocalization.GetWithPara("hero_summon_guaranteed_purple_name_tip", parasDesc, true);
            }        

            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras["0"] = heroInfo.Name;
            // Summons left before the guaranteed one: 10 - count - 1. For example, a count of 6
            // gives 3.
            paras["1"] = (TOTAL_TIMES - GetSummonCount() - 1).ToString();
            return ScriptLocalization.GetWithPara("hero_summon_condition_purple_probability_description", paras, true);
        }

        if (GetSummonCount() == THE_LAST_TIME)
        {
            return Utils.XLAT("hero_summon_guaranteed_purple_tip");
        }

        Dictionary<string, string> parasSimple = new Dictionary<string, string>();
        parasSimple["0"] = (TOTAL_TIMES - GetSummonCount() - 1).ToString();
        return ScriptLocalization.GetWithPara("hero_summon_master_circle_tip", parasSimple, true);
    }

    public static ParliamentHeroSummonGroupInfo GetSummonGroupInfo(int type)
    {
        ParliamentHeroSummonGroupInfo summonInfo = ConfigManager.inst.DB_ParliamentHeroSummonGroup.Get(type.ToString());
        return summonInfo;
    }

    public static long GetSummonCount()
    {
        LegendTempleData data = DBManager.inst.DB_LegendTemple.Get(PlayerData.inst.uid);
        if (data != null)
        {
            // The count wraps every 10; for example, 23 becomes 3. A player with no temple data
            // counts as 0.
            return data.SpecialSummonCount % TOTAL_TIMES;
        }
        else
        {
            return 0;
        }
    }

    public const int THE_LAST_TIME = 9;
    public const int TOTAL_TIMES = 10;
}
