/*
 * Builds the list of kingdoms a player has lived in, for showing as a relocation history. The Data
 * property builds a new list on every read: forty generated rows under the debug flag, or else one
 * row per relocation record plus a closing row for the current kingdom. OnFetchData asks the
 * server for history separately. OnDataCallback decodes each entry through
 * KingdomHistoryData.Decode into the private list and sorts that list by time. The nested
 * KingdomHistoryData type holds one row and derives its display name, time label and alliance name
 * by comparing its kingdom with the player's live world id.
 */
using System.Collections.Generic;
using System.Collections;
using DB;
using UI;

public class KingdomHistoryPayload
{
    /// <summary>
    /// Created on the first read of Instance; the public constructor can still make other
    /// instances.
    /// </summary>
    private static KingdomHistoryPayload _instance;
    /// <summary>
    /// Filled only by OnDataCallback; the same list object is cleared and refilled on each
    /// successful response.
    /// </summary>
    readonly List<KingdomHistoryData> _data = new List<KingdomHistoryData>();
    public KingdomHistoryPayload()
    {
        
    }

    public static KingdomHistoryPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new KingdomHistoryPayload();
            }

            return _instance;
        }
    }

    /// <summary>
    /// The result arrives later through OnDataCallback; null is passed as the request parameters.
    /// </summary>
    public void OnFetchData()
    {
        RequestManager.inst.SendRequest("kingdomMigrate:getKingdomHistory", null, (bool success, object result) => {OnDataCallback(success, result); });
    }

    /// <summary>
    /// A new list is built on every read, so the caller owns it and changes to it are not kept.
    /// </summary>
    public List<KingdomHistoryData> Data
    {
        get
        {
            if (Utils.IsDebugTest)
            {
                List<KingdomHistoryData> data = new List<KingdomHistoryData>();
                // Example row i = 2: kingdom 3, level 3, rank 2, time 172800 seconds (two days)
                // before server now.
                for (int i = 0; i < 40; ++i)
                {
                    KingdomHistoryData item = new KingdomHistoryData();
                    item.kingdomId = i + 1;
                    // 24 * 3600 = 86400 seconds, so each debug row is one day older than the one
                    // before.
                    item.time = NetServerTime.inst.ServerTimestamp - i * 24 * 3600;
                    item.level = i + 1;
                    item._kingdomName = "Kingdom~~" + (i + 1);
                    item.rank = i;
                    item.allianceTag = "ABC";
                    item.allianceName = "AllianName" + (i + 1);
                    data.Add(item);
                }
                return data;
            }
            else
            {
                List<KingdomHistoryData> data = new List<KingdomHistoryData>();
                // With no relocation record, the list holds only the current-kingdom row added
                // below.
                if (PlayerData.inst.userData.RelocationInfo != null)
                {
                    List<RelocationHistoryInfo> infos = PlayerData.inst.userData.RelocationInfo.relocationHistory;
                    for (int i = 0; i < infos.Count; ++i)
                    {
                        KingdomHistoryData item = new KingdomHistoryData();
                        item.kingdomId = infos[i].WorldID;
                        item.time = infos[i].Time;
                        item.level = infos[i].Level;
                        item.rank = infos[i].PowerRank;
                        data.Add(item);
                    }
                }
                // Closing row for the kingdom the player is in now; it sets no rank, name or
                // alliance fields.
                KingdomHistoryData c = new KingdomHistoryData();
                c.kingdomId = PlayerData.inst.userData.world_id;
                // The current row takes the last relocation record's time; e.g. records at times
                // 100 and 500 give the current row time 500, which TimeLabel shows as an arrival.
                if (data.Count > 0)
                {
                    c.time = data[data.Count - 1].time;
                }
                else
                {
                    // With no relocation history, the row uses the account's CTime instead.
                    c.time = PlayerData.inst.userData.CTime;
                }
                // Level comes from the live stronghold level, not from a stored history value.
                c.level = PlayerData.inst.CityData.mStronghold.mLevel;
                data.Add(c);
                return data;
            }
        }
    }

    void OpenDlg()
    {
    }
    /// <summary>
    /// On failure nothing changes and the previous list stays. On success the list is cleared
    /// first, so a response without a usable "history" list leaves it empty.
    /// </summary>
    private void OnDataCallback(bool success, object payload)
    {
        if (success)
        {
            _data.Clear();

            var json = payload as Hashtable;
            
            if (json != null && json.ContainsKey("history"))
            {
                if (json["history"] != null)
                {
                    var array = json["history"] as ArrayList;
                    if (array != null)
                    {
                        if (array.Count > 0)
                        {
                            for (int i = 0; i < array.Count; ++i)
                            {
                                var item = new KingdomHistoryData();
                                // Entries that are not Hashtables make Decode return false and are
                                // skipped; the rest of the response is still read.
                                if (item.Decode(array[i]))
                                {
                                    _data.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            // Ascending by time, so the oldest entry comes first.
            _data.Sort(CompareItem);
            if (_data.Count > 0)
            {
                OpenDlg();
            }
        }
    }

    /// <summary>
    /// Uses long.CompareTo, so large timestamps cannot overflow the way a subtraction could.
    /// </summary>
    int CompareItem(KingdomHistoryData a, KingdomHistoryData b)
    {
        return a.time.CompareTo(b.time);
    }

    /// <summary>
    /// Public fields set directly by Data or by Decode; rows built from relocation records leave
    /// the name and alliance fields null.
    /// </summary>
    public class KingdomHistoryData
    {
        public long kingdomId;
        public long time;
        public long level;
        public string _kingdomName;
        public long rank;
        public string allianceTag;
        public string allianceName;

        /// <summary>
        /// Falls back to "K" plus the id when no name is set; e.g. id 12 gives "K12".
        /// </summary>
        public string KingdomName
        {
            get
            {
                if (!string.IsNullOrEmpty(_kingdomName))
                {
                    return _kingdomName;
                }

                return "K" + kingdomId;
            }
        }

        /// <summary>
        /// The current kingdom's row shows an arrival label and every other row a departure label,
        /// so each row's time is read that way.
        /// </summary>
        public string TimeLabel
        {
            get
            {
                if (IsCurrent())
                {
                    return Utils.XLAT("player_profile_arrival_time");
                }
                return Utils.XLAT("player_profile_departure_time");
            }
        }

        /// <summary>
        /// Compares with the live world id, so the result changes if the player relocates after the
        /// row was built.
        /// </summary>
        public bool IsCurrent()
        {
            return PlayerData.inst.userData.world_id == kingdomId;
        }

        /// <summary>
        /// For the current kingdom the live alliance full name is used and the row's own fields are
        /// ignored. For other rows the tag is bracketed in front of the name, e.g. tag "ABC" and
        /// name "Foo" give "[ABC]Foo", and an empty part is left out.
        /// </summary>
        public string FullAllainceName
        {
            get
            {
                if (IsCurrent())
                {
                    if (PlayerData.inst.allianceData != null)
                    {
                        return PlayerData.inst.allianceData.allianceFullName;
                    }
                    return string.Empty;
                }

                string kingdomAllianceName = string.Empty;

                if (!string.IsNullOrEmpty(allianceTag))
                {
                    kingdomAllianceName += "[" + allianceTag + "]";
                }
                if (!string.IsNullOrEmpty(allianceName))
                {
                    kingdomAllianceName += allianceName;
                }
                return kingdomAllianceName;
            }
        }

        /// <summary>
        /// Returns false only when the entry is not a Hashtable; each key is passed to
        /// DatabaseTools.UpdateData, which writes the matching field by reference.
        /// </summary>
        public bool Decode(object org)
        {
            var args = org as Hashtable;
            if (args == null)
                return false;
            DatabaseTools.UpdateData(args, "kingdom_id", ref kingdomId);
            DatabaseTools.UpdateData(args, "kingdom_name", ref _kingdomName);
            DatabaseTools.UpdateData(args, "time", ref time);
            DatabaseTools.UpdateData(args, "level", ref level);
            DatabaseTools.UpdateData(args, "atag", ref allianceTag);
            DatabaseTools.UpdateData(args, "alliance_name", ref allianceName);
            DatabaseTools.UpdateData(args, "rank", ref rank);
            return true;
        }
    }
}
