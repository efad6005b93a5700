// Stand-in for the game server's alliance-war round as its scheduler and its battles move it (the
// "alliance_war" section): a round opens its registration, the registration closes, the matching
// groups the registered alliances of the kingdoms into one group (strongest first), gives the war its fight window
// ("groups", "fight_start_time", "fight_end_time"), fills the fortress and temple of each grouped
// alliance with its starting ore ("ac_ore", the buildings' "init_ore") and tells the players
// ("ac_grouping_finished"); in the fight a member's troops rob an enemy building of the group, the
// ore going to the member's fortress and counting as the member's and the alliance's score
// ("user_scores"); the fight's end ranks each group by score and makes each alliance its rewards
// ("alliance_rewards", by rank from alliance_war_rewards). AC:getActivityInfo then reports each
// alliance's group, and the final ranking once the fight is over.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>
        /// The scheduler opens a new round: registration from registerStart to registerEnd, the round
        /// closing at close; no sign-ups, groups, fight, scores or rewards yet, and the buildings' war
        /// ore gone (their rows reach the player with the next reply).
        /// </summary>
        public void OpenAllianceWar(long registerStart, long registerEnd, long close)
        {
            lock (_lock)
            {
                JsonObject war = _state.Section("alliance_war");
                war["register_start_time"] = registerStart;
                war["register_end_time"] = registerEnd;
                war["close_time"] = close;
                war["fight_start_time"] = 0;
                war["fight_end_time"] = 0;
                war["registered"] = new JsonArray();
                war["register_cd"] = new JsonObject();
                war["groups"] = new JsonArray();
                war["user_scores"] = new JsonObject();
                war.Remove("alliance_rewards");
                foreach (string table in new[] { "alliance_fortress", "alliance_temple" })
                {
                    foreach (JsonObject building in AlRows(table).Where(b => b["ac_ore"] != null))
                    {
                        building["ac_ore"] = 0;
                        QueueRow(table, building);
                    }
                }
            }
        }

        /// <summary>The scheduler closes the round's registration now: the matching begins.</summary>
        public void CloseAllianceWarRegistration()
        {
            lock (_lock)
            {
                _state.Section("alliance_war")["register_end_time"] = AlNow();
            }
        }

        /// <summary>
        /// The server's matching run (its scheduler calls it once registration is over): the registered
        /// alliances, of whichever kingdom, form one group ranked by power, each with the starting ore of
        /// its fortress and temple and no score yet; the fight runs from fightStart to fightEnd.
        /// </summary>
        public void GroupAllianceWar(long fightStart, long fightEnd)
        {
            lock (_lock)
            {
                JsonObject war = _state.Section("alliance_war");
                JsonArray registered = war["registered"] as JsonArray ?? new JsonArray();
                JsonArray groups = new JsonArray();
                List<JsonObject> signedUp = AlRows("alliance").Where(a => registered.Any(r => AlNum(r) == AlNum(a["alliance_id"]))).ToList();
                if (signedUp.Count > 0)
                {
                    JsonArray group = new JsonArray();
                    int rank = 0;
                    foreach (JsonObject alliance in signedUp.OrderByDescending(a => AlNum(a["power"])))
                    {
                        long id = AlNum(alliance["alliance_id"]);
                        foreach (string table in new[] { "alliance_fortress", "alliance_temple" })
                        {
                            foreach (JsonObject building in AlRows(table).Where(b => AlNum(b["alliance_id"]) == id))
                            {
                                building["ac_ore"] = AlInitOre(building);
                                QueueRow(table, building);
                            }
                        }
                        group.Add(new JsonObject
                        {
                            ["alliance_id"] = id,
                            ["alliance_name"] = alliance["name"]?.DeepClone(),
                            ["alliance_tag"] = alliance["acronym"]?.DeepClone(),
                            ["symbol_code"] = alliance["symbol_code"]?.DeepClone(),
                            ["world_id"] = AlNum(alliance["world_id"]),
                            ["score"] = 0,
                            ["ore"] = AlWarOre(id),
                            ["rank"] = ++rank,
                        });
                    }
                    groups.Add(group);
                }
                war["groups"] = groups;
                war["fight_start_time"] = fightStart;
                war["fight_end_time"] = fightEnd;
                _pendingPushes.Add(new JsonObject { ["cmd"] = "ac_grouping_finished", ["payload"] = new JsonObject() });
            }
        }

        /// <summary>
        /// A battle of the fight as the server resolves it when an attack march arrives: the
        /// troops of a member (uid) of a grouped alliance take the enemy fortress or temple of their
        /// group at (k, x, y) and rob the robbing rate of its starting ore, leaving it its protected
        /// share; the ore goes to the member's fortress and counts as the member's and the alliance's
        /// score. Returns the ore robbed (0 outside the fight or on no such enemy building).
        /// </summary>
        public long AllianceWarRob(long uid, long k, long x, long y)
        {
            lock (_lock)
            {
                JsonObject war = _state.Section("alliance_war");
                long now = AlNow();
                long allianceId = AlNum(AlUser(uid)?["alliance_id"]);
                JsonArray group = (war["groups"] as JsonArray)?.OfType<JsonArray>().FirstOrDefault(g => g.Any(a => AlNum(a?["alliance_id"]) == allianceId));
                Func<JsonObject, bool> at = b => AlNum(b["location"]?["k"]) == k && AlNum(b["location"]?["x"]) == x && AlNum(b["location"]?["y"]) == y;
                string table = AlRows("alliance_fortress").Any(at) ? "alliance_fortress" : "alliance_temple";
                JsonObject building = AlRows(table).FirstOrDefault(at);
                JsonObject enemy = group?.OfType<JsonObject>().FirstOrDefault(a => building != null && AlNum(a["alliance_id"]) == AlNum(building["alliance_id"]) && AlNum(a["alliance_id"]) != allianceId);
                JsonObject home = AlRows("alliance_fortress").FirstOrDefault(f => AlNum(f["alliance_id"]) == allianceId);
                if (enemy == null || home == null || now < AlNum(war["fight_start_time"]) || now >= AlNum(war["fight_end_time"]))
                {
                    return 0;
                }
                long init = AlInitOre(building);
                long robbed = Math.Max(0, Math.Min((long)(init * AlWarRate("alliance_warfare_ore_robbing_rate")), AlNum(building["ac_ore"]) - (long)(init * AlWarRate("alliance_warfare_ore_rate_min"))));
                building["ac_ore"] = AlNum(building["ac_ore"]) - robbed;
                home["ac_ore"] = AlNum(home["ac_ore"]) + robbed;
                QueueRow(table, building);
                QueueRow("alliance_fortress", home);
                JsonObject mine = group.OfType<JsonObject>().First(a => AlNum(a["alliance_id"]) == allianceId);
                mine["score"] = AlNum(mine["score"]) + robbed;
                mine["ore"] = AlWarOre(allianceId);
                enemy["ore"] = AlWarOre(AlNum(enemy["alliance_id"]));
                JsonObject scores = war["user_scores"] as JsonObject ?? new JsonObject();
                war["user_scores"] = scores;
                JsonObject score = scores[uid.ToString()] as JsonObject ?? new JsonObject { ["score"] = 0, ["received"] = new JsonArray() };
                scores[uid.ToString()] = score;
                score["score"] = AlNum(score["score"]) + robbed;
                score["alliance_id"] = allianceId;
                return robbed;
            }
        }

        /// <summary>
        /// The scheduler ends the fight now: each group is ranked by score and each of its alliances
        /// gets the items of its rank's band (alliance_war_rewards) for the high lord to hand out, one
        /// an item, with the scores of the members who fought for it and those of them who have left.
        /// </summary>
        public void EndAllianceWar()
        {
            lock (_lock)
            {
                JsonObject war = _state.Section("alliance_war");
                war["fight_end_time"] = AlNow();
                JsonObject rewards = new JsonObject();
                JsonObject scores = war["user_scores"] as JsonObject ?? new JsonObject();
                CityConfig("alliance_war_rewards", string.Empty);
                JsonObject bands;
                lock (CityConfigs)
                {
                    CityConfigs.TryGetValue("alliance_war_rewards", out bands);
                }
                foreach (JsonArray group in (war["groups"] as JsonArray ?? new JsonArray()).OfType<JsonArray>())
                {
                    int rank = 0;
                    foreach (JsonObject entry in group.OfType<JsonObject>().OrderByDescending(a => AlNum(a["score"])).ToList())
                    {
                        long id = AlNum(entry["alliance_id"]);
                        entry["rank"] = ++rank;
                        JsonObject band = (bands ?? new JsonObject()).Where(b => b.Key != "headers").Select(b => CityConfig("alliance_war_rewards", (b.Value as JsonArray)?[0]?.ToString()))
                            .FirstOrDefault(b => b != null && AlNum(b["rank_min"]) <= rank && rank <= AlNum(b["rank_max"]));
                        rewards[id.ToString()] = AlRankRewards(band, rank, id, scores.Where(s => AlNum((s.Value as JsonObject)?["alliance_id"]) == id).ToList());
                    }
                }
                war["alliance_rewards"] = rewards;
            }
        }

        /// <summary>
        /// An alliance's rewards at its rank: the items of its rank's band ("AllianceRewards"), one an
        /// entry, none handed out yet; the scores of the members who fought for it (their "user_scores"
        /// entries) and those of them who have left.
        /// </summary>
        private JsonObject AlRankRewards(JsonObject band, long rank, long allianceId, IEnumerable<KeyValuePair<string, JsonNode>> fighters)
        {
            JsonArray list = new JsonArray();
            foreach (var item in band?["AllianceRewards"] as JsonObject ?? new JsonObject())
            {
                for (int index = 0; index < AlNum(item.Value); index++)
                {
                    list.Add(new JsonObject { ["item_id"] = long.Parse(item.Key), ["index"] = index, ["uid"] = 0 });
                }
            }
            JsonObject memberScores = new JsonObject();
            foreach (var fighter in fighters)
            {
                memberScores[fighter.Key] = AlNum(fighter.Value["score"]).ToString();
            }
            return new JsonObject
            {
                ["rank"] = rank.ToString(),
                ["reward_list"] = list,
                ["member_scores"] = memberScores,
                ["leave_users"] = new JsonArray(fighters.Where(s => AlMember(allianceId, long.Parse(s.Key)) == null).Select(s => (JsonNode)s.Key).ToArray()),
            };
        }

        /// <summary>The starting war ore of a fortress or temple: its building's "init_ore".</summary>
        private static long AlInitOre(JsonObject building)
        {
            return AlNum(CityConfigById("alliance_buildings", AlNum(building["config_id"]))?["init_ore"]);
        }

        /// <summary>The war ore an alliance holds in its fortress and temple.</summary>
        private long AlWarOre(long allianceId)
        {
            return new[] { "alliance_fortress", "alliance_temple" }.Sum(table => AlRows(table).Where(r => AlNum(r["alliance_id"]) == allianceId).Sum(r => AlNum(r["ac_ore"])));
        }

        /// <summary>A rate of the game's config (game_config), 0 when it is not there.</summary>
        private static double AlWarRate(string key)
        {
            double rate;
            return double.TryParse(CityConfig("game_config", key)?["value"]?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out rate) ? rate : 0;
        }
    }
}
