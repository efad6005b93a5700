/*
 * Static helpers behind the dragon knight dungeon and arena screens. Mop-up takes two requests:
 * genPvpUser supplies opponents, each fight runs locally through BattleManager and is saved as a
 * history file, and dungeonRaid receives the collected results before the room view is refreshed.
 * Spirit cost comes from LEVEL_GRID_COUNT minus the current level's searched-room count, plus
 * STAMINA_FOR_LEVEL for each further level, and the mop-up availability properties build on that
 * cost and on MaxRaidLevel. Mop-up and arena results are written as JSON under persistentDataPath,
 * in one folder per player uid.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DB;
using UI;
using UnityEngine;


public static class DragonKnightUtils
{
    #region Mopup Function
    /// <summary>
    /// Finishing a level costs this count minus the rooms already searched on it.
    /// </summary>
    public const int LEVEL_GRID_COUNT = 16;
    /// <summary>
    /// Spirit charged for each level after the first in a mop-up run.
    /// </summary>
    public const int STAMINA_FOR_LEVEL = 15;
    public const string VFX_PATH = "Prefab/DragonKnight/Objects/VFX/";
    public const string SFX_PATH = "Prefab/DragonKnight/Objects/SFX/";
    public const string BGM_PATH = "Prefab/DragonKnight/Objects/BGM/";
    public const string SKILL_PATH = "Prefab/DragonKnight/Objects/Skills/";
    public const string NPC_PATH = "Prefab/DragonKnight/Objects/NPC/";
    public const string ROOM_PATH = "Prefab/DragonKnight/Objects/Room/";
    public const string SYSTEM_PATH = "Prefab/DragonKnight/Objects/System/";
    public const string NPC_SKILL_PATH = "Prefab/DragonKnight/Objects/NPCSKills/";
    public const string UNDER_ATTACK_PATH = "Prefab/DragonKnight/Objects/UnderAttack/";
    
    static public void MopupOneLevelWithJob(int level, Action<bool> callback)
    {
        // A single level is a range whose start and end are equal.
        MopupMultiLevels(level, level, callback);
    }
    /// <summary>
    /// The callback gets false if either request fails. It gets true only after dungeonRaid
    /// succeeds and the room view has been rebuilt.
    /// </summary>
    static public void MopupMultiLevels(int from, int to, Action<bool> callback)
    {
        var sendData0 = new Hashtable();
        sendData0["from_level"] = from;
        sendData0["to_level"] = to;
        MessageHub.inst.GetPortByAction("DragonKnight:genPvpUser").SendRequest(sendData0, (bRet, orgData) =>
        {
            if (bRet)
            {
                Hashtable pvpInfo = new Hashtable();
                Hashtable pvpTime = new Hashtable();

                GenPvpUserPayload payload = new GenPvpUserPayload();
                payload.Decode(orgData);

                for (int i = 0; i < payload.dkPvPUsers.Count; i++)
                {
                    var dkPvpUser = payload.dkPvPUsers[i];
                    // The handler is assigned before SetupPVP and AutoAttack so that this fight's
                    // result is tied to this opponent. dkPvpUser is declared inside the loop body,
                    // so each lambda captures its own user. Both tables are keyed by dungeonLevel,
                    // and Hashtable.Add throws if two opponents share a level.
                    BattleManager.Instance.OnResultHandler = (data) =>
                    {
                        pvpInfo.Add(dkPvpUser.dungeonLevel, data["win"]);
                        dkPvpUser.MakeLog(data);
                        // Stores the history file name, which LoadMopupHistory later takes to read
                        // the fight back.
                        pvpTime.Add(dkPvpUser.dungeonLevel, SaveMopupHistory(dkPvpUser.dungeonLevel, dkPvpUser.param));
                    };
                    BattleManager.Instance.SetupPVP(new List<long> { dkPvpUser.uid }, new List<List<long>> { dkPvpUser.skills }, false);
                    BattleManager.Instance.AutoAttack();
                }

                // The handler is cleared after the loop so that later battles do not write into
                // these tables.
                BattleManager.Instance.OnResultHandler = null;
                var sendData = new Hashtable();
                sendData["from_level"] = from;
                sendData["to_level"] = to;
                sendData["pvp_info"] = pvpInfo;
                sendData["pvp_time"] = pvpTime;

                MessageHub.inst.GetPortByAction("DragonKnight:dungeonRaid").SendRequest(sendData, (bRet0, dataRaid) =>
                {
                    if (bRet0)
                    {
                        // After a successful raid, the maze is reloaded from fresh dungeon data
                        // and room search restarts, so the view matches the new current level.
                        var dungeonData = DragonKnightUtils.GetDungeonData();
                        DragonKnightSystem.Instance.Controller.BattleHud.HideSpeedAndQuickBattle();
                        DragonKnightSystem.Instance.Controller.RoomHud.HideAll();                
                        DragonKnightSystem.Instance.RoomManager.SetMazeData(dungeonData);
                        DragonKnightSystem.Instance.RoomManager.StartSearch();
                        DragonKnightSystem.Instance.Controller.RoomHud.SetTagPosition(DragonKnightSystem.Instance.RoomManager.CurrentRoom);

                        if (callback != null)
                            callback(true);
                    }
                    else
                    {
                        if (callback != null)
                            callback(false);
                    }
                }, true);
            }
            else
            {
                if (callback != null)
                    callback(false);
            }
        }, true);
    }

    /// <summary>
    /// Example: max dungeon level 35 gives a MaxRaidLevel of 30. At current level 28 with 6 rooms
    /// searched, fixStamina is 10, and 50 spirit leaves restStamina at 40. maxLevels is then 1 +
    /// 40/15 = 3, capped at 30 - 28 + 1 = 3. The result is 0 when spirit cannot cover the current
    /// level.
    /// </summary>
    static public int MaxMopupLevelsAllowed
    {
        get
        {
            var dkData = PlayerData.inst.dragonKnightData;
            var dungeonData = DragonKnightUtils.GetDungeonData();
            if (dungeonData != null && dkData != null)
            {
                long maxLevel = MaxRaidLevel;
                if (dungeonData.CurrentLevel <= maxLevel)
                {
                    var cachedMngr = new RoomManager();
                    cachedMngr.SetMazeData(dungeonData);

                    int maxLevels = 0;
                    int fixStamina = LEVEL_GRID_COUNT - cachedMngr.GetSearchedRoomCount(dungeonData.CurrentLevel);
                    int restStamina = (int)dkData.Spirit - fixStamina;
                    if (restStamina >= 0)
                    {
                        // A fully searched current level costs nothing and is not counted, so the
                        // cap drops by one.
                        int extraStamina = (fixStamina > 0) ? 1 : 0;
                        int maxExtraLevels = (int)(maxLevel - dungeonData.CurrentLevel + extraStamina);

                        maxLevels = 1 + restStamina / STAMINA_FOR_LEVEL;
                        maxLevels = Mathf.Min(maxLevels, maxExtraLevels);
                    }
                    return maxLevels;
                }
            }
            return 0;
        }
    }

    static public bool IsMopupButtonEnabled
    {
        get{
            var data = DragonKnightUtils.GetDungeonData();
            long maxLevel = DragonKnightUtils.MaxRaidLevel;            
            // True only when the current level is within the raid cap and at least one level is
            // affordable.
            return (data.CurrentLevel <= maxLevel) && (MaxMopupLevelsAllowed > 0);
        }
    }

    static public bool CanMopupFurther
    {
        get
        {
            var dkData = PlayerData.inst.dragonKnightData;
            var dungeonData = DragonKnightUtils.GetDungeonData();
            long maxLevel = DragonKnightUtils.MaxRaidLevel;
            int needSpirit = 0;            
            //mopup privilege
            VIP_Level_Info levelInfo = PlayerData.inst.hostPlayer.VIPLevelInfo;
            // The "_3" privilege prices the largest affordable run, and "_1" or "_2" price a
            // single level. With none of them, needSpirit stays 0 and the result is false. The
            // result is also false when MaxMopupLevelsAllowed is 0, because
            // GetMopupStaminaNeeded(0) returns 0.
            if (levelInfo.ContainsPrivilege("dk_dungeon_layer_complete_3"))                
            {
                int maxLevels = MaxMopupLevelsAllowed;
                needSpirit = DragonKnightUtils.GetMopupStaminaNeeded(maxLevels);
            }
            else if(levelInfo.ContainsPrivilege("dk_dungeon_layer_complete_1") || levelInfo.ContainsPrivilege("dk_dungeon_layer_complete_2"))
            {
                needSpirit = DragonKnightUtils.GetMopupStaminaNeeded(1);
            }
            return (dungeonData.CurrentLevel <= maxLevel) && (needSpirit > 0);
        }
    }


    static public bool IsCurrentLevelDone
    {
        get{
            // The cost is zero or less once every grid room of the current level is searched, and
            // zero when there is no dungeon data.
            int needSpirit = DragonKnightUtils.GetMopupStaminaNeeded(1);            
            return needSpirit <= 0;
        }
    }

    static public bool IsSpiritEnough
    {
        get{
            var needSpirit = DragonKnightUtils.GetMopupStaminaNeeded(1);
            // If the current level costs nothing, spirit is checked against the next level's cost
            // instead: 0 + 15 * 1 = 15.
            if (needSpirit == 0)
                needSpirit = DragonKnightUtils.GetMopupStaminaNeeded(2);
            var dkData = PlayerData.inst.dragonKnightData;
            if (dkData != null)
                return dkData.Spirit >= needSpirit && dkData.Spirit > 0;
            return false;
        }
    }
    
    static public long MaxRaidLevel
    {
        get{
            var dkData = PlayerData.inst.dragonKnightData;
            if (dkData.MaxDungeonLevel <= 0)
                return 0;
            // Rounds the level below the maximum down to a multiple of 10: a max of 35 gives 30,
            // 11 gives 10, and 10 gives 0.
            return (dkData.MaxDungeonLevel - 1) / 10 * 10;
        }
    }

    /// <summary>
    /// Example: with 6 rooms searched on the current level and levelCount 3, the cost is (16 - 6) +
    /// 15 * 2 = 40. Returns 0 when levelCount is below 1 or there is no dungeon data.
    /// </summary>
    static public int GetMopupStaminaNeeded(int levelCount)
    {
        var data = DragonKnightUtils.GetDungeonData();
        if (data != null && levelCount > 0)
        {
            var cachedMngr = new RoomManager();
            cachedMngr.SetMazeData(data);
            int fixStamina = LEVEL_GRID_COUNT - cachedMngr.GetSearchedRoomCount((int)data.CurrentLevel);            
            int addOntStamina = STAMINA_FOR_LEVEL * (levelCount-1);
            return fixStamina + addOntStamina;
        }
        return 0;
    }
    static public string MopupHistoryRootPath
    {
        get { return Path.Combine(Application.persistentDataPath, "DKMopupHistory"); }
    }
    static public string MopupHistoryUserPath
    {
        get { return Path.Combine(MopupHistoryRootPath, PlayerData.inst.uid.ToString()); }
    }
    /// <summary>
    /// Creates the root and per-user folders as needed, stamps the parameter with server time and
    /// writes it as JSON to a file named time_level. The returned name is what mop-up sends as
    /// pvp_time. Two saves for the same level with the same timestamp write to one file.
    /// </summary>
    static public string SaveMopupHistory(long level, DragonKnightPVPResultPopup.Parameter parameter)
    {
        if (!Directory.Exists(MopupHistoryRootPath))
            Directory.CreateDirectory(MopupHistoryRootPath);

        if (!Directory.Exists(MopupHistoryUserPath))
            Directory.CreateDirectory(MopupHistoryUserPath);

        // Gems on both sides' equipment are loaded before the parameter is serialized.
        foreach (var item in parameter.sourceEquipments)
            item.inlaidGems.LoadAllGems();

        foreach (var item in parameter.targetEquipments)
            item.inlaidGems.LoadAllGems();

        parameter.time = NetServerTime.inst.ServerTimestamp;

        var sJson = JsonWriter.Serialize(parameter);
        var name = parameter.time + "_" + level;
        var filePath = Path.Combine(MopupHistoryUserPath, name);
        File.WriteAllText(filePath, sJson);
        return name;
    }
    /// <summary>
    /// Returns null when the user folder or the named file does not exist.
    /// </summary>
    static public DragonKnightPVPResultPopup.Parameter LoadMopupHistory(string name)
    {
        if (Directory.Exists(MopupHistoryUserPath))
        {
            var filePath = Path.Combine(MopupHistoryUserPath, name);
            if (File.Exists(filePath))
            {
                var sJson = File.ReadAllText(filePath);
                var parameter = JsonReader.Deserialize<DragonKnightPVPResultPopup.Parameter>(sJson);
                return parameter;
            }
        }
        return null;
    }

    static public void ClearMopupHistory()
    {
        // Removes only the current player's folder, together with all its files.
        if (Directory.Exists(MopupHistoryUserPath))
            Directory.Delete(MopupHistoryUserPath, true);
    }
    #endregion

    #region Arena History 
    static public string ArenaHistoryRootPath
    {
        get { return Path.Combine(Application.persistentDataPath, "DKArenaHistory"); }
    }
    static public string ArenaHistoryUserPath
    {
        get { return Path.Combine(ArenaHistoryRootPath, PlayerData.inst.uid.ToString()); }
    }
    /// <summary>
    /// Each file is named by the bare server timestamp, and after writing, the folder is trimmed to
    /// the five newest numeric names.
    /// </summary>
    static public void SaveArenaHistory(DragonKnightPVPResultPopup.Parameter parameter)
    {
        if (!Directory.Exists(ArenaHistoryRootPath))
            Directory.CreateDirectory(ArenaHistoryRootPath);

        if (!Directory.Exists(ArenaHistoryUserPath))
            Directory.CreateDirectory(ArenaHistoryUserPath);

        foreach (var item in parameter.sourceEquipments)
            item.inlaidGems.LoadAllGems();

        foreach (var item in parameter.targetEquipments)
            item.inlaidGems.LoadAllGems();
        
        var sJson = JsonWriter.Serialize(parameter);        
        var filePath = Path.Combine(ArenaHistoryUserPath, NetServerTime.inst.ServerTimestamp.ToString());
        File.WriteAllText(filePath, sJson);

        var fileArray = new List<string>(Directory.GetFiles(ArenaHistoryUserPath));
        // Names sort as strings, which matches time order while timestamps have the same digit
        // count. Full paths share one folder, so the prefix does not change the order.
        fileArray.Sort();
        int count = 0;
        // Walks the files from newest to oldest. Once more than five numeric names have been seen,
        // every remaining file is deleted, including non-numeric ones. Example: with seven
        // timestamp files, the two oldest are removed.
        for (int i = fileArray.Count - 1; i >= 0; --i)
        {
            long value = 0;
            var name = Path.GetFileNameWithoutExtension(fileArray[i]);
            if (long.TryParse(name, out value))
                ++count;

            if (count > 5)
                File.Delete(fileArray[i]);
        }
    }
    #endregion
    #region Skill operation
    /// <summary>
    /// Applies the calc_dragon_knight_skill_equip calculation with the knight's benefits to the
    /// prop_dragon_knight_skill_equip_base_value config value. Returns 0 when no knight data is
    /// loaded.
    /// </summary>
    static public int GetActiveSkillSlotCount()
    {
        var gameConfig = ConfigManager.inst.DB_GameConfig.GetData("prop_dragon_knight_skill_equip_base_value");
        if (PlayerData.inst.dragonKnightData != null)
        {
            var slotCount = AttributeCalcHelper.Instance.GetFinalData(gameConfig.ValueInt, "calc_dragon_knight_skill_equip", PlayerData.inst.dragonKnightData.Benefits);
            return slotCount;
        }
        return 0;        
    }
    #endregion
    
    #region Dungeon Operation
    static public void ShowDungeonScene()
    {
        // The popup opens only on a successful reply. my_rank and rank_end_time stay -1 when the
        // reply is not a Hashtable, and rank becomes null if the reply's "rank" is not an
        // ArrayList.
        RequestManager.inst.SendRequest("DragonKnight:getDungeonInfo", null, (bool ret, object orgData) =>
        {
            if (ret)
            {
                var dic = orgData as System.Collections.Hashtable;
                var rank = new ArrayList();
                long myRank = -1;
                long rankEndTime = -1;
                if (dic != null)
                {
                    rank = dic["rank"] as ArrayList;
                    DatabaseTools.UpdateData(dic, "my_rank", ref myRank);
                    DatabaseTools.UpdateData(dic, "rank_end_time", ref rankEndTime);
                }

                UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonEntryPopup", new DragonKnightDungeonEntryPopup.Parameter() { dungeonRankList = rank, myRank = myRank, rankEndTime = rankEndTime });
            }
            
        }, true);   
    }
    #endregion

    #region Arena History
    /// <summary>
    /// Loads only files whose names parse as int and overwrites each entry's time with that number.
    /// Entries are sorted ascending and then reversed, so the newest come first. A missing folder
    /// gives an empty list.
    /// </summary>
    static public List<DragonKnightPVPResultPopup.Parameter> GetDKArenaHistory()
    {
        var dkArenaData = new List<DragonKnightPVPResultPopup.Parameter>();
        if (Directory.Exists(ArenaHistoryUserPath))
        {
            var dirInfo = new DirectoryInfo(ArenaHistoryUserPath);
            foreach (var file in dirInfo.GetFiles())
            {
                var name = file.Name;
                int timeStr = 0;
                var success = int.TryParse(name, out timeStr);
                if (success)
                {
                    var json = File.ReadAllText(file.FullName);
                    var dkArenaHis = JsonReader.Deserialize<DragonKnightPVPResultPopup.Parameter>(json);
                    if (dkArenaHis != null)
                    {
                        dkArenaHis.time = timeStr;
                        dkArenaData.Add(dkArenaHis);
                    }
                }
            }
        }

        dkArenaData.Sort((x, y) =>
        {
            return x.time.CompareTo(y.time);
        });
        dkArenaData.Reverse();
        return dkArenaData;
    }
    #endregion
    #region Level
    /// <summary>
    /// Returns 0 when no knight data is loaded.
    /// </summary>
    static public long GetLevel()
    {
        if (PlayerData.inst.dragonKnightData != null)
            return PlayerData.inst.dragonKnightData.Level;
        return 0;
    }
    #endregion

    /// <summary>
    /// Returns 0 when the player has no dungeon record.
    /// </summary>
    static public long CurrentDungeonLevel
    {
        get
        {
            var dungeonData = DragonKnightUtils.GetDungeonData();
            if (dungeonData != null)
                return dungeonData.CurrentLevel;
            return 0;
        }
    }

    /// <summary>
    /// Returns 0 when no knight data is loaded.
    /// </summary>
    static public long MaxDungeonLevel
    {
        get
        {
            var dkData = PlayerData.inst.dragonKnightData;
            if(dkData != null)
                return dkData.MaxDungeonLevel;
            return 0;
        }
    }
    /// <summary>
    /// Null when no raid job is running, which the two properties below turn into 0.
    /// </summary>
    static public JobHandle DungeonRaidJob
    {
        get{
            return JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_DRAGON_KNIGHT_DUNGEON_RAID);            
        }
    }
    static public long DungeonRaidJobId
    {
        get
        {
            if (DungeonRaidJob != null)
                return DungeonRaidJob.GetJobID();
            return 0;
        }
    }
    static public long DungeonRaidJobLeftTime
    {
        get
        {
            var dungeonJob = DungeonRaidJob;
            if (dungeonJob != null)
                return dungeonJob.LeftTime();
            return 0;
        }
    }    
    /// <summary>
    /// Does nothing if player or its Receiver is null. Otherwise loads the named text asset under
    /// NPC_SKILL_PATH and parses it against the receiver's game object. Each parsed event goes to
    /// the receiver before the cross-fade to the parsed take, and a null parse skips both steps.
    /// </summary>
    static public void UpdateAndPlay(string fileName, RoundPlayer player)
    {
        if (player == null || player.Receiver == null)
            return;
        
        var skillPath = NPC_SKILL_PATH + fileName;
        TextAsset txtAssetEntry = AssetManager.Instance.HandyLoad(skillPath, null) as TextAsset;

        var guardSkill = GuardSkillParser.Parse(player.Receiver.gameObject, txtAssetEntry);
        if (guardSkill != null)
        {
            for (int j = 0; j < guardSkill.EventDataList.Count; j++)
            {
                var eventData = guardSkill.EventDataList[j];
                player.Receiver.SetEventData(eventData);
            }
            player.Animation.CrossFade(guardSkill.Take);
        }
    }

    /// <summary>
    /// The dungeon record is keyed by the local player's uid.
    /// </summary>
    static public DB.DragonKnightDungeonData GetDungeonData()
    {
        return DB.DBManager.inst.DB_DragonKnightDungeon.Get(PlayerData.inst.uid);
    }
}
