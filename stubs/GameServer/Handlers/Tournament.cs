// Stand-in for the game server's cross-kingdom alliance tournament as its scheduler and its battles
// move it (the "tournament" section): a season opens its registration, the registration closes, each
// round's grouping deals its entrants (the other kingdoms' alliances of "entrants", the player's
// alliance when it signed up; later rounds the group winners of the round before) into the round's
// groups (phase_group_limits, strongest first), its battles end with each group ranked by score (the
// stand-in's marches fight none: then by power); a skipped round (no groups) is passed by the winners
// of the round before, its times moved along with the next round's grouping. The player picks
// alliances to cheer for in the first round of the preliminaries (type 0) and of the finals (type 1)
// and bets the cheer-up currency (the cost item of the tournament's store) on them ("supports"); a
// bet on an alliance that wins the type's last round is paid at the type's rate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private static readonly string[] TournamentPhases = { "preliminaries", "quarter_finals", "semi_finals", "finals" };

        private JsonObject Tournament()
        {
            return _state.Section("tournament");
        }

        private JsonObject TnObject(JsonObject parent, string key)
        {
            JsonObject child = parent[key] as JsonObject;
            if (child == null)
            {
                child = new JsonObject();
                parent[key] = child;
            }
            return child;
        }

        private JsonObject TnPhase(string phase)
        {
            return TnObject(TnObject(TnObject(Tournament(), "conf"), "phases"), phase);
        }

        private bool TnValid(string phase)
        {
            return EvNum((Tournament()["phase_group_limits"] as JsonObject)?[phase]) > 0;
        }

        /// <summary>The first valid round of a cheer-up type (0 the preliminaries and quarter-finals, 1 the
        /// semi-finals and finals).</summary>
        private string TnSupportPhase(long type)
        {
            return TournamentPhases.Skip(type == 0 ? 0 : 2).Take(2).FirstOrDefault(TnValid) ?? string.Empty;
        }

        /// <summary>The groups of a round, each a list of its entries ("alliance_id", "score", "rank", "group_id").</summary>
        private List<JsonArray> TnGroups(string phase)
        {
            return (TnObject(Tournament(), "groups")[phase] as JsonArray ?? new JsonArray()).OfType<JsonArray>().ToList();
        }

        /// <summary>An alliance of the tournament: another kingdom's entrant, or the kingdom's own alliance.</summary>
        private JsonObject TnAlliance(long allianceId)
        {
            JsonObject entrant = (Tournament()["entrants"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(e => EvNum(e["alliance_id"]) == allianceId);
            if (entrant != null)
            {
                return (JsonObject)entrant.DeepClone();
            }
            JsonObject alliance = AlRow(allianceId);
            if (alliance == null)
            {
                return null;
            }
            return new JsonObject
            {
                ["alliance_id"] = allianceId, ["alliance_name"] = Text(alliance["name"]), ["alliance_tag"] = Text(alliance["acronym"]),
                ["world_id"] = EvNum(alliance["world_id"]), ["power"] = EvNum(alliance["power"]), ["symbol_code"] = EvNum(alliance["symbol_code"]),
                ["alliance_leader_name"] = Text(AlUser(EvNum(alliance["creator_id"]))?["name"]), ["alliance_language"] = Text(alliance["language"]),
                ["member_count"] = EvNum(alliance["member_count"]), ["total_member_count"] = EvNum(alliance["member_max"]),
            };
        }

        private JsonArray TnSupports(long type)
        {
            return EvRows(TnObject(Tournament(), "supports"), type.ToString());
        }

        /// <summary>An alliance as the tournament's screens show it: its entry of the round, its results of
        /// the rounds over (1 advanced, 0 stopped) and the player's cheer-up for it.</summary>
        private JsonObject TnEntry(JsonObject entry, string phase)
        {
            long allianceId = EvNum(entry["alliance_id"]);
            JsonObject row = TnAlliance(allianceId) ?? new JsonObject();
            row["score"] = EvNum(entry["score"]);
            row["rank"] = EvNum(entry["rank"]);
            row["group_id"] = EvNum(entry["group_id"]);
            JsonObject results = new JsonObject();
            JsonArray history = new JsonArray();
            JsonObject endings = Tournament()["phase_battle_endings"] as JsonObject ?? new JsonObject();
            bool advanced = false;
            foreach (string round in TournamentPhases)
            {
                JsonObject mine = TnGroups(round).SelectMany(g => g.OfType<JsonObject>()).FirstOrDefault(e => EvNum(e["alliance_id"]) == allianceId);
                if (mine == null)
                {
                    // A skipped round is passed by those who advanced from the round before.
                    if (!TnValid(round) && advanced)
                    {
                        results[round] = 1;
                    }
                    continue;
                }
                history.Add(new JsonObject { ["phase"] = round, ["rank"] = EvNum(mine["rank"]), ["group_id"] = EvNum(mine["group_id"]) });
                advanced = EvNum(endings[round]) != 0 && EvNum(mine["rank"]) == 1;
                if (EvNum(endings[round]) != 0)
                {
                    results[round] = advanced ? 1 : 0;
                }
            }
            row["battle_result"] = results;
            row["history_ranks"] = history;
            long type = Array.IndexOf(TournamentPhases, phase) < 2 ? 0 : 1;
            JsonObject support = TnSupports(type).OfType<JsonObject>().FirstOrDefault(s => EvNum(s["alliance_id"]) == allianceId);
            row["bet_number"] = EvNum(support?["bet"]);
            row["bet_member_number"] = support != null && EvNum(support["bet"]) > 0 ? 1 : 0;
            row["is_bet_before"] = new long[] { 0, 1 }.Any(t => TnSupports(t).OfType<JsonObject>().Any(s => EvNum(s["alliance_id"]) == allianceId && EvNum(s["bet"]) > 0)) ? 1 : 0;
            return row;
        }

        /// <summary>The tournament's schedule, its rounds' progress, the player's alliance's placings and the
        /// player's cheer-ups, as anniversary2:getInfo answers them.</summary>
        private JsonObject TournamentInfoPayload()
        {
            JsonObject tournament = Tournament();
            JsonObject info = (JsonObject)tournament.DeepClone();
            foreach (string key in new[] { "entrants", "groups", "supports" })
            {
                info.Remove(key);
            }
            long allianceId = AlMyId;
            bool registered = tournament["is_registered"]?.GetValue<bool>() == true;
            JsonArray history = new JsonArray { new JsonObject { ["phase"] = "register", ["rank"] = registered && tournament["register_end"]?.GetValue<bool>() == true ? 1 : 0 } };
            foreach (string phase in TournamentPhases)
            {
                JsonObject mine = TnGroups(phase).SelectMany(g => g.OfType<JsonObject>()).FirstOrDefault(e => allianceId != 0 && EvNum(e["alliance_id"]) == allianceId);
                if (mine != null)
                {
                    history.Add(new JsonObject { ["phase"] = phase, ["rank"] = EvNum(mine["rank"]), ["group_id"] = EvNum(mine["group_id"]) });
                }
            }
            info["history_ranks"] = history;
            info["support_number"] = new JsonObject
            {
                ["0"] = TnSupports(0).OfType<JsonObject>().Count(s => EvNum(s["bet"]) > 0),
                ["1"] = TnSupports(1).OfType<JsonObject>().Count(s => EvNum(s["bet"]) > 0),
            };
            return info;
        }

        /// <summary>
        /// The scheduler opens a new season: registration from registerStart to registerEnd, the rounds
        /// after it four hours apart (their match, start, end and reward times), the season closing at
        /// end; no sign-up, groups, results or cheer-ups yet, the other kingdoms' entrants registered.
        /// </summary>
        public void OpenTournament(long registerStart, long registerEnd, long end)
        {
            lock (_lock)
            {
                JsonObject tournament = Tournament();
                JsonObject phases = new JsonObject
                {
                    ["all"] = new JsonObject { ["start_date"] = registerStart, ["end_date"] = end, ["close_date"] = end },
                    ["register"] = new JsonObject { ["start_date"] = registerStart, ["end_date"] = registerEnd },
                };
                for (int i = 0; i < TournamentPhases.Length; i++)
                {
                    long start = registerEnd + i * 4 * 3600;
                    phases[TournamentPhases[i]] = new JsonObject { ["match_date"] = start + 3600, ["start_date"] = start + 2 * 3600, ["end_date"] = start + 3 * 3600, ["reward_date"] = start + 4 * 3600 };
                }
                TnObject(tournament, "conf")["phases"] = phases;
                tournament["is_registered"] = false;
                tournament["register_end"] = false;
                tournament["register_cd_time"] = 0;
                tournament["world_num"] = (tournament["entrants"] as JsonArray ?? new JsonArray()).Count;
                tournament["phase_battle_endings"] = new JsonObject();
                tournament["phase_grouping_endings"] = new JsonObject();
                tournament["groups"] = new JsonObject();
                tournament["supports"] = new JsonObject();
            }
        }

        /// <summary>The scheduler closes the registration now; the players hear of it.</summary>
        public void CloseTournamentRegistration()
        {
            lock (_lock)
            {
                Tournament()["register_end"] = true;
                TnPhase("register")["end_date"] = EventNow();
                _pendingPushes.Add(new JsonObject { ["cmd"] = "anniversary2_register_end", ["payload"] = new JsonObject() });
            }
        }

        /// <summary>
        /// The scheduler's grouping of a round, done now: its entrants (the first valid round's: the other
        /// kingdoms' and the player's alliance when signed up; a later round's: the winners of the groups
        /// of the valid round before) are dealt strongest first into its groups, one to each in turn; the
        /// round then prepares until start, fights until end and is audited until reward.
        /// </summary>
        public void GroupTournamentRound(string phase, long start, long end, long reward)
        {
            lock (_lock)
            {
                JsonObject tournament = Tournament();
                string before = TournamentPhases.Take(Array.IndexOf(TournamentPhases, phase)).LastOrDefault(TnValid);
                List<long> entrants;
                if (before == null)
                {
                    entrants = (tournament["entrants"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(e => EvNum(e["alliance_id"])).ToList();
                    if (tournament["is_registered"]?.GetValue<bool>() == true && AlMyId != 0)
                    {
                        entrants.Add(AlMyId);
                    }
                }
                else
                {
                    entrants = TnGroups(before).Select(g => g.OfType<JsonObject>().Where(e => EvNum(e["rank"]) == 1).Select(e => EvNum(e["alliance_id"])).FirstOrDefault()).Where(id => id != 0).ToList();
                }
                long limit = Math.Max(1, EvNum((tournament["phase_group_limits"] as JsonObject)?[phase]));
                JsonArray groups = new JsonArray();
                for (long g = 0; g < limit; g++)
                {
                    groups.Add(new JsonArray());
                }
                int index = 0;
                foreach (long id in entrants.OrderByDescending(id => EvNum(TnAlliance(id)?["power"])))
                {
                    int group = index++ % (int)limit;
                    ((JsonArray)groups[group]).Add(new JsonObject { ["alliance_id"] = id, ["score"] = 0, ["rank"] = 0, ["group_id"] = group + 1 });
                }
                TnObject(tournament, "groups")[phase] = groups;
                TnObject(tournament, "phase_grouping_endings")[phase] = 1;
                foreach (string skipped in TournamentPhases.Skip(before == null ? 0 : Array.IndexOf(TournamentPhases, before) + 1).TakeWhile(p => p != phase))
                {
                    JsonObject passed = TnPhase(skipped);
                    foreach (string date in new[] { "match_date", "start_date", "end_date", "reward_date" })
                    {
                        passed[date] = EventNow();
                    }
                }
                JsonObject times = TnPhase(phase);
                times["match_date"] = EventNow();
                times["start_date"] = start;
                times["end_date"] = end;
                times["reward_date"] = reward;
            }
        }

        /// <summary>The scheduler ends a round's battles now: each group is ranked by score (then power), its
        /// first advancing; the players hear of it.</summary>
        public void EndTournamentRound(string phase)
        {
            lock (_lock)
            {
                foreach (JsonArray group in TnGroups(phase))
                {
                    int rank = 0;
                    foreach (JsonObject entry in group.OfType<JsonObject>().OrderByDescending(e => EvNum(e["score"])).ThenByDescending(e => EvNum(TnAlliance(EvNum(e["alliance_id"]))?["power"])).ToList())
                    {
                        entry["rank"] = ++rank;
                    }
                }
                TnObject(Tournament(), "phase_battle_endings")[phase] = 1;
                TnPayBets(phase);
                JsonObject times = TnPhase(phase);
                long now = EventNow();
                times["start_date"] = Math.Min(EvNum(times["start_date"]), now);
                times["end_date"] = now;
                times["reward_date"] = now;
                _pendingPushes.Add(new JsonObject { ["cmd"] = "anniversary2_battle_end", ["payload"] = new JsonObject() });
            }
        }

        /// <summary>
        /// The cheer-ups of the type whose last valid round ended (the preliminaries and quarter-finals
        /// for type 0, the semi-finals and finals for type 1): each bet on an alliance that won its group
        /// pays the bet times the type's rate (anniversary_2_group_matches_jeton_rate,
        /// anniversary_2_finals_jeton_rate; 1 without it, as the cheer-up screen shows it) in the cheer-up
        /// currency, with the player's next reply.
        /// </summary>
        private void TnPayBets(string phase)
        {
            for (long type = 0; type < 2; type++)
            {
                if (TournamentPhases.Skip(type == 0 ? 0 : 2).Take(2).LastOrDefault(TnValid) != phase)
                {
                    continue;
                }
                JsonNode rateNode = CityConfig("game_config", type == 0 ? "anniversary_2_group_matches_jeton_rate" : "anniversary_2_finals_jeton_rate")?["value"];
                long rate = rateNode == null ? 1 : EvNum(rateNode);
                foreach (JsonObject support in TnSupports(type).OfType<JsonObject>().Where(s => EvNum(s["bet"]) > 0 && s["paid"] == null))
                {
                    bool won = TnGroups(phase).SelectMany(g => g.OfType<JsonObject>()).Any(e => EvNum(e["alliance_id"]) == EvNum(support["alliance_id"]) && EvNum(e["rank"]) == 1);
                    support["paid"] = won ? EvNum(support["bet"]) * rate : 0;
                    if (won)
                    {
                        EvItem(TnCurrency(), EvNum(support["paid"]), _pendingRows);
                    }
                }
            }
        }

        /// <summary>A group of a round ("phase", "group_id"): its alliances, the round's group count.</summary>
        [ServerAction("anniversary2:getPhaseInfo")]
        private void TournamentPhaseInfo(JsonObject args, Reply reply)
        {
            string phase = Text(args["phase"]);
            JsonArray group = TnGroups(phase).ElementAtOrDefault((int)EvNum(args["group_id"]) - 1) ?? new JsonArray();
            reply.Payload = new JsonObject
            {
                ["group_limit"] = EvNum((Tournament()["phase_group_limits"] as JsonObject)?[phase]),
                ["alliances"] = new JsonArray(group.OfType<JsonObject>().Select(e => (JsonNode)TnEntry(e, phase)).ToArray()),
            };
        }

        /// <summary>The alliances the player cheers for in a type's round ("type"), in the order picked.</summary>
        [ServerAction("anniversary2:getSupportAlliance")]
        private void TournamentSupportAlliances(JsonObject args, Reply reply)
        {
            long type = EvNum(args["type"]);
            string phase = TnSupportPhase(type);
            JsonArray list = new JsonArray();
            foreach (JsonObject support in TnSupports(type).OfType<JsonObject>())
            {
                JsonObject entry = TnGroups(phase).SelectMany(g => g.OfType<JsonObject>()).FirstOrDefault(e => EvNum(e["alliance_id"]) == EvNum(support["alliance_id"]));
                list.Add(TnEntry(entry ?? new JsonObject { ["alliance_id"] = EvNum(support["alliance_id"]) }, phase));
            }
            reply.Payload = new JsonObject { ["current_phase"] = phase, ["support_alliance_list"] = list };
        }

        /// <summary>Picks an alliance of the type's round to cheer for ("type", "alliance_id"): added, or in
        /// place of the one at "index" while nothing is bet on it; no more than the type's limit
        /// (anniversary_2_*_jeton_alliance_num_max).</summary>
        [ServerAction("anniversary2:selectSupportAlliance")]
        private void TournamentSelectSupport(JsonObject args, Reply reply)
        {
            long type = EvNum(args["type"]);
            long allianceId = EvNum(args["alliance_id"]);
            string phase = TnSupportPhase(type);
            JsonArray supports = TnSupports(type);
            JsonNode limitNode = CityConfig("game_config", type == 0 ? "anniversary_2_group_matches_jeton_alliance_num_max" : "anniversary_2_finals_jeton_alliance_num_max")?["value"];
            long limit = limitNode == null ? 10 : EvNum(limitNode);
            bool entrant = TnGroups(phase).SelectMany(g => g.OfType<JsonObject>()).Any(e => EvNum(e["alliance_id"]) == allianceId);
            JsonObject replaced = args["index"] == null ? null : supports.ElementAtOrDefault((int)EvNum(args["index"])) as JsonObject;
            if (!entrant || supports.OfType<JsonObject>().Any(s => EvNum(s["alliance_id"]) == allianceId)
                || (args["index"] == null ? supports.Count >= limit : replaced == null || EvNum(replaced["bet"]) > 0))
            {
                EvFail(reply, 1, "that alliance cannot be picked");
                return;
            }
            if (replaced != null)
            {
                replaced["alliance_id"] = allianceId;
            }
            else
            {
                supports.Add(new JsonObject { ["alliance_id"] = allianceId, ["bet"] = 0 });
            }
            TournamentSupportAlliances(new JsonObject { ["type"] = type }, reply);
        }

        /// <summary>Bets "bet_number" of the cheer-up currency on the picked alliance at "index" of the type,
        /// while its round prepares; a first bet of the preliminaries takes at least
        /// anniversary_2_group_matches_jeton_num_min.</summary>
        [ServerAction("anniversary2:betAllianceByIndex")]
        private void TournamentBet(JsonObject args, Reply reply)
        {
            long type = EvNum(args["type"]);
            long amount = EvNum(args["bet_number"]);
            string phase = TnSupportPhase(type);
            JsonObject support = TnSupports(type).ElementAtOrDefault((int)EvNum(args["index"])) as JsonObject;
            JsonObject times = TnPhase(phase);
            long minimum = type == 0 && EvNum(support?["bet"]) == 0 ? EvNum(CityConfig("game_config", "anniversary_2_group_matches_jeton_num_min")?["value"]) : 1;
            bool preparing = EvNum((Tournament()["phase_grouping_endings"] as JsonObject)?[phase]) != 0 && EventNow() < EvNum(times["start_date"]);
            if (support == null || !preparing || amount < Math.Max(1, minimum))
            {
                EvFail(reply, 1, "no cheer-up now");
                return;
            }
            if (!EvItem(TnCurrency(), -amount, reply))
            {
                EvFail(reply, 2, "not enough cheer-up currency");
                return;
            }
            support["bet"] = EvNum(support["bet"]) + amount;
            TournamentSupportAlliances(new JsonObject { ["type"] = type }, reply);
        }

        /// <summary>The cheer-up currency: the cost item of the tournament's store (shop_common_main rows of
        /// the shop_common_group "event_kingdom_conquest_shop").</summary>
        private static long TnCurrency()
        {
            JsonObject groups = LordConfigTable("shop_common_group") ?? new JsonObject();
            string group = groups.Where(g => g.Key != "headers").FirstOrDefault(g => (g.Value as JsonArray)?[0]?.ToString() == "event_kingdom_conquest_shop").Key;
            JsonObject goods = group == null ? null : HdConfig("shop_common_main", "group_id", group);
            return EvNum(goods?["cost_item_id"]);
        }
    }
}
