/*
 * Holds the dragon emblem table. Each DragonEmblemInfo row carries its item id, quality, level,
 * benefits and texture path helpers, while ConfigDragonEmblem parses the table into a string-keyed
 * and an internal-id-keyed dictionary and runs scans over the rows. BuildDB copies each row's
 * three numbered benefit fields into fixed three-slot arrays, and DragonEmblemInfo.GetBenefits
 * reads those arrays, so rows must pass through BuildDB before their benefits are read. Name and
 * image properties go to the item table by itemID on every access. Clear drops both dictionaries,
 * and BuildDB has to run again before further lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DragonEmblemInfo
{
    public const string ICON_PATH_PREFIX = "Texture/ItemIcons/";
    public const string FRAME_PATH_PREFIX = "Texture/Equipment/frame_equipment_";
    public const string CATEGORY_PATH_PREFIX = "Texture/Equipment/icon_equipment_";

    /// <summary>
    /// Internal identification name. Could be assigned at DBManager.LoadTable
    /// </summary>
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "item_id")]
    public long itemID;

    [ConfigAttribute(Name = "slot_type")]
    public string slotType;

    [ConfigAttribute(Name = "emblem_type")]
    public long emblemType;

    [ConfigAttribute(Name = "level")]
    public long level;

    [ConfigAttribute(Name = "quality")]
    public long quality;

    [ConfigAttribute(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefits;

    [ConfigAttribute(Name = "benefit_rep_level_min_1")]
    public long benefitReqLevel_1;

    [ConfigAttribute(Name = "benefit_rep_level_min_2")]
    public long benefitReqLevel_2;

    [ConfigAttribute(Name = "benefit_rep_level_min_3")]
    public long benefitReqLevel_3;

    [ConfigAttribute(Name = "order_1")]
    public string benefitIndex_1;

    [ConfigAttribute(Name = "order_2")]
    public string benefitIndex_2;

    [ConfigAttribute(Name = "order_3")]
    public string benefitIndex_3;

    [ConfigAttribute(Name = "essence_req_to_next")]
    public long essenceReqToNext;

    [ConfigAttribute(Name = "essence_contain")]
    public long essenceContain;

    [ConfigAttribute(Name = "next_level_id")]
    public long nextLevelID;

    [ConfigAttribute(Name = "power")]
    public long power;

    [ConfigAttribute(Name = "handbook_id")]
    public long handbookID;

    /// <summary>
    /// Filled on the first GetBenefits call and returned as the same list after that.
    /// </summary>
    private List<Benefits.BenefitValuePair> benefitList;
    /// <summary>
    /// These arrays have three slots, indexed 0 to 2, which ConfigDragonEmblem.BuildDB fills from
    /// the _1, _2 and _3 fields.
    /// </summary>
    public long[] benefitReqLevelList = new long[3];
    public string[] benefitIndexList = new string[3];

    /// <summary>
    /// Dragon knight rings get a fixed icon. Every other case appends the numeric value of itemType
    /// to the prefix, so a type whose value is 3 gives "Texture/Equipment/icon_equipment_3".
    /// </summary>
    public static string GetCategoryPath(HeroItemType itemType, BagType bagType)
    {
        if (bagType == BagType.DragonKnight && itemType == HeroItemType.RING)
        {
            return "Texture/Equipment/icon_equipment_9";
        }
        return CATEGORY_PATH_PREFIX + ((int)itemType);
    }

    /// <summary>
    /// The row is looked up in the item table by itemID on every read; LocNameId and LocName below
    /// do the same.
    /// </summary>
    public string ImagePath
    {
        get
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemID);
            return item.ImagePath;
        }
    }

    public string QualityImagePath
    {
        get
        {
            return FRAME_PATH_PREFIX + quality;
        }
    }

    public string LocNameId
    {
        get
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemID);
            return item.Loc_Name_Id;
        }
    }

    public string LocName
    {
        get
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemID);
            return item.LocName;
        }
    }

    /// <summary>
    /// Inserts prefix before the frame file name, so prefix "big_" with quality 4 gives
    /// "Texture/Equipment/big_frame_equipment_4".
    /// </summary>
    public string GetQualityImagePathByPrefix(string prefix)
    {
        return "Texture/Equipment/" + prefix + "frame_equipment_" + quality;
    }

    /// <summary>
    /// Each of the three order entries is a property key, which DB_Properties maps to an
    /// InternalID. The benefit pair with that id is then taken from the parsed benefits. The result
    /// follows the order_1 to order_3 sequence rather than the parsed order, and a key with no
    /// matching pair adds Find's default value.
    /// </summary>
    public List<Benefits.BenefitValuePair> GetBenefits()
    {
        if (benefitList == null)
        {
            benefitList = new List<Benefits.BenefitValuePair>();

            List<Benefits.BenefitValuePair> result = benefits.GetBenefitsPairs();
            for (int i = 0; i < benefitIndexList.Length; i++)
            {
                string benefitIndex = benefitIndexList[i];
                long internalID = ConfigManager.inst.DB_Properties[benefitIndex].InternalID;
                Benefits.BenefitValuePair target = result.Find(x => x.internalID == internalID);
                benefitList.Add(target);
            }
        }
        return benefitList;
    }
}

public class ConfigDragonEmblem
{
    Dictionary<string, DragonEmblemInfo> datas;
    private Dictionary<long, DragonEmblemInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();
    public void BuildDB(object res)
    {
        // Parses with "ID" as the string key, producing datas and the internal-id dictionary that
        // every query below scans or indexes.
        parse.Parse<DragonEmblemInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
        using (var itetor = dicByUniqueId.GetEnumerator())
        {
            while (itetor.MoveNext())
            {
                DragonEmblemInfo info = itetor.Current.Value;
                info.benefitReqLevelList[0] = info.benefitReqLevel_1;
                info.benefitReqLevelList[1] = info.benefitReqLevel_2;
                info.benefitReqLevelList[2] = info.benefitReqLevel_3;
                info.benefitIndexList[0] = info.benefitIndex_1;
                info.benefitIndexList[1] = info.benefitIndex_2;
                info.benefitIndexList[2] = info.benefitIndex_3;
            }
        }
    }

    /// <summary>
    /// Builds a new list on each call, in the dictionary's enumeration order.
    /// </summary>
    public List<DragonEmblemInfo> GetInfoList()
    {
        List<DragonEmblemInfo> targetList = new List<DragonEmblemInfo>();
        using (var itetor = dicByUniqueId.GetEnumerator())
        {
            while (itetor.MoveNext())
            {
                targetList.Add(itetor.Current.Value);
            }
        }
        return targetList;
    }

    public DragonEmblemInfo GetInfo(long internalID)
    {
        DragonEmblemInfo res = null;
        dicByUniqueId.TryGetValue(internalID, out res);
        return res;
    }

    /// <summary>
    /// Compares the argument against itemID and returns the first row found, or null.
    /// </summary>
    public DragonEmblemInfo GetInfoByItemID(long internalID)
    {
        using (var itetor = dicByUniqueId.GetEnumerator())
        {
            while (itetor.MoveNext())
            {
                if (itetor.Current.Value.itemID == internalID)
                {
                    return itetor.Current.Value;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Gives the highest level among rows of the given quality; for example, levels 1 to 10 at
    /// quality 3 give 10. Returns -1 when no row has that quality.
    /// </summary>
    public long GetMaxEnhanceLevel(long quality)
    {
        long maxLevel = -1;
        using (var itetor = dicByUniqueId.GetEnumerator())
        {
            while (itetor.MoveNext())
            {
                DragonEmblemInfo info = itetor.Current.Value;
                if (info.quality == quality && info.level > maxLevel)
                {
                    maxLevel = itetor.Current.Value.level;
                }
            }
        }
        return maxLevel;
    }

    /// <summary>
    /// Gives each distinct emblemType in first-seen order; the Contains check keeps duplicates out.
    /// </summary>
    public List<long> GetTypeList()
    {
        List<long> targetList = new List<long>();
        using (var itetor = dicByUniqueId.GetEnumerator())
        {
            while (itetor.MoveNext())
            {
                DragonEmblemInfo info = itetor.Current.Value;
                if (!targetList.Contains(info.emblemType))
                {
                    targetList.Add(info.emblemType);
                }
            }
        }
        return targetList;
    }

    public void Clear()
    {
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
