/*
 * Keeps the client's cache of alliance war state: capacity limits for each rally, the ids of war
 * marches, knight reinforcement entries, a map from rally to altar, and a paged war log. LoadDatas
 * fetches the whole war list at most once per ten seconds. UpdateDatas rebuilds the caches from
 * that reply, and then loadDatasCallback fires. LoadWarDetalData refreshes a single rally entry in
 * place. Both replies also replace the rally-to-altar map that GetRallyWonderData serves to
 * RallyBuildingData.Create, and LoadLogs pages through the war log, starting over when given index
 * 0 and skipping entries it has already seen.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AllianceWarManager
{
    /// <summary>
    /// Invoked with no arguments after a successful LoadDatas reply has been applied; it is not
    /// raised on a failed reply or when LoadDatas is throttled.
    /// </summary>
    public Action loadDatasCallback = null;

    /// <summary>
    /// Capacity and occupancy for each rally, keyed by rally id; UpdateDatas rebuilds it and
    /// LoadWarDetalData patches one entry at a time.
    /// </summary>
    public Dictionary<long, WarData> warRallys = new Dictionary<long, WarData>();
    /// <summary>
    /// March ids from the last war list reply, in reply order; each element goes through UpdateData
    /// into a long that starts at 0.
    /// </summary>
    public List<long> warMarchs = new List<long>();
    public List<KnightWarData> knightMarches = new List<KnightWarData>();

    /// <summary>
    /// Starts at -11 so that the first LoadDatas passes the throttle: realtimeSinceStartup is never
    /// negative, and at startup 0 - (-11) = 11 exceeds the 10 second step.
    /// </summary>
    private float _lastLoadListTime = -_LOAD_LIST_TIME_STEP - 1;
    private const int _LOAD_LIST_TIME_STEP = 10;

    // rally wonderData
    private Dictionary<long, long> _rallyWonderData = new Dictionary<long, long>();

    /// <summary>
    /// Raised by RequestRefreshRallyDetail so that listeners redraw the rally detail tip; nothing
    /// in this class subscribes to it.
    /// </summary>
    public event Action OnRefreshRallyDetail;


    public AllianceWarManager()
    {
    }

    /// <summary>
    /// Guards OnGameModeReady so that its initial load runs once for each manager instance.
    /// </summary>
    private bool initialized = false;
    public void Init()
    {

    }

    public void Dispose()
    {

    }

    /// <summary>
    /// 请求重新刷新一次详情tip信息
    /// </summary>
    public void RequestRefreshRallyDetail()
    {
        // With no subscribers the event field is null, and this check keeps the call from
        // throwing.
        if (OnRefreshRallyDetail != null)
        {
            OnRefreshRallyDetail();
        }
    }

    /// <summary>
    /// Returns the altar id that the latest war list or detail reply stored for this rally, or -1
    /// if there is none; RallyBuildingData.Create builds a tower entry only for a value above -1.
    /// </summary>
    public long GetRallyWonderData(long rallyId)
    {
        if (_rallyWonderData.ContainsKey(rallyId))
        {
            return _rallyWonderData[rallyId];
        }
        return -1;
    }

    /// <summary>
    /// Rebuilds the rally-to-altar map from the reply's rally_wonder table, whose keys are rally
    /// ids and whose values are altar ids, both read through ToString. The map is cleared first, so
    /// a reply without that table leaves it empty. A pair is dropped when either side fails to
    /// parse or is not positive: key "12" with value "0" is skipped, while "12" with "3" stores 12
    /// -&gt; 3.
    /// </summary>
    private void ParseRallyExtraData(Hashtable data)
    {
        _rallyWonderData.Clear();
        if (data != null && data.ContainsKey("rally_wonder"))
        {
            Hashtable temp = data["rally_wonder"] as Hashtable;
            if (temp != null)
            {
                IEnumerator enu = temp.Keys.GetEnumerator();
                while (enu.MoveNext())
                {
                    if (enu.Current != null && temp[enu.Current] != null)
                    {
                        string sid = temp[enu.Current].ToString();
                        string srid = enu.Current.ToString();
                        long id = -1;
                        long rid = -1;
                        Int64.TryParse(sid, out id);
                        Int64.TryParse(srid, out rid);
                        if (id > 0 && rid > 0)
                        {
                            _rallyWonderData.Add(rid, id);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the initial war list load once. The flag is set even when the player has no alliance,
    /// so joining one later does not start this load again from here.
    /// </summary>
    public void OnGameModeReady()
    {
        if(!initialized)
        {
            if (PlayerData.inst.allianceId > 0)
            {
                // No callback is passed, so LoadDataCallback does not handle this reply.
                RequestManager.inst.SendLoader("Alliance:loadWarList", null, null, true, false);
            }
            initialized = true;            
        }
    }

    /// <summary>
    /// Fetches the details of one rally and updates only that rally's entry, creating it if needed,
    /// without rebuilding the dictionary. The reply's rally_limit table is keyed by the rally id as
    /// a string. The callback receives rallyId and runs only when the request succeeds, even if the
    /// reply held no entry for that rally.
    /// </summary>
    public void LoadWarDetalData(long rallyId, long alliance_id, Action<long> callback = null)
    {
        RequestManager.inst.SendRequest("Alliance:loadWarDetail", Utils.Hash(
            "rally_id", rallyId,
            "alliance_id", alliance_id
            ), (b, d) =>
            {
                if (b)
                {
                    var data = d as Hashtable;
                    // Replaces the whole rally-to-altar map with this reply's content, not just
                    // this rally's pair.
                    ParseRallyExtraData(data);
                    if (data != null && data.ContainsKey("rally_limit"))
                    {
                        var limitData = data["rally_limit"] as Hashtable;
                        if (limitData != null && limitData.ContainsKey(rallyId.ToString()))
                        {
                            limitData = limitData[rallyId.ToString()] as Hashtable;
                            if (warRallys.ContainsKey(rallyId))
                            {
                                // Decoding into the existing instance updates it in place, so any
                                // holder of that WarData sees the new values.
                                warRallys[rallyId].Decode(limitData);
                            }
                            else
                            {
                                var new_war_data = new WarData();
                                new_war_data.Decode(limitData);
                                warRallys.Add(rallyId, new_war_data);
                            }
                        }
                    }
                    if (callback != null)
                    {
                        callback(rallyId);
                    }
                }
            }, true);
    }

    /// <summary>
    /// 请求服务器数据
    /// </summary>
    public bool LoadDatas()
    {
        // Returns whether a request went out. The current sizes of the three caches are sent as m,
        // r and k. The timestamp is recorded when the request is sent, so a failed request still
        // blocks another one for ten seconds.
        if (Time.realtimeSinceStartup - _lastLoadListTime > _LOAD_LIST_TIME_STEP)
        {
            _lastLoadListTime = Time.realtimeSinceStartup;
            RequestManager.inst.SendRequest("Alliance:loadWarList", Utils.Hash(
                "m", warMarchs.Count,
                "r", warRallys.Count,
                "k", knightMarches.Count
                ), LoadDataCallback, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// On failure the caches keep their old contents and loadDatasCallback is not called.
    /// </summary>
    private void LoadDataCallback(bool result, object orgData)
    {
        if (result)
        {
            UpdateDatas(orgData);

            if (loadDatasCallback != null)
            {
                loadDatasCallback();
            }
        }
    }

    /// <summary>
    /// Rebuilds the caches from a war list reply. A missing section reads as null from the
    /// Hashtable, and the rally or march cache then stays as it was. The knight list and the
    /// rally-to-altar map are cleared and refilled on every parsed reply. A rally entry is left out
    /// when its key is not a number or its Decode fails.
    /// </summary>
    private void UpdateDatas(object orgData)
    {
        Hashtable data;
        if (!DB.DatabaseTools.CheckAndParseOrgData(orgData, out data))
            return;

        //rally limit
        var rallyTemp = data["rally_limit"] as Hashtable;
        if (rallyTemp != null)
        {
            warRallys.Clear();
            long id = 0;
            WarData d;
            IEnumerator enu = rallyTemp.Keys.GetEnumerator();
            while (enu.MoveNext())
            {
                // When two keys parse to the same id, the ContainsKey check keeps the first one.
                if (Int64.TryParse(enu.Current.ToString(), out id) && !warRallys.ContainsKey(id))
                {
                    d = new WarData();
                    if (d.Decode(rallyTemp[enu.Current]))
                    {
                        warRallys.Add(id, d);
                    }
                }
            }
        }

        //march Limit
        var temp = data["march_list"] as ArrayList;
        if (temp != null)
        {
            warMarchs.Clear();
            for (int i = 0; i < temp.Count; ++i)
            {
                long marchId = 0;
                DB.DatabaseTools.UpdateData(temp[i].ToString(), ref marchId);
                warMarchs.Add(marchId);
            }
        }

        //knight limit
        knightMarches.Clear();
        // The knight list was cleared just above even when knight_limit is absent, and the altar
        // map is rebuilt here from this same reply.
        ParseRallyExtraData(data);
        temp = data["knight_limit"] as ArrayList;
        if (temp != null)
        {
            for (int i = 0; i < temp.Count; ++i)
            {
                var nWarData = new KnightWarData();
                // The entry is added whatever Decode returns; one that fails keeps marchId 0 and
                // defenseCount 0.
                nWarData.Decode(temp[i]);
                knightMarches.Add(nWarData);
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown rally and does not create an entry.
    /// </summary>
    public WarData GetData(long rallyId)
    {
        if (warRallys.ContainsKey(rallyId))
        {
            return warRallys[rallyId];
        }
        return null;
    }

    /// <summary>
    /// The scan continues after a match, so when two entries share a marchId the later one is
    /// returned; returns null when nothing matches.
    /// </summary>
    public KnightWarData GetKnightWarData(long marchId)
    {
        KnightWarData ret = null;
        for (int i = 0; i < knightMarches.Count; ++i)
        {
            if (knightMarches[i].marchId == marchId)
            {
                ret = knightMarches[i];
            }
        }
        return ret;
    }

    #region Logs
    /// <summary>
    /// War log entries in the order received across pages, with no repeated index.
    /// </summary>
    public List<LogData> logs = new List<LogData>();
    /// <summary>
    /// Index of the most recently added log entry; reset to 0 on a load from index 0, and unchanged
    /// by a page that adds nothing new.
    /// </summary>
    public long lastLogIndex { get; private set; }

    /// <summary>
    /// Indexes already present in logs, used to skip entries that a later page repeats.
    /// </summary>
    private List<long> _logId = new List<long>();
    
    /// <summary>
    /// Requests the war log page for lastIndex. A value of 0 discards the cached log first, so it
    /// acts as a full reload; any other value appends. The reset happens only after a successful
    /// reply, so a failed reload keeps the old entries, and the callback runs only on success.
    /// </summary>
    public void LoadLogs(long lastIndex, Action callback)
    {
        RequestManager.inst.SendLoader("Alliance:loadWarLog", Utils.Hash("index", lastIndex), (bool result, object orgData) =>
        {
            if (result)
            {
                if (lastIndex == 0)
                {
                    logs.Clear();
                    _logId.Clear();
                    lastLogIndex = 0;
                }
                UpdateLogs(orgData);
                if (callback != null)
                {
                    callback();
                }
            }
        }, true, false);
    }

    /// <summary>
    /// The local logs list holds the reply's war_log array and hides the field, which is why the
    /// field is written as this.logs. Entries that fail to decode or whose index is already known
    /// are skipped, and lastLogIndex follows the last accepted entry in reply order.
    /// </summary>
    public void UpdateLogs(object orgData)
    {
        Hashtable data;
        if (!DB.DatabaseTools.CheckAndParseOrgData(orgData, out data))
            return;

        ArrayList logs;
        if (!DB.DatabaseTools.CheckAndParseOrgData(data["war_log"], out logs))
            return;


        for (int i = 0, count = logs.Count; i < count; ++i)
        {
            LogData d = new LogData();
            if (d.Decode(logs[i]) && !_logId.Contains(d.index))
            {
                this.logs.Add(d);
                _logId.Add(d.index);
                lastLogIndex = d.index;
            }
        }
    }
    #endregion

    /// <summary>
    /// Limits for one rally: capacity and current count for the rally side and for the defense
    /// side, plus owner capacity, read from the keys in Params.
    /// </summary>
    public class WarData
    {
        public long rallyCapacity = 0;
        public long rallyCount = 0;
        public long defenseCapacity = 0;
        public long defenseCount = 0;
        public long ownerCapacity = 0;
        public WarData() { }

        /// <summary>
        /// Returns false and leaves the fields alone when the input is not a table; otherwise it
        /// reads each key through UpdateData and returns true.
        /// </summary>
        public bool Decode(object orgData)
        {
            Hashtable hash;
            if (!DB.DatabaseTools.CheckAndParseOrgData(orgData, out hash))
                return false;

            DB.DatabaseTools.UpdateData(hash, Params.RALLY_CAPACITY, ref rallyCapacity);
            DB.DatabaseTools.UpdateData(hash, Params.RALLY_COUNT, ref rallyCount);
            DB.DatabaseTools.UpdateData(hash, Params.REINFORCE_CAPACITY, ref defenseCapacity);
            DB.DatabaseTools.UpdateData(hash, Params.REINFORCE_COUNT, ref defenseCount);
            DB.DatabaseTools.UpdateData(hash, Params.OWNER_CAPACITY, ref ownerCapacity);

            return true;
        }

        public struct Params
        {
            public const string RALLY_CAPACITY = "rally_limit";
            public const string RALLY_COUNT = "rally_number";
            public const string REINFORCE_CAPACITY = "defense_limit";
            public const string REINFORCE_COUNT = "defense_number";
            public const string OWNER_CAPACITY = "owner_capacity";
        }
    }

    /// <summary>
    /// One knight reinforcement entry; knightInfo comes from the local march database, not from the
    /// reply.
    /// </summary>
    public class KnightWarData
    {
        public long marchId = 0;
        public long defenseCount = 0;
        public NPC_Info knightInfo;

        public KnightWarData() { }

        public bool Decode(object orgData)
        {
            Hashtable hash;
            if (!DB.DatabaseTools.CheckAndParseOrgData(orgData, out hash))
                return false;

            DB.DatabaseTools.UpdateData(hash, Params.MARCH_ID, ref marchId);
            DB.DatabaseTools.UpdateData(hash, Params.REINFORCE_COUNT, ref defenseCount);

            // Depends on marchId being decoded just above. When the march is not in the local
            // database, knightInfo keeps its previous value, which is null for a new instance.
            DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(marchId);
            if (marchData != null)
            {
                knightInfo = ConfigManager.inst.DB_NPC.GetDataByUid(marchData.ownerUid);
            }

            return true;
        }

        public struct Params
        {
            public const string MARCH_ID = "march_id";
            public const string REINFORCE_COUNT = "defense_number";
        }
    }

    /// <summary>
    /// One finished war log entry between an owner side and a target side, with the winner's user
    /// id and the end time.
    /// </summary>
    public class LogData
    {
        public long index = 0;
        public long win_id = 0;
        public long endTime = 0;
        public AllianceWarPlayerData owner = new AllianceWarPlayerData();
        public AllianceWarPlayerData target = new AllianceWarPlayerData();
        public LogData() { }

        /// <summary>
        /// Picks the side whose alliance matches the player's; when neither matches, ally falls to
        /// target and enemy to owner. With owner alliance 7, target alliance 9 and player alliance
        /// 7, ally is owner and enemy is target.
        /// </summary>
        virtual public AllianceWarPlayerData ally
        {
            get { return owner.allianceId == PlayerData.inst.allianceId ? owner : target; }
        }
        virtual public AllianceWarPlayerData enemy
        {
            get { return owner.allianceId != PlayerData.inst.allianceId ? owner : target; }
        }
        virtual public bool Decode(object orgData)
        {
            Hashtable hash;
            if (!DB.DatabaseTools.CheckAndParseOrgData(orgData, out hash))
                return false;
            // The Decode results of the two sides are ignored, so a side that fails to parse keeps
            // its previous values.
            owner.Decode(hash[Params.OWNER]);
            target.Decode(hash[Params.TARGET]);

            DB.DatabaseTools.UpdateData(hash, Params.INDEX, ref index);
            DB.DatabaseTools.UpdateData(hash, Params.WIN_ID, ref win_id);
            DB.DatabaseTools.UpdateData(hash, Params.END_TIME, ref endTime);
            return true;
        }

        /// <summary>
        /// Compares the ally side's uid with win_id: when the owner's alliance 7 matches the
        /// player's, the result is owner.uid == win_id; otherwise target.uid is compared.
        /// </summary>
        virtual public bool isAllyWin
        {
            get { return owner.allianceId == PlayerData.inst.allianceId ? owner.uid == win_id : target.uid == win_id; }
        }
        virtual public bool isStarter
        {
            get { return owner.allianceId == PlayerData.inst.allianceId; }
        }
        public struct Params
        {
            public const string OWNER = "owner";
            public const string TARGET = "target";
            public const string INDEX = "id";
            public const string WIN_ID = "win_id";
            public const string END_TIME = "end_time";
        }

        public class AllianceWarPlayerData
        {
            public long uid = 0;
            public string name;
            public long allianceId = 0;
            public string allianceName;
            public string allianceTag;
            /// <summary>
            /// k starts at -1, while the other ids start at 0.
            /// </summary>
            public long k = -1;

            public AllianceWarPlayerData() { }

            public bool Decode(object orgData)
            {
                Hashtable hash;
                if (!DB.DatabaseTools.CheckAndParseOrgData(orgData, out hash))
                    return false;

                DB.DatabaseTools.UpdateData(hash, Params.USER_ID, ref uid);
                DB.DatabaseTools.UpdateData(hash, Params.USER_NAME, ref name);
                DB.DatabaseTools.UpdateData(hash, Params.ALLIANCE_ID, ref allianceId);
                DB.DatabaseTools.UpdateData(hash, Params.ALLIANCE_NAME, ref allianceName);
                DB.DatabaseTools.UpdateData(hash, Params.ALLIANCE_TAG, ref allianceTag);
                DB.DatabaseTools.UpdateData(hash, Params.KID, ref k);

                return true;
            }

            public struct Params
            {
                public const string USER_ID = "uid";
                public const string USER_NAME = "uname";
                public const string ALLIANCE_ID = "aid";
                public const string ALLIANCE_NAME = "aname";
                public const string ALLIANCE_TAG = "atag";
                public const string KID = "k";
            }
        }
    }
}
