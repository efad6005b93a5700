/*
 * Turns dungeon and player data into RoundPlayer objects for a battle. Both CreateData overloads
 * put the player's own knight first and then append the opponents: either the monsters of the
 * current room, or the knights of the given uids with their skills. CreateKnight fills a knight's
 * stats from AttributeCalcHelper, sets its skills and calls Init. Only after Init does it apply
 * the dungeon's current health and mana. CreateMonster copies a monster's stats directly.
 */
using System.Collections.Generic;
using DB;

/// <summary>
/// Builds the players of a dragon knight battle: the player's own knight (player id 1, "moral")
/// and its opponents ("evil", ids from 2 in order): the monsters of the current room for a dungeon
/// fight, or other players' knights for a PvP or arena fight.
/// </summary>
public class RoundPlayerCreater
{
    public const string MALE_MODEL = "dk_knight_male";
    public const string FEMALE_MODEL = "dk_knight_female";

    /// <summary>
    /// The knight against the monster group of the current room.
    /// </summary>
    public List<RoundPlayer> CreateData(long groupId)
    {
        List<RoundPlayer> players = new List<RoundPlayer>();
        players.Add(CreateMyKnight());

        Room room = DragonKnightSystem.Instance.RoomManager != null ? DragonKnightSystem.Instance.RoomManager.CurrentRoom : null;
        if (room != null)
        {
            // Opponent player ids count up from 2 in room order.
            long playerId = 2;
            for (int i = 0; i < room.AllMonster.Count; i++)
            {
                Room.Monster monster = room.AllMonster[i];
                // When both the requested group and the room's group are set and they differ,
                // every monster is skipped and only the knight is returned.
                if (groupId > 0 && room.MonsterGroupId > 0 && room.MonsterGroupId != groupId)
                    continue;
                players.Add(CreateMonster(monster, playerId++));
            }
        }
        return players;
    }

    /// <summary>
    /// The knight against the knights of the given players, each with its skills.
    /// </summary>
    public List<RoundPlayer> CreateData(List<long> uids, List<List<long>> playerSkill)
    {
        List<RoundPlayer> players = new List<RoundPlayer>();
        players.Add(CreateMyKnight());
        if (uids == null)
            return players;
        for (int i = 0; i < uids.Count; i++)
        {
            // playerSkill is read in step with uids. A missing or short list leaves a knight
            // without skills.
            List<long> skills = playerSkill != null && i < playerSkill.Count ? playerSkill[i] : null;
            // Knights built here use inDungeon false, so their health starts full.
            players.Add(CreateKnight(new RoundPlayerEvil(), uids[i], i + 2, skills, false));
        }
        return players;
    }

    private RoundPlayer CreateMyKnight()
    {
        List<long> skills = new List<long>();
        DragonKnightDungeonData dungeon = DBManager.inst.DB_DragonKnightDungeon.Get(PlayerData.inst.uid);
        if (dungeon != null)
        {
            // Talent slots 1 to 3 give the knight's skills; empty slots (0) are skipped.
            for (int slot = 1; slot <= 3; slot++)
            {
                long skillId = dungeon.AssignedSkill.GetTalentSkill(slot);
                if (skillId > 0)
                    skills.Add(skillId);
            }
        }
        // Only the player's own knight is built with dungeon values.
        return CreateKnight(new RoundPlayerMoral(), PlayerData.inst.uid, 1, skills, true);
    }

    private RoundPlayer CreateKnight(RoundPlayer player, long uid, long playerId, List<long> skills, bool inDungeon)
    {
        DragonKnightData dkData = DBManager.inst.DB_DragonKnight.Get(uid);
        AttributeCalcHelper calc = AttributeCalcHelper.Instance;
        player.Uid = uid;
        player.PlayerId = playerId;
        player.UserData = DBManager.inst.DB_User.Get(uid);
        player.Strong = calc.GetLevelBaseValue(DragonKnightAttibute.Type.Strong, dkData);
        player.Intelligent = calc.GetLevelBaseValue(DragonKnightAttibute.Type.Intelligence, dkData);
        player.Aromor = calc.GetLevelBaseValue(DragonKnightAttibute.Type.Armor, dkData);
        player.Constitution = calc.GetLevelBaseValue(DragonKnightAttibute.Type.Constitution, dkData);
        player.Damge = calc.GetLevelBaseValue(DragonKnightAttibute.Type.Damge, dkData);
        player.MagicDamge = calc.GetLevelBaseValue(DragonKnightAttibute.Type.MagiceDamge, dkData);
        player.Defense = calc.GetLevelBaseValue(DragonKnightAttibute.Type.Defense, dkData);
        int health = calc.GetLevelBaseValue(DragonKnightAttibute.Type.Health, dkData);
        player.Health = health;
        player.HealthMax = health;
        // Mana max comes from CalcKnightAttribute, while the other stats use the level base value.
        player.ManaMax = calc.CalcKnightAttribute(DragonKnightAttibute.Type.MP, dkData);
        player.Mana = player.ManaMax;
        player.HPRecover = calc.GetLevelBaseValue(DragonKnightAttibute.Type.HPEff, dkData);
        player.MPRecover = calc.GetLevelBaseValue(DragonKnightAttibute.Type.MPEff, dkData);
        // Knights always get speed and rebound 0; only monsters set these.
        player.Speed = 0;
        player.Rebund = 0;
        player.Model = dkData != null && dkData.Gender == DragonKnightGender.Female ? FEMALE_MODEL : MALE_MODEL;
        if (skills != null)
            player.SetSkills(skills.ToArray());
        player.Init();
        if (inDungeon)
        {
            // The player's own knight passes 0 as the uid to GetCurrentAttibuteValueInDungen;
            // other knights pass their own uid.
            player.SetCurrentValue(DragonKnightAttibute.Type.Health, calc.GetCurrentAttibuteValueInDungen(DragonKnightAttibute.Type.Health, uid == PlayerData.inst.uid ? 0 : uid));
            player.SetCurrentValue(DragonKnightAttibute.Type.MP, calc.GetCurrentAttibuteValueInDungen(DragonKnightAttibute.Type.MP, uid == PlayerData.inst.uid ? 0 : uid));
        }
        else
        {
            // Outside the dungeon, OrignHealth is the full health.
            player.OrignHealth = player.HealthMax;
        }
        return player;
    }

    private RoundPlayer CreateMonster(Room.Monster monster, long playerId)
    {
        RoundPlayerEvil player = new RoundPlayerEvil();
        // Monsters have no user, so Uid is 0. Strength, intelligence, armor and constitution are
        // never set here.
        player.Uid = 0;
        player.PlayerId = playerId;
        player.Damge = monster.attack;
        player.MagicDamge = monster.magic;
        player.Defense = monster.defence;
        player.Health = monster.health;
        player.HealthMax = monster.health;
        player.Speed = monster.speed;
        player.Rebund = monster.rebound;
        player.Model = monster.image;
        // SetSkills runs only when the monster has skills.
        if (monster.skills.Count > 0)
            player.SetSkills(monster.skills.ToArray());
        player.Init();
        player.OrignHealth = player.HealthMax;
        return player;
    }
}
