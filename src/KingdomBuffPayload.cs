/*
 * Keeps a cache of timed buffs on a singleton that is created on first use, and raises
 * onKingdomBuffDataUpdated when the set changes. The buffs are of four kinds: kingdom, alliance,
 * the individual dragon phantom, and the heal-troop discount. Initialize hooks alliance magic
 * table events, job manager events and the "kingdom_buff_update" push port, then asks the server
 * for the kingdom buff list; Dispose unhooks all of them and empties the cache. Decode rebuilds
 * the kingdom entries from a server hashtable. It then rebuilds the heal-troop entry from its job
 * and the alliance entries from the alliance magic table. Job callbacks keep the start and end
 * times of the heal-troop and phantom entries in step with their jobs, and readers use
 * KingdomBuffDataList, which prunes the list before returning it.
 */
using System.Collections;
using System.Collections.Generic;

//缓存王国/联盟增幅Buff数据
public class KingdomBuffPayload {
    /// <summary>
    /// Used as the buffId of the dragon phantom entry; the job callbacks find and remove that entry
    /// by this value.
    /// </summary>
    public const long DRAGON_PHANTOM_BUFF_ID = -1;  //龙残影

    /// <summary>
    /// One cached buff; times are compared with NetServerTime.ServerTimestamp, and buff is only set
    /// for alliance entries, where it holds the TempleSkillInfo.
    /// </summary>
    public class KingdomBuffData {
        public object buff;
        public long buffId;
        public long startTime;
        public long finishedTime;
        public float benefitValue;
        public KingdomBuffType buffType;
    }

    /// <summary>
    /// HEAL_TROOP takes the implicit value 3.
    /// </summary>
    public enum KingdomBuffType {
        KINGDOM = 0, //王国增幅
        ALLIANCE,  //联盟增幅
        INDIVIDUAL,  //个人增幅
        HEAL_TROOP
    }

    /// <summary>
    /// Decode can raise this more than once per pass, because CheckAllianceMagicData also raises it
    /// for each alliance skill type it finds.
    /// </summary>
    public System.Action onKingdomBuffDataUpdated;

    private static KingdomBuffPayload _instance;
    private List<KingdomBuffData> _kingdomBuffDataList = new List<KingdomBuffData>();

    /// <summary>
    /// Taken from the heal job's "buffId" and reset to 0 when that job is removed; the popup shows
    /// the heal-troop row only while this is above 0.
    /// </summary>
    private long healTroopBuffId;

    public KingdomBuffPayload() {
    }

    public static KingdomBuffPayload Instance {
        get {
            if (_instance == null) {
                _instance = new KingdomBuffPayload();
            }
            return _instance;
        }
    }

    public long HealTroopBuffId {
        get { return healTroopBuffId; }
    }

    /// <summary>
    /// The getter changes the list before returning it and hands back the internal list itself, not
    /// a copy. An entry is dropped only once the server time is strictly past finishedTime: with
    /// finishedTime 1000, it is kept at time 1000 and removed at 1001.
    /// </summary>
    public List<KingdomBuffData> KingdomBuffDataList {
        get {
            _kingdomBuffDataList.RemoveAll(
               (x) => {
                   return NetServerTime.inst.ServerTimestamp > x.finishedTime;
               });
            // Alliance entries are dropped while the player has no alliance id above 0; if
            // PlayerData.inst is null, this step is skipped.
            if (PlayerData.inst != null && PlayerData.inst.allianceId <= 0) {
                _kingdomBuffDataList.RemoveAll(
               (x) => {
                   return x.buffType == KingdomBuffType.ALLIANCE;
               });
            }
            return _kingdomBuffDataList;
        }
    }

    /// <summary>
    /// Reads the list without pruning it, so this can be true while only expired entries remain.
    /// </summary>
    public bool HasBuff {
        get {
            return _kingdomBuffDataList != null && _kingdomBuffDataList.Count > 0;
        }
    }

    /// <summary>
    /// Matches an entry of any buff type by id.
    /// </summary>
    public bool HasIndividualBuff(long buffID) {
        return _kingdomBuffDataList.Exists((obj) => { return obj.buffId == buffID; });
    }

    /// <summary>
    /// Replaces any entry with the same buffId, so the list keeps at most one entry per id.
    /// </summary>
    public void AddIndividualBuff(KingdomBuffData buffData) {
        _kingdomBuffDataList.RemoveAll(x => x.buffId == buffData.buffId);
        _kingdomBuffDataList.Add(buffData);
    }

    public void RemoveIndividualBuff(long buffID) {
        _kingdomBuffDataList.RemoveAll(x => x.buffId == buffID);
    }

