// Stand-in for the game server's cross-kingdom alliance tournament as its scheduler and its battles
// move it (the "tournament" section): a season opens its registration, the registration closes, each
// round's grouping deals its entrants (the other kingdoms' alliances of "entrants", the player's
// alliance when it signed up; later rounds the group winners of the round before) into the round's
// groups (phase_group_limits, strongest first), its battles end with each group ranked by score (the
// stand-in's marches fight none: then by power); a skipped round (no groups) is passed by the winners
// of the round before, its times moved along with the next round's grouping. The player picks
// alliances to cheer for in the first round of the preliminaries (type 0) and of the finals (type 1)
// and bets the cheer-up currency (the cost item of the tournament's store) on them ("supports"); a
// bet on an alliance that wins the type's last round is paid at the type's rate. The rounds' battles
// are the alliance war's fights: the kingdom's alliances score their members' war scores ("scores"),
// and their rank's rewards are handed out by the high lord ("rewards"); the round's score rewards are
// claimed ("received"); the kingdoms and the players are ranked, a kingdom's group searched.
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
            foreach (string key in new[] { "entrants", "groups", "supports", "scores", "rewards", "received" })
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
        /// end; no sign-up, groups, results, cheer-ups, scores or rewards yet, the other kingdoms' entrants
        /// registered.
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
                tournament["scores"] = new JsonObject();
                tournament["rewards"] = new JsonObject();
                tournament["received"] = new JsonObject();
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

        /// <summary>
        /// The scheduler ends a round's battles now. They are the alliance war's fights (a round's join
        /// button opens the war): each of the kingdom's alliances in the round scores what its members
        /// scored in the war, the other kingdoms' none. Each group is ranked by score (then power), its first
        /// advancing; each of the kingdom's alliances gets the items of its rank's band of the round
        /// (anniversary2_rank_rewards) for the high lord to hand out, one an item, to the members who scored;
        /// the cheer-ups are paid and the players hear of it.
        /// </summary>
        public void EndTournamentRound(string phase)
        {
            lock (_lock)
            {
                ILookup<long, KeyValuePair<string, JsonNode>> fighters = (_state.Section("alliance_war")["user_scores"] as JsonObject ?? new JsonObject())
                    .ToLookup(w => EvNum(w.Value?["alliance_id"]));
                JsonObject scores = TnObject(TnObject(Tournament(), "scores"), phase);
                foreach (JsonArray group in TnGroups(phase))
                {
                    foreach (JsonObject entry in group.OfType<JsonObject>().Where(e => AlRow(EvNum(e["alliance_id"])) != null))
                    {
                        foreach (var fighter in fighters[EvNum(entry["alliance_id"])])
                        {
                            scores[fighter.Key] = EvNum(fighter.Value["score"]);
                        }
                        entry["score"] = fighters[EvNum(entry["alliance_id"])].Sum(w => EvNum(w.Value["score"]));
                    }
                    int rank = 0;
                    foreach (JsonObject entry in group.OfType<JsonObject>().OrderByDescending(e => EvNum(e["score"])).ThenByDescending(e => EvNum(TnAlliance(EvNum(e["alliance_id"]))?["power"])).ToList())
                    {
                        entry["rank"] = ++rank;
                        long id = EvNum(entry["alliance_id"]);
                        if (AlRow(id) != null)
                        {
                            TnRewards(phase)[id.ToString()] = TnRankRewards(phase, rank, id, fighters[id]);
                        }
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

        /// <summary>A group of a round: its alliances, the round's group count and the player's score of the round.</summary>
        private JsonObject TnGroupInfo(string phase, JsonArray group)
        {
            return new JsonObject
            {
                ["group_limit"] = EvNum((Tournament()["phase_group_limits"] as JsonObject)?[phase]),
                ["alliances"] = new JsonArray((group ?? new JsonArray()).OfType<JsonObject>().Select(e => (JsonNode)TnEntry(e, phase)).ToArray()),
                ["my_score"] = EvNum(TnObject(TnObject(Tournament(), "scores"), phase)[_state.Uid.ToString()]),
            };
        }

        /// <summary>A group of a round ("phase", "group_id").</summary>
        [ServerAction("anniversary2:getPhaseInfo")]
        private void TournamentPhaseInfo(JsonObject args, Reply reply)
        {
            string phase = Text(args["phase"]);
            reply.Payload = TnGroupInfo(phase, TnGroups(phase).ElementAtOrDefault((int)EvNum(args["group_id"]) - 1));
        }

        /// <summary>The group of a round ("phase") holding the alliance of a kingdom ("search_world_id"); none, no alliances.</summary>
        [ServerAction("anniversary2:searchWorldAlliance")]
        private void TournamentSearchWorld(JsonObject args, Reply reply)
        {
            string phase = Text(args["phase"]);
            reply.Payload = TnGroupInfo(phase, TnGroups(phase).FirstOrDefault(g => g.OfType<JsonObject>().Any(e => EvNum(TnAlliance(EvNum(e["alliance_id"]))?["world_id"]) == EvNum(args["search_world_id"]))));
        }

        /// <summary>The kingdoms of the tournament, 20 a page ("page"): each alliance's furthest round and its
        /// rank there ("phase_rank"), the furthest first, then the best ranked, then the strongest.</summary>
        [ServerAction("anniversary2:getKingdomRanks")]
        private void TournamentKingdomRanks(JsonObject args, Reply reply)
        {
            const int Limit = 20;
            var placings = TournamentPhases.SelectMany((phase, round) => TnGroups(phase).SelectMany(g => g.OfType<JsonObject>()).Select(e => new { Id = EvNum(e["alliance_id"]), Round = round, Phase = phase, Rank = EvNum(e["rank"]) }))
                .GroupBy(p => p.Id).Select(g => g.OrderByDescending(p => p.Round).First())
                .OrderByDescending(p => p.Round).ThenBy(p => p.Rank == 0 ? long.MaxValue : p.Rank).ThenByDescending(p => EvNum(TnAlliance(p.Id)?["power"])).ToList();
            JsonArray ranks = new JsonArray();
            foreach (var placing in placings.Skip((int)(Math.Max(1, EvNum(args["page"])) - 1) * Limit).Take(Limit))
            {
                JsonObject row = TnAlliance(placing.Id) ?? new JsonObject();
                row["phase_rank"] = new JsonObject { ["phase"] = placing.Phase, ["rank"] = placing.Rank };
                ranks.Add(row);
            }
            reply.Payload = new JsonObject { ["ranks"] = ranks, ["count"] = placings.Count, ["limit"] = Limit };
        }

        /// <summary>The alliance rewards of a round, by alliance id.</summary>
        private JsonObject TnRewards(string phase)
        {
            return TnObject(TnObject(Tournament(), "rewards"), phase);
        }

        /// <summary>An alliance's rewards of a round at its rank (AlRankRewards, as the alliance war's): the items of
        /// the round's band that holds the rank (anniversary2_rank_rewards, "round" the round's number).</summary>
        private JsonObject TnRankRewards(string phase, long rank, long allianceId, IEnumerable<KeyValuePair<string, JsonNode>> fighters)
        {
            JsonObject band = EvConfigRows("anniversary2_rank_rewards").Select(b => b.Row)
                .FirstOrDefault(b => EvNum(b["round"]) == Array.IndexOf(TournamentPhases, phase) + 1 && EvNum(b["rank_min"]) <= rank && rank <= EvNum(b["rank_max"]));
            return AlRankRewards(band, rank, allianceId, fighters);
        }

        /// <summary>The player's alliance's rewards of a round ("phase"); "ret" null while it has none.</summary>
        [ServerAction("anniversary2:getPhaseAllianceRewardInfo")]
        private void TournamentAllianceRewards(JsonObject args, Reply reply)
        {
            JsonObject rewards = TnRewards(Text(args["phase"]))[AlMyId.ToString()] as JsonObject;
            reply.Payload = rewards == null ? new JsonObject { ["ret"] = null } : (JsonObject)rewards.DeepClone();
        }

        /// <summary>The high lord gives one reward item of a round ("phase", "item_idx": "rank:item_id:index") to
        /// a member ("to_uid") who scored in it, is still in the alliance and has none yet; the item must be unassigned.</summary>
        [ServerAction("anniversary2:assignPhaseAllianceReward")]
        private void TournamentAssignReward(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            JsonObject rewards = TnRewards(Text(args["phase"]))[allianceId.ToString()] as JsonObject;
            string[] idx = (Text(args["item_idx"]) ?? string.Empty).Split(':');
            long toUid = EvNum(args["to_uid"]);
            JsonArray list = rewards?["reward_list"] as JsonArray ?? new JsonArray();
            JsonObject entry = idx.Length == 3 && Text(rewards?["rank"]) == idx[0] ? list.OfType<JsonObject>().FirstOrDefault(r => EvNum(r["item_id"]).ToString() == idx[1] && EvNum(r["index"]).ToString() == idx[2]) : null;
            if (EvAllianceTitle() != 6 || entry == null || EvNum(entry["uid"]) != 0 || list.OfType<JsonObject>().Any(r => EvNum(r["uid"]) == toUid))
            {
                EvFail(reply, 1, "that reward cannot be given");
                return;
            }
            if (AlMember(allianceId, toUid) == null || EvNum((rewards["member_scores"] as JsonObject)?[toUid.ToString()]) <= 0)
            {
                EvFail(reply, 2, "the member did not score in the round");
                return;
            }
            entry["uid"] = toUid;
            if (toUid == _state.Uid)
            {
                EvItem(EvNum(entry["item_id"]), 1, reply);
            }
        }

        /// <summary>The score rewards of a round the player claimed.</summary>
        private JsonArray TnReceived(string phase)
        {
            return EvRows(TnObject(Tournament(), "received"), phase);
        }

        /// <summary>The player's score of a round ("phase") and the score rewards of it he claimed.</summary>
        [ServerAction("anniversary2:getPhaseUserRewardInfo")]
        private void TournamentUserRewards(JsonObject args, Reply reply)
        {
            string phase = Text(args["phase"]);
            reply.Payload = new JsonObject { ["score"] = EvNum(TnObject(TnObject(Tournament(), "scores"), phase)[_state.Uid.ToString()]), ["received"] = TnReceived(phase).DeepClone() };
        }

        /// <summary>Claims a score reward of a round ("phase", "reward_id": an anniversary2_score_rewards row of the
        /// round), once, when the player's score of the round reaches its score_req: its items go to the bag.</summary>
        [ServerAction("anniversary2:receivePhaseScoreReward")]
        private void TournamentReceiveScoreReward(JsonObject args, Reply reply)
        {
            string phase = Text(args["phase"]);
            string rewardId = Text(args["reward_id"]);
            JsonObject config = CityConfig("anniversary2_score_rewards", rewardId);
            JsonArray received = TnReceived(phase);
            if (config == null || EvNum(config["round"]) != Array.IndexOf(TournamentPhases, phase) + 1 || received.Any(r => Text(r) == rewardId))
            {
                EvFail(reply, 1, "that reward cannot be claimed");
                return;
            }
            if (EvNum(TnObject(TnObject(Tournament(), "scores"), phase)[_state.Uid.ToString()]) < EvNum(config["score_req"]))
            {
                EvFail(reply, 2, "score too low");
                return;
            }
            received.Add(rewardId);
            foreach (var item in config["Rewards"] as JsonObject ?? new JsonObject())
            {
                EvItem(long.Parse(item.Key), EvNum(item.Value), reply);
            }
            reply.Payload = new JsonObject { ["received"] = received.DeepClone() };
        }

        /// <summary>The tournament's players by their points of a kind ("score": of all rounds; the kills,
        /// single kills and revivals the stand-in's battles count none of), highest first.</summary>
        private List<KeyValuePair<long, long>> TnPersonal(string type)
        {
            if (type != "score")
            {
                return new List<KeyValuePair<long, long>>();
            }
            return TnObject(Tournament(), "scores").SelectMany(p => p.Value as JsonObject ?? new JsonObject()).GroupBy(s => long.Parse(s.Key))
                .Select(g => new KeyValuePair<long, long>(g.Key, g.Sum(s => EvNum(s.Value)))).Where(p => p.Value > 0).OrderByDescending(p => p.Value).ToList();
        }

        private JsonObject TnPersonalRow(KeyValuePair<long, long> player, int rank)
        {
            JsonObject user = AlUser(player.Key) ?? new JsonObject();
            JsonObject alliance = AlRow(EvNum(user["alliance_id"]));
            return new JsonObject
            {
                ["uid"] = player.Key, ["world_id"] = EvNum(user["world_id"]), ["name"] = Text(user["name"]) ?? string.Empty, ["portrait"] = EvNum(user["portrait"]),
                ["power"] = EvNum(user["power"]), ["rank"] = rank, ["value"] = player.Value, ["symbol_code"] = EvNum(alliance?["symbol_code"]),
                ["alliance_tag"] = Text(alliance?["acronym"]) ?? string.Empty, ["alliance_name"] = Text(alliance?["name"]) ?? string.Empty,
            };
        }

        /// <summary>The first player of each personal ranking that has any.</summary>
        [ServerAction("anniversary2:getPersonalRankBoard")]
        private void TournamentPersonalBoard(JsonObject args, Reply reply)
        {
            JsonObject board = new JsonObject();
            foreach (string type in new[] { "score", "single_kill", "relived", "kill" })
            {
                List<KeyValuePair<long, long>> players = TnPersonal(type);
                if (players.Count > 0)
                {
                    board[type] = TnPersonalRow(players[0], 1);
                }
            }
            reply.Payload = board;
        }

        /// <summary>A personal ranking ("type"): its players and the player's own rank and points.</summary>
        [ServerAction("anniversary2:getPersonalRanks")]
        private void TournamentPersonalRanks(JsonObject args, Reply reply)
        {
            List<KeyValuePair<long, long>> players = TnPersonal(Text(args["type"]));
            int mine = players.FindIndex(p => p.Key == _state.Uid);
            reply.Payload = new JsonObject
            {
                ["ranks"] = new JsonArray(players.Select((p, i) => (JsonNode)TnPersonalRow(p, i + 1)).ToArray()),
                ["my_rank"] = mine + 1,
                ["my_value"] = mine < 0 ? 0 : players[mine].Value,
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
