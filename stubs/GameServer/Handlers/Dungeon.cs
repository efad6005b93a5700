// Stand-in for the game server's dragon knight dungeon actions: the dungeon's ranking, entering a new
// run ("dragon_knight_dungeon": the floor, the bag and the maze of the floor, 4 x 4 rooms) and the
// knight's run on its "dragon_knight" row (stamina, the time the run ends), the knight's moves through
// the maze and down its stairs, the fights in its monster rooms as the client fights them, and the
// auto-clear (mop-up) of floors below the deepest reached.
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
            JsonObject room = maze == null ? null : DgRoom(run, HdNum(run["current_level"]), HdNum(maze["x"]), HdNum(maze["y"]));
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
        /// The auto-clear (mop-up), at once (every VIP level with the mop-up privilege has the instant
        /// one), of the run's floor "from_level" down to "to_level", floors below the deepest the knight
        /// reached, in whole tens (a knight that reached floor 27 clears up to 20): a point of stamina for
        /// each room not searched on the first floor and a floor's rooms less its first for each further
        /// one. Every room of those floors is searched and its monsters beaten, the knight stands in the
        /// last floor's exit room, and each floor's result (its level, the rival's fight the client
        /// saved, "pvp_time", and what it gave) waits in "raid_info" until read.
        /// </summary>
        [ServerAction("DragonKnight:dungeonRaid")]
        private void DungeonRaid(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonObject run = HdMine("dragon_knight_dungeon");
            long from = HdNum(args["from_level"]), to = HdNum(args["to_level"]);
            JsonObject first = run?["maze"]?["floors"]?[from.ToString()] as JsonObject;
            long cost = first == null ? 0 : ((JsonArray)first["rooms"]).OfType<JsonObject>().Count(r => !(bool)r["searched"]) + (to - from) * (MazeSize * MazeSize - 1);
            var floors = new System.Collections.Generic.List<JsonObject>();
            for (long level = from; level <= to; level++)
            {
                string levelId = DgConfigKey("dungeon_main", "level", level);
                floors.Add(level == from ? first : levelId == null ? null : DgFloor(long.Parse(levelId)));
            }
            if (first == null || from != HdNum(run["current_level"]) || to < from || to > (HdNum(knight["max_dungeon_level"]) - 1) / 10 * 10
                || floors.Contains(null) || HdNum(knight["dungeon_end_time"]) <= DgNow || cost == 0 || HdNum(knight["spirit"]) < cost)
            {
                HdError(reply, 1607, "the floors cannot be cleared");
                return;
            }
            JsonArray raids = new JsonArray();
            foreach (JsonObject floor in floors)
            {
                foreach (JsonObject room in ((JsonArray)floor["rooms"]).OfType<JsonObject>())
                {
                    room["searched"] = true;
                    room["type"] = "empty";
                    room.Remove("monsters");
                }
                long level = from + raids.Count;
                raids.Add(new JsonObject { ["level"] = level, ["pvp_time"] = Text(args["pvp_time"]?[level.ToString()]) ?? "", ["reward"] = new JsonObject() });
            }
            JsonObject last = floors[floors.Count - 1];
            knight["spirit"] = HdNum(knight["spirit"]) - cost;
            run["current_level"] = to;
            run["level_id"] = HdNum(last["level_id"]);
            run["maze"] = new JsonObject { ["x"] = MazeSize - 1, ["y"] = MazeSize - 1, ["floors"] = new JsonObject { [to.ToString()] = last.DeepClone() } };
            run["raid_info"] = raids;
            HdSet(reply, "dragon_knight", knight);
            HdSet(reply, "dragon_knight_dungeon", run);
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

        private static JsonObject DgRoom(JsonObject run, long floor, long x, long y)
        {
            JsonArray rooms = run?["maze"]?["floors"]?[floor.ToString()]?["rooms"] as JsonArray;
            return rooms?.OfType<JsonObject>().FirstOrDefault(r => HdNum(r["x"]) == x && HdNum(r["y"]) == y);
        }

        /// <summary>
        /// A floor of the maze: all rooms open to their neighbours, the first one searched, a monster
        /// guarding the room right of it, the stairs down in the far corner.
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
