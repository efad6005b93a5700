/*
 * Runs a turn-based battle between a moral camp and an evil camp through a single shared instance.
 * Setup or SetupPVP fills the combatant dictionaries and the attack queue. Start hooks Process to
 * the Oscillator update event and schedules the first NextRound after two seconds. Each step in
 * RoundNextStep first removes combatants that died in the previous small round, rebuilds a
 * speed-ordered queue once every living combatant has attacked, then picks a trigger and targets,
 * computes results and hands the round to the replay service. When a camp is empty or the round
 * limit is passed, Finish totals heal and damage per camp and reports the result, while a
 * per-battle log table is built alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class BattleManager
{
    /// <summary>
    /// Invoked by ChangeTarget with the new target id, and only when the id actually differs from
    /// the previous one; Clear removes all subscribers.
    /// </summary>
    public Action<long> OnTargetChanged;
    private static BattleManager _instance;
    /// <summary>
    /// Every combatant of the battle keyed by PlayerId, dead ones included, so Finish totals and
    /// GetPlayerInfo snapshots still see units that died.
    /// </summary>
    private Dictionary<long, RoundPlayer> _allCombatants = new Dictionary<long, RoundPlayer>(); //玩家字典
    /// <summary>
    /// Check removes a combatant from here once its health is 0 or below; trigger selection, the
    /// round-boundary test and packet routing in SendPacket consult only this map.
    /// </summary>
    private Dictionary<long, RoundPlayer> _aliveCombatants = new Dictionary<long, RoundPlayer>(); //玩家字典
    /// <summary>
    /// Camp membership of living combatants only; when either this or _evils becomes empty the
    /// battle ends, and the emptied camp decides the result in Finish.
    /// </summary>
    private Dictionary<long, RoundPlayer> _morals = new Dictionary<long, RoundPlayer>(); //玩家列表
    private Dictionary<long, RoundPlayer> _evils = new Dictionary<long, RoundPlayer>(); //玩家列表
    /// <summary>
    /// Attack order of the current round: GetNextSmallRoundTrigger moves the chosen id to the tail,
    /// and CalculationResults rebuilds it by speed at each round boundary. Ids of dead combatants
    /// can stay in it until they are dequeued.
    /// </summary>
    private Queue<long> _attackQueue = new Queue<long>();  //战斗队列
    /// <summary>
    /// Ids that have triggered a small round since the queue was last rebuilt; IsRoundFinish and
    /// IsMoralAttackFinish compare against it.
    /// </summary>
    private List<long> _attackFlags = new List<long>(); //攻击标识
    /// <summary>
    /// Pending skill set by UserSkill; it is used when _skillOwner next becomes the trigger and is
    /// cleared in CreateSmallRound once a round with a skill is built for that owner.
    /// </summary>
    private long _skillId;
    private long _skillOwner;
    /// <summary>
    /// Main target id among the evils, maintained by ChangeTarget and AutoCheckTarget.
    /// </summary>
    private long _targetId;
    /// <summary>
    /// Copied into IsNeedToValidate of moral rounds; ChangeTarget sets it, and CalculationResults
    /// resets it at a round boundary unless _nextRoundTargetChange is set.
    /// </summary>
    private bool _needToValidate;
    private bool _nextRoundTargetChange;
    /// <summary>
    /// Set by RoundFinish when the configured round limit is exceeded; BattleIsOver then calls
    /// Finish even though both camps are still alive.
    /// </summary>
    private bool _gameOver;

    /// <summary>
    /// Monster group given to Setup; together with _uids it tells AutoAttack whether a battle has
    /// been set up.
    /// </summary>
    private long _groupId; //组ID
    /// <summary>
    /// Set by Finish, reset by SetFlag and Clear, read through IsFinish.
    /// </summary>
    private bool _isFinish = false;
    private RoundReplayService _replay = new RoundReplayService(); //回放器
    /// <summary>
    /// The delayed first NextRound scheduled by Start; Stop and AutoAttack cancel it.
    /// </summary>
    private Coroutine _coroutine;

    /// <summary>
    /// Increments for every small round so each gets a unique GUID for NextRound(guid) to compare
    /// against; _roundIndex counts big rounds from 1, so completed rounds are _roundIndex - 1.
    /// </summary>
    private int _roundGuid = 1; //回合数
    private int _roundIndex = 1; //回合数

    /// <summary>
    /// When set, Finish hands it the result table instead of contacting the server and opening
    /// popups.
    /// </summary>
    public Action<Hashtable> OnResultHandler;

    private RoundPlayerCreater _creater = new RoundPlayerCreater(); //创建战斗角色类
    private SmallRoundResultCreater _resultCreater = new SmallRoundResultCreater(); //创建计算结构类

    public BattleManager(){

    }

    private bool _pause;
    public const int BATTLE_RESULT_LOST = 0; //战斗失败
    public const int BATTLE_RESULT_WIN = 1;  //战斗胜利
    public const int BATTLE_RESULT_DRAW = 2;  //战斗平局

    /// <summary>
    /// Starts as a loss; Finish overwrites it when a camp is empty, and RoundFinish when the round
    /// limit is exceeded.
    /// </summary>
    private int _isWin = BATTLE_RESULT_LOST;


    /// <summary>
    /// Filled only by SetupPVP; null for monster battles.
    /// </summary>
    private List<long> _uids; //pvp的角色列表
    private List<List<long>> _playerSkill; //pvp 玩家技能列表

    /// <summary>
    /// Battle log: "init_attribute" holds the starting attributes and "op_seq" holds per-round,
    /// per-small-round tables built by GetSmallRoundData.
    /// </summary>
    private Hashtable _logDatas = new Hashtable();

    //flag
    public void SetFlag()
    {
        // Resets only the finish flag; the combatant data stays.
        _isFinish = false;
    }

    /// <summary>
    /// 单例
    /// </summary>
    public static BattleManager Instance
    {
        get
        {
            // Created lazily on first access, with no locking around the check.
            if(_instance == null) {
                 _instance = new BattleManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// 目前目标是否多个
    /// </summary>
    /// <returns></returns>
    public bool TargetIsMultiple(RoundPlayer trigger)
    {
        // An evil trigger faces the morals, any other trigger faces the evils; counts cover only
        // living units because Check removes the dead.
        if(trigger.PlayerCamp == RoundPlayer.Camp.Evil) {
            return _morals.Count > 1;
        }else {
            return  _evils.Count > 1;
        }
    }


    /// <summary>
    /// 自动战斗
    /// </summary>
    public void AutoAttack()
    {
        //非战斗状态，不能自动攻击
        if (_groupId <= 0 && _uids == null)
        {
            // With no monster group and no PvP uid list there is no battle to resolve.
            return;
        }
        //结束刷新
        Oscillator.Instance.updateEvent -= Process;
        Pause();
        if (_coroutine != null)
        {
            // Cancels the delayed first NextRound from Start so it cannot step the battle a second
            // time.
            Utils.StopCoroutine(_coroutine);
            _coroutine = null;
        }
        //下一回合数据
        var needStop = RoundNextStep(false);

        System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
        s.Reset();
        s.Start();
        // Repeats until RoundNextStep returns false, which happens only after BattleIsOver has run
        // Finish.
        while(needStop) {
            needStop = RoundNextStep(false);
        }
        s.Stop();
    }

    /// <summary>
    /// 我自己
    /// </summary>
    public RoundPlayer GetMyPlayer()
    {
       // Id 1 is taken as the local player, the same default UserSkill uses for the skill owner.
       return GetPlayer(1);
    }

    /// <summary>
    /// 玩家
    /// </summary>
    public RoundPlayer GetPlayer(long playerId)
    {
        RoundPlayer unit;
        // An unknown id yields null; dead combatants are still found because this searches every
        // combatant.
        _allCombatants.TryGetValue(playerId, out unit);
        return unit;
    }

    /// <summary>
    /// 暂停
    /// </summary>
    public void Pause()
    {
        _pause = true;
    }

    /// <summary>
    /// 继续
    /// </summary>
    public void Resume()
    {
        // Steps again only if no round has been played yet, no start coroutine is pending and
        // combatants exist, or if the current round is already finished; otherwise nothing is
        // advanced here.
        _pause = false;
        IRound round = _replay.CurrentRound;
        if(round == null ? (_coroutine == null && _allCombatants.Count > 0) : round.IsFinish){
            NextRound();
        }
    }

    /// <summary>
    /// 目标Id
    /// </summary>
    public long TargetId
    {
        get
        {
            return _targetId;
        }
    }

    /// <summary>
    /// 攻击方
    /// </summary> 
    public RoundPlayer Trigger
    {
        get
        {
            // Null until the first small round has been added to the replay.
            if(_replay.CurrentRound != null) {
                return _replay.CurrentRound.Trigger;
            }
            return null;
        }
    }

    /// <summary>
    /// 发布数据包
    /// </summary>
    public void SendPacket(DragonKnightPacket packet)
    {
        IRound round = _replay.CurrentRound;
        if (round != null)
        {
            // Hit and SpellHit notify the current round, Finish marks it done once, and any other
            // packet goes to the living combatant with packet.PlayerId and is ignored for dead or
            // unknown ids. With no current round every packet is dropped.
            switch (packet.Type)
            {
                case DragonKnightPacket.PacketType.Hit:
                case DragonKnightPacket.PacketType.SpellHit:
                    round.UnderAttack();
                    break;
                case DragonKnightPacket.PacketType.Finish:{
                        if(!round.IsFinish) {
                            round.MarkFinish();
                        }
                    }
                    break;
                default:
                    RoundPlayer unit;
                    _aliveCombatants.TryGetValue(packet.PlayerId, out unit);
                    if (unit != null)
                    {
                        unit.Receive(packet);
                    }
                    break;
            }
        }
        
    }


    /// <summary>
    /// 下一个回合数据
    /// </summary>
    public void NextRound(int guid = -1)
    {
        if (_pause)
            return;
        // A positive guid advances only if it names the current round, so a late call from an
        // earlier round is ignored; for example with current GUID 7, NextRound(6) returns at once.
        // The default -1 skips this check.
        if(guid > 0 && _replay.CurrentRound != null && _replay.CurrentRound.GUID != guid) {
            return;
        }
        
        RoundNextStep();
    }

    /// <summary>
    /// Returns true while the battle continues, also when no trigger could act and no round was
    /// created; returns false only after Finish has run.
    /// </summary>
    private bool RoundNextStep(bool needPlayer = true){
        if (BattleIsOver() == false)
        {
            // The target is refreshed before the round is built so GetNextSmallRoundTargets finds
            // a living evil under _targetId.
            AutoCheckTarget();
            IRound smallRound = CreateSmallRound(needPlayer);
            if(smallRound != null) {
                // Each trigger is flagged once per big round; IsRoundFinish uses these flags to
                // detect the round boundary.
                if(_attackFlags.Contains(smallRound.Trigger.PlayerId) == false) {
                    _attackFlags.Add(smallRound.Trigger.PlayerId);
                }
                
                // Skill rounds carry "isHeal" and "targetIsEnemy" taken from the talent config
                // entry for the skill.
                if(smallRound.Trigger.SkillId > 0) {
                    DragonKnightTalentInfo info = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(smallRound.Trigger.SkillId);
                    smallRound.SetData("isHeal", info.IsHeal());
                    smallRound.SetData("targetIsEnemy", info.HasDamge());
                }
                _replay.AddRound(smallRound);
                // Playback mode starts the replay; the silent mode advances it with AutoStep.
                if(needPlayer) {
                    _replay.Start();
                }else {
                    _replay.AutoStep();
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Order matters: deaths from the last small round are removed first so emptied camps are seen,
    /// then the round boundary may rebuild the queue and set _gameOver through RoundFinish, and
    /// only then are the end conditions checked.
    /// </summary>
    private bool BattleIsOver()
    {
        // Removes the previous round's trigger and targets from the living maps if their health
        // reached 0.
        if (_replay.CurrentRound != null)
            SmallRoundFinish(_replay.CurrentRound);
        if (IsRoundFinish())
        {
            CalculationResults();
        }
        if (IsBattleFinish())
        {
            Finish();
            return true;
        }
        if(_gameOver) {
            Finish();
            return true;
        }
        return false;
    }


    /// <summary>
    /// 关闭
    /// </summary>
    public void Shutdown()
    {
        // Stops updates before shutting down units, then Clear resets every per-battle field
        // including OnTargetChanged subscribers.
        Stop();
        foreach (var unit in _allCombatants)
        {
            unit.Value.Shutdown();
        }
        Clear();
    }

    protected int IsWin{
        get {
            return _isWin;
        }
        set {
            _isWin = value;
        }
    }

    /// <summary>
    /// 结束战斗
    /// </summary>
    private void Finish()
    {
        // In an arena battle whose activity has ended, the game returns to city mode with a notice
        // and returns before Stop, totals and result sending.
        _isFinish = true;
        if(IsArenaBattle && ActivityManager.Intance.dkArenaActivity.IsStart() == false) { //活动结束
            GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
            string title = I2.Loc.ScriptLocalization.Get("dragon_knight_pvp_arena_season_finish_title", true);
            string context = I2.Loc.ScriptLocalization.Get("dragon_knight_pvp_arena_season_finish_description", true);
            MessageBoxWith1Button.Parameter parameter = new MessageBoxWith1Button.Parameter();
            parameter.Content = context;
            parameter.Title = title;
            UIManager.inst.OpenPopup("MessageBoxWith1Button", parameter);
            return;
        }
        Stop();
        // Only an emptied camp changes IsWin; if both camps are alive after the round limit, the
        // value from RoundFinish stays, and if both are empty the evil check wins first.
        if (_evils.Count == 0)
        {
            IsWin = BattleManager.BATTLE_RESULT_WIN;
        }
        else if (_morals.Count == 0)
        {
            IsWin = BattleManager.BATTLE_RESULT_LOST;
        }
        var ms = _allCombatants.GetEnumerator();
        int myHeal = 0;
        int myHurt = 0;
        int evilHeal = 0;
        int evilHurt = 0;
        int win = IsWin;
        // Completed rounds are _roundIndex - 1 with a floor of 1; for example _roundIndex 4 gives
        // 3, and a battle that ends in round 1 reports 1.
        int totalRound = _roundIndex - 1;
        if(totalRound == 0) {
            totalRound = 1;
        }
        // Sums heal and hurt per camp and shuts down each combatant in the same pass.
        while (ms.MoveNext())
        {
            //疯了吧，字段都不统一。。。
            if (ms.Current.Value.PlayerCamp == RoundPlayer.Camp.Moral)
            {
                myHeal += ms.Current.Value.TotalHeal;
                myHurt += ms.Current.Value.TotalHurt;
            }
            else
            {
                evilHeal += ms.Current.Value.TotalHeal;
                evilHurt += ms.Current.Value.TotalHurt;
            }
            ms.Current.Value.Shutdown();
        }
        if (OnResultHandler != null)
        {
            // Each side's damage is read from the opposing camp's TotalHurt: sourceDamage comes
            // from the evils and targetDamage from the morals.
            Hashtable result2 = new Hashtable();
            result2.Add("win", win);
            result2.Add("totalRound", totalRound);
            result2.Add("sourceHeal", myHeal);
            result2.Add("sourceDamage", evilHurt);
            result2.Add("targetHeal", evilHeal);
            result2.Add("targetDamage", myHurt);
            OnResultHandler.Invoke(result2);
        }
        else
        {
            // Null unless the battle was won, so SendResult then omits "result".
            Hashtable bottleResult = GetBattleResult();
            // Only when DragonKnightSystem is ready; otherwise no result is sent and no popups
            // open.
            if (DragonKnightSystem.Instance.IsReady)
            {
                DragonKnightSystem.Instance.Controller.BattleScene.Shutdown();
                DragonKnightSystem.Instance.Controller.BattleHud.ShowBagAndItems();
                DragonKnightSystem.Instance.Controller.BattleHud.HideSpeedAndQuickBattle();
                // The reply callback runs after the server answers; op_seq comes from the replay's
                // validation data.
                SendResult(win, bottleResult, _replay.GetNeedValidateData(), (bool requestResult,object data) => {
                    if (requestResult)
                    {
                        // On success the log is sent only in the editor; on failure it is always
                        // sent.
                        if(Application.isEditor) {
                           SendLogData();
                        }
                         //失败跳转到主界面，pvp不需要以下代码
                        if (!DragonKnightSystem.Instance.IsReady)
                        {
                            return;
                        }
                        // The room type strings "pvp" and "arena" select the comparison request
                        // and which result popup opens.
                        bool isPvp = DragonKnightSystem.Instance.RoomManager.CurrentRoom.RoomType == "pvp";
                        bool isArena = DragonKnightSystem.Instance.RoomManager.CurrentRoom.RoomType == "arena";
                        if (isPvp || isArena)
                        {
                            //请求对手信息
                            long uid = DragonKnightSystem.Instance.RoomManager.CurrentRoom.AllPlayer[0];
                            Hashtable param = new Hashtable();
                            param["opp_uid"] = uid;
                            MessageHub.inst.GetPortByAction("dragonKnight:getPvpCompareInfo").SendRequest(param, (bool ret, object orgData) =>
                            {
                                if (ret)
                                {
                                    DragonKnightPVPResultPopup.Parameter p = new DragonKnightPVPResultPopup.Parameter();
                                    p.source = PlayerData.inst.userData;
                                    p.sourceAlliance = PlayerData.inst.allianceData;
                                    p.sourceDK = PlayerData.inst.dragonKnightData;
                                    p.sourceEquipments = DB.DBManager.inst.GetInventory(BagType.DragonKnight).GetEquippedItemsByID(p.source.uid);
                                    p.sourceHeal = myHeal;
                                    p.sourceDamage = evilHurt;
                                    p.sourceTalent1 = DB.DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(1);
                                    p.sourceTalent2 = DB.DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(2);
                                    p.sourceTalent3 = DB.DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(3);
                                    p.target = DB.DBManager.inst.DB_User.Get(uid);
                                    p.targetAlliance = DB.DBManager.inst.DB_Alliance.Get(p.target.allianceId);
                                    p.targetDK = DB.DBManager.inst.DB_DragonKnight.Get(uid);
                                    p.targetEquipments = DB.DBManager.inst.GetInventory(BagType.DragonKnight).GetEquippedItemsByID(p.target.uid);
                                    p.targetHeal = evilHeal;
                                    p.targetDamage = myHurt;
                                    
                                    // Opponent talent counts come from the response's "talent"
                                    // table under keys "1", "2" and "3"; they stay unset when that
                                    // table is missing.
                                    Hashtable orgHashData = orgData as Hashtable;
                                    if (orgHashData != null && orgHashData.ContainsKey("talent"))
                                    {
                                        Hashtable talentData = orgHashData["talent"] as Hashtable;
                                        if (talentData != null)
                                        {
                                            DB.DatabaseTools.UpdateData(talentData, "1", ref p.targetTalent1);
                                            DB.DatabaseTools.UpdateData(talentData, "2", ref p.targetTalent2);
                                            DB.DatabaseTools.UpdateData(talentData, "3", ref p.targetTalent3);
                                        }
                                    }

                                    p.win = win;
                                    p.totalRounds = totalRound;
                                    var data1 = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData();
                                    var data2 = DB.DBManager.inst.DB_DKArenaDB.GetDataById(uid);
                                    // Missing arena data yields scores of 0.
                                    p.oldSocre = data1 != null ? data1.oldSocre : 0;
                                    p.score = data1 != null ? data1.score : 0;
                                    p.oppScore = data2 != null ? data2.score : 0;
                                    if (isArena)
                                    {
                                        p.isArena = true;
                                        // The arena popup's callback continues the arena activity,
                                        // and the history is saved before the popup opens.
                                        p.callback = ()=>{
                                            ActivityManager.Intance.ContinueDKArean();
                                        };
                                        DragonKnightUtils.SaveArenaHistory(p);
                                        UIManager.inst.OpenPopup("DragonKnight/DragonKnightArenaResultPopup", p);
                                    }
                                    else
                                    {
                                        UIManager.inst.OpenPopup("DragonKnight/DragonKnightPVPResultPopup", p);
                                    }
                                }
                            }, true);
                        }


                        //更新当前战力
                        if (!IsArenaBattle)
                        {
                            // Outside the arena the player's HUD is reset to show the current
                            // power.
                            DragonKnightSystem.Instance.Controller.BattleHud.MyHUD.Reset();
                        }
                        string str = "toast_dragon_knight_fight_success";
                        
                        // Win and draw (values above 0) clear the monsters and complete the room
                        // event outside the arena; a loss completes it with !isPvp; a draw shows
                        // no toast.
                        if (IsWin > BattleManager.BATTLE_RESULT_LOST)
                        {
                            if (!IsArenaBattle)
                            {
                                DragonKnightSystem.Instance.RoomManager.CurrentRoom.ClearAllMonster();
                                DragonKnightSystem.Instance.RoomManager.CurrentRoomEventCompelted(false);
                            }
                        }
                        else if (IsWin == BattleManager.BATTLE_RESULT_LOST)
                        {
                            str = "toast_dragon_knight_fight_fail";
                            if (!IsArenaBattle)
                            {
                                DragonKnightSystem.Instance.RoomManager.CurrentRoomEventCompelted(!isPvp);
                            }
                        }
                        if (IsWin != BattleManager.BATTLE_RESULT_DRAW)
                        {
                            string tip = I2.Loc.ScriptLocalization.Get(str, true);
                            UIManager.inst.toast.Show(tip, null, 1f, false);
                        }
                        if (!isArena) {
                            // Outside the arena, a dungeon health below 20% of the out-of-battle
                            // maximum starts the low-health tutorial, for example 150 of 1000
                            // gives 0.15, unless tutorials are skipped, it is recorded as
                            // "finished" or another tutorial is running.
                            int currentHP = AttributeCalcHelper.Instance.GetCurrentAttibuteValueInDungen(DB.DragonKnightAttibute.Type.Health);
                            int maxHP = AttributeCalcHelper.Instance.DragonKnightOutBattleHealthAttribute;
                            float prentage = currentHP / (float)maxHP;
                            if (prentage < 0.2f && NewTutorial.skipTutorial == false)
                            {
                                //check special case for tutorial magic dragon rider: a low hp warning
                                var record = NewTutorial.Instance.GetRecordPoint("Tutorial_magic_dragon_rider");
                                if ("finished" != record)
                                {
                                    if (TutorialManager.Instance.IsRunning == true)
                                        return;
                                    NewTutorial.Instance.InitTutorial("Tutorial_magic_dragon_rider");
                                    NewTutorial.Instance.LoadTutorialData(record);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed request sends the log and returns to city mode.
                        SendLogData();
                        GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
                    }
                });
            }
        }
    }

    /// <summary>
    /// 战斗结果，主要是胜利后的血量
    /// </summary>
    private Hashtable GetBattleResult()
    {
        Hashtable result = null;
        // Only a win (1) builds a table: "hp" and "mp" of player 1 if present, and "total_round"
        // as _roundIndex - 1, which unlike Finish has no floor of 1.
        if (IsWin == 1)
        {
            result = new Hashtable();
            RoundPlayer myPlayer = GetMyPlayer();
            if (myPlayer != null)
            {
                result.Add("hp", myPlayer.Health);
                result.Add("mp", myPlayer.Mana);
            }
            result.Add("total_round", _roundIndex - 1);
            return result;
        }
        return null; ;
    }

    /// <summary>
    /// 最左边的玩家
    /// </summary>
    private RoundPlayer GetAlivePlayer()
    {
        // Returns the first value in dictionary enumeration order, whose order Dictionary does not
        // guarantee.
        if (_aliveCombatants.Count > 0)
        {
            foreach (var item in _aliveCombatants.Values)
            {

                return item;
            }
        }
        return null;
    }

    private bool IsArenaBattle
    {
        get
        {
           // Requires the system's room manager to have a current room.
           return DragonKnightSystem.Instance.RoomManager.CurrentRoom.RoomType == "arena";
        }
    }

    /// <summary>
    /// 发送计算结果
    /// </summary>
    private void SendResult(int isWin, Hashtable result = null, Hashtable roundSeq = null, System.Action<bool,object> callback = null)
    {
        Hashtable param = new Hashtable();
        // Arena battles post to "dragonKnight:arenaBattle" and all others to
        // "dragonKnight:battle"; an empty or null result or op_seq table is left out of the
        // request.
        string actionName = "dragonKnight:battle";
        if(IsArenaBattle) {
            actionName = "dragonKnight:arenaBattle";
        }
        param.Add("is_win", isWin);
        if(result != null && result.Count > 0)
           param.Add("result", result);
        if(roundSeq != null && roundSeq.Count > 0) {
            param.Add("op_seq", roundSeq);
        }
        param.Add("uid", PlayerData.inst.uid);
        RequestManager.inst.SendRequest(actionName, param, callback, true);
    }

    /// <summary>
    /// 获取flag
    /// </summary>
    public bool IsFinish
    {
        get
        {
            return _isFinish;
        }
    }

    /// <summary>
    /// 清楚数据
    /// </summary>
    private void Clear()
    {
        // Resets the log, flags, counters, target, skill, replay, all combatant maps, the queue
        // and the subscribers before a new battle.
        _logDatas = new Hashtable();
        _isFinish = false;
        _isWin = BattleManager.BATTLE_RESULT_LOST;
        _groupId = 0;

        _uids = null;
        _playerSkill = null;
        _gameOver = false;
        _roundIndex = 1;
        _roundGuid = 1;
        _targetId = 0;
        _skillId = 0;
        _skillOwner = 0;
        _replay.Clear();
        _allCombatants.Clear();
        _aliveCombatants.Clear();
        _evils.Clear();
        _morals.Clear();
        _pause = false;
        _attackQueue.Clear();
        _attackFlags.Clear();
        OnTargetChanged = null;
    }

    /// <summary>
    /// 添加英雄
    /// </summary>
    public void AddMoral(RoundPlayer unit)
    {
        // Indexer assignment makes a repeated PlayerId replace the earlier entry instead of
        // throwing.
        _allCombatants[unit.PlayerId] = unit;
        _aliveCombatants[unit.PlayerId] = unit;
        _morals[unit.PlayerId] = unit; //放到英雄组
    }

    /// <summary>
    /// 添加敌人
    /// </summary>
    public void AddEvil(RoundPlayer unit)
    {
        _allCombatants[unit.PlayerId] = unit;
        _aliveCombatants[unit.PlayerId] = unit;
        _evils[unit.PlayerId] = unit;
    }


    /// <summary>
    /// 设置
    /// </summary>
    /// <param name="groupId"></param>
    public void Setup(long groupId) {
        // Initialize clears and rebuilds the combatants, and the scene receives the live camp
        // dictionaries.
        Initialize(groupId);
        DragonKnightSystem.Instance.Controller.BattleScene.Startup(_morals, _evils);
    }

    /// <summary>
    /// pvp的设置
    /// </summary>
    public void SetupPVP(List<long> uids, List<List<long>> playerSkill, bool setupScene = true)
    {
        // With setupScene false the combatants are built without starting the battle scene.
        InitializePVP(uids, playerSkill);
        if(setupScene)
           DragonKnightSystem.Instance.Controller.BattleScene.Startup(_morals, _evils);
    }

    /// <summary>
    /// 遍历计算玩家攻击类型
    /// </summary>
    public void Start()
    {
        //开启刷新
        Oscillator.Instance.updateEvent -= Process;
        // Removing before adding keeps a repeated Start from subscribing Process twice.
        Oscillator.Instance.updateEvent += Process;
        var res = _allCombatants.GetEnumerator();
        while(res.MoveNext()) {
            // Every combatant's state machine is put in "guard_idle" before the first round.
            res.Current.Value.StateMacine.SetState("guard_idle", null);
        }
        AutoCheckTarget();
        // The first small round begins two seconds later; _coroutine is cleared first so Resume no
        // longer sees a pending start.
        _coroutine = Utils.ExecuteInSecs(2.0f, () => {
            _coroutine = null;
            NextRound();
        });
        
    }

    /// <summary>
    /// 刷新
    /// </summary>
    private void Process(double time)
    {
        // Ticks every combatant's state machine, then the replay, once per Oscillator update.
        if (_allCombatants.Count > 0)
        {
            var unitDatum = _allCombatants.GetEnumerator();
            while (unitDatum.MoveNext())
            {
                unitDatum.Current.Value.StateMacine.Process();
            }
            _replay.Process();

        }
    }

    /// <summary>
    /// 停止
    /// </summary>
    public void Stop()
    {
        // Unsubscribes only when the Oscillator reports itself available.
        if(Oscillator.IsAvailable) {
            Oscillator.Instance.updateEvent -= Process;
        }
        if(_coroutine != null) {
            Utils.StopCoroutine(_coroutine);
            _coroutine = null;
        }
    }

    /// <summary>
    /// 使用技能
    /// </summary>
    public void UserSkill(long skillId, long playerId = 1)
    {
        // Records a pending skill for playerId; a second call before that player's turn overwrites
        // it.
        _skillId = skillId;
        _skillOwner = playerId;

    }

    /// <summary>
    /// 更改目标
    /// </summary>
    public void ChangeTarget(long playerId)
    {
        // The event fires only on an actual change, but the validation flags below are updated on
        // every call.
        if (_targetId != playerId)
        {
            _targetId = playerId;
            if (OnTargetChanged != null)
            {
                OnTargetChanged(_targetId);
            }
        }
        // If every living moral has already attacked this round, _nextRoundTargetChange makes
        // CalculationResults keep _needToValidate through the next boundary.
        if (IsMoralAttackFinish())
        {
            _nextRoundTargetChange = true;
        }
        else
        {
            _needToValidate = false;
        }
        _needToValidate = true;
    }

    /// <summary>
    /// 创建小回合
    /// </summary>
    private IRound CreateSmallRound(bool needPlayer = true)
    {
        SmallRound round = new SmallRound();
        // The round is registered before its trigger is chosen so the result creator and
        // SetPlayerLog can read this round's RoundID during CreateSmallRoundResults.
        _resultCreater.currentRound = round;
        RoundPlayer trigger = GetNextSmallRoundTrigger(needPlayer); //获取攻击方
        if(trigger == null) { //预防播放过程异常
            // Null when no living combatant can act; RoundNextStep then adds no round.
            return null;
        }
        round.SkillId = trigger.SkillId;
        round.Trigger = trigger; //这就是发动方
        round.Targets = GetNextSmallRoundTargets(trigger); //获取下一个小回合的攻击对象
        // Post-increment: the first round gets GUID 1, the next 2.
        round.GUID = _roundGuid++;
        round.RoundID = _roundIndex;
        round.Results = _resultCreater.CreateSmallRoundResults(trigger, round.Targets); //将目标带入公式获得结果
        // In silent mode the trigger's state is reset and each result's buffs are added to its
        // target at once.
        if(!needPlayer) { //不需要显示将攻击属性重置一次
            trigger.ResetRoundPlayerState();
            for(int i = 0; i < round.Results.Count; i++) {
                RoundResult rr = round.Results[i];
                if(rr.Buffs != null && rr.Buffs.Count > 0) {
                    rr.Target.AddBuffs(rr.Buffs);
                }
            }
        }
        // Only moral rounds are marked: after a manual target change or whenever a skill is used;
        // evil rounds keep the round's default.
        if (trigger.PlayerCamp == RoundPlayer.Camp.Moral)
        {
            round.IsNeedToValidate = NeedToValidate || round.SkillId > 0;
        }
        round.MainTargetId = _targetId;
        // The pending skill is consumed once a skill round is built for its owner.
        if(round.SkillId > 0 && round.Trigger.PlayerId == _skillOwner) {
            _skillOwner = 0;
            _skillId = 0;
        }
        return round;
    }

    /// <summary>
    /// 获取下一个战斗方
    /// </summary>
    private RoundPlayer GetNextSmallRoundTrigger(bool needPlayer = true)
    {

        // Dead ids at the head are discarded for good, and the chosen living id goes back to the
        // tail; for example with queue [3,5,2] and 3 dead, 3 is dropped, 5 is chosen and the queue
        // becomes [2,5].
        long playerId = _attackQueue.Dequeue(); //取头部
        while (!_aliveCombatants.ContainsKey(playerId))
        {
            playerId = _attackQueue.Dequeue();
        }
        _attackQueue.Enqueue(playerId);

        long usingSkillId = 0;
        if (_skillOwner == playerId)
        {
            usingSkillId = _skillId;
        }
        //角色将对外攻击
        RoundPlayer newPlayer = _aliveCombatants[playerId];
        // Combatants that cannot act this turn are rotated to the tail without being removed, and
        // dead ids met on the way are dropped. The loop stops after one pass over the queue.
        int tries = _attackQueue.Count;
        while (!newPlayer.CanAttack(usingSkillId) && tries-- > 0)
        {
            //放入队尾
            playerId = _attackQueue.Dequeue();
            if (!_aliveCombatants.ContainsKey(playerId))
            {
                continue;
            }
            _attackQueue.Enqueue(playerId);
            //再次>计算新的值
            newPlayer = _aliveCombatants[playerId];
            usingSkillId = 0;
            if (_skillOwner == playerId)
            {
                usingSkillId = _skillId;
            }

        }

        // If no combatant in the pass can act, null is returned without any AutoAction.
        if (!newPlayer.CanAttack(usingSkillId))
        { //处理奇怪的错误
            return null;
        }
        
        // Only the skill owner gets the pending skill; any other trigger gets 0, a plain attack.
        newPlayer.SkillId = usingSkillId;

        // Evils always choose their action automatically; morals do so only in silent mode.
        if(!needPlayer || newPlayer.PlayerCamp == RoundPlayer.Camp.Evil)
            newPlayer.AutoAction();

        return newPlayer;
    }

    /// <summary>
    /// 获取下一个目标
    /// </summary>
    private List<RoundPlayer> GetNextSmallRoundTargets(RoundPlayer trigger)
    {
        // Self skills target the trigger alone when single, or one unit of its own camp when not.
        // A single attack by an evil hits one moral, and by a moral hits _evils[_targetId]. Group
        // attacks go through FindTargets on the opposing camp.
        List<RoundPlayer> temp = new List<RoundPlayer>();
        bool isMyself  = IsMyself(trigger);
        bool isSingleAttack = IsSingleAttack(trigger);
        bool isEvilAttack = false;
        Dictionary<long, RoundPlayer> map = _evils;
        if (_evils.ContainsKey(trigger.PlayerId))
        {
            isEvilAttack = true;
        }
        if (isMyself)
        {
            if (isSingleAttack)
            {
                temp.Add(trigger);
                return temp;
            }
            else
            {
                if (isEvilAttack)
                {
                    map = _evils;
                }
                else
                {
                    map = _morals;
                }
                // Only the first entry in enumeration order is taken because of the break.
                foreach (var playerId in map.Keys)
                {
                    temp.Add(map[playerId]);
                    break;
                }
                return temp;
            }
        }
        else
        {
            //如果是单体攻击，返回当前目标
            if (isSingleAttack)
            {
                if(isEvilAttack) {
                    foreach (var playerId in _morals.Keys)
                    {
                        temp.Add(_morals[playerId]);
                        break;
                    }
                    return temp;
                }else {
                    // Relies on AutoCheckTarget having kept _targetId among the living evils
                    // before this round.
                    temp.Add(_evils[_targetId]);
                    return temp;
                }
              
            }//多目标攻击
            else
            {

                if (isEvilAttack)
                {
                    map = _morals;
                }
                else
                {
                    map = _evils;
                }

                temp = FindTargets(map, isEvilAttack);

            }

        }

        return temp;
    }

    private bool NeedToValidate
    {
        get
        {
            return _needToValidate;
        }
    }

    /// <summary>
    /// Returns every member of the map. For moral attackers the main target is moved to index 0 by
    /// swapping, for example [A,B,C] with target C gives [C,B,A], and if the target is absent the
    /// first unit becomes the new target through ChangeTarget. Evil attackers get enumeration order
    /// unchanged.
    /// </summary>
    private  List<RoundPlayer> FindTargets(Dictionary<long, RoundPlayer> tmp, bool isEvilAttack = false)
    {
        List<RoundPlayer> temp = new List<RoundPlayer>();
        RoundPlayer target = null;
        foreach (var playerId in tmp.Keys)
        {
            if (_targetId == playerId)
            {
                target = tmp[playerId];
            }
            temp.Add(tmp[playerId]);
        }
        if (!isEvilAttack)
        {
            if (target == null)
            {
                if (temp.Count > 0)
                {
                    target = temp[0];
                    ChangeTarget(target.PlayerId);
                }
            }
            else
            {
                int index = temp.IndexOf(target);
                if (index > 0)
                {
                    RoundPlayer swapPlayer = temp[0];
                    temp[0] = target;
                    temp[index] = swapPlayer;
                }
            }
        }
        return temp;
    }

    private bool IsMyself(RoundPlayer trigger)
    {
        // Without a skill the attack is never self-targeted; the talent config is read on every
        // call.
        if (trigger.SkillId > 0)
        {
            DragonKnightTalentInfo curTalentInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(trigger.SkillId);
            return curTalentInfo.IsMyself();
        }
        return false;
    }

    private bool IsSingleAttack(RoundPlayer trigger)
    {
        // Without a skill the attack counts as single-target.
        if (trigger.SkillId > 0)
        {
            DragonKnightTalentInfo curTalentInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(trigger.SkillId);
            return curTalentInfo.IsSingleAttack();
        }
        return true;
    }

    /// <summary>
    /// 小回合结束
    /// </summary>
    private void SmallRoundFinish(IRound smallRound)
    {
        RoundPlayer trigger = smallRound.Trigger;
        List<RoundPlayer> targets = smallRound.Targets;
        List<RoundResult> results = smallRound.Results;

        // Only the trigger and targets of that round are checked for death.
        Check(trigger);
        for (int i = 0; i < targets.Count; i++)
        {
            Check(targets[i]);
        }
    }

    /// <summary>
    /// 新的目标
    /// </summary>
    private void AutoCheckTarget()
    {
        List<RoundPlayer> tmp = new List<RoundPlayer>();
        RoundPlayer target = null;
        Dictionary<long, RoundPlayer> map = _evils;
        // A still-living target is kept. Otherwise the next id is tried, then the lowest PlayerId
        // among the evils; for example target 3 dead with evils {5,7} gives 4 absent, then 5. With
        // no evils the target stays unchanged.
        if (map.ContainsKey(_targetId))
        {
            return;
        }
        //如果目标没了

        Int64 newTarget = _targetId + 1;
        
        if(map.ContainsKey(newTarget))
        {
            ChangeTarget(newTarget);
            return;
        }

        foreach (var playerId in map.Keys)
        {
            tmp.Add(map[playerId]);
        }
        tmp.Sort(CompareByPlayerId);
        if (tmp.Count > 0)
        {
            ChangeTarget(tmp[0].PlayerId);
        }

    }

    /// <summary>
    /// Orders combatants by ascending PlayerId.
    /// </summary>
    private int CompareByPlayerId(RoundPlayer a, RoundPlayer b) {
        return a.PlayerId.CompareTo(b.PlayerId);
    }

    /// <summary>
    /// 角色是否死亡
    /// </summary>
    private void Check(RoundPlayer player)
    {
        // A dead combatant leaves the living and camp maps but stays in _allCombatants for totals
        // and logs.
        if (player.Health <= 0)
        {
            _aliveCombatants.Remove(player.PlayerId);
            if (_evils.ContainsKey(player.PlayerId))
            {
                _evils.Remove(player.PlayerId);
            }
            if (_morals.ContainsKey(player.PlayerId))
            {
                _morals.Remove(player.PlayerId);
            }
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private void Initialize(long groupId)
    {
        // Clears everything, then builds the combatants for the group through the creator.
        Clear();

        _groupId = groupId;
        //按照groupId获取魔物的列表
        //按照玩家数据创建玩家信息
        List<RoundPlayer> tmp = _creater.CreateData(groupId);
        SetUpPlayers(tmp);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private void InitializePVP(List<long> uids, List<List<long>> playerSkill)
    {
        Clear();
        // Storing the uid list lets AutoAttack see that a PvP battle is set up.
        _uids = uids;
        _playerSkill = playerSkill;
        List<RoundPlayer> tmp = _creater.CreateData(uids, playerSkill);
        SetUpPlayers(tmp);

    }

    /// <summary>
    /// 设置玩家
    /// </summary>
    /// <param name="tmp"></param>
    private void SetUpPlayers(List<RoundPlayer> tmp)
    {
        // The first round's order follows the creator's list, not speed; speed sorting starts at
        // the first boundary in CalculationResults.
        _attackQueue.Clear();
        for (int i = 0; i < tmp.Count; i++)
        {
            _attackQueue.Enqueue(tmp[i].PlayerId);  //放到攻击序列中
            // RoundPlayerEvil instances join the evil camp; every other combatant joins the
            // morals.
            if (tmp[i] is RoundPlayerEvil)
            {
                AddEvil(tmp[i]);
            }
            else
            {
                AddMoral(tmp[i]);
            }
        }

        // Logs the starting attributes of all combatants (playId 0) under "init_attribute".
        SetPlayerLog("init_attribute",0);
    }

    /// <summary>
    /// 速度排序
    /// </summary>
    private int Compare(RoundPlayer a, RoundPlayer b)
    {
        // Sorts by descending speed with ties by ascending PlayerId, so the order is fixed; for
        // example speeds 12 (id 9), 10 (id 2) and 10 (id 4) give 9, 2, 4.
        if (a.Speed > b.Speed)
        {
            return -1;
        }
        else if (a.Speed == b.Speed)
        {
            return a.PlayerId.CompareTo(b.PlayerId);
        }
        return 1;
    }


    /// <summary>
    /// 小回合是否可以
    /// </summary>
    private bool IsRoundFinish()
    {
        // Nothing can finish before any small round has been flagged.
        if (_attackQueue.Count == 0 || _attackFlags.Count == 0)
        {
            return false;
        }
        //怪物已经死光，直接挑战回合结束，不用等待自己攻击
        if (IsBattleFinish())
        {
            return true;
        }
        //新的大回合
        bool isFinish = true;
        // The round ends when every queued id that is still alive has attacked; dead ids are
        // ignored.
        foreach (long attackId in _attackQueue)
        {
            if (!_attackFlags.Contains(attackId) && _aliveCombatants.ContainsKey(attackId))
            {
                isFinish = false;
                break;
            }
        }
        return isFinish;
    }

    /// <summary>
    /// 小结算
    /// </summary>
    private void CalculationResults()
    {
        //保证每回合只能自动切换不同角色，而且是在自动战斗轨迹时，手动操作改变了目标
        if (!_nextRoundTargetChange)
        {
            _needToValidate = false;
        }
        // Cleared after use so a carried-over target change lasts for one boundary only.
        _nextRoundTargetChange = false;

        List<RoundPlayer> sortedList = new List<RoundPlayer>();
        foreach (RoundPlayer player in _aliveCombatants.Values)
        {
            // Each living combatant gets its between-rounds effects, and only living ids enter the
            // new queue.
            player.RoundFinish(); //回合外的效果
            sortedList.Add(player);
        }
        //群殴：按照速度降消排序出手顺序
        sortedList.Sort(Compare);

        _attackQueue.Clear();
        _attackFlags.Clear();
        for (int i = 0; i < sortedList.Count; i++)
        {
            _attackQueue.Enqueue(sortedList[i].PlayerId);
        }

        // Advances the round count and checks the round limit.
        RoundFinish();


    }

    private bool IsMoralAttackFinish()
    {
        // True when every living moral has attacked this round, and also when there are no morals.
        bool result = true;
        var keys = _morals.Keys.GetEnumerator();
        while (keys.MoveNext())
        {
            if (_attackFlags.Contains(keys.Current) == false)
            {
                result = false;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// 日志
    /// </summary>
    private void RoundFinish()
    {
        // The count is raised, then compared with the config's ValueInt for
        // "dungeon_monster_max_round" or "dk_arena_max_round". With a limit of 30 the boundary
        // after round 30 gives 31, which ends the game as a draw (2) in the arena and as a loss
        // (0) elsewhere. With no config entry there is no limit.
        _roundIndex += 1;
        string key = "dungeon_monster_max_round";
        if(IsArenaBattle) {
            key = "dk_arena_max_round";
        }
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData(key);
        if(config != null && _roundIndex > config.ValueInt) {
            _gameOver = true;
            if(IsArenaBattle) {
                IsWin = 2;
            }else{
                IsWin = 0;
            }
        }
    }

    private bool IsBattleFinish()
    {
        // Either camp being empty ends the battle.
        if (_evils.Count == 0 || _morals.Count == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 设置玩家属性
    /// </summary>
    public void SetPlayerLog(string key = "", long playId = 0) {
        // With a key, a snapshot is stored once under that key. Without one, playId's snapshot is
        // merged into the current small round's log entry, keeping existing keys, with the
        // replay's round id taking precedence over the result creator's.
        Hashtable playerInfo = GetPlayerInfo(playId);
        if(!string.IsNullOrEmpty(key)) {
            AddLogData(key, GetPlayerInfo(playId));
            return;
        }else {
            int roundId = 0;
            if(_resultCreater.currentRound != null) {
                roundId = _resultCreater.currentRound.RoundID;
            }
            if(_replay.CurrentRound != null) {
                roundId = _replay.CurrentRound.RoundID;
            }
            Hashtable smallRoundData = GetSmallRoundData(roundId, playId);
            var it = playerInfo.Keys.GetEnumerator();
            while(it.MoveNext()){
                if(smallRoundData.ContainsKey(it.Current)) {
                    continue;
                }
                smallRoundData.Add(it.Current, playerInfo[it.Current]);
            }

        }

    }

    public void AddRoundLogData(IRound round, Hashtable resultData) {
        // A single-target round logs under the trigger id; several targets log under
        // "trigger_target" keys, one per target.
        if(round.Targets.Count == 1) {
            Hashtable smallRoundData = GetSmallRoundData(round.RoundID, round.Trigger.PlayerId);
            var it = resultData.Keys.GetEnumerator();
             while(it.MoveNext()){
                if(smallRoundData.ContainsKey(it.Current)) {
                    continue;
                }
                smallRoundData.Add(it.Current, resultData[it.Current]);
            }
            return;
        }
        for(int i = 0; i < round.Targets.Count; i++) {
            Hashtable smallRoundData = GetSmallRoundData(round.RoundID, round.Trigger.PlayerId, round.Targets[i].PlayerId);
            var it = resultData.Keys.GetEnumerator();
             while(it.MoveNext()){
                 if(smallRoundData.ContainsKey(it.Current)) {
                    break;
                }
                smallRoundData.Add(it.Current, resultData[it.Current]);
            }
        }
    }

    //剩余的特殊的
    private void AddLogData(string key, Hashtable data) {
        // The first write for a key wins; later ones are ignored.
        if (_logDatas.ContainsKey(key))
        {
            return;
        }
        _logDatas.Add(key, data);
        
    }

    /// <summary>
    /// 发送log
    /// </summary>
    private void SendLogData() {
        // Sends the uid and the whole log through SendLoader with no callback.
        RequestManager.inst.SendLoader("dragonKnight:battleLog", Utils.Hash(new object[] {
            "uid", PlayerData.inst.uid, 
            "log", _logDatas
        }), null, false, false);
        
    }

    /// <summary>
    /// 小回合数据结构
    /// </summary>
    private Hashtable GetSmallRoundData(int roundId, long playId, long targetId = 0) {
        // Builds the path _logDatas["op_seq"][roundId][key] lazily, with key as playId or
        // "playId_targetId" when targetId is positive; for example round 12, player 3 and target 7
        // gives op_seq[12]["3_7"].
        Hashtable roundAll = null;
        if(_logDatas.ContainsKey("op_seq")) {
            roundAll = _logDatas["op_seq"] as Hashtable;
        }else {
            roundAll = new Hashtable();
            _logDatas.Add("op_seq", roundAll);
        }
        
        Hashtable round = null;
        if(roundAll.ContainsKey(roundId)) {
            round = roundAll[roundId] as Hashtable;
        }else {
            round = new Hashtable();
            roundAll.Add(roundId, round);
        }
        Hashtable smallRound = null;
        string key = playId + string.Empty;
        if(targetId > 0) {
            key = playId + "_" + targetId; 
        }
        if(round.ContainsKey(key)) {
            smallRound = round[key] as Hashtable;
        }else {
            smallRound = new Hashtable();
            round.Add(key, smallRound);
        }
        return smallRound;
    }

    /// <summary>
    /// playId 0 snapshots every combatant; any other id snapshots only that combatant, with each
    /// entry keyed by combatant id.
    /// </summary>
    private Hashtable GetPlayerInfo(long playId = 0) {
        var it = _allCombatants.GetEnumerator();
        Hashtable originalInfo = new Hashtable();
        while(it.MoveNext()) {
            if(playId != 0) {
                if(it.Current.Value.PlayerId != playId) {
                    continue;
                }
            }
            Hashtable info = new Hashtable();
            info.Add("hp", it.Current.Value.Health);
            info.Add("mp", it.Current.Value.Mana);
            info.Add("attack", it.Current.Value.Damge);
            info.Add("defens", it.Current.Value.Defense);
            info.Add("magic", it.Current.Value.MagicDamge);
            info.Add("strong", it.Current.Value.Strong);
            info.Add("aromor", it.Current.Value.Aromor);
            info.Add("intelligent", it.Current.Value.Intelligent);
            info.Add("constitution", it.Current.Value.Constitution);
            info.Add("fireDamge", it.Current.Value.FireDamge);
            info.Add("waterDamge", it.Current.Value.WaterDamge);
            info.Add("natureDamge", it.Current.Value.NatureDamge);
            info.Add("rebund", it.Current.Value.Rebund);
            info.Add("speed", it.Current.Value.Speed);
            info.Add("skills", it.Current.Value.GetAllSkills());

            originalInfo.Add(it.Current.Key, info);
        }

        return originalInfo;
    }
}
