/*
 * Describes quest groups and loads them through ConfigParse, which fills one map by string ID and
 * one by internal id from fields tagged with ConfigAttribute. Each QuestGroupInfo turns its data
 * into display text through Utils.XLAT and into a list of reward objects, and lists up to three
 * dialogues. ConfigQuestGroup's lookups index the maps directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestGroupInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;
    [ConfigAttribute(Name = "loc_name_id")]
    public string loc_name_id;
    [ConfigAttribute(Name = "desc")]
    public string Desc;
    [ConfigAttribute(Name = "sacrifice_crystal_price")]
    public long SacrificeCrystal;
    [ConfigAttribute(Name = "valor_coin_price")]
    public long ValorCoin;
    [ConfigAttribute(Name = "fund")]
    public long Fund;
    [ConfigAttribute(Name = "honor")]
    public long Honor;
    [ConfigAttribute(Name = "dialogue_id_1")]
    public long Dialogue1;
    [ConfigAttribute(Name = "dialogue_id_2")]
    public long Dialogue2;
    [ConfigAttribute(Name = "dialogue_id_3")]
    public long Dialogue3;
    [ConfigAttribute(Name = "rank")]
    public long Rank;

    /// <summary>
    /// Keeps positive ids in the order 1, 2, 3. For example, Dialogue1 = 0, Dialogue2 = 5 and
    /// Dialogue3 = 7 give [5, 7].
    /// </summary>
    public List<long> GetDialogues()
    {
        List<long> dialogues = new List<long>();
        if (Dialogue1 > 0)
            dialogues.Add(Dialogue1);
        if (Dialogue2 > 0)
            dialogues.Add(Dialogue2);
        if (Dialogue3 > 0)
            dialogues.Add(Dialogue3);
        return dialogues;
    }

    public string LocalDesc
    {
        get
        {
            // A null or empty Desc gives String.Empty without calling the translator.
            if (! String.IsNullOrEmpty(Desc))
            {
                return Utils.XLAT(Desc);
            }
            return String.Empty;
        }
    }

    public string LocalName
    {
        get
        {
            return Utils.XLAT(loc_name_id);
        }
    }

    public string RankDesc
    {
        get
        {
            string mRank = String.Empty;

            // Rank is cast to int, passed through Utils.GetRomaNumeralsBelowTen and then inserted
            // into the quest_first_badge_name text. The empty initial value is always overwritten.
            mRank = Utils.GetRomaNumeralsBelowTen((int)Rank);
            mRank = Utils.XLAT("quest_first_badge_name", 0, mRank);

            return mRank;
        }
    }

    public List<QuestReward> GetRewards()
    {
        List<QuestReward> questRewards = new List<QuestReward>();
        // Item rewards from Rewards come first, then fund, honor, valor coin and crystal entries,
        // each added only when above 0. Rewards must be non-null, and Fund and Honor are cast to
        // int.
        List<Reward.RewardsValuePair> rList = Rewards.GetRewards();

        for (int i = 0; i < rList.Count; ++i)
        {
            Reward.RewardsValuePair pair = rList[i];
            ConsumableReward item = new ConsumableReward(pair.internalID, pair.value);
            questRewards.Add(item);
        }

        if (Fund > 0)
        {
            AllianceFundReward fundReward = new AllianceFundReward((int)Fund);
            questRewards.Add(fundReward);
        }

        if(Honor > 0)
        {
            AllianceHonourReward honourReward = new AllianceHonourReward((int)Honor);
            questRewards.Add(honourReward);
        }

        if (ValorCoin > 0)
        {
            ValorCoinReward coinReward = new ValorCoinReward(ValorCoin);
            questRewards.Add(coinReward);
        }

        if (SacrificeCrystal > 0)
        {
            SacrificeCrystalReward crystalReward = new SacrificeCrystalReward(SacrificeCrystal);
            questRewards.Add(crystalReward);
        }

        return questRewards;
    }
}

public class ConfigQuestGroup
{
    private Dictionary<string, QuestGroupInfo> datas;
    private Dictionary<long, QuestGroupInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    public ConfigQuestGroup()
    {
    }

    public void BuildDB(System.Object res)
    {
        // The string type argument and "ID" match the first map's key type; the second out map is
        // keyed by long.
        parse.Parse<QuestGroupInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }


    public QuestGroupInfo GetData(long internalId)
    {
        // Both GetData overloads index directly, so an unknown key throws KeyNotFoundException.
        // After Clear the maps are null until BuildDB runs again.
        return dicByUniqueId[internalId];
    }

    public QuestGroupInfo GetData(string id)
    {
        return datas[id];
    }

    public void Clear()
    {
        // Both maps are set to null rather than only emptied.
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }


}
