/*
 * Keeps one view per march on the shown map and sends the player's march requests. LoadScene
 * subscribes once to the march and rally tables and shows every owned and other march that passes
 * IsOnShownMap. Only then does it set m_Ready, which gates all later table changes. ExitScene
 * clears m_Ready, unsubscribes and disposes every view. The checks apply local rules in a fixed
 * order and return the first failure, which GetCheckTypeMsg turns into text; every action builds a
 * Hashtable and goes through Send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

namespace March
{
    /// <summary>
    /// The player's marches: it checks what the player may send, sends the march, rally, scout,
    /// trade and recall actions, and shows every march of the march table on the map while a map
    /// is up (a view per march, kept in step with the table's changes). GameEngine makes one per
    /// start; the map loads it once the first block is entered (LoadScene) and drops the views when
    /// it goes (ExitScene).
    /// </summary>
    public class MarchSystem
    {
        /// <summary>
        /// Result of the local checks before a rally or reinforcement; can, ok and positive all
        /// mean it may go.
        /// </summary>
        public enum LocalMarchCheckType
        {
            /// <summary>
            /// can, ok and positive all equal 0, so comparing a result with any of them gives the
            /// same answer. The names after them count up from 1, no_alliance through
            /// target_not_found as 9.
            /// </summary>
            can = 0,
            ok = 0,
            positive = 0,
            no_alliance,
            no_war_rally,
            march_slot_full,
            already_in_rally,
            target_is_self,
            target_is_ally,
            target_not_ally,
            target_other_kingdom,
            target_not_found
        }

        /// <summary>
        /// Views keyed by march id, held only for marches that passed IsOnShownMap. Entries are
        /// removed through Forget or all at once in ExitScene.
        /// </summary>
        readonly Dictionary<long, March> m_Marches = new Dictionary<long, March>();
        /// <summary>
        /// Rallies reported through MarchDoneHandler, kept until their rally row is removed or
        /// Dispose runs.
        /// </summary>
        readonly HashSet<long> m_DoneRallies = new HashSet<long>();
        /// <summary>
        /// Set at the end of LoadScene and cleared at the start of ExitScene; table changes are
        /// ignored while it is false.
        /// </summary>
        bool m_Ready;
        /// <summary>
        /// Guards against subscribing the table handlers twice when LoadScene runs again without an
        /// ExitScene in between.
        /// </summary>
        bool m_Listening;

        public Dictionary<long, March> marches
        {
            get { return m_Marches; }
        }

        /// <summary>
        /// True while a map is up and its marches are shown.
        /// </summary>
        public bool IsReady
        {
            get { return m_Ready; }
        }

        /// <summary>
        /// Rallies the player's alliance leads or is the target of.
        /// </summary>
        public int allianceWarCount
        {
            get
            {
                long allianceId = PlayerData.inst.allianceId;
                // An allianceId of 0 means the player has no alliance, so there are no wars to
                // count.
                if (allianceId == 0)
                {
                    return 0;
                }
                int count = 0;
                // Both rally lists are counted, one for each argument to GetAllRallyes. For
                // example, two rallies the alliance owns plus one aimed at it give 3.
                CountRallies(DBManager.inst.DB_Rally.GetAllRallyes(false), allianceId, ref count);
                CountRallies(DBManager.inst.DB_Rally.GetAllRallyes(true), allianceId, ref count);
                return count;
            }
        }

        static void CountRallies(List<RallyData> rallies, long allianceId, ref int count)
        {
            // A null list adds nothing and leaves the count as it was.
            if (rallies == null)
            {
                return;
            }
            for (int i = 0; i < rallies.Count; i++)
            {
                if (rallies[i] != null && (rallies[i].ownerAllianceId == allianceId || rallies[i].targetAllianceId == allianceId))
                {
                    count++;
                }
            }
        }

        #region map scene

        /// <summary>
        /// Shows every march of the table on the map and follows the table from now on.
        /// </summary>
        public void LoadScene()
        {
            if (!m_Listening)
            {
                // Creates and updates both go to OnMarchChanged, which adds a view or refreshes
                // the existing one.
                DBManager.inst.DB_March.onDataCreate += OnMarchChanged;
                DBManager.inst.DB_March.onDataUpdate += OnMarchChanged;
                DBManager.inst.DB_March.onDataRemove += OnMarchRemoved;
                DBManager.inst.DB_Rally.onRallyDataRemove += OnRallyRemoved;
                m_Listening = true;
            }
            // Owned and others' marches are both offered; ShowMarch skips those not on the shown
            // map.
            ShowMarches(DBManager.inst.DB_March.marchOwner);
            ShowMarches(DBManager.inst.DB_March.othersMarch);
            // Set only after the initial pass. Table changes that arrive during the pass are
            // ignored, but the pass has already shown those marches.
            m_Ready = true;
        }

        /// <summary>
        /// The map goes away: every march view is dropped.
        /// </summary>
        public void ExitScene()
        {
            // Cleared first so no table change adds a view while the views are being dropped.
            m_Ready = false;
            // When the manager is already gone there is nothing left to unsubscribe from, and the
            // flag is reset either way.
            if (m_Listening && DBManager.inst != null)
            {
                DBManager.inst.DB_March.onDataCreate -= OnMarchChanged;
                DBManager.inst.DB_March.onDataUpdate -= OnMarchChanged;
                DBManager.inst.DB_March.onDataRemove -= OnMarchRemoved;
                DBManager.inst.DB_Rally.onRallyDataRemove -= OnRallyRemoved;
            }
            m_Listening = false;
            // The loop runs over a copy, so the dictionary may change while the views are
            // disposed.
            List<March> all = new List<March>(m_Marches.Values);
            for (int i = 0; i < all.Count; i++)
            {
                all[i].Dispose();
            }
            m_Marches.Clear();
        }

        public void Dispose()
        {
            ExitScene();
            // Unlike ExitScene, Dispose also forgets which rallies were done.
            m_DoneRallies.Clear();
        }

        internal void Forget(March march)
        {
            March current;
            // The entry is removed only when the stored view is this very instance, so a newer
            // view under the same id is kept.
            if (m_Marches.TryGetValue(march.marchId, out current) && current == march)
            {
                m_Marches.Remove(march.marchId);
            }
        }

        void ShowMarches(List<long> ids)
        {
            // The loop runs over a snapshot of the table's list.
            List<long> copy = new List<long>(ids);
            for (int i = 0; i < copy.Count; i++)
            {
                ShowMarch(copy[i]);
            }
        }

        void ShowMarch(long marchId)
        {
            MarchData data = DBManager.inst.DB_March.Get(marchId);
            // No row, or a march off the shown map, gets no new view; an existing view is left as
            // it is.
            if (data == null || !IsOnShownMap(data))
            {
                return;
            }
            March march;
            // An existing view is reused and only refreshed, so one id never has two views.
            if (!m_Marches.TryGetValue(marchId, out march))
            {
                march = new March(marchId, this);
                m_Marches[marchId] = march;
            }
            march.Refresh(PVPSystem.Instance.IsAvailable ? PVPSystem.Instance.troopViewManager : null);
        }

        /// <summary>
        /// A march is drawn on the map (kingdoms or pit) the game shows now.
        /// </summary>
        static bool IsOnShownMap(MarchData data)
        {
            if (!PVPSystem.Instance.IsAvailable)
            {
                return false;
            }
            // A march is shown when either end lies on the kind of world being shown. For example,
            // in pit mode a march from a normal kingdom into the pit is shown because its target
            // is in the pit.
            bool pit = GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode;
            return MapUtils.IsPitWorld(data.startLocation.K) == pit || MapUtils.IsPitWorld(data.targetLocation.K) == pit;
        }

        void OnMarchChanged(long marchId)
        {
            // Changes before LoadScene or after ExitScene are ignored.
            if (m_Ready)
            {
                ShowMarch(marchId);
            }
        }

        void OnMarchRemoved(long marchId)
        {
            March march;
            // A removed march keeps its entry here; a march that has no view is not touched.
            if (m_Marches.TryGetValue(marchId, out march) && march.troopsView != null)
            {
                // The view plays its way out: the done leg disposes the march.
                if (!(march.troopsView.CurrentState is MarchDoneState))
                {
                    march.troopsView.SetFinishState();
                }
            }
        }

        void OnRallyRemoved(long rallyId)
        {
            // The done mark is dropped together with the rally row, and IsRallyDone still answers
            // true because the row is missing.
            m_DoneRallies.Remove(rallyId);
        }
        #endregion

        #region rallies

        /// <summary>
        /// The rally's attack has been fought: its members may go home.
        /// </summary>
        public void MarchDoneHandler(long rallyId, long rallyJoinMarchId)
        {
            // Ids of zero or less are ignored, so either argument can be left out.
            if (rallyId > 0)
            {
                m_DoneRallies.Add(rallyId);
            }
            if (rallyJoinMarchId > 0)
            {
                March joined;
                if (m_Marches.TryGetValue(rallyJoinMarchId, out joined) && joined.troopsView != null)
                {
                    // The joined march's view is given its current data again so it can move on
                    // now that the rally is done.
                    joined.troopsView.UpdateData(joined.marchData);
                }
            }
        }

        public bool IsRallyDone(long rallyId)
        {
            // A rally counts as done when it was reported done or when its rally row no longer
            // exists.
            return m_DoneRallies.Contains(rallyId) || DBManager.inst.DB_Rally.Get(rallyId) == null;
        }

        /// <summary>
        /// The rally's attack march is still out (its members wait for it before they show their
        /// way home).
        /// </summary>
        public bool GetRallyAttackMarch(long rallyId)
        {
            // A missing id or a rally already reported done has no attack march out.
            if (rallyId <= 0 || m_DoneRallies.Contains(rallyId))
            {
                return false;
            }
            RallyData rally = DBManager.inst.DB_Rally.Get(rallyId);
            // With a rally row that names an attack march, that march alone decides: a missing
            // row, done or returning means false.
            if (rally != null && rally.rallyMarchId > 0)
            {
                MarchData attack = DBManager.inst.DB_March.Get(rally.rallyMarchId);
                return attack != null && attack.state != MarchData.MarchState.done && attack.state != MarchData.MarchState.returning;
            }
            // Without such a row, the shown views are searched for an attack march of this rally
            // that is neither done nor returning.
            foreach (March march in m_Marches.Values)
            {
                MarchData data = march.marchData;
                if (data != null && data.rallyId == rallyId && IsRallyAttackType(data.type)
                    && data.state != MarchData.MarchState.done && data.state != MarchData.MarchState.returning)
                {
                    return true;
                }
            }
            return false;
        }

        static bool IsRallyAttackType(MarchData.MarchType type)
        {
            return type == MarchData.MarchType.rally_attack || type == MarchData.MarchType.gve_rally_attack || type == MarchData.MarchType.rab_rally_attack;
        }
        #endregion

        #region checks

        public LocalMarchCheckType CanRally(Coordinate target, bool checkMarchSlot = true)
        {
            // The checks run in a fixed order and the first failure is returned; for example, a
            // player with no alliance and full slots gets no_alliance.
            if (PlayerData.inst.allianceId == 0)
            {
                return LocalMarchCheckType.no_alliance;
            }
            if (CityManager.inst.GetHighestBuildingLevelFor("war_rally") <= 0)
            {
                return LocalMarchCheckType.no_war_rally;
            }
            if (IsInRally())
            {
                return LocalMarchCheckType.already_in_rally;
            }
            // Passing false skips the slot check. Slots are full when the used count reaches
            // marchSlot, for example 3 of 3.
            if (checkMarchSlot && DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
            {
                return LocalMarchCheckType.march_slot_full;
            }
            if (target.K != PlayerData.inst.playerCityData.cityLocation.K)
            {
                return LocalMarchCheckType.target_other_kingdom;
            }
            // An unknown tile passes; target_not_found is never returned here.
            TileData tile = GetTile(target);
            if (tile != null)
            {
                if (tile.TileType == TileType.City && tile.OwnerID == PlayerData.inst.uid)
                {
                    return LocalMarchCheckType.target_is_self;
                }
                // A city whose OwnerID is 0 is not treated as an ally even if its AllianceID
                // matches.
                if (tile.TileType == TileType.City && tile.OwnerID != 0 && tile.AllianceID == PlayerData.inst.allianceId)
                {
                    return LocalMarchCheckType.target_is_ally;
                }
            }
            return LocalMarchCheckType.ok;
        }

        public LocalMarchCheckType CanReinforce(Coordinate target, bool checkMarchSlot = true)
        {
            if (PlayerData.inst.allianceId == 0)
            {
                return LocalMarchCheckType.no_alliance;
            }
            if (checkMarchSlot && DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
            {
                return LocalMarchCheckType.march_slot_full;
            }
            if (target.K != PlayerData.inst.playerCityData.cityLocation.K)
            {
                return LocalMarchCheckType.target_other_kingdom;
            }
            TileData tile = GetTile(target);
            // An unknown tile passes the reinforcement check.
            if (tile == null)
            {
                return LocalMarchCheckType.ok;
            }
            if (tile.TileType == TileType.City)
            {
                if (tile.OwnerID == PlayerData.inst.uid)
                {
                    return LocalMarchCheckType.target_is_self;
                }
                // Any city in another alliance, including a city with no alliance, fails as
                // target_not_ally.
                if (tile.AllianceID != PlayerData.inst.allianceId)
                {
                    return LocalMarchCheckType.target_not_ally;
                }
            }
            else if (tile.BuildingAllianceID != 0 && tile.BuildingAllianceID != PlayerData.inst.allianceId)
            {
                return LocalMarchCheckType.target_not_ally;
            }
            return LocalMarchCheckType.ok;
        }

        public string GetCheckTypeMsg(LocalMarchCheckType type)
        {
            switch (type)
            {
                // This case also covers can and positive, which share the value 0, and gives no
                // message.
                case LocalMarchCheckType.ok:
                    return string.Empty;
                case LocalMarchCheckType.no_alliance:
                    return Utils.XLAT("march_rally_requirement_alliance");
                case LocalMarchCheckType.no_war_rally:
                    return Utils.XLAT("march_rally_requirement_war_rally");
                case LocalMarchCheckType.march_slot_full:
                    return Utils.XLAT("toast_march_slots_full");
                case LocalMarchCheckType.already_in_rally:
                    return Utils.XLAT("march_already_in_rally_warning");
                case LocalMarchCheckType.target_is_self:
                    return Utils.XLAT("march_target_own_city_warning");
                case LocalMarchCheckType.target_is_ally:
                    return Utils.XLAT("march_target_ally_warning");
                case LocalMarchCheckType.target_not_ally:
                    return Utils.XLAT("march_reinforce_not_ally_warning");
                case LocalMarchCheckType.target_other_kingdom:
                    return Utils.XLAT("toast_kingdom_target_different_kingdom");
                // target_not_found and any value outside the enum get the not-found text.
                default:
                    return Utils.XLAT("march_target_not_found_warning");
            }
        }

        /// <summary>
        /// One of the player's marches is on its way to or stands at a wonder or wonder tower.
        /// </summary>
        public bool HasMarchToWonder()
        {
            List<MarchData> mine = DBManager.inst.DB_March.GetMarchListByUserId(PlayerData.inst.uid);
            for (int i = 0; i < mine.Count; i++)
            {
                MarchData march = mine[i];
                // Returning and done marches no longer count as headed for a wonder.
                if (march.state == MarchData.MarchState.returning || march.state == MarchData.MarchState.done)
                {
                    continue;
                }
                // A march qualifies by its type or by a target that is a wonder or wonder tower.
                if (march.type == MarchData.MarchType.wonder_attack || march.type == MarchData.MarchType.wonder_reinforce
                    || WonderUtils.IsWonder(march.targetLocation) || WonderUtils.IsWonderTower(march.targetLocation))
                {
                    return true;
                }
            }
            return false;
        }

        public void ShowMaxMarchSlotMessage()
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_march_slots_full"), null, 3f, true);
        }

        bool IsInRally()
        {
            List<MarchData> mine = DBManager.inst.DB_March.GetMarchListByUserId(PlayerData.inst.uid);
            for (int i = 0; i < mine.Count; i++)
            {
                // Any of the player's marches tied to a rally and not yet returning or done means
                // the player is already in a rally.
                if (mine[i].rallyId > 0 && mine[i].state != MarchData.MarchState.returning && mine[i].state != MarchData.MarchState.done)
                {
                    return true;
                }
            }
            return false;
        }

        static TileData GetTile(Coordinate target)
        {
            // The kingdom number decides whether the pit map or the normal map is searched.
            DynamicMapData mapData = MapUtils.IsPitWorld(target.K) ? PitMapData.MapData : PVPMapData.MapData;
            return mapData.GetReferenceAt(target);
        }
        #endregion

        #region actions

        /// <summary>
        /// Sends a march of the kind the march screen chose to the target ("PVP:startMarch"); the
        /// server answers with the march row.
        /// </summary>
        public void StartMarch(MarchAllocDlg.MarchType marchType, Coordinate target, Hashtable troops, bool withDragon, bool isAcMarch, Action<bool, object> callback)
        {
            Hashtable postData = TargetData(target, troops, withDragon);
            // The screen's march type is sent as the table's type name, see GetServerMarchType.
            postData["march_type"] = GetServerMarchType(marchType);
            postData["is_ac"] = isAcMarch;
            Send("PVP:startMarch", postData, callback);
        }

        public void StartReinforce(Coordinate target, Hashtable troops, bool withDragon, Action<bool, object> callback)
        {
            Send("PVP:startReinforce", TargetData(target, troops, withDragon), callback);
        }

        public void StartJoinFortress(Coordinate target, Hashtable troops, bool withDragon, bool isAcMarch, Action<bool, object> callback)
        {
            Hashtable postData = TargetData(target, troops, withDragon);
            postData["is_ac"] = isAcMarch;
            Send("PVP:startJoinFortress", postData, callback);
        }

        public void StartJoinWonder(Coordinate target, Hashtable troops, bool withDragon, Action<bool, object> callback)
        {
            Send("PVP:startJoinWonder", TargetData(target, troops, withDragon), callback);
        }

        public void StartJoinTemple(Coordinate target, Hashtable troops, bool withDragon, bool isAcMarch, Action<bool, object> callback)
        {
            Hashtable postData = TargetData(target, troops, withDragon);
            postData["is_ac"] = isAcMarch;
            Send("PVP:startJoinTemple", postData, callback);
        }

        public void StartRally(Coordinate target, Hashtable troops, int waitTime, bool withDragon, int superRally, bool isAcMarch, Action<bool, object> callback)
        {
            Hashtable postData = TargetData(target, troops, withDragon);
            postData["wait_time"] = waitTime;
            postData["super_rally"] = superRally;
            postData["is_ac"] = isAcMarch;
            Send("Rally:startRally", postData, (ret, data) =>
            {
                // The alliance's chat tells the members of the new rally, whose message opens it to join.
                RallyData rally = ret ? DBManager.inst.DB_Rally.GetAllRallyes(isAcMarch).FindLast(r => r.ownerUid == PlayerData.inst.uid) : null;
                if (rally != null)
                {
                    ChatMessageManager.SendStartRallyMessage(rally.rallyId, target);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            });
        }

        public void StartGvERally(Coordinate target, long bossIndex, Hashtable troops, int waitTime, bool withDragon, Action<bool, object> callback)
        {
            Hashtable postData = TargetData(target, troops, withDragon);
            postData["boss_index"] = bossIndex;
            postData["wait_time"] = waitTime;
            Send("Rally:startGveRally", postData, callback);
        }

        public void StartRabRally(Coordinate target, Hashtable troops, int waitTime, bool withDragon, Action<bool, object> callback)
        {
            Hashtable postData = TargetData(target, troops, withDragon);
            postData["wait_time"] = waitTime;
            Send("Rally:startAllianceBossRally", postData, callback);
        }

        public void JoinRally(long rallyId, Hashtable troops, bool withDragon, Action<bool, object> callback)
        {
            Hashtable postData = new Hashtable();
            postData["rally_id"] = rallyId;
            postData["troops"] = troops;
            postData["with_dragon"] = withDragon;
            Send("Rally:joinRally", postData, callback);
        }

        /// <summary>
        /// The player's own march leaves the rally and comes home.
        /// </summary>
        public void RecallRally(long rallyId, Action callback)
        {
            Hashtable postData = new Hashtable();
            postData["rally_id"] = rallyId;
            Send("Rally:cancelJoinRally", postData, (ret, data) =>
            {
                if (ret && callback != null)
                {
                    callback();
                }
            });
        }

        /// <summary>
        /// The leader calls the whole rally off.
        /// </summary>
        public void CancelRally(long rallyId)
        {
            Hashtable postData = new Hashtable();
            postData["rally_id"] = rallyId;
            Send("Rally:cancelRally", postData, null);
        }

        public void StartScout(Coordinate target)
        {
            // With every slot used, a toast is shown and no request is sent.
            if (DBManager.inst.DB_March.GetUsedMarchSlotCount() >= PlayerData.inst.playerCityData.marchSlot)
            {
                ShowMaxMarchSlotMessage();
                return;
            }
            Hashtable postData = new Hashtable();
            postData["k"] = target.K;
            postData["x"] = target.X;
            postData["y"] = target.Y;
            Send("PVP:startScout", postData, (ret, data) =>
            {
                if (ret)
                {
                    AudioManager.Instance.PlaySound("sfx_kingdom_scout_begin", false);
                }
            });
        }

        /// <summary>
        /// Carries resources ({"food": n, ...}) to an ally's city as a trade march.
        /// </summary>
        public void StartTrade(long targetUid, Hashtable resources, Action<bool, object> callback)
        {
            Hashtable postData = new Hashtable();
            // A trade names its target by uid, so it carries no coordinates or troops.
            postData["march_type"] = MarchData.MarchType.trade.ToString();
            postData["target_uid"] = targetUid;
            postData["resources"] = resources;
            Send("PVP:startMarch", postData, callback);
        }

        /// <summary>
        /// Visits a festival NPC on the map.
        /// </summary>
        public void StartVisit(Coordinate target, Action<bool, object> callback)
        {
            Hashtable postData = new Hashtable();
            postData["k"] = target.K;
            postData["x"] = target.X;
            postData["y"] = target.Y;
            Send("PVP:startVisitNpc", postData, callback);
        }

        /// <summary>
        /// Calls one of the player's marches back (a scout with its own action).
        /// </summary>
        public void Recall(long marchId)
        {
            if (marchId <= 0)
            {
                return;
            }
            MarchData march = DBManager.inst.DB_March.Get(marchId);
            Hashtable postData = new Hashtable();
            postData["march_id"] = marchId;
            // Only a march whose row exists and is a scout uses the scout action; anything else,
            // including a missing row, uses recallMarch.
            string action = march != null && march.type == MarchData.MarchType.scout ? "PVP:recallScout" : "PVP:recallMarch";
            Send(action, postData, (ret, data) =>
            {
                if (ret)
                {
                    March shown;
                    // Only after the server accepts the recall is a shown view told to run its
                    // recall.
                    if (m_Marches.TryGetValue(marchId, out shown) && shown.troopsView != null)
                    {
                        shown.troopsView.RecallHandler();
                    }
                }
            });
        }

        /// <summary>
        /// Sends a player's reinforcement in the player's city back home.
        /// </summary>
        public void SendTroopHome(long uid)
        {
            Hashtable postData = new Hashtable();
            // uid is always the player's own id and back_uid names the reinforcing player to be
            // sent home.
            postData["uid"] = PlayerData.inst.uid;
            postData["back_uid"] = uid;
            Send("PVP:sendIncomingReinforceBack", postData, null);
        }

        public void SendFortressTroopHome(long fortressId, long allianceId, long uid, bool isAcMarch, Action<bool, object> callback)
        {
            Hashtable postData = new Hashtable();
            postData["fortress_id"] = fortressId;
            postData["alliance_id"] = allianceId;
            postData["back_uid"] = uid;
            postData["is_ac"] = isAcMarch;
            Send("Alliance:sendFortressTroopsBack", postData, callback);
        }

        public void SendAllianceBuildingTroopHome(TileType buildingType, long buildingId, long allianceId, long uid, bool isAcMarch, Action<bool, object> callback)
        {
            Hashtable postData = new Hashtable();
            postData["building_type"] = (int)buildingType;
            postData["building_id"] = buildingId;
            postData["alliance_id"] = allianceId;
            postData["back_uid"] = uid;
            postData["is_ac"] = isAcMarch;
            Send("Alliance:sendAllianceBuildingTroopsBack", postData, callback);
        }

        public void SendWonderTroopsHome(long wonderId, long uid)
        {
            Hashtable postData = new Hashtable();
            postData["world_id"] = wonderId;
            postData["back_uid"] = uid;
            Send("Wonder:sendWonderTroopsBack", postData, null);
        }

        static Hashtable TargetData(Coordinate target, Hashtable troops, bool withDragon)
        {
            Hashtable postData = new Hashtable();
            postData["k"] = target.K;
            postData["x"] = target.X;
            postData["y"] = target.Y;
            // Null troops are sent as an empty table so the key is always present.
            postData["troops"] = troops ?? new Hashtable();
            postData["with_dragon"] = withDragon;
            return postData;
        }

        static void Send(string action, Hashtable postData, Action<bool, object> callback)
        {
            MessageHub.inst.GetPortByAction(action).SendRequest(postData, callback, true);
        }

        /// <summary>
        /// The march table's type name for a march the march screen sends.
        /// </summary>
        public static string GetServerMarchType(MarchAllocDlg.MarchType marchType)
        {
            // Several screen types share one table type; for example, gather and dig both send
            // gather, and any type not listed sends attack.
            switch (marchType)
            {
                case MarchAllocDlg.MarchType.cityAttack:
                    return MarchData.MarchType.city_attack.ToString();
                case MarchAllocDlg.MarchType.encampAttack:
                    return MarchData.MarchType.encamp_attack.ToString();
                case MarchAllocDlg.MarchType.gatherAttack:
                case MarchAllocDlg.MarchType.digAttack:
                    return MarchData.MarchType.gather_attack.ToString();
                case MarchAllocDlg.MarchType.fortressAttack:
                    return MarchData.MarchType.fortress_attack.ToString();
                case MarchAllocDlg.MarchType.fortressReinforce:
                case MarchAllocDlg.MarchType.allianceFortressAddTroop:
                    return MarchData.MarchType.fortress_reinforce.ToString();
                case MarchAllocDlg.MarchType.templeAttack:
                    return MarchData.MarchType.temple_attack.ToString();
                case MarchAllocDlg.MarchType.templeReinforce:
                case MarchAllocDlg.MarchType.allianceTempleAddTroop:
                    return MarchData.MarchType.temple_reinforce.ToString();
                case MarchAllocDlg.MarchType.wonderAttack:
                    return MarchData.MarchType.wonder_attack.ToString();
                case MarchAllocDlg.MarchType.wonderReinforce:
                case MarchAllocDlg.MarchType.wonderOccupy:
                case MarchAllocDlg.MarchType.wonderAddTroop:
                case MarchAllocDlg.MarchType.wonderTowerAddTroop:
                    return MarchData.MarchType.wonder_reinforce.ToString();
                case MarchAllocDlg.MarchType.allianceCityBuild:
                case MarchAllocDlg.MarchType.allianceWareHouseAddTroop:
                case MarchAllocDlg.MarchType.allianceSuperMineAddTroop:
                case MarchAllocDlg.MarchType.alliancePortalAddTroop:
                case MarchAllocDlg.MarchType.allianceHospitalAddTroop:
                case MarchAllocDlg.MarchType.allianceValhallaAddTroop:
                case MarchAllocDlg.MarchType.alliancePortalReinforceBuild:
                case MarchAllocDlg.MarchType.alliancePortalReinforceStatue:
                    return MarchData.MarchType.alliance_city_build.ToString();
                case MarchAllocDlg.MarchType.gather:
                case MarchAllocDlg.MarchType.dig:
                    return MarchData.MarchType.gather.ToString();
                case MarchAllocDlg.MarchType.encamp:
                    return MarchData.MarchType.encamp.ToString();
                case MarchAllocDlg.MarchType.monsterAttack:
                    return MarchData.MarchType.monster_attack.ToString();
                case MarchAllocDlg.MarchType.worldBossAttack:
                    return MarchData.MarchType.world_boss_attack.ToString();
                case MarchAllocDlg.MarchType.reinforce:
                    return MarchData.MarchType.reinforce.ToString();
                case MarchAllocDlg.MarchType.startRally:
                case MarchAllocDlg.MarchType.joinRally:
                    return MarchData.MarchType.rally.ToString();
                case MarchAllocDlg.MarchType.startGveRally:
                case MarchAllocDlg.MarchType.joinGveRally:
                    return MarchData.MarchType.gve_rally.ToString();
                case MarchAllocDlg.MarchType.startRabRally:
                case MarchAllocDlg.MarchType.joinRabRally:
                    return MarchData.MarchType.rab_rally_attack.ToString();
                default:
                    return MarchData.MarchType.attack.ToString();
            }
        }
        #endregion
    }
}