    /// <summary>
    /// If the job data has no "buffId", the id stays 0 and healTroopBuffId keeps its old value. The
    /// benefit value is benefitValue1 from the buff config, or 0 when there is no row, and the
    /// start and end times are copied from the job.
    /// </summary>
    private void ComposeHealTroopBuff(JobHandle job, Hashtable ht) {
        long buffID = 0;
        if (ht.ContainsKey("buffId")) {
            buffID = Utils.TryParseLong(ht, "buffId");
            healTroopBuffId = buffID;
        }
        float value = 0;
        BuffInfo buffInfo = ConfigManager.inst.DB_Buff.Get(buffID);
        if (buffInfo != null) {
            value = buffInfo.benefitValue1;
        }

        KingdomBuffData buffData = new KingdomBuffData();
        buffData.buffId = buffID;
        buffData.benefitValue = value;
        buffData.startTime = job.StartTime();
        buffData.finishedTime = job.EndTime();
        buffData.buffType = KingdomBuffType.HEAL_TROOP;
        AddHealTroopBuff(buffData);
    }

    /// <summary>
    /// Replaces by buff type rather than by id, so only one HEAL_TROOP entry can exist.
    /// </summary>
    public void AddHealTroopBuff(KingdomBuffData buffData) {
        _kingdomBuffDataList.RemoveAll(x => x.buffType == buffData.buffType);
        _kingdomBuffDataList.Add(buffData);
    }

    public void RemoveHealTroopBuff() {
        _kingdomBuffDataList.RemoveAll(x => x.buffType == KingdomBuffType.HEAL_TROOP);
    }

    /// <summary>
    /// Each key is a buff id as text, and each value is a hashtable with "value", "start_time" and
    /// "end_time". A key that does not parse gives id 0, and a missing inner table leaves both
    /// times at 0, so that entry is never added.
    /// </summary>
    private void Decode(Hashtable data) {
        if (data != null) {
            IDictionaryEnumerator enumerator = data.GetEnumerator();
            while (enumerator.MoveNext()) {
                long kingdomBuffId = 0;
                long startTime = 0;
                long endTime = 0;
                float benefitValue = 0;
                Hashtable ht = enumerator.Value as Hashtable;
                long.TryParse(enumerator.Key.ToString(), out kingdomBuffId);

                if (ht != null) {
                    DB.DatabaseTools.UpdateData(ht, "value", ref benefitValue);
                    DB.DatabaseTools.UpdateData(ht, "start_time", ref startTime);
                    DB.DatabaseTools.UpdateData(ht, "end_time", ref endTime);
                }

                KingdomBuffData buffData = new KingdomBuffData();
                buffData.buffId = kingdomBuffId;
                buffData.benefitValue = benefitValue;
                buffData.startTime = startTime;
                buffData.finishedTime = endTime;
                buffData.buffType = KingdomBuffType.KINGDOM;

                // Any entry with this id is removed first, whatever its type, and the new entry is
                // added back only while it is active. For example, with start 100 and end 200, it
                // is added at time 150 only if the player is in their home world (world_id equals
                // current_world_id), and it is dropped at time 200.
                _kingdomBuffDataList.RemoveAll(x => x.buffId == kingdomBuffId);
                if (NetServerTime.inst.ServerTimestamp >= startTime && NetServerTime.inst.ServerTimestamp < endTime &&
                    PlayerData.inst.userData.world_id == PlayerData.inst.userData.current_world_id) {
                    _kingdomBuffDataList.Add(buffData);
                }


            }
        }

        //治疗时间减少 JOB_INJURED_HEAL_TROOP_DISCOUNT
        JobHandle job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_INJURED_HEAL_TROOP_DISCOUNT);
        // The heal-troop entry is rebuilt from the current job on every decode, not from the
        // server table.
        if (job != null && job.Data != null) {
            Hashtable jobData = job.Data as Hashtable;
            ComposeHealTroopBuff(job, jobData);
        }

        // Alliance entries are thrown away and rebuilt from the local alliance magic table.
        LoadAllianceMagicData();

