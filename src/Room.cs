/*
 * Holds one maze room and fills it from a server Hashtable. Room.Decode overwrites the scalar
 * fields, then clears and rebuilds every content list, so each call replaces what the room held.
 * Monsters, chests and raid chests are decoded by their own types, and plain id lists go through
 * ReadIds. The Contains and HasDoor queries read only these fields. Decode never touches the
 * neighbour links.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One room of the dragon knight dungeon maze (a 4x4 grid per floor): its place, its kind
/// ("empty", "monster", "boss", "buff", "chest", "pvp", "arena"), whether it was searched, whether
/// its stairs lead down, its doors to the neighbouring rooms, and what it holds: monsters, buffs,
/// chests, auto-clear loot and other players' knights.
/// </summary>
public class Room
{
    /// <summary>
    /// A monster of the room with its battle values.
    /// </summary>
    public class Monster
    {
        public long id;
        public string name = string.Empty;
        public string image = string.Empty;
        public int attack;
        public int magic;
        public int defence;
        public int health;
        public int speed;
        public int rebound;
        public List<long> skills = new List<long>();

        public void Decode(Hashtable source)
        {
            if (source == null)
                return;
            DB.DatabaseTools.UpdateData(source, "id", ref id);
            DB.DatabaseTools.UpdateData(source, "name", ref name);
            DB.DatabaseTools.UpdateData(source, "image", ref image);
            DB.DatabaseTools.UpdateData(source, "attack", ref attack);
            DB.DatabaseTools.UpdateData(source, "magic", ref magic);
            DB.DatabaseTools.UpdateData(source, "defence", ref defence);
            DB.DatabaseTools.UpdateData(source, "health", ref health);
            DB.DatabaseTools.UpdateData(source, "speed", ref speed);
            DB.DatabaseTools.UpdateData(source, "rebound", ref rebound);
            // Skill ids are appended to the existing list; only ids that convert and are positive
            // are kept.
            ArrayList list = source["skills"] as ArrayList;
            if (list != null)
            {
                foreach (object skill in list)
                {
                    long skillId = 0;
                    if (DB.DatabaseTools.UpdateData(skill, ref skillId) && skillId > 0)
                        skills.Add(skillId);
                }
            }
        }
    }

    /// <summary>
    /// Door flags are bits of Doors and can be combined; for example, 5 means left and forward.
    /// </summary>
    public const int DOOR_LEFT = 1;
    public const int DOOR_RIGHT = 2;
    public const int DOOR_FORWARD = 4;
    public const int DOOR_BACKWARD = 8;

    public long Floor;
    public long FloorInternalId;
    public int RoomX;
    public int RoomY;
    public string RoomType = "empty";
    public bool IsSearched;
    public bool IsExit;
    /// <summary>
    /// -1 means there is no door data, and HasDoor then reports every door as open.
    /// </summary>
    public int Doors = -1;
    public long MonsterGroupId;

    public Room LeftRoom;
    public Room RightRoom;
    public Room ForwardRoom;
    public Room BackwardRoom;

    public List<Monster> AllMonster = new List<Monster>();
    public List<long> AllBuff = new List<long>();
    public List<RoomChest> AllChest = new List<RoomChest>();
    public List<RoomRaidChest> AllRaidChest = new List<RoomRaidChest>();
    public List<long> AllPlayer = new List<long>();
    public Dictionary<long, List<long>> PlayerSkills = new Dictionary<long, List<long>>();

    public bool ContainsBoss()
    {
        // A room counts as holding a boss only when it is of type boss and still has monsters.
        return RoomType == "boss" && AllMonster.Count > 0;
    }

    public bool ContainsMonsters()
    {
        return AllMonster.Count > 0;
    }

    public bool ContainsPlayer()
    {
        return AllPlayer.Count > 0;
    }

    public bool ContainsChest()
    {
        // Raid chests count as chests too.
        return AllChest.Count > 0 || AllRaidChest.Count > 0;
    }

    public bool ContainsBuff()
    {
        return AllBuff.Count > 0;
    }

    public bool HasDoor(int door)
    {
        // Example: Doors 5 gives true for DOOR_LEFT (5 & 1 is 1) and false for DOOR_RIGHT (5 & 2
        // is 0).
        return Doors < 0 || (Doors & door) != 0;
    }

    public void ClearAllMonster()
    {
        // Clearing the monsters also clears the other players' knights and their skills.
        AllMonster.Clear();
        AllPlayer.Clear();
        PlayerSkills.Clear();
    }

    public void ClearAllChest()
    {
        // Raid chests stay, so ContainsChest can still be true afterwards.
        AllChest.Clear();
    }

    public List<long> GetPlayerSkills(long uid)
    {
        List<long> skills;
        // An unknown uid gets a fresh empty list, which is not stored in PlayerSkills.
        return PlayerSkills.TryGetValue(uid, out skills) ? skills : new List<long>();
    }

    /// <summary>
    /// Reads a room of the maze: "x", "y", "type", "searched", "exit", "doors" (bits: 1 left,
    /// 2 right, 4 forward, 8 backward; all open when absent), "monster_group", "monsters",
    /// "buffs", "chests", "raid_chests", "players" and "skills" ({uid: [skill ids]}).
    /// </summary>
    public void Decode(Hashtable source)
    {
        if (source == null)
            return;
        DB.DatabaseTools.UpdateData(source, "x", ref RoomX);
        DB.DatabaseTools.UpdateData(source, "y", ref RoomY);
        DB.DatabaseTools.UpdateData(source, "type", ref RoomType);
        DB.DatabaseTools.UpdateData(source, "searched", ref IsSearched);
        DB.DatabaseTools.UpdateData(source, "exit", ref IsExit);
        DB.DatabaseTools.UpdateData(source, "doors", ref Doors);
        DB.DatabaseTools.UpdateData(source, "monster_group", ref MonsterGroupId);

        // Each list is cleared before reading, so a missing key leaves that list empty.
        AllMonster.Clear();
        ArrayList list = source["monsters"] as ArrayList;
        if (list != null)
        {
            foreach (object entry in list)
            {
                Monster monster = new Monster();
                // An entry that is not a Hashtable still adds a monster; it keeps default values
                // because Monster.Decode returns on null.
                monster.Decode(entry as Hashtable);
                AllMonster.Add(monster);
            }
        }

        AllBuff.Clear();
        ReadIds(source["buffs"] as ArrayList, AllBuff);

        AllChest.Clear();
        list = source["chests"] as ArrayList;
        if (list != null)
        {
            foreach (object entry in list)
            {
                RoomChest chest = new RoomChest();
                chest.Decode(entry as Hashtable);
                AllChest.Add(chest);
            }
        }

        AllRaidChest.Clear();
        list = source["raid_chests"] as ArrayList;
        if (list != null)
        {
            foreach (object entry in list)
            {
                RoomRaidChest chest = new RoomRaidChest();
                chest.Decode(entry as Hashtable);
                // Raid chests without rewards are dropped.
                if (chest.reward.Count > 0)
                    AllRaidChest.Add(chest);
            }
        }

        AllPlayer.Clear();
        ReadIds(source["players"] as ArrayList, AllPlayer);
        PlayerSkills.Clear();
        Hashtable skills = source["skills"] as Hashtable;
        if (skills != null)
        {
            foreach (DictionaryEntry entry in skills)
            {
                long uid;
                // Keys are read as text, and keys that do not parse as a number are skipped.
                if (!long.TryParse(entry.Key.ToString(), out uid))
                    continue;
                List<long> ids = new List<long>();
                ReadIds(entry.Value as ArrayList, ids);
                // A repeated uid keeps the last list.
                PlayerSkills[uid] = ids;
            }
        }
    }

    private static void ReadIds(ArrayList list, List<long> target)
    {
        if (list == null)
            return;
        foreach (object entry in list)
        {
            long id = 0;
            // Ids that fail to convert, or are zero or negative, are skipped.
            if (DB.DatabaseTools.UpdateData(entry, ref id) && id > 0)
                target.Add(id);
        }
    }
}
