// Stand-in for the game server's Merlin actions: the trials' battles, battle chests, benefits and ranks,
// answered from the player's state and the config, with a plain fight rule.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        #region Merlin fights

        /// <summary>Troops by unit id of a config's units (unit internal id: count), each count times scale, rounded up.</summary>
        private static JsonObject MerlinUnits(JsonNode units, double scale)
        {
            JsonObject troops = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> unit in units as JsonObject ?? new JsonObject())
            {
                string id = CityConfigById("unit_statistics", EvNum(JsonValue.Create(unit.Key)))?["id"]?.ToString();
                long count = (long)Math.Ceiling(EvNum(unit.Value) * scale);
                if (id != null && count > 0)
                {
                    troops[id] = EvNum(troops[id]) + count;
                }
            }
            return troops;
        }

        private static long MerlinCount(JsonObject troops)
        {
            return troops.Sum(t => EvNum(t.Value));
        }

        /// <summary>The troops' counts times their units' power (unit_statistics).</summary>
        private static double MerlinPower(JsonObject troops)
        {
            return troops.Sum(t => EvNum(t.Value) * CityReal(CityConfig("unit_statistics", t.Key)?["power"]));
        }

        /// <summary>
        /// The plain fight of the trials and the tower: each side's power, raised by its boost, and the
        /// stronger side wins (the defender on a tie); the loser's troops all fall, the winner loses of
        /// each troop the share that the loser's power is of its own. Answers whether the attacker won.
        /// </summary>
        private static bool MerlinFight(JsonObject attacker, double attackerBoost, JsonObject defender, double defenderBoost, out JsonObject attackerLeft, out JsonObject defenderLeft)
        {
            double a = MerlinPower(attacker) * (1 + attackerBoost);
            double d = MerlinPower(defender) * (1 + defenderBoost);
            bool win = a > d;
            attackerLeft = MerlinSurvivors(attacker, win ? d / a : 1);
            defenderLeft = MerlinSurvivors(defender, win ? 1 : (d > 0 ? a / d : 0));
            return win;
        }

        private static JsonObject MerlinSurvivors(JsonObject troops, double lostShare)
        {
            JsonObject left = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> troop in troops)
            {
                left[troop.Key] = EvNum(troop.Value) - (long)Math.Round(EvNum(troop.Value) * lostShare);
            }
            return left;
        }

        #endregion

        #region Merlin trials battles

        /// <summary>The week's entry of a day (0 Sunday): the battles cleared of its trial, its chest, the player's rank.</summary>
        private JsonObject MerlinDay(long day)
        {
            JsonArray daily = (JsonArray)MerlinWeek()["daily"];
            return day >= 0 && day < daily.Count ? daily[(int)day] as JsonObject : null;
        }

        /// <summary>The week's day of a trial's group (its first open day), -1 when there is no such group.</summary>
        private static long MerlinGroupDay(long groupId)
        {
            string days = CityConfigById("merlin_trials_group", groupId)?["open_day"]?.ToString();
            long day;
            return days != null && long.TryParse(days.Split(',')[0], out day) ? day : -1;
        }

        /// <summary>The troops the trial lends for a battle: its init_march_capacity of its player_unit_id.</summary>
        [ServerAction("Merlin:getCapacity")]
        private void MerlinCapacity(JsonObject args, Reply reply)
        {
            JsonObject battle = CityConfigById("merlin_trials_main", EvNum(args["battleId"]));
            if (battle == null)
            {
                EvFail(reply, 1, "no such battle");
                return;
            }
            reply.Payload = new JsonObject { ["capacity"] = EvNum(battle["init_march_capacity"]) };
        }

        /// <summary>
        /// Fights a battle of today's trial, the one after the last won: the lent troops against its
        /// monster (merlin_trials_monster); a win counts the battle cleared (and ranks the player), a loss
        /// is counted. Answers the week as Merlin:getStatus does, the result and the report.
        /// </summary>
        [ServerAction("Merlin:combat")]
        private void MerlinCombat(JsonObject args, Reply reply)
        {
            JsonObject battle = CityConfigById("merlin_trials_main", EvNum(args["battleId"]));
            long today = (long)DateTimeOffset.UtcNow.DayOfWeek;
            JsonObject day = MerlinDay(today);
            if (battle == null || MerlinGroupDay(EvNum(battle["trial_id"])) != today || EvNum(battle["number"]) != EvNum(day["number"]) + 1)
            {
                EvFail(reply, 1, "not the battle to fight today");
                return;
            }
            JsonObject troops = MerlinUnits(new JsonObject { [EvNum(battle["player_unit_id"]).ToString()] = EvNum(battle["init_march_capacity"]) }, 1);
            JsonObject monster = MerlinUnits(CityConfigById("merlin_trials_monster", EvNum(battle["monster_id"]))?["Units"], 1);
            bool win = MerlinFight(troops, 0, monster, 0, out JsonObject troopsLeft, out JsonObject monsterLeft);
            if (win)
            {
                day["number"] = EvNum(battle["number"]);
                day["rank"] = 1;
            }
            else
            {
                JsonObject lost = MerlinSection(MerlinWeek(), "lost");
                lost[battle["trial_id"].ToString()] = EvNum(lost[battle["trial_id"].ToString()]) + 1;
            }
            MerlinStatus(args, reply);
            JsonObject answer = (JsonObject)reply.Payload;
            answer["win"] = win;
            answer["detail"] = new JsonObject
            {
                ["attacker"] = new JsonObject { ["name"] = AlUser(_state.Uid)["name"]?.DeepClone(), ["start_total_troops"] = MerlinCount(troops), ["end_total_troops"] = MerlinCount(troopsLeft) },
                ["defender"] = new JsonObject { ["name"] = battle["name"]?.DeepClone(), ["start_total_troops"] = MerlinCount(monster), ["end_total_troops"] = MerlinCount(monsterLeft) },
            };
        }

        private static JsonObject MerlinSection(JsonObject section, string name)
        {
            if (!(section[name] is JsonObject inner))
            {
                inner = new JsonObject();
                section[name] = inner;
            }
            return inner;
        }

        /// <summary>The group's battles whose chest the player has taken.</summary>
        private JsonArray MerlinRewarded(long groupId)
        {
            return EvRows(MerlinSection(MerlinWeek(), "rewarded"), groupId.ToString());
        }

        [ServerAction("Merlin:getBattleStatus")]
        private void MerlinBattleStatus(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["rewardedBattles"] = MerlinRewarded(EvNum(args["groupId"])).DeepClone() };
        }

        /// <summary>Takes a won battle's chest once: its first_reward_id's items of merlin_trials_rewards go to the bag.</summary>
        [ServerAction("Merlin:claimBattleReward")]
        private void MerlinClaimBattleReward(JsonObject args, Reply reply)
        {
            long battleId = EvNum(args["battleId"]);
            JsonObject battle = CityConfigById("merlin_trials_main", battleId);
            JsonObject day = battle == null ? null : MerlinDay(MerlinGroupDay(EvNum(battle["trial_id"])));
            JsonArray rewarded = battle == null ? null : MerlinRewarded(EvNum(battle["trial_id"]));
            if (day == null || EvNum(battle["number"]) > EvNum(day["number"]) || rewarded.Any(b => EvNum(b) == battleId))
            {
                EvFail(reply, 1, "no chest to take");
                return;
            }
            rewarded.Add(battleId);
            foreach (KeyValuePair<string, JsonNode> item in CityConfigById("merlin_trials_rewards", EvNum(battle["first_reward_id"]))?["Rewards"] as JsonObject ?? new JsonObject())
            {
                EvItem(long.Parse(item.Key), EvNum(item.Value), reply);
            }
            reply.Payload = new JsonObject { ["rewardedBattles"] = rewarded.DeepClone() };
        }

        /// <summary>
        /// The benefits a day's trial draws on (the group's id names its source: merlin_trial_construction
        /// the buildings'), as the player's shares of that source in user_benefit, by short key, as text.
        /// The stand-in keeps the buildings' share ("building"); the other sources' shares go by the trial's name.
        /// </summary>
        [ServerAction("Merlin:getBenefit")]
        private void MerlinBenefit(JsonObject args, Reply reply)
        {
            string source = HdConfig("merlin_trials_group", "open_day", EvNum(args["day"]))?["id"]?.ToString().Replace("merlin_trial_", "");
            string share = source == "construction" ? "building" : source;
            JsonObject benefits = new JsonObject();
            JsonObject row = _state.Table("user_benefit").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == _state.Uid) ?? new JsonObject();
            foreach (KeyValuePair<string, JsonNode> property in row)
            {
                JsonNode value = share == null ? null : (property.Value as JsonObject)?[share];
                string shortKey = CityConfig("properties", property.Key)?["short_key"]?.ToString();
                if (value != null && !string.IsNullOrEmpty(shortKey))
                {
                    benefits[shortKey] = CityReal(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            reply.Payload = new JsonObject { ["benefits"] = source == null ? new JsonObject() : new JsonObject { [source] = benefits } };
        }

        /// <summary>
        /// The trials' ranking of a group ("groupId", or "total" for the week): the players who cleared
        /// any of its battles, by battles cleared; the stand-in keeps the player's own trials alone.
        /// </summary>
        [ServerAction("Merlin:getLeaderBoard")]
        private void MerlinLeaderBoard(JsonObject args, Reply reply)
        {
            bool total = args["groupId"]?.ToString() == "total";
            long groupId = EvNum(args["groupId"]);
            JsonObject lost = MerlinSection(MerlinWeek(), "lost");
            long number = total ? ((JsonArray)MerlinWeek()["daily"]).Sum(d => EvNum(d?["number"])) : EvNum(MerlinDay(MerlinGroupDay(groupId))?["number"]);
            long died = total ? lost.Sum(l => EvNum(l.Value)) : EvNum(lost[groupId.ToString()]);
            JsonArray rank = new JsonArray();
            if (number > 0)
            {
                JsonObject me = MerlinRankRow(_state.Uid, 1);
                me["number"] = number;
                me["died"] = died;
                rank.Add(me);
            }
            reply.Payload = new JsonObject { ["rank"] = rank };
            if (rank.Count > 0)
            {
                ((JsonObject)reply.Payload)["me"] = rank[0].DeepClone();
            }
        }

        /// <summary>A player's row of the Merlin rankings: who they are, their alliance and their place.</summary>
        private JsonObject MerlinRankRow(long uid, long place)
        {
            JsonObject user = KingdomUser(uid) ?? new JsonObject();
            JsonObject alliance = AlRow(EvNum(user["alliance_id"]));
            return new JsonObject
            {
                ["uid"] = uid, ["world_id"] = EvNum(user["world_id"]), ["name"] = user["name"]?.DeepClone(), ["portrait"] = EvNum(user["portrait"]).ToString(),
                ["icon"] = user["icon"]?.DeepClone(), ["lord_title"] = EvNum(user["lord_title"]), ["power"] = EvNum(user["power"]),
                ["tag"] = alliance?["acronym"]?.DeepClone(), ["alliance_name"] = alliance?["name"]?.DeepClone(), ["symbol_code"] = alliance?["symbol_code"]?.ToString(),
                ["rank"] = place,
            };
        }

        #endregion
    }
}
