/*
 * Loads the main trial-stage table, with one row per stage holding its group (trialId), layer
 * (layerId), ordering number, rewards, monster and up to ten IAP ids. BuildDB fills dictionaries
 * by string id and by internalId, plus a list of rows with a non-empty id. The GetByNumber,
 * GetMin, GetMax and GetAll methods scan that list linearly, filter on trialId and, where given,
 * layerId, and compare by number. Each row's IAP ids are resolved on demand against the
 * shop-specific table reached through ConfigManager.inst. BuildDB must run before either Get
 * overload, and Clear empties all collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerlinTrialsMainInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "trial_id")]
    public long trialId;
    [Config(Name = "layer_id")]
    public long layerId;
    [Config(Name = "number")]
    public int number;
    [Config(Name = "city_level")]
    public int cityLevel;
    [Config(Name = "icon_path")]
    public string icon;
    [Config(Name = "image_path")]
    public string image;
    [Config(Name = "coordinate_x")]
    public int coordinateX;
    [Config(Name = "coordinate_y")]
    public int coordinateY;
    [Config(Name = "next_id")]
    public long nextId;
    [Config(Name = "init_march_capacity")]
    public int initMarchCapacity;
    [Config(Name = "player_unit_id")]
    public long playerUnitId;
    [Config(Name = "first_reward_id")]
    public long firstRewardId;
    [Config(Name = "daily_reward_id")]
    public long dailyRewardId;
    [Config(Name = "monster_id")]
    public long monsterId;
    [Config(Name = "countdown")]
    public float countdown;
    [Config(Name = "iap_id_1")]
    public long iapId1;
    [Config(Name = "iap_id_2")]
    public long iapId2;
    [Config(Name = "iap_id_3")]
    public long iapId3;
    [Config(Name = "iap_id_4")]
    public long iapId4;
    [Config(Name = "iap_id_5")]
    public long iapId5;
    [Config(Name = "iap_id_6")]
    public long iapId6;
    [Config(Name = "iap_id_7")]
    public long iapId7;
    [Config(Name = "iap_id_8")]
    public long iapId8;
    [Config(Name = "iap_id_9")]
    public long iapId9;
    [Config(Name = "iap_id_10")]
    public long iapId10;

    public string LocName
    {
        get { return Utils.XLAT(name); }
    }

    public string IconPath
    {
        get { return icon; }
    }

    public string CityImagePath
    {
        // cityLevel is clamped into 1..CityPrefabNames.Length before formatting: 0 or below gives
        // "lv1", and if that array had 10 entries, cityLevel 12 would give "lv10".
        get { return string.Format("Prefab/Tiles/tiles_stronghold_lv{0}", Mathf.Min(Mathf.Max(1, cityLevel), MapUtils.CityPrefabNames.Length)); }
    }

    public string MonsterImagePath
    {
        get { return image; }
    }

    public long[] IapIdArray
    {
        get
        {
            // Builds a new ten-element array on every read; zero or unused slots are not removed
            // here, and MerlinTrialsIapInfoList drops ids that resolve to no shop row.
            return new long[] {iapId1, iapId2, iapId3, iapId4, iapId5, iapId6, iapId7, iapId8, iapId9, iapId10};
        }
    }

    public List<MerlinTrialsShopSpecificInfo> MerlinTrialsIapInfoList
    {
        get
        {
            List<MerlinTrialsShopSpecificInfo> allShopSpecificInfoList = new List<MerlinTrialsShopSpecificInfo>();
            // IapIdArray is never null and each read allocates a fresh array, so this check always
            // passes.
            if (IapIdArray != null)
            {
                for (int i = 0; i < IapIdArray.Length; i++)
                {
                    // Looks up by internalId in the shop-specific table; ids with no row come back
                    // null and are skipped, so the rest keep their slot order 1 to 10.
                    MerlinTrialsShopSpecificInfo shopSpecificInfo = ConfigManager.inst.DB_MerlinTrialsShopSpecific.Get(IapIdArray[i]);
                    if (shopSpecificInfo != null)
                    {
                        allShopSpecificInfoList.Add(shopSpecificInfo);
                    }
                }
            }
            return allShopSpecificInfoList;
        }
    }

    public Int32 TrialIndex
    {
        get
        {
            // Only the last character of id is parsed, so "1203" gives 3, "10" gives 0, and a
            // non-digit last character gives 0 because TryParse leaves result at 0 on failure.
            string order = id.Substring(id.Length - 1);
            int result = 0;
            int.TryParse(order, out result);
            return result;
        }
    }
}

public class ConfigMerlinTrialsMain
{

    private Dictionary<string, MerlinTrialsMainInfo> _datas;
    private Dictionary<long, MerlinTrialsMainInfo> _dicByUniqueId;
    /// <summary>
    /// The reference is readonly, so Clear empties it in place, and callers holding the list from
    /// GetInfoList see it empty.
    /// </summary>
    private readonly List<MerlinTrialsMainInfo> _merlinTrialsMainInfoList = new List<MerlinTrialsMainInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<MerlinTrialsMainInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        var enumerator = _datas.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _merlinTrialsMainInfoList.Add(enumerator.Current);
            }
        }
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
        }
        if (_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
        }
        if (_merlinTrialsMainInfoList != null)
        {
            _merlinTrialsMainInfoList.Clear();
        }
    }

    public List<MerlinTrialsMainInfo> GetInfoList()
    {
        return _merlinTrialsMainInfoList;
    }

    public MerlinTrialsMainInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public MerlinTrialsMainInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }

    /// <summary>
    /// Returns the first row in list order with a matching group and number, after the int number
    /// field is widened to long for the comparison; null when none matches.
    /// </summary>
    public MerlinTrialsMainInfo GetByNumber(long groupId, long number)
    {
        for (int i = 0, count = _merlinTrialsMainInfoList.Count; i < count; ++i)
        {
            MerlinTrialsMainInfo info = _merlinTrialsMainInfoList[i];
            if (info.trialId == groupId && info.number == number)
            {
                return info;
            }
        }
        return null;
    }

    public MerlinTrialsMainInfo GetMin(long groupId, long layerId)
    {
        // Starting at 9999 means rows numbered 9999 or more are never picked; null, not a row,
        // comes back when the group and layer have no rows.
        int minNumber = 9999;
        MerlinTrialsMainInfo minNumberInfo = null;
        for (int i = 0, count = _merlinTrialsMainInfoList.Count; i < count; ++i)
        {
            MerlinTrialsMainInfo info = _merlinTrialsMainInfoList[i];
            if (info.trialId == groupId && info.layerId == layerId && info.number < minNumber)
            {
                minNumber = info.number;
                minNumberInfo = info;
            }
        }
        return minNumberInfo;
    }

    public MerlinTrialsMainInfo GetMax(long groupId, long layerId)
    {
        // Starts at 0, so only positive numbers qualify; e.g. numbers 1, 4, 2 in the layer give
        // the row with 4, and no match gives null.
        int max = 0;
        MerlinTrialsMainInfo maxNumberInfo = null;
        for (int i = 0, count = _merlinTrialsMainInfoList.Count; i < count; ++i)
        {
            MerlinTrialsMainInfo info = _merlinTrialsMainInfoList[i];
            if (info.trialId == groupId && info.layerId == layerId && info.number > max)
            {
                max = info.number;
                maxNumberInfo = info;
            }
        }
        return maxNumberInfo;
    }


    /// <summary>
    /// Counts across every layer of the group; returns 0 when the group has no rows or none with a
    /// positive number.
    /// </summary>
    public int GetMaxNumByGroupId(long groupId)
    {
        int max = 0;
        for (int i = 0, count = _merlinTrialsMainInfoList.Count; i < count; ++i)
        {
            MerlinTrialsMainInfo info = _merlinTrialsMainInfoList[i];
            if (info.trialId == groupId && info.number > max)
            {
                max = info.number;
            }
        }
        return max;
    }

    /// <summary>
    /// from small to big
    /// </summary>
    public List<MerlinTrialsMainInfo> GetAllByLayerId(long groupId, long layerId)
    {
        // Collects the matching rows, then sorts them by number ascending; List.Sort is not
        // stable, so rows that share a number may come out in any order.
        List<MerlinTrialsMainInfo> result = new List<MerlinTrialsMainInfo>();
        for (int i = 0, count = _merlinTrialsMainInfoList.Count; i < count; ++i)
        {
            MerlinTrialsMainInfo info = _merlinTrialsMainInfoList[i];
            if (info.trialId == groupId && info.layerId == layerId)
            {
                result.Add(info);
            }
        }
        result.Sort((MerlinTrialsMainInfo x, MerlinTrialsMainInfo y) => x.number.CompareTo(y.number));
        return result;
    }

    /// <summary>
    /// Like GetAllByLayerId but spans all layers of the group, so numbers from different layers are
    /// interleaved by value.
    /// </summary>
    public List<MerlinTrialsMainInfo> GetAllByGroup(long groupId)
    {
        List<MerlinTrialsMainInfo> result = new List<MerlinTrialsMainInfo>();
        for (int i = 0, count = _merlinTrialsMainInfoList.Count; i < count; ++i)
        {
            MerlinTrialsMainInfo info = _merlinTrialsMainInfoList[i];
            if (info.trialId == groupId)
            {
                result.Add(info);
            }
        }
        result.Sort((MerlinTrialsMainInfo x, MerlinTrialsMainInfo y) => x.number.CompareTo(y.number));
        return result;
    }
}
