// Stand-in for the game server's world map actions: the tiles of the kingdom blocks the map enters
// (the seed's "world" section: tiles, their owners and cities), and the player's marches on them.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>
        /// The live tiles of the kingdom around the requested tile, as the "kingdom_map" rows, with the
        /// players and cities standing on them and the treasure maps' dig sites; the client keeps the tiles of the blocks it loaded.
        /// </summary>
        [ServerAction("Map:enterKingdomBlock")]
        private void EnterKingdomBlock(JsonObject args, Reply reply)
        {
            long k = WorldNumber(args["k"]);
            WorldAdvanceMarches(reply);
            JsonObject world = _state.Section("world");
            JsonArray tiles = new JsonArray();
            foreach (JsonNode tile in world["tiles"] as JsonArray ?? new JsonArray())
            {
                if (tile != null && WorldNumber(tile["k"]) == k)
                {
                    tiles.Add(tile.DeepClone());
                }
            }
            reply.Set["user_info"] = (world["users"] ?? new JsonArray()).DeepClone();
            foreach (JsonNode city in world["cities"] as JsonArray ?? new JsonArray())
            {
                WorldSetRow(reply, "user_city", city);
            }
            reply.Set["kingdom_map"] = tiles;
            reply.Set["world_boss"] = new JsonArray((world["world_boss"] as JsonArray ?? new JsonArray()).Where(b => WorldNumber(b?["kingdom_id"]) == k).Select(b => b.DeepClone()).ToArray());
            reply.Set["festival_boss"] = new JsonArray((world["festival_boss"] as JsonArray ?? new JsonArray()).Where(b => WorldNumber(b?["location"]?["k"]) == k).Select(b => b.DeepClone()).ToArray());
            reply.Set["wonder"] = new JsonArray((world["wonder"] as JsonArray ?? new JsonArray()).Where(w => WorldNumber(w?["world_id"]) == k).Select(w => w.DeepClone()).ToArray());
            reply.Set["dig_site"] = new JsonArray(((JsonArray)world["dig_sites"]).Where(d => WorldNumber(d["location"]["k"]) == k).Select(d => d.DeepClone()).ToArray());
        }

        /// <summary>
        /// Wears an artifact the player holds in its slot (the config's position): the hero row's
        /// "artifacts" (slot to artifact id) is answered. A taken slot is refused (that is a replace).
        /// </summary>
        [ServerAction("Artifact:equip")]
        private void EquipArtifact(JsonObject args, Reply reply)
        {
            JsonObject artifacts = WorldHeroArtifacts(args, reply, out string slot);
            if (artifacts == null)
            {
                return;
            }
            if (artifacts[slot] != null)
            {
                WorldError(reply, 1200141, "the slot is taken");
                return;
            }
            artifacts[slot] = WorldNumber(args["artifact_id"]);
            WorldSetRow(reply, "user_hero", _state.Table("user_hero").OfType<JsonObject>().First(h => WorldNumber(h["uid"]) == _state.Uid));
        }

        /// <summary>Takes a worn artifact off its slot.</summary>
        [ServerAction("Artifact:unequip")]
        private void UnequipArtifact(JsonObject args, Reply reply)
        {
            JsonObject artifacts = WorldHeroArtifacts(args, reply, out string slot);
            if (artifacts == null)
            {
                return;
            }
            if (WorldNumber(artifacts[slot]) != WorldNumber(args["artifact_id"]))
            {
                WorldError(reply, 1200142, "the artifact is not worn");
                return;
            }
            artifacts.Remove(slot);
            WorldSetRow(reply, "user_hero", _state.Table("user_hero").OfType<JsonObject>().First(h => WorldNumber(h["uid"]) == _state.Uid));
        }

        /// <summary>The hero's worn artifacts and the slot of the artifact sent, or null (and an error) when the player does not hold it.</summary>
        private JsonObject WorldHeroArtifacts(JsonObject args, Reply reply, out string slot)
        {
            long id = WorldNumber(args["artifact_id"]);
            JsonArray config = LordConfigRow("artifact", id);
            bool held = _state.Table("artifact").Any(a => WorldNumber(a?["artifact_id"]) == id && WorldNumber(a?["world_id"]) == WorldNumber(args["world_id"]) && WorldNumber(a?["owner_uid"]) == _state.Uid);
            slot = config == null ? null : WorldNumber(config[1]).ToString();
            JsonObject hero = _state.Table("user_hero").OfType<JsonObject>().FirstOrDefault(h => WorldNumber(h["uid"]) == _state.Uid);
            if (config == null || !held || hero == null)
            {
                WorldError(reply, 1200140, "no such artifact held");
                return null;
            }
            if (!(hero["artifacts"] is JsonObject artifacts))
            {
                hero["artifacts"] = artifacts = new JsonObject();
            }
            return artifacts;
        }

        /// <summary>
        /// The buffs the king gave the player's kingdom that run now: buff id to its value, start and
        /// end time.
        /// </summary>
        [ServerAction("Wonder:getKingdomBuffList")]
        private void KingdomBuffList(JsonObject args, Reply reply)
        {
            long k = WorldNumber((_state.Table("user_city")[0] as JsonObject)?["location"]?["k"]);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject buffs = new JsonObject();
            foreach (var buff in _state.Section("world")["kingdom_buffs"]?[k.ToString()] as JsonObject ?? new JsonObject())
            {
                if (WorldNumber(buff.Value?["start_time"]) <= now && now < WorldNumber(buff.Value?["end_time"]))
                {
                    buffs[buff.Key] = buff.Value.DeepClone();
                }
            }
            reply.Payload = buffs;
        }

        /// <summary>
        /// The abyss event: its schedule ("config": start and end, registration window, rounds of an
        /// hour each, open), the lord's sign-up ("reg_info", null for none), score and the score
        /// rewards claimed. An event that is over (or never ran) starts anew with its first round, a
        /// minute old, and three rounds.
        /// </summary>
        [ServerAction("Abyss:getActivityInfo")]
        private void AbyssActivityInfo(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            reply.Payload = new JsonObject
            {
                ["config"] = abyss["config"].DeepClone(),
                ["reg_info"] = abyss["reg_info"]?.DeepClone(),
                ["step_rewards"] = new JsonObject { ["total_score"] = WorldNumber(abyss["score"]), ["claimed"] = (abyss["claimed"] ?? new JsonArray()).DeepClone() },
            };
        }

        /// <summary>How many signed up for the coming round, and the kingdoms of the lord's alliance among them.</summary>
        [ServerAction("Abyss:getRegInfo")]
        private void AbyssRegInfo(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            reply.Payload = new JsonObject { ["reg_num"] = abyss["reg_info"] == null ? 0 : 1, ["alliance_users"] = new JsonArray() };
        }

        /// <summary>
        /// Signs the lord up for the next round while registration is open and that round is not past
        /// the last, for the gold of game_config's abyss_sign_up_cost.
        /// </summary>
        [ServerAction("Abyss:register")]
        private void AbyssRegister(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            JsonNode config = abyss["config"];
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long round = AbyssRound(config, now);
            if (now < WorldNumber(config["reg_start_time"]) || now >= WorldNumber(config["reg_end_time"]) || round >= WorldNumber(config["round"]))
            {
                WorldError(reply, 1200150, "registration is closed");
                return;
            }
            if (!PayGold(reply, CityNum(CityConfig("game_config", "abyss_sign_up_cost")?["value"])))
            {
                return;
            }
            abyss["reg_info"] = new JsonObject { ["reg_time"] = now, ["round"] = round + 1, ["entered"] = 0 };
        }

        private JsonObject WorldAbyss()
        {
            JsonObject world = _state.Section("world");
            if (!(world["abyss"] is JsonObject abyss))
            {
                world["abyss"] = abyss = new JsonObject();
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (!(abyss["config"] is JsonObject config) || WorldNumber(config["end_time"]) <= now)
            {
                const long hour = 3600, rounds = 3;
                long start = now - 60;
                abyss["config"] = new JsonObject
                {
                    ["start_time"] = start, ["end_time"] = start + rounds * hour, ["reg_start_time"] = start - hour, ["reg_end_time"] = start + rounds * hour,
                    ["round"] = rounds, ["duration"] = hour, ["interval"] = 0, ["status"] = 1, ["reopen_time"] = 0,
                };
                AbyssAnew(abyss);
            }
            return abyss;
        }

        /// <summary>
        /// The event camp on the tile: its bosses and how long it stands (a camp whose time ran out
        /// stands anew for an hour), as "gve_camp".
        /// </summary>
        [ServerAction("Map:loadGveCampInfo")]
        private void LoadGveCampInfo(JsonObject args, Reply reply)
        {
            JsonObject camp = (_state.Section("world")["gve_camps"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(c => WorldSameTile(c["location"], args));
            if (camp == null)
            {
                WorldError(reply, 1200130, "no camp on the tile");
                return;
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (WorldNumber(camp["end_time"]) <= now)
            {
                camp["start_time"] = now;
                camp["end_time"] = now + 3600;
            }
            reply.Payload = new JsonObject { ["gve_camp"] = camp.DeepClone() };
        }

        /// <summary>
        /// The kingdom's wonder (throne): its row as "wonder", and who holds it as the payload (the
        /// colony kingdom, none while it is fought over) with the flags its king may choose (world_flag's).
        /// </summary>
        [ServerAction("wonder:loadWonderData")]
        private void LoadWonderData(JsonObject args, Reply reply)
        {
            JsonNode wonder = (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).FirstOrDefault(w => WorldNumber(w?["world_id"]) == WorldNumber(args["kingdom_id"]));
            if (wonder == null)
            {
                WorldError(reply, 1200120, "no wonder in the kingdom");
                return;
            }
            WorldSetRow(reply, "wonder", wonder);
            JsonArray flags = new JsonArray((LordConfigTable("world_flag") ?? new JsonObject()).Where(f => f.Key != "headers").Select(f => (JsonNode)WorldNumber(f.Value?[0])).ToArray());
            reply.Payload = new JsonObject
            {
                ["colony_kingdom_id"] = WorldNumber(wonder["owner_alliance_id"]) > 0 ? WorldNumber(wonder["world_id"]) : null,
                ["select_flag"] = new JsonObject { ["flag"] = flags },
            };
        }

        /// <summary>
        /// The player's standing against the kingdom's boss: attacks sent, own damage, its rank among
        /// the attackers and the damage all of them dealt.
        /// </summary>
        [ServerAction("WorldBoss:getTimes")]
        private void WorldBossTimes(JsonObject args, Reply reply)
        {
            JsonObject world = _state.Section("world");
            JsonNode boss = (world["world_boss"] as JsonArray ?? new JsonArray()).FirstOrDefault(b => WorldNumber(b?["kingdom_id"]) == WorldNumber(args["kingdom_id"]));
            string id = WorldNumber(boss?["boss_id"]).ToString();
            JsonObject damage = world["world_boss_damage"]?[id] as JsonObject ?? new JsonObject();
            long own = WorldNumber(damage[_state.Uid.ToString()]);
            reply.Payload = new JsonObject
            {
                ["times"] = WorldNumber(world["world_boss_times"]?[id]),
                ["score"] = own,
                ["rank"] = own > 0 ? 1 + damage.Count(d => WorldNumber(d.Value) > own) : 0,
                ["total_damage"] = damage.Sum(d => WorldNumber(d.Value)),
            };
        }

        /// <summary>
        /// The kingdoms of the world (name, king, flag, whether it takes migrants), as a list, and their
        /// "world_map" rows (whether each is open yet).
        /// </summary>
        [ServerAction("Map:loadWorldMap")]
        private void LoadWorldMap(JsonObject args, Reply reply)
        {
            reply.Payload = (_state.Section("world")["kingdoms"] ?? new JsonArray()).DeepClone();
            reply.Set["world_map"] = _state.Table("world_map").DeepClone();
        }

        /// <summary>Bookmarks a tile: the row (location, name, type) is kept and answered as "user_bookmark".</summary>
        [ServerAction("Player:addBookmark")]
        private void AddBookmark(JsonObject args, Reply reply)
        {
            JsonObject row = new JsonObject
            {
                ["uid"] = _state.Uid,
                ["location"] = (args["location"] ?? new JsonObject()).DeepClone(),
                ["name"] = (args["name"] ?? "").DeepClone(),
                ["type"] = WorldNumber(args["type"]),
                ["ctime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            WorldRemoveBookmark(row["location"], reply);
            reply.Del.Remove("user_bookmark");
            _state.Table("user_bookmark").Add(row);
            reply.Set["user_bookmark"] = new JsonArray(row.DeepClone());
        }

        /// <summary>Deletes the bookmarks of the "coords" list (a JSON text of [k, x, y] triples).</summary>
        [ServerAction("Player:deleteMultiBookmarks")]
        private void DeleteMultiBookmarks(JsonObject args, Reply reply)
        {
            JsonArray coords = (args["coords"] is JsonValue text ? JsonNode.Parse(text.ToString()) : args["coords"]) as JsonArray ?? new JsonArray();
            foreach (JsonNode coord in coords)
            {
                if (coord is JsonArray kxy && kxy.Count == 3)
                {
                    WorldRemoveBookmark(new JsonObject { ["k"] = WorldNumber(kxy[0]), ["x"] = WorldNumber(kxy[1]), ["y"] = WorldNumber(kxy[2]) }, reply);
                }
            }
        }

        /// <summary>Renames a bookmark (its "name" and "type" at its "location"); answers the row.</summary>
        [ServerAction("Player:modifyBookmark")]
        private void ModifyBookmark(JsonObject args, Reply reply)
        {
            JsonObject row = _state.Table("user_bookmark").OfType<JsonObject>().FirstOrDefault(b => WorldSameTile(b["location"], args["location"] ?? new JsonObject()));
            if (row == null)
            {
                WorldError(reply, 1200170, "no bookmark there");
                return;
            }
            row["name"] = (args["name"] ?? "").DeepClone();
            row["type"] = WorldNumber(args["type"]);
            reply.Set["user_bookmark"] = new JsonArray(row.DeepClone());
        }

        /// <summary>Deletes the bookmark at the "location".</summary>
        [ServerAction("Player:deleteBookmark")]
        private void DeleteBookmark(JsonObject args, Reply reply)
        {
            WorldRemoveBookmark(args["location"] ?? new JsonObject(), reply);
        }

        private void WorldRemoveBookmark(JsonNode location, Reply reply)
        {
            JsonArray table = _state.Table("user_bookmark");
            for (int i = table.Count - 1; i >= 0; i--)
            {
                JsonNode at = table[i]?["location"];
                if (at != null && WorldSameTile(at, location))
                {
                    table.RemoveAt(i);
                    JsonArray deleted = reply.Del["user_bookmark"] as JsonArray;
                    if (deleted == null)
                    {
                        reply.Del["user_bookmark"] = deleted = new JsonArray();
                    }
                    deleted.Add(new JsonObject { ["location"] = at.DeepClone() });
                }
            }
        }

        /// <summary>
        /// The monsters (resource type 9) and event camps (15) of the player's kingdom, nearest to the
        /// city first, as a list of their location, resource id, type and level.
        /// </summary>
        [ServerAction("map:findNearbyMonster")]
        private void FindNearbyMonster(JsonObject args, Reply reply)
        {
            JsonNode home = (_state.Table("user_city")[0] as JsonObject)?["location"];
            JsonArray found = new JsonArray();
            foreach (JsonObject tile in (_state.Section("world")["tiles"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(t => WorldNumber(t["k"]) == WorldNumber(home?["k"]) && (WorldNumber(t["resource_type"]) == 9 || WorldNumber(t["resource_type"]) == 15))
                .OrderBy(t => WorldTravelTime(home, t)))
            {
                found.Add(new JsonObject
                {
                    ["location"] = new JsonObject { ["k"] = WorldNumber(tile["k"]), ["x"] = WorldNumber(tile["x"]), ["y"] = WorldNumber(tile["y"]) },
                    ["resource_id"] = WorldNumber(tile["resource_id"]),
                    ["resource_type"] = WorldNumber(tile["resource_type"]),
                    ["resource_level"] = WorldNumber(tile["resource_level"]),
                });
            }
            reply.Payload = found;
        }

        /// <summary>
        /// The nearest monster (resource type 9) of the player's kingdom of the highest level the lord
        /// may fight (one above his "monster_level"), as its "world_id", "map_x" and "map_y"; none
        /// (null) when there is no such monster.
        /// </summary>
        [ServerAction("map:findNearbyMaxLevelMonsterUserCanFight")]
        private void FindNearbyMaxLevelMonster(JsonObject args, Reply reply)
        {
            JsonNode home = WorldCity(_state.Uid)?["location"];
            long level = WorldNumber(KingdomUser(_state.Uid)?["monster_level"]) + 1;
            JsonObject monster = (_state.Section("world")["tiles"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(t => WorldNumber(t["k"]) == WorldNumber(home?["k"]) && WorldNumber(t["resource_type"]) == 9 && WorldNumber(t["resource_level"]) <= level)
                .OrderByDescending(t => WorldNumber(t["resource_level"])).ThenBy(t => WorldTravelTime(home, t)).FirstOrDefault();
            reply.Payload = monster == null ? null : new JsonObject { ["world_id"] = WorldNumber(monster["k"]), ["map_x"] = WorldNumber(monster["x"]), ["map_y"] = WorldNumber(monster["y"]) };
        }

        /// <summary>
        /// Sends troops of the city to a tile: the troops leave the city and the march row (owner,
        /// start and target, times, troops, the type the client chose) is kept and answered. A
        /// monster hunt costs the hero its spirit.
        /// </summary>
        [ServerAction("PVP:startMarch")]
        private void StartMarch(JsonObject args, Reply reply)
        {
            if (Text(args["march_type"]) == "trade")
            {
                WorldTrade(args, reply);
                return;
            }
            bool hunt = Text(args["march_type"]) == "monster_attack";
            if (hunt && !WorldHuntSpirit(args, reply, false))
            {
                return;
            }
            JsonObject march = WorldMarch(args, Text(args["march_type"]) ?? "attack", reply);
            if (hunt && march != null)
            {
                WorldHuntSpirit(args, reply, true);
            }
            JsonNode boss = march == null ? null : (_state.Section("world")["world_boss"] as JsonArray ?? new JsonArray()).FirstOrDefault(b => WorldSameTile(b["location"], march["target_location"]));
            if (boss != null)
            {
                // An attack on the kingdom's boss counts against the player's attacks on it.
                JsonObject world = _state.Section("world");
                JsonObject times = world["world_boss_times"] as JsonObject;
                if (times == null)
                {
                    world["world_boss_times"] = times = new JsonObject();
                }
                string id = WorldNumber(boss["boss_id"]).ToString();
                times[id] = WorldNumber(times[id]) + 1;
            }
        }

        /// <summary>
        /// A trade caravan (a march without troops) takes resources ("resources": food, wood, ore,
        /// silver) to the city of an ally ("target_uid", of the player's alliance): they leave the city
        /// at once and reach the ally's city when the caravan arrives.
        /// </summary>
        private void WorldTrade(JsonObject args, Reply reply)
        {
            JsonObject city = _state.Table("user_city")[0] as JsonObject;
            JsonObject resources = city["resources"] as JsonObject;
            JsonObject sent = args["resources"] as JsonObject ?? new JsonObject();
            long uid = WorldNumber(args["target_uid"]);
            long alliance = WorldNumber((_state.Table("user_info")[0] as JsonObject)?["alliance_id"]);
            JsonNode owner = _state.Table("user_info").FirstOrDefault(u => WorldNumber(u?["uid"]) == uid);
            JsonObject target = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => WorldNumber(c["uid"]) == uid);
            if (target == null || uid == _state.Uid || alliance == 0 || WorldNumber(owner?["alliance_id"]) != alliance || sent.All(r => CityReal(r.Value) <= 0)
                || sent.Any(r => CityReal(r.Value) < 0 || CityReal(r.Value) > CityReal(resources?[r.Key])))
            {
                WorldError(reply, 1200104, "no trade with that city");
                return;
            }
            JsonObject to = (JsonObject)target["location"].DeepClone();
            JsonObject march = WorldMarch(to, "trade", reply, false);
            if (march == null)
            {
                return;
            }
            march["resources"] = sent.DeepClone();
            foreach (var resource in sent)
            {
                resources[resource.Key] = CityReal(resources[resource.Key]) - CityReal(resource.Value);
            }
            reply.Set["user_city"] = new JsonArray(city.DeepClone());
        }

        /// <summary>A march to the tile, or an error (and no change) when the city lacks the troops or slots.</summary>
        private JsonObject WorldMarch(JsonObject args, string type, Reply reply, bool withTroops = true)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject troops = city["troops"] as JsonObject;
            JsonObject sent = args["troops"] as JsonObject ?? new JsonObject();
            long total = 0;
            foreach (var troop in sent)
            {
                long count = WorldNumber(troop.Value);
                if (count < 0 || count > WorldNumber(troops?[troop.Key]))
                {
                    WorldError(reply, 1200100, "not enough troops");
                    return null;
                }
                total += count;
            }
            JsonArray marches = _state.Table("march");
            if ((withTroops && total == 0) || marches.Count(m => WorldNumber(m["owner_uid"]) == _state.Uid) >= WorldNumber(city["march_slot"]))
            {
                WorldError(reply, withTroops && total == 0 ? 1200101 : 1200102, withTroops && total == 0 ? "no troops" : "no free march slot");
                return null;
            }
            foreach (var troop in sent)
            {
                long left = WorldNumber(troops[troop.Key]) - WorldNumber(troop.Value);
                // The city lists only the troops it has.
                if (left > 0)
                {
                    troops[troop.Key] = left;
                }
                else
                {
                    troops.Remove(troop.Key);
                }
            }
            JsonObject target = new JsonObject { ["k"] = WorldNumber(args["k"]), ["x"] = WorldNumber(args["x"]), ["y"] = WorldNumber(args["y"]) };
            JsonObject tile = WorldTile(target);
            JsonObject world = _state.Section("world");
            long id = WorldNumber(world["next_march_id"]);
            world["next_march_id"] = id + 1;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long travel = WorldTravelTime(city["location"], target);
            JsonObject march = new JsonObject
            {
                ["march_id"] = id,
                ["type"] = type,
                ["state"] = "marching",
                ["owner_uid"] = _state.Uid,
                ["owner_alliance_id"] = 0,
                ["owner_name"] = Text(KingdomUser(_state.Uid)?["name"]),
                ["owner_location"] = city["location"].DeepClone(),
                ["start_location"] = city["location"].DeepClone(),
                ["end_location"] = target.DeepClone(),
                ["target_location"] = target,
                ["target_uid"] = WorldNumber(tile?["owner_id"]),
                ["target_city_id"] = WorldNumber(tile?["city_id"]),
                ["start_time"] = now,
                ["end_time"] = now + travel,
                ["troops"] = sent.DeepClone(),
                ["with_dragon"] = false,
            };
            if (args["rally_id"] != null)
            {
                march["rally_id"] = WorldNumber(args["rally_id"]);
            }
            marches.Add(march);
            WorldMarchJob(march, reply);
            reply.Set["march"] = new JsonArray(march.DeepClone());
            reply.Set["user_city"] = new JsonArray(city.DeepClone());
            return march;
        }

        /// <summary>
        /// The march's job (the client's timer of it): the one of its state, with the march's id (and
        /// its rally's), replaces the one of its last state and runs to the march's end; the march row
        /// names it as "job_id". Event numbers as the client's JobEvent has them.
        /// </summary>
        private void WorldMarchJob(JsonObject march, Reply reply)
        {
            JsonObject old = JobRow(WorldNumber(march["job_id"]));
            if (old != null)
            {
                EndJob(reply, old);
            }
            string state = Text(march["state"]);
            JsonObject tile = WorldTile(march["target_location"]);
            int eventType = state == "returning" ? 31 : state == "encamping" ? 33 : state == "reinforcing" ? 34 : state == "rallying" ? 37 : state == "defending" ? 41
                : state == "gathering" ? (WorldNumber(tile?["resource_type"]) == 13 ? 35 : 32) : 30;
            JsonObject trace = new JsonObject { ["march_id"] = march["march_id"].DeepClone() };
            if (march["rally_id"] != null)
            {
                trace["rally_id"] = march["rally_id"].DeepClone();
            }
            JsonObject job = StartJob(reply, eventType, WorldNumber(march["end_time"]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), trace, WorldNumber(march["owner_uid"]));
            march["job_id"] = job["job_id"].DeepClone();
        }

        /// <summary>A march turns home from its target and arrives after the way back.</summary>
        private void WorldTurnHome(JsonObject march, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            march["state"] = "returning";
            march["start_time"] = now;
            march["end_time"] = now + WorldTravelTime(march["target_location"], march["start_location"]);
            march["end_location"] = march["start_location"].DeepClone();
            WorldMarchJob(march, reply);
            WorldSetRow(reply, "march", march);
        }

        /// <summary>
        /// Starts a rally on the tile: the leader's troops gather at the city for the waiting time
        /// (a "rally" march holding the first slot of the rally row), then march together.
        /// </summary>
        [ServerAction("Rally:startRally")]
        private void StartRally(JsonObject args, Reply reply)
        {
            WorldRally(args, reply, "rally", "TYPE_RALLY_PVP");
        }

        /// <summary>
        /// Starts an event rally on a boss (an event camp's boss of the "boss_index" sent, or a
        /// festival boss): as a rally, of the event kind.
        /// </summary>
        [ServerAction("Rally:startGveRally")]
        private void StartGveRally(JsonObject args, Reply reply)
        {
            JsonObject tile = WorldTile(args);
            if (tile == null || (WorldNumber(tile["resource_type"]) != 15 && WorldNumber(tile["resource_type"]) != 23) || WorldNumber(args["boss_index"]) <= 0)
            {
                WorldError(reply, 1200131, "no boss on the tile");
                return;
            }
            WorldRally(args, reply, "gve_rally", "TYPE_RALLY_GVE");
        }

        private JsonObject WorldRally(JsonObject args, Reply reply, string marchType, string rallyType)
        {
            JsonObject march = WorldMarch(args, marchType, reply);
            if (march == null)
            {
                return null;
            }
            JsonObject world = _state.Section("world");
            long rallyId = WorldNumber(world["next_march_id"]);
            world["next_march_id"] = rallyId + 1;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long wait = Math.Max(60, WorldNumber(args["wait_time"]));
            JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(u => WorldNumber(u["uid"]) == _state.Uid);
            march["state"] = "rallying";
            march["rally_id"] = rallyId;
            march["end_location"] = march["start_location"].DeepClone();
            march["end_time"] = now + wait;
            WorldMarchJob(march, reply);
            JsonObject rally = new JsonObject
            {
                ["rally_id"] = rallyId,
                ["type"] = rallyType,
                ["subtype"] = WorldNumber(args["super_rally"]) == 1 ? "TYPE_RALLY_SUPER" : "TYPE_RALLY",
                ["state"] = "waitRallying",
                ["owner_uid"] = _state.Uid,
                ["owner_alliance_id"] = WorldNumber(user?["alliance_id"]),
                ["owner_city_id"] = WorldNumber(WorldCity(_state.Uid)["city_id"]),
                ["target_uid"] = march["target_uid"].DeepClone(),
                ["target_city_id"] = march["target_city_id"].DeepClone(),
                ["location"] = march["target_location"].DeepClone(),
                ["rally_march_id"] = march["march_id"].DeepClone(),
                ["wait_start_time"] = now,
                ["wait_end_time"] = now + wait,
                ["unlock_slot_number"] = 4,
                ["total_troops_count"] = (march["troops"] as JsonObject).Sum(t => WorldNumber(t.Value)),
                ["slots"] = new JsonObject { ["0"] = new JsonObject { ["march_id"] = march["march_id"].DeepClone(), ["uid"] = _state.Uid } },
                ["is_ac"] = false,
            };
            _state.Table("rally").Add(rally);
            reply.Set["march"] = new JsonArray(march.DeepClone());
            WorldSetRow(reply, "rally", rally);
            return rally;
        }

        /// <summary>
        /// Joins a rally of the player's alliance ("rally_id") while it gathers and has a free slot:
        /// the troops march to the leader's city in a slot of the rally.
        /// </summary>
        [ServerAction("Rally:joinRally")]
        private void JoinRally(JsonObject args, Reply reply)
        {
            JsonObject rally = WorldFindRally(WorldNumber(args["rally_id"]));
            JsonObject slots = rally?["slots"] as JsonObject;
            long alliance = WorldNumber(_state.Table("user_info").FirstOrDefault(u => WorldNumber(u?["uid"]) == _state.Uid)?["alliance_id"]);
            if (rally == null || alliance == 0 || WorldNumber(rally["owner_alliance_id"]) != alliance || Text(rally["state"]) != "waitRallying"
                || slots.Any(s => WorldNumber(s.Value["uid"]) == _state.Uid) || slots.Count >= WorldNumber(rally["unlock_slot_number"]))
            {
                WorldError(reply, 1200132, "cannot join the rally");
                return;
            }
            JsonObject to = (JsonObject)WorldCity(WorldNumber(rally["owner_uid"]))["location"].DeepClone();
            to["troops"] = args["troops"]?.DeepClone();
            to["rally_id"] = rally["rally_id"].DeepClone();
            JsonObject march = WorldMarch(to, "rally", reply);
            if (march == null)
            {
                return;
            }
            int slot = Enumerable.Range(0, slots.Count + 1).First(i => slots[i.ToString()] == null);
            slots[slot.ToString()] = new JsonObject { ["march_id"] = march["march_id"].DeepClone(), ["uid"] = _state.Uid };
            rally["total_troops_count"] = WorldNumber(rally["total_troops_count"]) + (march["troops"] as JsonObject).Sum(t => WorldNumber(t.Value));
            WorldSetRow(reply, "rally", rally);
        }

        /// <summary>The player's march leaves the rally ("rally_id") and comes home; the leader's leaving ends the rally.</summary>
        [ServerAction("Rally:cancelJoinRally")]
        private void CancelJoinRally(JsonObject args, Reply reply)
        {
            JsonObject rally = WorldFindRally(WorldNumber(args["rally_id"]));
            var slot = (rally?["slots"] as JsonObject ?? new JsonObject()).FirstOrDefault(s => WorldNumber(s.Value["uid"]) == _state.Uid);
            if (slot.Value == null)
            {
                WorldError(reply, 1200133, "not in the rally");
                return;
            }
            if (WorldNumber(rally["owner_uid"]) == _state.Uid)
            {
                CancelRally(args, reply);
                return;
            }
            WorldLeaveRally(rally, slot.Key, reply);
        }

        /// <summary>The leader of the rally ("rally_id") sends a member ("cancel_uid") home: the member's march leaves the rally.</summary>
        [ServerAction("rally:repatriate")]
        private void RallyRepatriate(JsonObject args, Reply reply)
        {
            JsonObject rally = WorldFindRally(WorldNumber(args["rally_id"]));
            long member = WorldNumber(args["cancel_uid"]);
            var slot = (rally?["slots"] as JsonObject ?? new JsonObject()).FirstOrDefault(s => WorldNumber(s.Value["uid"]) == member);
            if (slot.Value == null || WorldNumber(rally["owner_uid"]) != _state.Uid || member == _state.Uid)
            {
                WorldError(reply, 1200135, "no such member in your rally");
                return;
            }
            WorldLeaveRally(rally, slot.Key, reply);
        }

        /// <summary>A member's march leaves the rally's slot and comes home.</summary>
        private void WorldLeaveRally(JsonObject rally, string slot, Reply reply)
        {
            JsonObject march = WorldFindMarch(WorldNumber(rally["slots"][slot]["march_id"]));
            ((JsonObject)rally["slots"]).Remove(slot);
            rally["total_troops_count"] = WorldNumber(rally["total_troops_count"]) - (march?["troops"] as JsonObject ?? new JsonObject()).Sum(t => WorldNumber(t.Value));
            if (march != null)
            {
                WorldTurnHome(march, reply);
            }
            WorldSetRow(reply, "rally", rally);
        }

        /// <summary>The leader calls the rally ("rally_id") off: every march in it comes home and the rally ends.</summary>
        [ServerAction("Rally:cancelRally")]
        private void CancelRally(JsonObject args, Reply reply)
        {
            JsonObject rally = WorldFindRally(WorldNumber(args["rally_id"]));
            if (rally == null || WorldNumber(rally["owner_uid"]) != _state.Uid)
            {
                WorldError(reply, 1200134, "not your rally");
                return;
            }
            foreach (var slot in rally["slots"] as JsonObject)
            {
                JsonObject march = WorldFindMarch(WorldNumber(slot.Value["march_id"]));
                if (march != null)
                {
                    WorldTurnHome(march, reply);
                }
            }
            _state.Table("rally").Remove(rally);
            WorldDelRow(reply, "rally", rally["rally_id"]);
        }

        private JsonObject WorldFindRally(long id)
        {
            return _state.Table("rally").OfType<JsonObject>().FirstOrDefault(r => WorldNumber(r["rally_id"]) == id);
        }

        /// <summary>The city of the player (uid): a player's of the server, or one of the world's (another player's client acting).</summary>
        private JsonObject WorldCity(long uid)
        {
            return KingdomCities().FirstOrDefault(c => WorldNumber(c["uid"]) == uid);
        }

        /// <summary>
        /// The alliance's war list: each rally of the player's alliance with the troops it holds and
        /// can hold ("rally_limit"), and the alliance's marches under attack (none here).
        /// </summary>
        [ServerAction("Alliance:loadWarList")]
        private void LoadWarList(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["rally_limit"] = WorldRallyLimits(0), ["march_list"] = new JsonArray(), ["knight_limit"] = new JsonArray() };
        }

        /// <summary>One rally of the war list ("rally_id"), as the list has it.</summary>
        [ServerAction("Alliance:loadWarDetail")]
        private void LoadWarDetail(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["rally_limit"] = WorldRallyLimits(WorldNumber(args["rally_id"])) };
        }

        /// <summary>The troops each rally of the player's alliance holds and can hold (one rally, or all for 0).</summary>
        private JsonObject WorldRallyLimits(long rallyId)
        {
            long alliance = WorldNumber((_state.Table("user_info")[0] as JsonObject)?["alliance_id"]);
            JsonObject limits = new JsonObject();
            foreach (JsonObject rally in _state.Table("rally").OfType<JsonObject>().Where(r => alliance != 0 && WorldNumber(r["owner_alliance_id"]) == alliance
                && (rallyId == 0 || WorldNumber(r["rally_id"]) == rallyId)))
            {
                long troops = WorldNumber(rally["total_troops_count"]);
                limits[WorldNumber(rally["rally_id"]).ToString()] = new JsonObject
                {
                    ["rally_limit"] = troops * 4, ["rally_number"] = troops, ["defense_limit"] = 0, ["defense_number"] = 0, ["owner_capacity"] = troops,
                };
            }
            return limits;
        }

        /// <summary>
        /// Sends troops to stay in an ally's city: the tile's city must be of a member of the player's
        /// alliance.
        /// </summary>
        [ServerAction("PVP:startReinforce")]
        private void StartReinforce(JsonObject args, Reply reply)
        {
            JsonObject tile = WorldTile(args);
            long alliance = WorldNumber((_state.Table("user_info")[0] as JsonObject)?["alliance_id"]);
            JsonNode owner = _state.Table("user_info").FirstOrDefault(u => WorldNumber(u?["uid"]) == WorldNumber(tile?["owner_id"]));
            if (tile == null || WorldNumber(tile["resource_type"]) != 1 || alliance == 0 || WorldNumber(owner?["alliance_id"]) != alliance || WorldNumber(tile["owner_id"]) == _state.Uid)
            {
                WorldError(reply, 1200103, "not an ally's city");
                return;
            }
            WorldMarch(args, "reinforce", reply);
        }

        /// <summary>
        /// Sends reinforcements in the player's city home ("back_uid": their owner, or the march's id;
        /// "march_id" when the client names it): those on their way or staying turn home, the
        /// embassy's too.
        /// </summary>
        [ServerAction("PVP:sendIncomingReinforceBack")]
        private void SendIncomingReinforceBack(JsonObject args, Reply reply)
        {
            WorldAdvanceMarches(reply);
            long back = WorldNumber(args["back_uid"]), id = WorldNumber(args["march_id"]);
            Func<JsonObject, bool> which = m => id != 0 ? WorldNumber(m["march_id"]) == id : WorldNumber(m["owner_uid"]) == back || WorldNumber(m["march_id"]) == back;
            var marches = _state.Table("march").OfType<JsonObject>().Where(m => Text(m["type"]) == "reinforce" && Text(m["state"]) != "returning" && WorldNumber(m["target_uid"]) == _state.Uid && which(m)).ToList();
            foreach (JsonObject march in marches)
            {
                WorldTurnHome(march, reply);
            }
            if (!SendReinforcementsHome(reply, which) && marches.Count == 0)
            {
                WorldError(reply, 1200112, "no such reinforcements in the city");
            }
        }

        /// <summary>Sends scouts (a march without troops) to the tile.</summary>
        [ServerAction("PVP:startScout")]
        private void StartScout(JsonObject args, Reply reply)
        {
            WorldMarch(args, "scout", reply, false);
        }

        /// <summary>
        /// Calls a march back: it turns home from where it is (a gathering march with what it has
        /// gathered so far, leaving its tile as a camp does, a garrison its throne) and arrives after
        /// the way back.
        /// </summary>
        [ServerAction("PVP:recallMarch")]
        private void RecallMarch(JsonObject args, Reply reply)
        {
            WorldAdvanceMarches(reply);
            JsonObject march = WorldFindMarch(WorldNumber(args["march_id"]));
            if (march == null || Text(march["state"]) == "returning")
            {
                WorldError(reply, 1200110, "no such march out");
                return;
            }
            if (Text(march["state"]) == "gathering")
            {
                WorldGather(march, reply);
            }
            WorldLeaveTile(march, reply);
            ThroneLeave(march, reply);
            AlGarrisonLeave(march, reply);
            WorldTurnHome(march, reply);
        }

        /// <summary>Calls scouts back: they turn home from where they are.</summary>
        [ServerAction("PVP:recallScout")]
        private void RecallScout(JsonObject args, Reply reply)
        {
            WorldAdvanceMarches(reply);
            JsonObject march = WorldFindMarch(WorldNumber(args["march_id"]));
            if (march == null || Text(march["type"]) != "scout" || Text(march["state"]) != "marching")
            {
                WorldError(reply, 1200111, "no such scouts out");
                return;
            }
            WorldTurnHome(march, reply);
        }

        /// <summary>
        /// Marches whose time is up go on: one on its way arrives and does what its type does there
        /// (WorldArrive), gatherers whose load is full leave their tile with it, and marches coming home
        /// give their troops and load back to the city and end. Runs whenever a world action is answered.
        /// </summary>
        private void WorldAdvanceMarches(Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonArray marches = _state.Table("march");
            for (int i = marches.Count - 1; i >= 0; i--)
            {
                JsonObject march = marches[i] as JsonObject;
                if (march == null || WorldNumber(march["end_time"]) > now)
                {
                    continue;
                }
                switch (Text(march["state"]))
                {
                    case "marching":
                        if (!AlBuildingMarchArrives(march, reply))
                        {
                            WorldArrive(march, reply);
                        }
                        break;
                    case "gathering":
                        WorldGather(march, reply);
                        WorldLeaveTile(march, reply);
                        WorldTurnHome(march, reply);
                        break;
                    case "returning":
                        WorldHome(march, reply);
                        break;
                }
            }
        }

        /// <summary>
        /// A march arrives, one dispatch per march type: gatherers and campers take their tile,
        /// rally members wait in the rally, reinforcements stay with the ally, attacks on a city or a
        /// wonder tower are fought (one that takes the throne or a tower stays in it), monsters are
        /// hunted, scouts report, visitors are paid their visit, caravans deliver and attacks on an
        /// enemy fortress or temple in the alliance war rob its ore. What does not stay turns home.
        /// </summary>
        private void WorldArrive(JsonObject march, Reply reply)
        {
            switch (Text(march["type"]))
            {
                case "gather":
                case "encamp":
                    WorldTakeTile(march, reply);
                    break;
                case "rally":
                    WorldRallyArrive(march, reply);
                    break;
                case "reinforce":
                    WorldStay(march, "reinforcing", reply);
                    break;
                case "wonder_reinforce":
                    WonderJoin(march, reply);
                    break;
                case "wonder_attack":
                    if (!ThroneTake(march, reply))
                    {
                        WorldTurnHome(march, reply);
                    }
                    break;
                case "city_attack":
                case "attack":
                    WorldAttack(march, reply);
                    break;
                case "monster_attack":
                    WorldHunt(march, reply);
                    break;
                case "scout":
                    WorldScoutReport(march);
                    WorldTurnHome(march, reply);
                    break;
                case "visit":
                    WorldVisit(march);
                    WorldTurnHome(march, reply);
                    break;
                case "trade":
                    WorldDeliver(march);
                    WorldTurnHome(march, reply);
                    break;
                case "fortress_attack":
                case "temple_attack":
                    AllianceWarRob(WorldNumber(march["owner_uid"]), WorldNumber(march["target_location"]["k"]), WorldNumber(march["target_location"]["x"]), WorldNumber(march["target_location"]["y"]));
                    WorldTurnHome(march, reply);
                    break;
                default:
                    WorldTurnHome(march, reply);
                    break;
            }
        }

        /// <summary>
        /// Gatherers and campers take their tile (a camp on bare ground makes its tile). Gatherers on a
        /// resource tile stay until their load is full (WorldGatherSeconds), diggers on a dig site its
        /// dig time (the site's dig starts), others for an hour.
        /// </summary>
        private void WorldTakeTile(JsonObject march, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bool gather = Text(march["type"]) == "gather";
            JsonObject tile = WorldTile(march["target_location"]);
            if (tile == null)
            {
                tile = (JsonObject)march["target_location"].DeepClone();
                tile["resource_type"] = 2;
                ((JsonArray)_state.Section("world")["tiles"]).Add(tile);
            }
            JsonObject site = WorldDigSite(tile);
            if (site != null)
            {
                site["dig_start_time"] = now;
                WorldSetRow(reply, "dig_site", site);
            }
            march["state"] = gather ? "gathering" : "encamping";
            march["start_time"] = now;
            march["end_time"] = now + (site != null ? WorldNumber(site["dig_time"]) : gather ? WorldGatherSeconds(march, tile) : 3600);
            tile["owner_id"] = march["owner_uid"].DeepClone();
            tile["march_id"] = march["march_id"].DeepClone();
            WorldMarchJob(march, reply);
            WorldSetRow(reply, "march", march);
            WorldSetRow(reply, "kingdom_map", tile);
        }

        /// <summary>A rally member's march waits in its rally until the rally leaves; with the rally gone it turns home.</summary>
        private void WorldRallyArrive(JsonObject march, Reply reply)
        {
            JsonObject rally = WorldFindRally(WorldNumber(march["rally_id"]));
            if (rally == null)
            {
                WorldTurnHome(march, reply);
                return;
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            march["state"] = "rallying";
            march["start_time"] = now;
            march["end_time"] = Math.Max(now, WorldNumber(rally["wait_end_time"]));
            WorldMarchJob(march, reply);
            WorldSetRow(reply, "march", march);
        }

        /// <summary>The march stays where it arrived, in the state given (reinforcing an ally, defending a garrison), for a day.</summary>
        private void WorldStay(JsonObject march, string state, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            march["state"] = state;
            march["start_time"] = now;
            march["end_time"] = now + 86400;
            WorldMarchJob(march, reply);
            WorldSetRow(reply, "march", march);
        }

        /// <summary>A trade caravan leaves its resources in the ally's city.</summary>
        private void WorldDeliver(JsonObject march)
        {
            JsonObject ally = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => WorldNumber(c["uid"]) == WorldNumber(march["target_uid"]));
            if (ally == null)
            {
                return;
            }
            JsonObject stock = ally["resources"] as JsonObject ?? (JsonObject)(ally["resources"] = new JsonObject());
            foreach (var resource in march["resources"] as JsonObject ?? new JsonObject())
            {
                stock[resource.Key] = CityReal(stock[resource.Key]) + CityReal(resource.Value);
            }
            march.Remove("resources");
        }

        /// <summary>
        /// A march comes home: its troops go back into the city, the resources it carries into the
        /// city's stock (the abyss's fossils to the lord's abyss score), and it ends.
        /// </summary>
        private void WorldHome(JsonObject march, Reply reply)
        {
            JsonObject job = JobRow(WorldNumber(march["job_id"]));
            if (job != null)
            {
                EndJob(reply, job);
            }
            JsonObject home = WorldCity(WorldNumber(march["owner_uid"])) ?? _state.Table("user_city")[0] as JsonObject;
            JsonObject troops = home["troops"] as JsonObject;
            foreach (var troop in march["troops"] as JsonObject ?? new JsonObject())
            {
                troops[troop.Key] = WorldNumber(troops[troop.Key]) + WorldNumber(troop.Value);
            }
            JsonObject stock = home["resources"] as JsonObject ?? (JsonObject)(home["resources"] = new JsonObject());
            foreach (var resource in march["resources"] as JsonObject ?? new JsonObject())
            {
                // The abyss's dragon fossils are the lord's score there.
                JsonObject into = resource.Key == "abyss" ? WorldAbyss() : stock;
                string key = resource.Key == "abyss" ? "score" : resource.Key;
                into[key] = CityReal(into[key]) + CityReal(resource.Value);
            }
            _state.Table("march").Remove(march);
            WorldDelRow(reply, "march", march["march_id"]);
            WorldSetRow(reply, "user_city", home);
        }

        /// <summary>
        /// The scouts' report (a war mail of type 302, unread): whose city stands on the tile, where,
        /// and the troops defending it; the player hears of it by the "mail" push.
        /// </summary>
        private void WorldScoutReport(JsonObject march)
        {
            JsonNode at = march["target_location"];
            JsonObject city = KingdomCities().FirstOrDefault(c => WorldSameTile(c["location"], at));
            JsonObject user = KingdomUser(WorldNumber(march["target_uid"]));
            string k = WorldNumber(at["k"]).ToString(), x = WorldNumber(at["x"]).ToString(), y = WorldNumber(at["y"]).ToString();
            long troops = (city?["troops"] as JsonObject ?? new JsonObject()).Sum(t => WorldNumber(t.Value));
            Mail(WorldNumber(march["owner_uid"]), 1, 302, "mail_subject_scout_success", null, new JsonObject
            {
                ["k"] = k, ["x"] = x, ["y"] = y,
                ["default"] = new JsonObject
                {
                    ["k"] = k, ["x"] = x, ["y"] = y, ["user_name"] = Text(user?["name"]) ?? "", ["portrait"] = WorldNumber(user?["portrait"]).ToString(),
                    ["power"] = WorldNumber(user?["power"]).ToString(), ["level"] = WorldNumber(city?["level"]).ToString(), ["world_id"] = WorldNumber(user?["world_id"]).ToString(),
                },
                ["troops"] = new JsonObject { ["defending_troops"] = new JsonObject { ["amount"] = troops.ToString() } },
            });
        }

        /// <summary>
        /// A march speed-up item used on a march on its way ("march_id"): each item cuts the time left
        /// by its value's share, and the march's job ends with it. False for other items.
        /// </summary>
        private bool WorldMarchSpeedUp(string type, JsonArray item, long amount, JsonObject args, Reply reply)
        {
            if (type != "marchspeed")
            {
                return false;
            }
            WorldCutMarch(WorldFindMarch(WorldNumber(args["march_id"])), Math.Pow(1 - double.Parse(item[3].ToString(), System.Globalization.CultureInfo.InvariantCulture), amount), reply);
            return true;
        }

        /// <summary>A march on its way (out or home) has its time left cut to the share given; false for a march not on its way.</summary>
        private bool WorldCutMarch(JsonObject march, double share, Reply reply)
        {
            string state = Text(march?["state"]);
            if (state != "marching" && state != "returning")
            {
                return false;
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            march["end_time"] = now + (long)Math.Ceiling(Math.Max(0, WorldNumber(march["end_time"]) - now) * share);
            WorldMarchJob(march, reply);
            WorldSetRow(reply, "march", march);
            return true;
        }

        /// <summary>A gatherer leaves the resource as it was; a camp goes from the map.</summary>
        private void WorldLeaveTile(JsonObject march, Reply reply)
        {
            JsonObject tile = WorldTile(march["target_location"]);
            if (tile == null || WorldNumber(tile["march_id"]) != WorldNumber(march["march_id"]))
            {
                return;
            }
            if (WorldNumber(tile["resource_type"]) == 2)
            {
                ((JsonArray)_state.Section("world")["tiles"]).Remove(tile);
                WorldDelRow(reply, "kingdom_map", new JsonObject { ["k"] = tile["k"].DeepClone(), ["x"] = tile["x"].DeepClone(), ["y"] = tile["y"].DeepClone() });
                return;
            }
            tile["owner_id"] = 0;
            tile["march_id"] = 0;
            WorldSetRow(reply, "kingdom_map", tile);
        }

        /// <summary>The dig site ("dig_site" row) standing on the tile, or null.</summary>
        private JsonObject WorldDigSite(JsonObject tile)
        {
            return WorldNumber(tile?["resource_type"]) == 13 ? LordRow((JsonArray)_state.Section("world")["dig_sites"], "dig_site_id", WorldNumber(tile["resource_id"])) : null;
        }

        /// <summary>A dig site goes from the map: its "dig_site" row and its tile.</summary>
        private void WorldDigSiteGone(long id, Reply reply)
        {
            JsonArray sites = (JsonArray)_state.Section("world")["dig_sites"];
            JsonObject site = LordRow(sites, "dig_site_id", id);
            sites.Remove(site);
            ((JsonArray)_state.Section("world")["tiles"]).Remove(WorldTile(site["location"]));
            WorldDelRow(reply, "dig_site", id);
            WorldDelRow(reply, "kingdom_map", WorldReportPlace(site["location"]));
        }

        private JsonObject WorldFindMarch(long id)
        {
            foreach (JsonNode march in _state.Table("march"))
            {
                if (march is JsonObject found && WorldNumber(found["march_id"]) == id)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Seconds a march takes between two tiles: one, and one more per five tiles of way.</summary>
        private static long WorldTravelTime(JsonNode from, JsonNode to)
        {
            double dx = WorldNumber(to["x"]) - WorldNumber(from["x"]);
            double dy = (WorldNumber(to["y"]) - WorldNumber(from["y"])) / 2.0;
            return 1 + (long)(Math.Sqrt(dx * dx + dy * dy) / 5);
        }

        /// <summary>
        /// The troops the player owns, as the "total_troops" of each own city row a reply sends: those
        /// in the city and those out on its marches.
        /// </summary>
        private void WorldTotalTroops(JsonArray cities)
        {
            foreach (JsonObject city in (cities ?? new JsonArray()).OfType<JsonObject>().Where(c => WorldNumber(c["uid"]) == _state.Uid))
            {
                JsonObject total = (city["troops"] as JsonObject ?? new JsonObject()).DeepClone().AsObject();
                foreach (JsonNode march in _state.Table("march").Where(m => WorldNumber(m?["owner_uid"]) == _state.Uid))
                {
                    foreach (var troop in march?["troops"] as JsonObject ?? new JsonObject())
                    {
                        total[troop.Key] = WorldNumber(total[troop.Key]) + WorldNumber(troop.Value);
                    }
                }
                city["total_troops"] = total;
            }
        }

        /// <summary>Adds (a copy of) the row to the reply's "set" list of the section.</summary>
        private static void WorldSetRow(Reply reply, string section, JsonNode row)
        {
            JsonArray rows = reply.Set[section] as JsonArray;
            if (rows == null)
            {
                reply.Set[section] = rows = new JsonArray();
            }
            rows.Add(row.DeepClone());
        }

        private static void WorldDelRow(Reply reply, string section, JsonNode key)
        {
            JsonArray rows = reply.Del[section] as JsonArray;
            if (rows == null)
            {
                reply.Del[section] = rows = new JsonArray();
            }
            rows.Add(key.DeepClone());
        }

        /// <summary>The seed's live tile at the location, or null for bare ground.</summary>
        private JsonObject WorldTile(JsonNode location)
        {
            foreach (JsonNode tile in _state.Section("world")["tiles"] as JsonArray ?? new JsonArray())
            {
                if (tile is JsonObject found && WorldSameTile(found, location))
                {
                    return found;
                }
            }
            return null;
        }

        private static void WorldError(Reply reply, int errno, string errmsg)
        {
            reply.Ok = 0;
            reply.Payload = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg };
            reply.Set.Clear();
            reply.Del.Clear();
        }

        private static bool WorldSameTile(JsonNode a, JsonNode b)
        {
            return WorldNumber(a["k"]) == WorldNumber(b["k"]) && WorldNumber(a["x"]) == WorldNumber(b["x"]) && WorldNumber(a["y"]) == WorldNumber(b["y"]);
        }

        private static long WorldNumber(JsonNode node)
        {
            long value;
            return node != null && long.TryParse(node.ToString(), out value) ? value : 0;
        }
    }
}
