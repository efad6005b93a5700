// Stand-in for the game server's dragon knight dungeon actions: the dungeon's ranking, entering a new
// run ("dragon_knight_dungeon": the floor, the bag and the maze of the floor, 4 x 4 rooms) and the
// knight's run on its "dragon_knight" row (stamina, the time the run ends), the knight's moves through
// the maze and down its stairs, the fights in its monster rooms as the client fights them, the
// chests and buffs of its rooms, its bag, and the auto-clear (mop-up) of floors below the deepest
// reached, at once or as a job that can be called off, each floor's rival knight and what the
// floors gave, left in a raid chest.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>A dungeon run lasts a day (seconds).</summary>
        private const long DungeonRunSeconds = 86400;

        private const int MazeSize = 4;

        /// <summary>The seconds a timed auto-clear takes a floor.</summary>
        private const long DungeonRaidSeconds = 5;

        /// <summary>The weight a knight's dungeon bag carries, and its slots (the knight's "capacity" and "bag_amount").</summary>
        private const long DungeonBagCapacity = 50, DungeonBagSlots = 4;

        /// <summary>What a floor's rooms hold besides its monster: a buff giver (dungeon_buff) and a chest (dungeon_chest) of dungeon coins.</summary>
        private const long DungeonBuffId = 9101, DungeonChestId = 9201, DungeonChestItem = 20052, DungeonChestCount = 3;

        private static long DgNow
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        /// <summary>
        /// The dungeon ranking: knights that have cleared a floor, deepest first ("rank": rows the
        /// entry popup lists, "my_rank": the player's place or -1), until the week ends (Monday 00:00 UTC).
        /// </summary>
        [ServerAction("DragonKnight:getDungeonInfo")]
        private void GetDungeonInfo(JsonObject args, Reply reply)
        {
            var ranked = _state.Table("dragon_knight").OfType<JsonObject>().Where(k => HdNum(k["max_dungeon_level"]) > 0)
                .OrderByDescending(k => HdNum(k["max_dungeon_level"])).ToList();
            JsonArray rank = new JsonArray();
            foreach (JsonObject knight in ranked)
            {
                rank.Add(new JsonObject { ["name"] = knight["name"]?.DeepClone(), ["level"] = HdNum(knight["max_dungeon_level"]) });
            }
            int mine = ranked.FindIndex(k => HdNum(k["uid"]) == _state.Uid);
            DateTime today = DateTime.UtcNow.Date;
            int toMonday = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
            long weekEnd = new DateTimeOffset(today.AddDays(toMonday == 0 ? 7 : toMonday), TimeSpan.Zero).ToUnixTimeSeconds();
            reply.Payload = new JsonObject { ["rank"] = rank, ["my_rank"] = mine < 0 ? -1 : mine + 1, ["rank_end_time"] = weekEnd };
            JsonObject run = HdMine("dragon_knight_dungeon");
            if (run != null)
            {
                HdSet(reply, "dragon_knight_dungeon", run);
            }
        }

        /// <summary>
        /// Starts a dungeon run on a floor ("level": 1, or up to the deepest floor cleared): full
        /// stamina of the knight's level, the run's end time, and the floor's maze with the knight in
        /// its first room; the knight's battle skills stay set.
        /// </summary>
        [ServerAction("DragonKnight:enterNewDungeon")]
        private void EnterNewDungeon(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            long level = args["level"] == null ? 1 : HdNum(args["level"]);
            string levelId = DgConfigKey("dungeon_main", "level", level);
            if (knight == null || HdNum(knight["dungeon_end_time"]) > DgNow || level < 1 || level > Math.Max(1, HdNum(knight["max_dungeon_level"])) || levelId == null)
            {
                HdError(reply, 1601, "the dungeon cannot be entered");
                return;
            }
            knight["spirit"] = HdNum(HdConfig("dragon_knight_level", "dragon_knight_level", HdNum(knight["level"]))?["dungeon_stamina"]);
            knight["dungeon_open_time"] = DgNow;
            knight["dungeon_end_time"] = DgNow + DungeonRunSeconds;
            JsonObject run = new JsonObject
            {
                ["uid"] = _state.Uid, ["level_id"] = long.Parse(levelId), ["current_level"] = level, ["force_quit_job_id"] = 0,
                ["bag"] = new JsonObject(),
                ["maze"] = new JsonObject { ["x"] = 0, ["y"] = 0, ["floors"] = new JsonObject { [level.ToString()] = DgFloor(long.Parse(levelId)) } },
            };
            JsonArray runs = _state.Table("dragon_knight_dungeon");
            JsonObject before = HdMine("dragon_knight_dungeon");
            if (before != null)
            {
                runs.Remove(before);
                run["skills"] = before["skills"]?.DeepClone();
                foreach (JsonNode buff in before["buffs"] as JsonArray ?? new JsonArray())
                {
                    DgBuffBenefit(knight, HdNum(buff), -1);
                }
            }
            runs.Add(run);
            HdSet(reply, "dragon_knight", knight);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>
        /// The knight steps into a room next to its own (or a room searched before): an unsearched
        /// room costs dungeon_stamina_cost of its spirit and is searched; the knight's place in the
        /// maze moves there.
        /// </summary>
        [ServerAction("DragonKnight:dungeonGo")]
        private void DungeonGo(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            JsonObject maze = run?["maze"] as JsonObject;
            long x = HdNum(args["x"]), y = HdNum(args["y"]);
            JsonObject room = DgRoom(run, HdNum(args["floor"]), x, y);
            long cost = room == null || (bool)room["searched"] ? 0 : HdNum(HdConfig("game_config", "id", "dungeon_stamina_cost")?["value"]);
            if (room == null || HdNum(knight["dungeon_end_time"]) <= DgNow || HdNum(args["floor"]) != HdNum(run["current_level"])
                || (cost > 0 && Math.Abs(x - HdNum(maze["x"])) + Math.Abs(y - HdNum(maze["y"])) != 1) || HdNum(knight["spirit"]) < cost)
            {
                HdError(reply, 1604, "the room cannot be entered");
                return;
            }
            knight["spirit"] = HdNum(knight["spirit"]) - cost;
            room["searched"] = true;
            maze["prev_x"] = maze["x"]?.DeepClone();
            maze["prev_y"] = maze["y"]?.DeepClone();
            maze["x"] = x;
            maze["y"] = y;
            HdSet(reply, "dragon_knight", knight);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>
        /// The end of the fight in the knight's room, as the client fought it ("is_win": 0 lost, 1 won,
        /// 2 draw; a win's "result" holds the knight's "hp" and "mp" left): a won or drawn fight clears
        /// the room's monsters and the knight keeps the health and mana it ended with; a lost one sends
        /// the knight back to the room it came from.
        /// </summary>
        [ServerAction("dragonKnight:battle")]
        private void DungeonBattle(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            JsonObject maze = run?["maze"] as JsonObject;
            JsonObject room = DgKnightRoom(run);
            if (room?["monsters"] == null)
            {
                HdError(reply, 1605, "no fight in this room");
                return;
            }
            if (HdNum(args["is_win"]) == 0)
            {
                maze["x"] = maze["prev_x"]?.DeepClone();
                maze["y"] = maze["prev_y"]?.DeepClone();
            }
            else
            {
                room.Remove("monsters");
                room["type"] = "empty";
                JsonObject result = args["result"] as JsonObject;
                JsonObject attributes = knight["attributes"] as JsonObject ?? new JsonObject();
                attributes["health"] = HdNum(result?["hp"]);
                attributes["mp"] = HdNum(result?["mp"]);
                knight["attributes"] = attributes;
            }
            HdSet(reply, "dragon_knight", knight);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>
        /// Down the stairs of the exit room the knight stands in: the run goes on to the next floor's
        /// maze (dungeon_main's row of that level), the knight in its first room, and the deepest floor
        /// the knight reached ("max_dungeon_level") follows.
        /// </summary>
        [ServerAction("DragonKnight:toDungeonNextLevel")]
        private void ToDungeonNextLevel(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            JsonObject maze = run?["maze"] as JsonObject;
            long next = HdNum(run?["current_level"]) + 1;
            JsonObject room = maze == null ? null : DgRoom(run, next - 1, HdNum(maze["x"]), HdNum(maze["y"]));
            string levelId = DgConfigKey("dungeon_main", "level", next);
            if (room == null || !(bool)room["exit"] || room["monsters"] != null || HdNum(knight["dungeon_end_time"]) <= DgNow || levelId == null)
            {
                HdError(reply, 1606, "the knight cannot go down");
                return;
            }
            run["current_level"] = next;
            run["level_id"] = long.Parse(levelId);
            run["maze"] = new JsonObject { ["x"] = 0, ["y"] = 0, ["floors"] = new JsonObject { [next.ToString()] = DgFloor(long.Parse(levelId)) } };
            knight["max_dungeon_level"] = Math.Max(HdNum(knight["max_dungeon_level"]), next);
            HdSet(reply, "dragon_knight", knight);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>
        /// The auto-clear (mop-up) of the run's floor "from_level" down to "to_level", floors below the
        /// deepest the knight reached, in whole tens (a knight that reached floor 27 clears up to 20),
        /// not while another runs: a point of stamina for each room not searched on the first floor and
        /// a floor's rooms less its first for each further one, taken at once. A VIP level with the
        /// instant privilege (dk_dungeon_layer_complete_2) clears the floors at once; a lower one starts
        /// the raid's job (JobEvent JOB_DRAGON_KNIGHT_DUNGEON_RAID, DungeonRaidSeconds a floor), whose
        /// end clears them, and until then the maze stays as it is.
        /// </summary>
        [ServerAction("DragonKnight:dungeonRaid")]
        private void DungeonRaid(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            long from = HdNum(args["from_level"]), to = HdNum(args["to_level"]);
            var floors = DgRaidFloors(run, from, to);
            long cost = floors[0] == null ? 0 : ((JsonArray)floors[0]["rooms"]).OfType<JsonObject>().Count(r => !(bool)r["searched"]) + (to - from) * (MazeSize * MazeSize - 1);
            if (floors[0] == null || from != HdNum(run["current_level"]) || to < from || to > (HdNum(knight["max_dungeon_level"]) - 1) / 10 * 10
                || floors.Contains(null) || HdNum(knight["dungeon_end_time"]) <= DgNow || cost == 0 || HdNum(knight["spirit"]) < cost || DgRaidJob(_state.Uid) != null)
            {
                HdError(reply, 1607, "the floors cannot be cleared");
                return;
            }
            knight["spirit"] = HdNum(knight["spirit"]) - cost;
            HdSet(reply, "dragon_knight", knight);
            JsonArray vip = LordVipLevel(out var headers, out _);
            string instant = DgConfigKey("privilege", "id", "dk_dungeon_layer_complete_2");
            if (vip == null || !headers.Where((h, i) => h.StartsWith("vip_right_") && Text(vip[i]) == instant).Any())
            {
                StartJob(reply, JobDungeonRaid, (to - from + 1) * DungeonRaidSeconds, new JsonObject
                {
                    ["from_level"] = from, ["to_level"] = to, ["pvp_time"] = args["pvp_time"]?.DeepClone(), ["spirit"] = cost,
                });
                return;
            }
            DgRaid(run, floors, args["pvp_time"]);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>The floors from..to of an auto-clear: the run's own first, the next ones new (null where the run or dungeon_main has none).</summary>
        private static System.Collections.Generic.List<JsonObject> DgRaidFloors(JsonObject run, long from, long to)
        {
            var floors = new System.Collections.Generic.List<JsonObject> { run?["maze"]?["floors"]?[from.ToString()] as JsonObject };
            for (long level = from + 1; level <= to; level++)
            {
                string levelId = DgConfigKey("dungeon_main", "level", level);
                floors.Add(levelId == null ? null : DgFloor(long.Parse(levelId)));
            }
            return floors;
        }

        /// <summary>The player's running auto-clear job, if any.</summary>
        private JsonObject DgRaidJob(long uid)
        {
            return _state.Table("job").OfType<JsonObject>().FirstOrDefault(j => HdNum(j["uid"]) == uid && HdNum(j["event_type"]) == JobDungeonRaid);
        }

        /// <summary>
        /// Clears the auto-clear's floors: every room is searched and its monsters beaten, each floor's
        /// chests give their items, which wait in a raid chest in the last floor's exit room, where the
        /// knight stands; each floor's result (its level, the rival's fight the client saved,
        /// "pvp_time", and what it gave) waits in "raid_info" until read.
        /// </summary>
        private static void DgRaid(JsonObject run, System.Collections.Generic.List<JsonObject> floors, JsonNode pvpTime)
        {
            long from = HdNum(run["current_level"]);
            JsonArray raids = new JsonArray();
            JsonObject loot = new JsonObject();
            foreach (JsonObject floor in floors)
            {
                JsonObject reward = new JsonObject();
                foreach (JsonObject room in ((JsonArray)floor["rooms"]).OfType<JsonObject>())
                {
                    foreach (JsonObject chest in (room["chests"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    {
                        string item = HdNum(chest["item_id"]).ToString();
                        reward[item] = HdNum(reward[item]) + HdNum(chest["count"]);
                        loot[item] = HdNum(loot[item]) + HdNum(chest["count"]);
                    }
                    room["searched"] = true;
                    room["type"] = "empty";
                    room.Remove("monsters");
                    room.Remove("chests");
                    room.Remove("buffs");
                }
                long level = from + raids.Count;
                raids.Add(new JsonObject { ["level"] = level, ["pvp_time"] = Text(pvpTime?[level.ToString()]) ?? "", ["reward"] = reward });
            }
            JsonObject last = (JsonObject)floors[floors.Count - 1].DeepClone();
            if (loot.Count > 0)
            {
                ((JsonArray)last["rooms"]).OfType<JsonObject>().Single(r => HdNum(r["x"]) == MazeSize - 1 && HdNum(r["y"]) == MazeSize - 1)["raid_chests"] = new JsonArray(new JsonObject { ["reward"] = loot });
            }
            run["current_level"] = from + floors.Count - 1;
            run["level_id"] = HdNum(last["level_id"]);
            run["maze"] = new JsonObject { ["x"] = MazeSize - 1, ["y"] = MazeSize - 1, ["floors"] = new JsonObject { [HdNum(run["current_level"]).ToString()] = last } };
            run["raid_info"] = raids;
        }

        /// <summary>A timed auto-clear's time is up: its floors are cleared, if the knight's run still stands on the first of them.</summary>
        private void FinishDungeonRaid(Reply reply, JsonObject job)
        {
            JsonObject run = HdRow(_state.Table("dragon_knight_dungeon"), "uid", HdNum(job["uid"]));
            JsonObject trace = (JsonObject)job["trace"];
            var floors = DgRaidFloors(run, HdNum(trace["from_level"]), HdNum(trace["to_level"]));
            if (floors.Contains(null) || HdNum(run["current_level"]) != HdNum(trace["from_level"]))
            {
                return;
            }
            DgRaid(run, floors, trace["pvp_time"]);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>
        /// The running auto-clear is called off: its job is gone, the maze stays as it was and the
        /// knight has back the stamina it took.
        /// </summary>
        [ServerAction("DragonKnight:cancelRaid")]
        private void CancelRaid(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject job = DgRaidJob(_state.Uid);
            if (job == null)
            {
                HdError(reply, 1612, "no auto-clear to cancel");
                return;
            }
            EndJob(reply, job);
            knight["spirit"] = HdNum(knight["spirit"]) + HdNum(job["trace"]?["spirit"]);
            HdSet(reply, "dragon_knight", knight);
        }

        /// <summary>The auto-clear's results were shown: "raid_info" is emptied.</summary>
        [ServerAction("DragonKnight:tagReadRaidInfo")]
        private void TagReadRaidInfo(JsonObject args, Reply reply)
        {
            JsonObject run = HdMine("dragon_knight_dungeon");
            if (run != null)
            {
                run["raid_info"] = new JsonArray();
                HdSet(reply, "dragon_knight_dungeon", run);
            }
        }

        /// <summary>
        /// The rival knights of the auto-clear's floors ("from_level" to "to_level", as DungeonRaid
        /// takes them): for each floor one of the other players' knights, in turn, with its battle
        /// skills ("skill") and talents learned by tree ("talent"), and its player's, knight's and
        /// arena rows, which the client fights and reports with the raid.
        /// </summary>
        [ServerAction("DragonKnight:genPvpUser")]
        private void GenPvpUser(JsonObject args, Reply reply)
        {
            JsonObject run = HdMine("dragon_knight_dungeon");
            long from = HdNum(args["from_level"]), to = HdNum(args["to_level"]);
            var rivals = _state.Table("dragon_knight").OfType<JsonObject>().Where(k => HdNum(k["uid"]) != _state.Uid).ToList();
            if (run == null || from != HdNum(run["current_level"]) || to < from)
            {
                HdError(reply, 1607, "the floors cannot be cleared");
                return;
            }
            JsonArray users = new JsonArray();
            for (long level = from; level <= to && rivals.Count > 0; level++)
            {
                JsonObject rival = rivals[(int)((level - from) % rivals.Count)];
                long uid = HdNum(rival["uid"]);
                JsonObject skills = HdRow(_state.Table("dragon_knight_dungeon"), "uid", uid)?["skills"] as JsonObject ?? new JsonObject();
                users.Add(new JsonObject
                {
                    ["uid"] = uid, ["dungeon_level"] = level, ["talent"] = DkTalentsByTree(uid),
                    ["skill"] = new JsonArray(skills.Select(s => (JsonNode)HdNum(s.Value)).ToArray()),
                });
                if (level - from < rivals.Count)
                {
                    DkKnightRows(reply, uid);
                }
            }
            reply.Payload = new JsonObject { ["pvp_user"] = users };
        }

        /// <summary>The knight's room of the run (the maze's "x" and "y" on the run's floor).</summary>
        private static JsonObject DgKnightRoom(JsonObject run)
        {
            JsonObject maze = run?["maze"] as JsonObject;
            return maze == null ? null : DgRoom(run, HdNum(run["current_level"]), HdNum(maze["x"]), HdNum(maze["y"]));
        }

        /// <summary>An item's weight in the dungeon bag (its dungeon_weight; 1 for an item the items table lacks, as the client counts it).</summary>
        private static long DgWeight(long itemId)
        {
            JsonObject item = HdConfig("items", null, null, itemId);
            return item == null ? 1 : HdNum(item["dungeon_weight"]);
        }

        /// <summary>Whether count more of the item fit in the run's bag: within the knight's capacity by weight, in a slot of its own or a free one.</summary>
        private static bool DgBagFits(JsonObject knight, JsonObject run, long itemId, long count)
        {
            JsonObject bag = run["bag"] as JsonObject ?? new JsonObject();
            long weight = bag.Sum(b => DgWeight(long.Parse(b.Key)) * HdNum(b.Value)) + DgWeight(itemId) * count;
            return count > 0 && weight <= HdNum(knight["capacity"]) && (bag.ContainsKey(itemId.ToString()) || bag.Count < HdNum(knight["bag_amount"]));
        }

        /// <summary>Changes the count of an item in the run's bag; a stack of none is gone.</summary>
        private static void DgBagAdd(JsonObject run, long itemId, long delta)
        {
            JsonObject bag = run["bag"] as JsonObject ?? new JsonObject();
            long count = HdNum(bag[itemId.ToString()]) + delta;
            if (count > 0)
            {
                bag[itemId.ToString()] = count;
            }
            else
            {
                bag.Remove(itemId.ToString());
            }
            run["bag"] = bag;
        }

        /// <summary>Adds (sign 1) or takes off (-1) a dungeon buff's benefit (dungeon_buff's benefit, a property, and benefit_value) on the knight's benefits, by the property's short key.</summary>
        private static void DgBuffBenefit(JsonObject knight, long buffId, int sign)
        {
            JsonObject buff = HdConfig("dungeon_buff", null, null, buffId);
            string key = Text(HdConfig("properties", null, null, HdNum(buff?["benefit"]))?["short_key"]);
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            JsonObject benefits = knight["benefits"] as JsonObject ?? new JsonObject();
            benefits[key] = Math.Round(LordReal(benefits[key]) + sign * LordReal(buff["benefit_value"]), 6);
            knight["benefits"] = benefits;
        }

        /// <summary>
        /// The chest of the knight's room opened: what it holds goes into the run's bag, where it must
        /// fit (the knight's capacity and bag slots); the room has no chest left.
        /// </summary>
        [ServerAction("dragonKnight:openDungeonChest")]
        private void OpenDungeonChest(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            JsonObject room = DgKnightRoom(run);
            JsonObject chest = (room?["chests"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault();
            if (chest == null || HdNum(knight["dungeon_end_time"]) <= DgNow || !DgBagFits(knight, run, HdNum(chest["item_id"]), HdNum(chest["count"])))
            {
                HdError(reply, 1608, "the chest cannot be opened");
                return;
            }
            DgBagAdd(run, HdNum(chest["item_id"]), HdNum(chest["count"]));
            room.Remove("chests");
            room["type"] = "empty";
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>
        /// The buff giver of the knight's room talked to: its buff's benefit is the knight's while the
        /// run lasts (the run keeps the buffs taken; a new run takes their benefits off), and the room
        /// has it no more.
        /// </summary>
        [ServerAction("DragonKnight:getDungeonBuff")]
        private void GetDungeonBuff(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            JsonObject room = DgKnightRoom(run);
            JsonArray buffs = room?["buffs"] as JsonArray;
            if (buffs == null || buffs.Count == 0 || HdNum(knight["dungeon_end_time"]) <= DgNow)
            {
                HdError(reply, 1609, "no buff in this room");
                return;
            }
            long buffId = HdNum(buffs[0]);
            buffs.RemoveAt(0);
            if (buffs.Count == 0)
            {
                room.Remove("buffs");
                room["type"] = "empty";
            }
            JsonArray taken = run["buffs"] as JsonArray ?? new JsonArray();
            taken.Add(buffId);
            run["buffs"] = taken;
            DgBuffBenefit(knight, buffId, 1);
            HdSet(reply, "dragon_knight", knight);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>Throws items of the run's bag away ("item", "count": as many as it holds at most).</summary>
        [ServerAction("dragonKnight:discardBagItem")]
        private void DiscardBagItem(JsonObject args, Reply reply)
        {
            JsonObject run = HdMine("dragon_knight_dungeon");
            long itemId = HdNum(args["item"]), count = HdNum(args["count"]);
            if (run == null || count <= 0 || HdNum(run["bag"]?[itemId.ToString()]) < count)
            {
                HdError(reply, 1610, "the items cannot be discarded");
                return;
            }
            DgBagAdd(run, itemId, -count);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>
        /// Takes items of the auto-clear's raid chest in the knight's room into the run's bag
        /// ("item_id", "num"), as many as the chest holds and the bag takes; an emptied chest is gone.
        /// </summary>
        [ServerAction("DragonKnight:getRaidChestItem")]
        private void GetRaidChestItem(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            JsonArray chests = DgKnightRoom(run)?["raid_chests"] as JsonArray;
            JsonObject reward = chests?.OfType<JsonObject>().FirstOrDefault()?["reward"] as JsonObject;
            long itemId = HdNum(args["item_id"]), count = HdNum(args["num"]);
            if (reward == null || HdNum(reward[itemId.ToString()]) < count || !DgBagFits(knight, run, itemId, count))
            {
                HdError(reply, 1611, "the items cannot be taken");
                return;
            }
            reward[itemId.ToString()] = HdNum(reward[itemId.ToString()]) - count;
            if (HdNum(reward[itemId.ToString()]) == 0)
            {
                reward.Remove(itemId.ToString());
            }
            if (reward.Count == 0)
            {
                chests.RemoveAt(0);
            }
            DgBagAdd(run, itemId, count);
            HdSet(reply, "dragon_knight_dungeon", run);
        }

        /// <summary>The log of a fight whose result the server refused ("log"), as the client reports it: kept, the player's last.</summary>
        [ServerAction("dragonKnight:battleLog")]
        private void DungeonBattleLog(JsonObject args, Reply reply)
        {
            _state.Section("dragon_knight_battle_log")[_state.Uid.ToString()] = (args["log"] ?? new JsonObject()).DeepClone();
        }

        private static JsonObject DgRoom(JsonObject run, long floor, long x, long y)
        {
            JsonArray rooms = run?["maze"]?["floors"]?[floor.ToString()]?["rooms"] as JsonArray;
            return rooms?.OfType<JsonObject>().FirstOrDefault(r => HdNum(r["x"]) == x && HdNum(r["y"]) == y);
        }

        /// <summary>
        /// A floor of the maze: all rooms open to their neighbours, the first one searched, a monster
        /// guarding the room right of it, a buff giver in the room beyond the monster and a chest right
        /// of that, the stairs down in the far corner.
        /// </summary>
        private static JsonObject DgFloor(long levelId)
        {
            JsonArray rooms = new JsonArray();
            for (int x = 0; x < MazeSize; x++)
            {
                for (int y = 0; y < MazeSize; y++)
                {
                    rooms.Add(new JsonObject
                    {
                        ["x"] = x, ["y"] = y, ["type"] = "empty", ["searched"] = x == 0 && y == 0,
                        ["exit"] = x == MazeSize - 1 && y == MazeSize - 1,
                    });
                    if (x == 1 && y == 1)
                    {
                        rooms[rooms.Count - 1]["type"] = "buff";
                        rooms[rooms.Count - 1]["buffs"] = new JsonArray(DungeonBuffId);
                    }
                    if (x == 2 && y == 1)
                    {
                        rooms[rooms.Count - 1]["type"] = "chest";
                        rooms[rooms.Count - 1]["chests"] = new JsonArray(new JsonObject { ["chest_id"] = DungeonChestId, ["item_id"] = DungeonChestItem, ["count"] = DungeonChestCount });
                    }
                    if (x == 1 && y == 0)
                    {
                        JsonObject room = (JsonObject)rooms[rooms.Count - 1];
                        room["type"] = "monster";
                        room["monster_group"] = 1;
                        room["monsters"] = new JsonArray(new JsonObject
                        {
                            ["id"] = 1, ["name"] = "dungeon_monster_goblin", ["image"] = "dk_monster_goblin", ["attack"] = 5, ["magic"] = 0,
                            ["defence"] = 0, ["health"] = 30, ["speed"] = 0, ["rebound"] = 0,
                        });
                    }
                }
            }
            return new JsonObject { ["level_id"] = levelId, ["rooms"] = rooms };
        }

        /// <summary>The internal id (the row's key) of the first row of a config table whose column holds the value.</summary>
        private static string DgConfigKey(string table, string column, object value)
        {
            for (var dir = new System.IO.DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = System.IO.Path.Combine(dir.FullName, "Assets", "StreamingAssets", "Config", table + ".json");
                if (!System.IO.File.Exists(path))
                {
                    continue;
                }
                JsonObject config = JsonNode.Parse(System.IO.File.ReadAllText(path)) as JsonObject;
                int index = (config?["headers"] as JsonArray)?.Select(h => Text(h)).ToList().IndexOf(column) ?? -1;
                if (index < 0)
                {
                    return null;
                }
                return config.Where(e => e.Key != "headers" && e.Value is JsonArray cells && cells.Count > index && Text(cells[index]) == value.ToString())
                    .Select(e => e.Key).FirstOrDefault();
            }
            return null;
        }
    }
}
