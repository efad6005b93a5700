// Stand-in for the game server's abyss (pit) actions past the sign-up: the rankings of its past rounds,
// entering the round the lord signed up for (the city goes to the abyss world the login names, its
// place picked by City:replace), the lord's counters there, his teleports and march speed-ups there (for
// the gold of abyss_teleport and abyss_speed_up), the score rewards his dragon fossils reach
// (abyss_collect_reward), going home (a free return or gold; the city is placed back in its kingdom by
// city:placeForAbyss), and the administration tool's schedule of the event. The event's state is the
// world section's "abyss" (World.cs keeps its schedule and sign-up).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private static readonly Random AbyssDice = new Random();

        /// <summary>The rankings of the past rounds ("history": their times and ranked alliances), newest first.</summary>
        [ServerAction("Abyss:getRankHistory")]
        private void AbyssRankHistory(JsonObject args, Reply reply)
        {
            JsonArray history = WorldAbyss()["history"] as JsonArray ?? new JsonArray();
            reply.Payload = new JsonArray(history.OrderByDescending(h => WorldNumber(h?["start_time"])).Select(h => h?.DeepClone()).ToArray());
        }

        /// <summary>
        /// Enters the running round the lord signed up for: the city is to go to the abyss world (its
        /// "clear_away" 7, which the client's next start places through City:replace).
        /// </summary>
        [ServerAction("Abyss:enter")]
        private void AbyssEnter(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            JsonNode config = abyss["config"];
            JsonObject signup = abyss["reg_info"] as JsonObject;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long round = AbyssRound(config, now);
            JsonObject city = WorldCity(_state.Uid);
            if (signup == null || round == 0 || WorldNumber(signup["round"]) != round || now >= WorldNumber(config["end_time"]) || AbyssWorld() == 0)
            {
                WorldError(reply, 2300160, "not signed up for the running round");
                return;
            }
            signup["entered"] = 1;
            city["clear_away"] = 7;
            city["trigger_clear_away"] = true;
            WorldSetRow(reply, "user_city", city);
        }

        /// <summary>
        /// Puts the city on a free spot the server picks: of the abyss world when it is to enter it
        /// ("clear_away" 7; its home tile is kept for the way back), else of the kingdom sent
        /// ("force_kid") or the one it stands in.
        /// </summary>
        [ServerAction("City:replace")]
        private void CityReplace(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            bool toAbyss = WorldNumber(city["clear_away"]) == 7;
            long k = toAbyss ? AbyssWorld() : WorldNumber(args["force_kid"]) > 0 ? WorldNumber(args["force_kid"]) : WorldNumber(city["location"]["k"]);
            JsonObject target = null;
            for (int i = 0; i < 1000 && target == null; i++)
            {
                // A tile's x and y are both even or both odd.
                long x = AbyssDice.Next(10, 240), y = AbyssDice.Next(10, 500);
                JsonObject spot = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y + (x + y) % 2 };
                target = TeleportFree(spot, city) ? spot : null;
            }
            if (target == null)
            {
                WorldError(reply, 1400040, "no free place");
                return;
            }
            if (toAbyss)
            {
                WorldAbyss()["home"] = city["location"].DeepClone();
            }
            AbyssPlaceCity(city, target, reply);
        }

        /// <summary>
        /// Places the city that waits for its place ("trigger_clear_away") on the tile sent ("x", "y")
        /// of the kingdom it is in; a taken tile answers errno 1400040.
        /// </summary>
        [ServerAction("city:placeForAbyss")]
        private void PlaceForAbyss(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject spot = new JsonObject { ["k"] = WorldNumber(city["location"]["k"]), ["x"] = WorldNumber(args["x"]), ["y"] = WorldNumber(args["y"]) };
            if (city["trigger_clear_away"]?.GetValue<bool>() != true || !TeleportFree(spot, city))
            {
                WorldError(reply, 1400040, "the place is taken");
                return;
            }
            AbyssPlaceCity(city, spot, reply);
        }

        /// <summary>The lord's counters in the abyss: free returns left, speed-ups and teleports used, and when the round ends.</summary>
        [ServerAction("Abyss:getAbyssInfo")]
        private void AbyssInfo(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            JsonNode config = abyss["config"];
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long round = AbyssRound(config, now);
            reply.Payload = new JsonObject
            {
                ["free_leave"] = AbyssFreeReturns(abyss),
                ["march_speedup"] = WorldNumber(abyss["march_speedup"]),
                ["teleport"] = WorldNumber(abyss["teleport"]),
                ["end_time"] = WorldNumber(config["start_time"]) + round * WorldNumber(config["duration"]),
            };
        }

        /// <summary>
        /// Goes home from the abyss: a free return while any is left, else the gold of
        /// abyss_backhome_cost_gold. The city leaves its abyss tile for its home kingdom, where the
        /// client's next start places it ("clear_away" 6) near its old tile.
        /// </summary>
        [ServerAction("Abyss:leave")]
        private void AbyssLeave(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            JsonObject city = WorldCity(_state.Uid);
            if (!(abyss["home"] is JsonObject home) || WorldNumber(city["location"]["k"]) != AbyssWorld())
            {
                WorldError(reply, 2300170, "the city is not in the abyss");
                return;
            }
            if (AbyssFreeReturns(abyss) > 0)
            {
                abyss["free_leave_used"] = WorldNumber(abyss["free_leave_used"]) + 1;
            }
            else if (!PayGold(reply, CityNum(CityConfig("game_config", "abyss_backhome_cost_gold")?["value"])))
            {
                return;
            }
            JsonObject tile = WorldTile(city["location"]);
            if (tile != null && WorldNumber(tile["city_id"]) == WorldNumber(city["city_id"]))
            {
                ((JsonArray)_state.Section("world")["tiles"]).Remove(tile);
            }
            city["last_location"] = city["location"].DeepClone();
            city["location"] = home.DeepClone();
            city["clear_away"] = 6;
            city["trigger_clear_away"] = true;
            abyss.Remove("home");
            WorldSetRow(reply, "user_city", city);
        }

        /// <summary>
        /// The administration tool's schedule of the abyss event ("start_time"; "round" rounds of
        /// "duration" seconds, registration from an hour before): a new event, nobody signed up.
        /// </summary>
        [ServerAction("Admin:scheduleAbyss")]
        private void AdminScheduleAbyss(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            long start = WorldNumber(args["start_time"]), rounds = Math.Max(1, WorldNumber(args["round"] ?? 3)), duration = Math.Max(1, WorldNumber(args["duration"] ?? 3600));
            abyss["config"] = new JsonObject
            {
                ["start_time"] = start, ["end_time"] = start + rounds * duration, ["reg_start_time"] = start - 3600, ["reg_end_time"] = start + rounds * duration,
                ["round"] = rounds, ["duration"] = duration, ["interval"] = 0, ["status"] = 1, ["reopen_time"] = 0,
            };
            AbyssAnew(abyss);
        }

        /// <summary>A new event: nobody signed up, and the lord's returns, teleports, speed-ups, score and rewards of the last one are gone.</summary>
        private static void AbyssAnew(JsonObject abyss)
        {
            foreach (string key in new[] { "reg_info", "free_leave_used", "teleport", "march_speedup", "score", "claimed" })
            {
                abyss.Remove(key);
            }
        }

        /// <summary>
        /// Moves the city in the abyss to the tile sent ("x", "y") for the gold of abyss_teleport's row
        /// of this teleport (the count of them in the event), at most game_config's
        /// abyss_city_teleport_max_times; a taken tile answers errno 1400040. The answer is the count
        /// of teleports ("teleport").
        /// </summary>
        [ServerAction("Abyss:teleport")]
        private void AbyssTeleport(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            JsonObject city = WorldCity(_state.Uid);
            long times = WorldNumber(abyss["teleport"]) + 1;
            JsonObject spot = new JsonObject { ["k"] = WorldNumber(city["location"]["k"]), ["x"] = WorldNumber(args["x"]), ["y"] = WorldNumber(args["y"]) };
            if (WorldNumber(spot["k"]) != AbyssWorld() || times > CityNum(CityConfig("game_config", "abyss_city_teleport_max_times")?["value"]))
            {
                WorldError(reply, 2300180, "no teleport left in the abyss");
                return;
            }
            if (!TeleportFree(spot, city))
            {
                WorldError(reply, 1400040, "the place is taken");
                return;
            }
            if (!PayGold(reply, AbyssCost("abyss_teleport", times)))
            {
                return;
            }
            abyss["teleport"] = times;
            TeleportMoveCity(city, spot, reply);
            WorldSetRow(reply, "kingdom_map", WorldTile(spot));
            reply.Payload = new JsonObject { ["teleport"] = times };
        }

        /// <summary>
        /// Speeds up a march of the lord's in the abyss ("march_id") on its way: its time left loses
        /// game_config's abyss_march_speedup_percent, for the gold of abyss_speed_up's row of this
        /// speed-up, at most abyss_march_speedup_max_times in the event. The answer is their count
        /// ("march_speedup", as text).
        /// </summary>
        [ServerAction("Abyss:marchSpeedUp")]
        private void AbyssMarchSpeedUp(JsonObject args, Reply reply)
        {
            WorldAdvanceMarches(reply);
            JsonObject abyss = WorldAbyss();
            JsonObject march = WorldFindMarch(WorldNumber(args["march_id"]));
            long times = WorldNumber(abyss["march_speedup"]) + 1;
            string state = Text(march?["state"]);
            if (march == null || WorldNumber(march["owner_uid"]) != _state.Uid || WorldNumber(march["target_location"]?["k"]) != AbyssWorld() || (state != "marching" && state != "returning")
                || times > CityNum(CityConfig("game_config", "abyss_march_speedup_max_times")?["value"]))
            {
                WorldError(reply, 2300181, "no march to speed up in the abyss");
                return;
            }
            if (!PayGold(reply, AbyssCost("abyss_speed_up", times)))
            {
                return;
            }
            abyss["march_speedup"] = times;
            WorldCutMarch(march, 1 - CityReal(CityConfig("game_config", "abyss_march_speedup_percent")?["value"]), reply);
            reply.Payload = new JsonObject { ["march_speedup"] = times.ToString() };
        }

        /// <summary>
        /// Claims a score reward of the event (abyss_collect_reward's row "id") the lord's score
        /// reaches and has not claimed: its items go to the bag.
        /// </summary>
        [ServerAction("Abyss:claimRewards")]
        private void AbyssClaimRewards(JsonObject args, Reply reply)
        {
            JsonObject abyss = WorldAbyss();
            long id = WorldNumber(args["id"]);
            JsonObject tier = HdConfig("abyss_collect_reward", "id", null, id);
            JsonArray claimed = EvRows(abyss, "claimed");
            if (tier == null || WorldNumber(abyss["score"]) < CityNum(tier["num_req"]) || claimed.Any(c => WorldNumber(c) == id))
            {
                WorldError(reply, 2300182, "no such reward to claim");
                return;
            }
            claimed.Add(id);
            foreach (var item in tier["Rewards"] as JsonObject ?? new JsonObject())
            {
                LordGiveItem(long.Parse(item.Key), CityNum(item.Value), reply);
            }
        }

        /// <summary>The gold of the abyss cost table's row (times_min to times_max) that holds the count; 0 past them.</summary>
        private static long AbyssCost(string table, long times)
        {
            foreach (JsonObject row in EvConfigRows(table).Select(r => r.Row))
            {
                if (CityNum(row["times_min"]) <= times && times <= CityNum(row["times_max"]))
                {
                    return CityNum(row["gold_cost"]);
                }
            }
            return 0;
        }

        /// <summary>The round running at the time (numbered from 1; 0 before the first).</summary>
        private static long AbyssRound(JsonNode config, long now)
        {
            return now < WorldNumber(config["start_time"]) ? 0 : 1 + (now - WorldNumber(config["start_time"])) / WorldNumber(config["duration"]);
        }

        /// <summary>The abyss world the lord's city goes to: the first of the login's abyss worlds.</summary>
        private long AbyssWorld()
        {
            return WorldNumber(_state.Section("init_payload")["min_abyss_world_id"]);
        }

        private static long AbyssFreeReturns(JsonObject abyss)
        {
            return Math.Max(0, CityNum(CityConfig("game_config", "abyss_backhome_free_times")?["value"]) - WorldNumber(abyss["free_leave_used"]));
        }

        /// <summary>Moves the city and its tile to the spot (a new tile when it has none there) and ends its wait for a place.</summary>
        private void AbyssPlaceCity(JsonObject city, JsonObject target, Reply reply)
        {
            JsonObject tile = WorldTile(city["location"]);
            if (tile == null || WorldNumber(tile["city_id"]) != WorldNumber(city["city_id"]))
            {
                tile = new JsonObject { ["resource_type"] = 1, ["owner_id"] = _state.Uid, ["city_id"] = WorldNumber(city["city_id"]) };
                ((JsonArray)_state.Section("world")["tiles"]).Add(tile);
            }
            tile["k"] = WorldNumber(target["k"]);
            tile["x"] = WorldNumber(target["x"]);
            tile["y"] = WorldNumber(target["y"]);
            city["last_location"] = city["location"].DeepClone();
            city["location"] = target.DeepClone();
            city["clear_away"] = 0;
            city["trigger_clear_away"] = false;
            WorldSetRow(reply, "user_city", city);
            WorldSetRow(reply, "kingdom_map", tile);
        }
    }
}