        if (onKingdomBuffDataUpdated != null) {
            onKingdomBuffDataUpdated();
        }
    }

    /// <summary>
    /// With a callback, the callback runs after Decode whether or not the request succeeded.
    /// Without one, the reply is decoded when it arrives, and a failed reply is ignored.
    /// </summary>
    public void RequestServerData(System.Action<bool, object> callback = null) {
        //callback!=null说明需要阻塞式请求，需在服务器请求回应后再做事的
        if (callback != null) {
            MessageHub.inst.GetPortByAction("Wonder:getKingdomBuffList").SendRequest(null, (bool ret, object data) => {
                if (ret) {
                    Decode(data as Hashtable);
                }

                if (callback != null)
                    callback(ret, data);
            }, true);
        }
            //非阻塞，服务器返回后异步解析
        else {
            MessageHub.inst.GetPortByAction("Wonder:getKingdomBuffList").SendLoader(null, (bool ret, object data) => {
                if (ret) {
                    Decode(data as Hashtable);
                }
            });
        }
    }

    /// <summary>
    /// Passes null; OnAllianceMagicDataChanged never reads its argument.
    /// </summary>
    private void LoadAllianceMagicData() {
        OnAllianceMagicDataChanged(null);
    }

    /// <summary>
    /// Used for both create and remove events, so each change rebuilds all four alliance skill
    /// types from the current table.
    /// </summary>
    private void OnAllianceMagicDataChanged(DB.AllianceMagicData magicData) {
        //清空之前联盟buff数据，根据redis数据table重构buff数据列表
        _kingdomBuffDataList.RemoveAll(x => x.buffType == KingdomBuffType.ALLIANCE);

        CheckAllianceMagicData("heal_speed");
        CheckAllianceMagicData("research_speed");
        CheckAllianceMagicData("building_speed");
        CheckAllianceMagicData("gather_speed");
    }

    /// <summary>
    /// The update does not raise onKingdomBuffDataUpdated; only the times on the matching entries
    /// are changed in place.
    /// </summary>
    private void OnJobDataUpdated(long jobID) {
        JobHandle job = JobManager.Instance.GetJob(jobID);
        if (job != null && job.Data != null && job.GetJobEvent() == JobEvent.JOB_INJURED_HEAL_TROOP_DISCOUNT) {
            for (int i = 0; i < _kingdomBuffDataList.Count; i++) {
                KingdomBuffData buffData = _kingdomBuffDataList[i];
                if (buffData.buffType == KingdomBuffType.HEAL_TROOP) {
                    buffData.startTime = job.StartTime();
                    buffData.finishedTime = job.EndTime();
                }
            }
        }
        else {
            if (PlayerData.inst.dragonData == null) {
                return;
            }
            long phantomJobId = PlayerData.inst.dragonData.PhantomJobID;
            if (phantomJobId > 0 && jobID == phantomJobId) {
                //龙残影
                JobHandle phantomJob = JobManager.Instance.GetJob(phantomJobId);
                for (int i = 0; i < _kingdomBuffDataList.Count; i++) {
                    KingdomBuffData buffData = _kingdomBuffDataList[i];
                    if (buffData.buffId == DRAGON_PHANTOM_BUFF_ID) {
                        buffData.startTime = phantomJob.StartTime();
                        buffData.finishedTime = phantomJob.EndTime();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Also called from Initialize with the current phantom job id, so that a phantom already
    /// running on login gets an entry. The phantom entry is INDIVIDUAL with a value of 0.
    /// </summary>
    private void OnJobDataCreated(long jobID) {
        JobHandle job = JobManager.Instance.GetJob(jobID);
        if (job != null && job.Data != null && job.GetJobEvent() == JobEvent.JOB_INJURED_HEAL_TROOP_DISCOUNT) {
            Hashtable jobData = job.Data as Hashtable;
            ComposeHealTroopBuff(job, jobData);
        }
        else {
            if (PlayerData.inst.dragonData == null) {
                return;
            }
            long phantomJobId = PlayerData.inst.dragonData.PhantomJobID;
            if (phantomJobId > 0 && jobID == phantomJobId) {
                //龙残影
                JobHandle phantomJob = JobManager.Instance.GetJob(phantomJobId);
                KingdomBuffData buffData = new KingdomBuffData();
                buffData.buffId = DRAGON_PHANTOM_BUFF_ID;
                buffData.benefitValue = 0;
                buffData.startTime = phantomJob.StartTime();
                buffData.finishedTime = phantomJob.EndTime();
                buffData.buffType = KingdomBuffType.INDIVIDUAL;
                AddIndividualBuff(buffData);
            }
        }
    }

    /// <summary>
    /// Removing the heal job also resets healTroopBuffId, which hides the popup's heal-troop row. A
    /// match on the previous phantom job id only shows the "shadow ended" toast.
    /// </summary>
    private void OnJobDataRemoved(long jobID) {
        JobHandle job = JobManager.Instance.GetJob(jobID);
        if (job != null && job.Data != null && job.GetJobEvent() == JobEvent.JOB_INJURED_HEAL_TROOP_DISCOUNT) {
            RemoveHealTroopBuff();
            healTroopBuffId = 0;
            return;
        }

        if (PlayerData.inst.dragonData == null) {
            return;
        }
        long phantomJobId = PlayerData.inst.dragonData.PhantomJobID;
        if (phantomJobId > 0 && jobID == phantomJobId) {
            //龙残影
            RemoveIndividualBuff(DRAGON_PHANTOM_BUFF_ID);
        }

        long prevPhantomJobId = PlayerData.inst.dragonData.PrevPhantomJobID;
        if (prevPhantomJobId != 0 && jobID == prevPhantomJobId) {
            var info = ConfigManager.inst.DB_Toast.GetData("toast_dragon_shadow_ended");
            ToastManager.Instance.AddBasicToast("toast_dragon_shadow_ended");
        }
    }

    /// <summary>
    /// Goes on only when both the alliance magic row and the temple skill config exist, and the
    /// skill's Type is one of the four listed speeds. The old entry with the skill's internalId is
    /// always removed, and a new one is added only if TimerEnd is still ahead. For example, with
    /// TimerEnd 5000 an entry is added at time 4000 but not at time 6000, and the update event
    /// fires in both cases.
    /// </summary>
    private void CheckAllianceMagicData(string magicType) {
        DB.AllianceMagicData magicData = DB.DBManager.inst.DB_AllianceMagic.GetBySkillType(magicType);
        if (magicData != null) {
            TempleSkillInfo templeSkill = ConfigManager.inst.DB_TempleSkill.GetBySkillType(magicType);
            if (templeSkill != null) {
                switch (templeSkill.Type) {
                    case "heal_speed":
                    case "research_speed":
                    case "building_speed":
                    case "gather_speed":
                        _kingdomBuffDataList.RemoveAll(x => x.buffId == templeSkill.internalId);
                        if (NetServerTime.inst.ServerTimestamp < magicData.TimerEnd) {
                            KingdomBuffData buffData = new KingdomBuffData();
                            buffData.buff = templeSkill;
                            buffData.buffId = templeSkill.internalId;
                            buffData.finishedTime = (int)magicData.TimerEnd;
                            buffData.buffType = KingdomBuffType.ALLIANCE;
                            _kingdomBuffDataList.Add(buffData);
                        }

                        if (onKingdomBuffDataUpdated != null) {
                            onKingdomBuffDataUpdated();
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    private void OnKingdomBuffPush(object data) {
        Decode(data as Hashtable);

        //此处用于后续如果其他玩家使用了特权类道具，刷新自己的权限数据
        DB.DBManager.inst.DB_UserBenefitParam.MarkDataDirty();
    }

    /// <summary>
    /// Handlers are hooked before the request is sent, so pushes and job changes that arrive while
    /// it is pending are handled. Each subscription here must have a matching removal in Dispose;
    /// otherwise a second Initialize would make every handler run twice.
    /// </summary>
    public void Initialize() {
        DB.DBManager.inst.DB_AllianceMagic.onDataCreate += OnAllianceMagicDataChanged;
        DB.DBManager.inst.DB_AllianceMagic.onDataRemoved += OnAllianceMagicDataChanged;
        JobManager.Instance.OnJobUpdated += OnJobDataUpdated;
        JobManager.Instance.OnJobCreated += OnJobDataCreated;
        JobManager.Instance.OnJobRemove += OnJobDataRemoved;

        MessageHub.inst.GetPortByAction("kingdom_buff_update").AddEvent(OnKingdomBuffPush);

        RequestServerData();

        if (PlayerData.inst.dragonData != null) {
            OnJobDataCreated(PlayerData.inst.dragonData.PhantomJobID);
        }
    }

    /// <summary>
    /// Undoes exactly what Initialize added, then empties the cache.
    /// </summary>
    public void Dispose() {
        DB.DBManager.inst.DB_AllianceMagic.onDataCreate -= OnAllianceMagicDataChanged;
        DB.DBManager.inst.DB_AllianceMagic.onDataRemoved -= OnAllianceMagicDataChanged;
        JobManager.Instance.OnJobUpdated -= OnJobDataUpdated;
        JobManager.Instance.OnJobCreated -= OnJobDataCreated;
        JobManager.Instance.OnJobRemove -= OnJobDataRemoved;
        MessageHub.inst.GetPortByAction("kingdom_buff_update").RemoveEvent(OnKingdomBuffPush);

        if (_kingdomBuffDataList != null) {
            _kingdomBuffDataList.Clear();
        }
    }
}
