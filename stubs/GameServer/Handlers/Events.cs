// Stand-in for the game server's event and mini-game actions: the event list, the event screens'
// loads and the mini-games' plays, answered from the player's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private const long EventDay = 86400;

        private static long EventNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static long EvNum(JsonNode node)
        {
            if (node == null)
            {
                return 0;
            }
            double value;
            return double.TryParse(node.ToJsonString().Trim('"'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? (long)value : 0;
        }

        private static void EvFail(Reply reply, int errno, string errmsg)
        {
            reply.Ok = 0;
            reply.Payload = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg };
        }

        private static JsonArray EvRows(JsonObject section, string table)
        {
            JsonArray rows = section[table] as JsonArray;
            if (rows == null)
            {
                rows = new JsonArray();
                section[table] = rows;
            }
            return rows;
        }

        /// <summary>
        /// A player's own row of the item in the bag (user_consumable): the acting player's, or the
        /// player's of that uid; null when they hold none. The bag's rows of every player share one table.
        /// </summary>
        private JsonObject BagRow(long itemId, long uid = 0)
        {
            long owner = uid != 0 ? uid : _state.Uid;
            return _state.Table("user_consumable").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == owner && EvNum(r["item_id"]) == itemId);
        }

        /// <summary>The count of an item in the player's bag.</summary>
        private long EvItemCount(long itemId)
        {
            JsonObject row = BagRow(itemId);
            return row == null ? 0 : EvNum(row["quantity"]);
        }

        /// <summary>Changes the count of an item in the bag (taking fails when too few); the row is answered.</summary>
        private bool EvItem(long itemId, long delta, Reply reply)
        {
            JsonObject row = BagRow(itemId);
            long count = (row == null ? 0 : EvNum(row["quantity"])) + delta;
            if (count < 0)
            {
                return false;
            }
            if (row == null)
            {
                row = new JsonObject { ["uid"] = _state.Uid, ["item_id"] = itemId };
                _state.Table("user_consumable").Add(row);
            }
            row["quantity"] = count;
            EvRows(reply.Set, "user_consumable").Add(row.DeepClone());
            return true;
        }

        /// <summary>
        /// The event list: a running time-limited event in its first of two stages, the alliance event
        /// (listed to members only), a running
        /// festival, the fallen knight window, the anniversary calendar season with its community event and
        /// the destiny seal's board, dated around now.
        /// </summary>
        [ServerAction("activity:getIntegralActivityState")]
        private void ActivityState(JsonObject args, Reply reply)
        {
            long now = EventNow();
            reply.Payload = new JsonObject
            {
                ["round_activities"] = new JsonArray(new JsonObject
                {
                    ["type"] = "time_limit",
                    ["activity_id"] = 1,
                    ["start_time"] = now - EventDay,
                    ["end_time"] = now + 3 * EventDay,
                    ["rounds"] = new JsonArray(
                        new JsonObject { ["config_id"] = 11, ["index"] = 1, ["start_time"] = now - EventDay, ["end_time"] = now + EventDay },
                        new JsonObject { ["config_id"] = 12, ["index"] = 2, ["start_time"] = now + EventDay, ["end_time"] = now + 3 * EventDay }),
                    ["score"] = EventScore(_state.Uid, "step"),
                    ["rank"] = EventOrder("step").IndexOf(_state.Uid) + 1,
                    ["total_rank"] = EventOrder("total").IndexOf(_state.Uid) + 1,
                    ["rank_rewards"] = new JsonObject { ["20011"] = 5, ["20021"] = 1 },
                    ["total_rank_rewards"] = new JsonObject { ["20031"] = 2 },
                }, new JsonObject
                {
                    ["type"] = "alliance",
                    ["activity_id"] = 2,
                    ["start_time"] = now - EventDay,
                    ["end_time"] = now + 2 * EventDay,
                    ["rounds"] = new JsonArray(new JsonObject { ["config_id"] = 21, ["index"] = 1, ["start_time"] = now - EventDay, ["end_time"] = now + 2 * EventDay }),
                    ["score"] = 1500,
                    ["rank"] = 2,
                    ["total_rank"] = 4,
                    ["alliance_level"] = 2,
                    ["requirements"] = new JsonArray("event_alliance_hunt_kill_monster", "event_alliance_hunt_gather"),
                }),
                ["festivals"] = new JsonArray(new JsonObject { ["activity_id"] = 1, ["start_time"] = now - EventDay, ["end_time"] = now + 5 * EventDay }),
                ["knight"] = Knight(now),
                ["dk_arena"] = DkArenaSeason(now),
                ["calendar"] = new JsonObject { ["start_time"] = now - 3 * EventDay, ["end_time"] = now + 18 * EventDay },
                ["operation"] = new JsonObject { ["start_time"] = now - EventDay, ["end_time"] = now + 4 * EventDay },
                ["fate_seal"] = new JsonObject { ["start_time"] = now - EventDay, ["end_time"] = now + 5 * EventDay, ["group_id"] = FateSealGroup },
            };
            KingdomTaskListing((JsonObject)reply.Payload, now);
            AbyssListing((JsonObject)reply.Payload);
            WorldBossListing((JsonObject)reply.Payload, now);
            MigrationListing((JsonObject)reply.Payload, now);
        }

        #region festival exchange shop

        /// <summary>The festival shop's group (festival_exchange 1): its token, rate, refresh costs and slots.</summary>
        private static JsonObject FestivalGroup()
        {
            return CityConfigById("festival_exchange", 1);
        }

        /// <summary>The festival shop's reward rows (festival_exchange_reward), in the table's order.</summary>
        private static List<long> FestivalRows()
        {
            CityConfig("festival_exchange_reward", string.Empty);
            lock (CityConfigs)
            {
                return CityConfigs["festival_exchange_reward"].Where(p => p.Key != "headers").Select(p => long.Parse(p.Key)).OrderBy(k => k).ToList();
            }
        }

        private JsonObject FestivalShop()
        {
            JsonObject shop = _state.Section("festival_shop");
            if (shop["items"] == null)
            {
                shop["buy_times"] = 0;
                shop["last_sync_time"] = EventNow();
                List<long> rows = FestivalRows();
                JsonObject items = new JsonObject();
                for (int i = 0; i < EvNum(FestivalGroup()["reward_slot_number"]); i++)
                {
                    items[(i + 1).ToString()] = rows[i % rows.Count];
                }
                shop["items"] = items;
            }
            return shop;
        }

        /// <summary>The next reward row after the given one, in the table's order.</summary>
        private static long FestivalNext(long row)
        {
            List<long> rows = FestivalRows();
            return rows[(rows.IndexOf(row) + 1) % rows.Count];
        }

        [ServerAction("activity:loadItems")]
        private void FestivalLoadItems(JsonObject args, Reply reply)
        {
            reply.Payload = FestivalShop().DeepClone();
        }

        /// <summary>Buys the slot's reward for its token price; the slot gets the next reward.</summary>
        [ServerAction("activity:exchange")]
        private void FestivalExchange(JsonObject args, Reply reply)
        {
            JsonObject shop = FestivalShop();
            JsonObject items = (JsonObject)shop["items"];
            string slot = EvNum(args["slot_id"]).ToString();
            JsonObject reward = items[slot] == null ? null : CityConfigById("festival_exchange_reward", EvNum(items[slot]));
            if (reward == null)
            {
                EvFail(reply, 1, "no such slot");
                return;
            }
            JsonObject group = FestivalGroup();
            if (!EvItem(EvNum(group["item_cost_id"]), -EvNum(reward["cost"]) * EvNum(group["item_cost_rate"]), reply))
            {
                EvFail(reply, 2, "not enough tokens");
                return;
            }
            EvItem(EvNum(reward["item_reward_id"]), EvNum(reward["item_reward_value"]), reply);
            items[slot] = FestivalNext(EvNum(items[slot]));
            reply.Payload = shop.DeepClone();
        }

        /// <summary>New rewards in every slot; the first refresh is free, later ones cost tokens.</summary>
        [ServerAction("activity:refresh")]
        private void FestivalRefresh(JsonObject args, Reply reply)
        {
            JsonObject shop = FestivalShop();
            long times = EvNum(shop["buy_times"]);
            JsonObject group = FestivalGroup();
            long cost = times < EvNum(group["free_refresh"]) ? 0 : EvNum(group["refresh_cost_" + Math.Min(times - EvNum(group["free_refresh"]) + 1, 10)]);
            if (cost > 0 && !EvItem(EvNum(group["item_cost_id"]), -cost, reply))
            {
                EvFail(reply, 2, "not enough tokens");
                return;
            }
            JsonObject items = (JsonObject)shop["items"];
            foreach (string key in items.Select(p => p.Key).ToList())
            {
                items[key] = FestivalNext(EvNum(items[key]));
            }
            shop["buy_times"] = times + 1;
            shop["last_sync_time"] = EventNow();
            reply.Payload = shop.DeepClone();
        }

        #endregion

        #region event rankings

        /// <summary>A player's event points of the kind ("step", "total", "alliance"), kept in event_scores by uid.</summary>
        private long EventScore(long uid, string kind)
        {
            return EvNum((_state.Section("event_scores")[uid.ToString()] as JsonObject)?[kind]);
        }

        /// <summary>The players with points of the kind, highest first.</summary>
        private List<long> EventOrder(string kind)
        {
            return _state.Section("event_scores").Select(p => long.Parse(p.Key)).Where(u => EventScore(u, kind) > 0).OrderByDescending(u => EventScore(u, kind)).ToList();
        }

        /// <summary>An event's ranking: the players with points, highest first, and the player's own place
        /// ("ranks", "my_rank"); a stage's points with a round, else the whole event's.</summary>
        private void EventRanks(JsonObject args, Reply reply)
        {
            string kind = args["round_id"] != null ? "step" : "total";
            List<long> order = EventOrder(kind);
            JsonArray ranks = new JsonArray();
            foreach (long uid in order)
            {
                JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(u => EvNum(u["uid"]) == uid);
                JsonObject alliance = _state.Table("alliance").OfType<JsonObject>().FirstOrDefault(a => EvNum(a["alliance_id"]) == EvNum(user?["alliance_id"]));
                ranks.Add(new JsonObject { ["rank"] = ranks.Count + 1, ["name"] = user?["name"]?.DeepClone(), ["acronym"] = alliance?["acronym"]?.DeepClone() ?? "", ["score"] = EventScore(uid, kind) });
            }
            reply.Payload = new JsonObject { ["ranks"] = ranks, ["my_rank"] = order.IndexOf(_state.Uid) + 1 };
        }

        [ServerAction("activity:getAllianceStepRank")]
        private void EventAllianceStepRank(JsonObject args, Reply reply)
        {
            EventRanks(args, reply);
        }

        [ServerAction("activity:getAllianceTotalRank")]
        private void EventAllianceTotalRank(JsonObject args, Reply reply)
        {
            EventRanks(args, reply);
        }

        /// <summary>The alliance event's points of each member of the player's alliance.</summary>
        [ServerAction("activity:getAllianceMemberScore")]
        private void EventAllianceMemberScore(JsonObject args, Reply reply)
        {
            JsonObject me = _state.Table("user_info").OfType<JsonObject>().First(u => EvNum(u["uid"]) == _state.Uid);
            long allianceId = EvNum(me["alliance_id"]);
            JsonArray scores = new JsonArray();
            foreach (JsonObject member in _state.Table("alliance_roster").OfType<JsonObject>().Where(r => EvNum(r["alliance_id"]) == allianceId && allianceId != 0))
            {
                long uid = EvNum(member["uid"]);
                JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(u => EvNum(u["uid"]) == uid);
                scores.Add(new JsonObject { ["uid"] = uid, ["name"] = user?["name"]?.DeepClone(), ["score"] = EventScore(uid, "alliance") });
            }
            reply.Payload = scores;
        }

        [ServerAction("activity:getStepRank")]
        private void EventStepRank(JsonObject args, Reply reply)
        {
            EventRanks(args, reply);
        }

        [ServerAction("activity:getTotalRank")]
        private void EventTotalRank(JsonObject args, Reply reply)
        {
            EventRanks(args, reply);
        }

        [ServerAction("activity:getSingleRank")]
        private void EventSingleRank(JsonObject args, Reply reply)
        {
            EventRanks(args, reply);
        }

        #endregion

        #region fallen knight

        /// <summary>The fallen knight window (the last 12 hours are for rewards), whether the alliance
        /// has started the waves, and the scores and ranks.</summary>
        private JsonObject Knight(long now)
        {
            JsonObject knight = _state.Section("knight");
            return new JsonObject
            {
                ["start_time"] = now - EventDay,
                ["end_time"] = now + 2 * EventDay,
                ["knight_start_time"] = knight["knight_start_time"]?.DeepClone() ?? 0,
                ["score"] = knight["score"]?.DeepClone(),
            };
        }

        /// <summary>The alliance starts the waves at a difficulty; once a run.</summary>
        [ServerAction("alliance:startKnightAttack")]
        private void StartKnightAttack(JsonObject args, Reply reply)
        {
            JsonObject me = _state.Table("user_info").OfType<JsonObject>().First(u => EvNum(u["uid"]) == _state.Uid);
            JsonObject knight = _state.Section("knight");
            if (EvNum(me["alliance_id"]) == 0)
            {
                EvFail(reply, 1, "not in an alliance");
                return;
            }
            if (EvNum(knight["knight_start_time"]) > 0)
            {
                EvFail(reply, 2, "the waves already started");
                return;
            }
            knight["knight_start_time"] = EventNow();
            knight["difficult"] = EvNum(args["difficult"]);
            reply.Payload = new JsonObject { ["knight"] = Knight(EventNow()) };
        }

        #endregion

        #region login sign-in

        /// <summary>The sign-in groups (super_login_group ids) and the internal id of each.</summary>
        private static Dictionary<string, long> SignInGroups()
        {
            return EvConfigRows("super_login_group").ToDictionary(r => Text(r.Row["id"]), r => r.Key);
        }

        /// <summary>The items of a group's day (the super_login_main row of that group and day: its Rewards).</summary>
        private static JsonObject SignInRewards(string group, long day)
        {
            long groupId;
            if (!SignInGroups().TryGetValue(group, out groupId))
            {
                return null;
            }
            return EvConfigRows("super_login_main").Select(r => r.Row).FirstOrDefault(r => EvNum(r["group"]) == groupId && EvNum(r["day"]) == day)?["Rewards"] as JsonObject;
        }

        /// <summary>The sign-ins of the groups of super_login_group (the festive, first- and second-anniversary
        /// ones): each started a day ago (day 1 claimed, day 2 to claim), as long as the group's max_day;
        /// "user_data" holds each day's state (1 claimed, 0 claimable).</summary>
        private JsonObject SignInState()
        {
            JsonObject groups = _state.Section("sign_in");
            JsonObject state = new JsonObject();
            foreach (string id in SignInGroups().Keys)
            {
                JsonObject group = groups[id] as JsonObject;
                if (group == null)
                {
                    long start = EventNow() - EventDay - 3600;
                    group = new JsonObject
                    {
                        ["start_time"] = start,
                        ["end_time"] = start + EvNum(CityConfig("super_login_group", id)?["max_day"]) * EventDay,
                        ["user_data"] = new JsonObject { ["1"] = 1, ["2"] = 0 },
                    };
                    groups[id] = group;
                }
                state[id] = group.DeepClone();
            }
            return state;
        }

        [ServerAction("Activity:getSuperLoginState")]
        private void SuperLoginState(JsonObject args, Reply reply)
        {
            reply.Payload = SignInState();
        }

        /// <summary>Claims a claimable day's reward of the sign-in "activity_id".</summary>
        [ServerAction("Activity:receiveSuperLoginReward")]
        private void ReceiveSuperLoginReward(JsonObject args, Reply reply)
        {
            SignInState();
            JsonObject days = (_state.Section("sign_in")[Text(args["activity_id"])] as JsonObject)?["user_data"] as JsonObject;
            string day = EvNum(args["day"]).ToString();
            JsonObject rewards = SignInRewards(Text(args["activity_id"]), EvNum(args["day"]));
            if (days?[day] == null || EvNum(days[day]) != 0 || rewards == null)
            {
                EvFail(reply, 1, "that day cannot be claimed");
                return;
            }
            days[day] = 1;
            foreach (KeyValuePair<string, JsonNode> item in rewards)
            {
                EvItem(long.Parse(item.Key), EvNum(item.Value), reply);
            }
            reply.Payload = SignInState();
        }

        #endregion

        #region anniversary king arena

        /// <summary>The arena as the login gave it ("annv_data": end time, the player's own worship and
        /// challenge times, the three king seats).</summary>
        private JsonObject Arena()
        {
            return (JsonObject)_state.Section("init_payload")["annv_data"];
        }

        [ServerAction("anniversary:getKingsConflictList")]
        private void KingsConflictList(JsonObject args, Reply reply)
        {
            reply.Payload = Arena().DeepClone();
        }

        /// <summary>Worships a seat's king once a day: the king's count goes up and the worshipper gets the
        /// anniversary worship reward (anniversary_champion_rewards 703: one 5-minute speed-up).</summary>
        [ServerAction("anniversary:worshipKing")]
        private void WorshipKing(JsonObject args, Reply reply)
        {
            JsonObject arena = Arena();
            string slot = EvNum(args["slot"]).ToString();
            JsonObject king = ((JsonObject)arena["kings"])[slot] as JsonObject;
            JsonObject mine = (JsonObject)arena["mine"];
            long today = EventNow() / EventDay * EventDay;
            if (king == null || EvNum(king["uid"]) == _state.Uid)
            {
                EvFail(reply, 1, "no king to worship there");
                return;
            }
            if (EvNum(mine["wor_" + slot]) >= today)
            {
                EvFail(reply, 2, "already worshipped today");
                return;
            }
            mine["wor_" + slot] = EventNow();
            mine["worshipped_count"] = EvNum(mine["worshipped_count"]) + 1;
            king["worshipped_count"] = EvNum(king["worshipped_count"]) + 1;
            EvItem(20002, 1, reply);
            reply.Payload = arena.DeepClone();
        }

        /// <summary>Keeps the troops the player defends a won seat with.</summary>
        [ServerAction("anniversary:saveKingsConflictTroops")]
        private void SaveKingsConflictTroops(JsonObject args, Reply reply)
        {
            JsonObject arena = Arena();
            ((JsonObject)arena["mine"])["troops"] = args["troops"]?.DeepClone() ?? new JsonObject();
            reply.Payload = arena.DeepClone();
        }

        #endregion

        #region second-anniversary champion contest

        /// <summary>The contest's rounds: one running (status 1) within the calendar's season, from the
        /// day before the first load for ten days; its seats and the player's own worship times.</summary>
        private JsonObject Contest()
        {
            JsonObject contest = _state.Section("champion_contest");
            if (contest["kings"] == null)
            {
                long start = EventNow() - EventDay;
                contest["conf"] = new JsonObject { ["id"] = 1, ["round"] = 1, ["status"] = 1, ["sub_status"] = 0, ["start_time"] = start, ["end_time"] = start + 10 * EventDay, ["show_time"] = start, ["claimed"] = 1 };
                contest["mine"] = new JsonObject { ["wor_1"] = 0, ["wor_2"] = 0, ["wor_3"] = 0, ["cha_1"] = 0, ["cha_2"] = 0, ["cha_3"] = 0, ["worshipped_count"] = 0, ["dragon"] = 1, ["troops"] = new JsonObject { ["infantry_t1"] = 100 } };
                contest["kings"] = new JsonObject
                {
                    ["1"] = new JsonObject { ["uid"] = 1002, ["name"] = "Guild Leader", ["acronym"] = "STG", ["symbol_code"] = 1, ["world_id"] = 1, ["city_level"] = 8, ["worshipped_count"] = 30, ["portrait"] = 2, ["troop_count"] = 5000, ["troop_power"] = 20000, ["troops"] = new JsonObject { ["infantry_t2"] = 5000 }, ["end_time"] = 0, ["is_end"] = 0 },
                    ["2"] = new JsonObject { ["uid"] = 6000000002, ["world_id"] = 1, ["city_level"] = 10, ["worshipped_count"] = 0, ["troop_count"] = 8000, ["end_time"] = 0, ["is_end"] = 0 },
                    ["3"] = new JsonObject { ["uid"] = 6000000003, ["world_id"] = 1, ["city_level"] = 12, ["worshipped_count"] = 0, ["troop_count"] = 12000, ["end_time"] = 0, ["is_end"] = 0 },
                };
            }
            return contest;
        }

        private JsonObject ContestRound()
        {
            JsonObject contest = Contest();
            return new JsonObject { ["end_time"] = 2147000000, ["conf"] = contest["conf"].DeepClone(), ["mine"] = contest["mine"].DeepClone(), ["kings"] = contest["kings"].DeepClone() };
        }

        [ServerAction("AnniversaryActivity:getConf")]
        private void ContestConf(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonArray(Contest()["conf"].DeepClone());
        }

        [ServerAction("AnniversaryActivity:getKingsConflictList")]
        private void ContestKings(JsonObject args, Reply reply)
        {
            reply.Payload = ContestRound();
        }

        /// <summary>Worships a seat of the running round once a day; the count of the seat goes up and the
        /// worshipper gets a 5-minute speed-up.</summary>
        [ServerAction("AnniversaryActivity:worshipKing")]
        private void ContestWorship(JsonObject args, Reply reply)
        {
            JsonObject contest = Contest();
            string slot = EvNum(args["slot"]).ToString();
            JsonObject king = ((JsonObject)contest["kings"])[slot] as JsonObject;
            JsonObject mine = (JsonObject)contest["mine"];
            if (EvNum(args["id"]) != 1 || king == null || EvNum(king["uid"]) == _state.Uid || EvNum(king["uid"]) > 6000000000 || EvNum(mine["wor_" + slot]) >= EventNow() / EventDay * EventDay)
            {
                EvFail(reply, 1, "cannot worship that seat now");
                return;
            }
            mine["wor_" + slot] = EventNow();
            king["worshipped_count"] = EvNum(king["worshipped_count"]) + 1;
            EvItem(20002, 1, reply);
            reply.Payload = ContestRound();
        }

        #endregion

        #region anniversary store

        /// <summary>The player's anniversary tokens (item 20041): gold topped up, tokens to claim and
        /// claimed, packages bought.</summary>
        private JsonObject AnniversaryStore()
        {
            JsonObject store = _state.Section("anniversary_store");
            if (store["pay_gold"] == null)
            {
                store["pay_gold"] = 300;
                store["can_receive"] = 3;
                store["received"] = 1;
                store["packages"] = new JsonObject();
            }
            return store;
        }

        [ServerAction("anniversary:getPackageInfo")]
        private void AnniversaryPackageInfo(JsonObject args, Reply reply)
        {
            reply.Payload = AnniversaryStore().DeepClone();
        }

        /// <summary>Claims the tokens the top-ups earned.</summary>
        [ServerAction("anniversary:claim")]
        private void AnniversaryClaim(JsonObject args, Reply reply)
        {
            JsonObject store = AnniversaryStore();
            long tokens = EvNum(store["can_receive"]);
            if (tokens <= 0)
            {
                EvFail(reply, 1, "no tokens to claim");
                return;
            }
            EvItem(20041, tokens, reply);
            store["received"] = EvNum(store["received"]) + tokens;
            store["can_receive"] = 0;
            reply.Payload = store.DeepClone();
        }

        #endregion

        #region cross-kingdom alliance tournament

        /// <summary>The player's title in the alliance (6 the high lord), 0 outside one.</summary>
        private long EvAllianceTitle()
        {
            JsonObject member = _state.Table("alliance_roster").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == _state.Uid);
            return member == null ? 0 : EvNum(member["title"]);
        }

        /// <summary>The high lord signs the alliance up; the kingdom count goes up.</summary>
        [ServerAction("anniversary2:register")]
        private void TournamentRegister(JsonObject args, Reply reply)
        {
            JsonObject tournament = _state.Section("tournament");
            if (EvAllianceTitle() != 6 || tournament["is_registered"]?.GetValue<bool>() == true || EvNum(tournament["register_cd_time"]) > EventNow())
            {
                EvFail(reply, 1, "the alliance cannot sign up now");
                return;
            }
            tournament["is_registered"] = true;
            tournament["world_num"] = EvNum(tournament["world_num"]) + 1;
            reply.Payload = new JsonObject { ["world_num"] = tournament["world_num"].DeepClone(), ["register_cd_time"] = tournament["register_cd_time"].DeepClone() };
        }

        /// <summary>Takes the sign-up back; signing up again waits a minute.</summary>
        [ServerAction("anniversary2:unregister")]
        private void TournamentUnregister(JsonObject args, Reply reply)
        {
            JsonObject tournament = _state.Section("tournament");
            if (EvAllianceTitle() != 6 || tournament["is_registered"]?.GetValue<bool>() != true)
            {
                EvFail(reply, 1, "the alliance is not signed up");
                return;
            }
            tournament["is_registered"] = false;
            tournament["world_num"] = EvNum(tournament["world_num"]) - 1;
            tournament["register_cd_time"] = EventNow() + 60;
            reply.Payload = new JsonObject { ["world_num"] = tournament["world_num"].DeepClone(), ["register_cd_time"] = tournament["register_cd_time"].DeepClone() };
        }

        #endregion

        #region wishing well

        private static readonly string[] WishTypes = { "food", "wood", "ore", "silver", "steel" };

        /// <summary>The well's day: free gems (free_gem of the well's level) and the wishes made per
        /// type, gold ones ("g_") and all ("t_").</summary>
        private JsonObject WishWell()
        {
            JsonObject well = _state.Section("wish_well");
            if (well["reset"] == null || EvNum(well["reset"]) <= EventNow())
            {
                well["gem"] = EvNum(WishWellLevel()?["free_gem"]);
                foreach (string type in WishTypes)
                {
                    well["g_" + type] = 0;
                    well["t_" + type] = 0;
                }
                well["reset"] = (EventNow() / EventDay + 1) * EventDay;
            }
            return well;
        }

        /// <summary>The wish_well row of the city's highest well (level 1 without one).</summary>
        private JsonObject WishWellLevel()
        {
            long level = _state.Table("city_map").OfType<JsonObject>().Where(b => Text(b["type"]) == "wish_well").Select(b => EvNum(b["level"])).DefaultIfEmpty(1).Max();
            return CityConfig("wish_well", "wish_well_" + Math.Max(1, level)) ?? CityConfig("wish_well", "wish_well_1");
        }

        /// <summary>The wish_well_times row for the n-th wish (clamped to the table).</summary>
        private static JsonObject WishTimes(long times)
        {
            JsonObject row = null;
            for (long i = Math.Max(1, times); i >= 1 && row == null; i--)
            {
                row = CityConfig("wish_well_times", "wish_well_times_" + i);
            }
            return row;
        }

        [ServerAction("Wishing:loadData")]
        private void WishingLoad(JsonObject args, Reply reply)
        {
            reply.Payload = WishWell().DeepClone();
        }

        /// <summary>A wish for one resource: a free gem while any is left, else the gold price of the
        /// next gold wish; the city gains the well's base amount raised by the boost of the wishes made.</summary>
        [ServerAction("Wishing:wish")]
        private void WishingWish(JsonObject args, Reply reply)
        {
            JsonObject well = WishWell();
            string type = Text(args["type"]);
            JsonObject city = CityRow();
            JsonObject resources = city?["resources"] as JsonObject;
            if (Array.IndexOf(WishTypes, type) < 0 || resources == null)
            {
                EvFail(reply, 1, "no such wish");
                return;
            }
            if (EvNum(well["gem"]) > 0)
            {
                well["gem"] = EvNum(well["gem"]) - 1;
            }
            else
            {
                if (!PayGold(reply, EvNum(WishTimes(EvNum(well["g_" + type]) + 1)?["price"])))
                {
                    return;
                }
                well["g_" + type] = EvNum(well["g_" + type]) + 1;
            }
            long made = EvNum(well["t_" + type]);
            double boost = made == 0 ? 0 : (double)WishTimes(made)["boost"];
            long gain = (long)(EvNum(WishWellLevel()?[type]) * (1 + boost));
            well["t_" + type] = made + 1;
            resources[type] = CityReal(resources[type]) + gain;
            SetRow(reply, "user_city", city);
            JsonObject answer = (JsonObject)well.DeepClone();
            answer[type] = gain;
            answer["critical"] = 1;
            reply.Payload = answer;
        }

        #endregion

        #region Merlin trials

        /// <summary>The week of trials, one entry per weekday (0 Sunday): battles cleared, whether the
        /// day's chest waits to be claimed, and the player's rank. Yesterday's trial was cleared twice.</summary>
        private JsonObject MerlinWeek()
        {
            JsonObject merlin = _state.Section("merlin");
            if (merlin["daily"] == null)
            {
                long yesterday = ((long)DateTimeOffset.UtcNow.DayOfWeek + 6) % 7;
                merlin["daily"] = new JsonArray(Enumerable.Range(0, 7).Select(day => (JsonNode)new JsonObject
                {
                    ["number"] = day == yesterday ? 2 : 0,
                    ["rewardable"] = day == yesterday ? 1 : 0,
                    ["rank"] = day == yesterday ? 5 : 0,
                }).ToArray());
            }
            return merlin;
        }

        /// <summary>Today's weekday, the end of the trial week (next Sunday 0:00 UTC) and the week's days.</summary>
        [ServerAction("Merlin:getStatus")]
        private void MerlinStatus(JsonObject args, Reply reply)
        {
            long day = (long)DateTimeOffset.UtcNow.DayOfWeek;
            reply.Payload = new JsonObject
            {
                ["day"] = day,
                ["deadline"] = (EventNow() / EventDay + 7 - day) * EventDay,
                ["daily"] = MerlinWeek()["daily"].DeepClone(),
            };
        }

        #endregion

        #region auction house

        /// <summary>The player's bidding history by auction type (1 public, 2 private): a bid on a
        /// public lot an hour ago, outbid ten minutes ago.</summary>
        private JsonArray AuctionHistory()
        {
            JsonObject auction = _state.Section("auction");
            if (auction["history"] == null)
            {
                auction["history"] = new JsonArray(
                    new JsonObject { ["auction_type"] = 1, ["type"] = 1, ["time"] = EventNow() - 3600, ["params"] = new JsonArray("item_speedup_5min_name", "500") },
                    new JsonObject { ["auction_type"] = 1, ["type"] = 2, ["time"] = EventNow() - 600, ["params"] = new JsonArray("item_speedup_5min_name", "600") });
            }
            return (JsonArray)auction["history"];
        }

        [ServerAction("auction:getHistory")]
        private void AuctionGetHistory(JsonObject args, Reply reply)
        {
            long type = EvNum(args["type"]);
            reply.Payload = new JsonArray(AuctionHistory().OfType<JsonObject>().Where(h => EvNum(h["auction_type"]) == type)
                .Select(h => (JsonNode)new JsonObject { ["type"] = h["type"].DeepClone(), ["time"] = h["time"].DeepClone(), ["params"] = h["params"].DeepClone() }).ToArray());
        }

        #endregion

        #region lucky archer

        /// <summary>The player's archery round: arrows of lucky_archer row 1, the round started
        /// (is_start 1) with the four frames of group 1 in place, none shot yet.</summary>
        private JsonObject LuckyArcher()
        {
            JsonObject archer = _state.Section("lucky_archer");
            if (archer["rewards"] == null)
            {
                archer["coin_config_id"] = 1;
                archer["is_pay"] = 1;
                archer["is_start"] = 1;
                archer["refresh_number"] = 0;
                archer["rewards"] = new JsonObject
                {
                    ["1"] = new JsonObject { ["config_id"] = 101, ["open_index"] = 0 },
                    ["2"] = new JsonObject { ["config_id"] = 102, ["open_index"] = 0 },
                    ["3"] = new JsonObject { ["config_id"] = 103, ["open_index"] = 0 },
                    ["4"] = new JsonObject { ["config_id"] = 104, ["open_index"] = 0 },
                };
            }
            return archer;
        }

        [ServerAction("casino:getLuckyInfo")]
        private void LuckyInfo(JsonObject args, Reply reply)
        {
            reply.Payload = LuckyArcher().DeepClone();
        }

        /// <summary>Shoots a closed frame: the step's arrows (lucky_archer_step_cost) are taken, the
        /// frame opens at that step and its reward goes to the bag.</summary>
        [ServerAction("casino:luckyOpen")]
        private void LuckyOpen(JsonObject args, Reply reply)
        {
            JsonObject archer = LuckyArcher();
            JsonObject rewards = (JsonObject)archer["rewards"];
            JsonObject frame = rewards[EvNum(args["index"]).ToString()] as JsonObject;
            long step = rewards.Count(r => EvNum(r.Value?["open_index"]) > 0) + 1;
            JsonObject reward = frame == null ? null : CityConfig("lucky_archer_rewards", EvNum(frame["config_id"]).ToString());
            long arrows = EvNum(CityConfig("lucky_archer", EvNum(archer["coin_config_id"]).ToString())?["coin_id"]);
            if (frame == null || reward == null || EvNum(frame["open_index"]) > 0)
            {
                EvFail(reply, 1, "that frame cannot be shot");
                return;
            }
            if (!EvItem(arrows, -EvNum(CityConfig("lucky_archer_step_cost", step.ToString())?["cost"]), reply))
            {
                EvFail(reply, 2, "not enough arrows");
                return;
            }
            frame["open_index"] = step;
            EvItem(EvNum(reward["reward_item"]), EvNum(reward["value"]), reply);
            reply.Payload = archer.DeepClone();
        }

        /// <summary>The volley: shoots the closed frames in their order, each for the next step's arrows,
        /// while the arrows last; each frame's reward goes to the bag.</summary>
        [ServerAction("casino:luckyBatchOpen")]
        private void LuckyBatchOpen(JsonObject args, Reply reply)
        {
            JsonObject archer = LuckyArcher();
            JsonObject rewards = (JsonObject)archer["rewards"];
            long arrows = EvNum(CityConfig("lucky_archer", EvNum(archer["coin_config_id"]).ToString())?["coin_id"]);
            int shot = 0;
            foreach (JsonObject frame in rewards.OrderBy(r => long.Parse(r.Key)).Select(r => r.Value as JsonObject).Where(f => f != null && EvNum(f["open_index"]) == 0).ToList())
            {
                long step = rewards.Count(r => EvNum(r.Value?["open_index"]) > 0) + 1;
                JsonObject reward = CityConfig("lucky_archer_rewards", EvNum(frame["config_id"]).ToString());
                if (EvNum(archer["is_start"]) != 1 || reward == null || !EvItem(arrows, -EvNum(CityConfig("lucky_archer_step_cost", step.ToString())?["cost"]), reply))
                {
                    break;
                }
                frame["open_index"] = step;
                EvItem(EvNum(reward["reward_item"]), EvNum(reward["value"]), reply);
                shot++;
            }
            if (shot == 0)
            {
                EvFail(reply, 2, "not enough arrows");
                return;
            }
            reply.Payload = archer.DeepClone();
        }

        /// <summary>
        /// Lays out a new set of frames and ends the round ("start" 1: starts the next one at once): the
        /// group's ("group_id", else the round's) lucky_archer_rewards, drawn by their refresh_weight, one a
        /// frame. The first lucky_archer_free_refresh refreshes are free, as is one after a round shot to
        /// its end; the others cost lucky_archer_refresh_gold gold.
        /// </summary>
        [ServerAction("casino:luckyRefresh")]
        private void LuckyRefresh(JsonObject args, Reply reply)
        {
            JsonObject archer = LuckyArcher();
            JsonObject rewards = (JsonObject)archer["rewards"];
            long group = args["group_id"] != null ? EvNum(args["group_id"]) : Math.Max(1, EvNum(archer["group_id"]));
            List<JsonObject> pool = EvConfigRows("lucky_archer_rewards").Select(r => r.Row).Where(r => EvNum(r["group_id"]) == group).ToList();
            bool done = EvNum(archer["is_start"]) == 1 && rewards.All(r => EvNum(r.Value?["open_index"]) > 0);
            bool free = done || EvNum(archer["refresh_number"]) < EvNum(CityConfig("game_config", "lucky_archer_free_refresh")?["value"]);
            if (pool.Count < rewards.Count)
            {
                EvFail(reply, 1, "no such group");
                return;
            }
            if (!free && !PayGold(reply, EvNum(CityConfig("game_config", "lucky_archer_refresh_gold")?["value"])))
            {
                return;
            }
            if (!done)
            {
                archer["refresh_number"] = EvNum(archer["refresh_number"]) + 1;
            }
            JsonObject laid = new JsonObject();
            for (int frame = 1; frame <= rewards.Count; frame++)
            {
                long roll = CasinoDice.NextInt64(Math.Max(1, pool.Sum(r => EvNum(r["refresh_weight"]))));
                JsonObject hit = pool.FirstOrDefault(r => (roll -= EvNum(r["refresh_weight"])) < 0) ?? pool[0];
                pool.Remove(hit);
                laid[frame.ToString()] = new JsonObject { ["config_id"] = EvNum(hit["id"]), ["open_index"] = 0 };
            }
            archer["group_id"] = group;
            archer["rewards"] = laid;
            archer["is_start"] = EvNum(args["start"]) == 1 ? 1 : 0;
            reply.Payload = archer.DeepClone();
        }

        /// <summary>Starts the round laid out (the player must have unlocked the archer: "is_pay").</summary>
        [ServerAction("casino:luckyStart")]
        private void LuckyStart(JsonObject args, Reply reply)
        {
            JsonObject archer = LuckyArcher();
            if (EvNum(archer["is_pay"]) != 1 || EvNum(archer["is_start"]) == 1)
            {
                EvFail(reply, 1, "the round cannot start");
                return;
            }
            archer["is_start"] = 1;
            reply.Payload = archer.DeepClone();
        }

        #endregion

        #region card casino wheel

        private static readonly Random CasinoDice = new Random();

        /// <summary>The pending card chest (-1 none, else its casino_chest internal id), whether its cards were
        /// shuffled (1), the cards turned ({open_index: cell, config_index: slot}, 1-based), the slot each cell
        /// holds ("order", a slot a cell until shuffled), the multiplier the turned multiplier cards left for the
        /// next item card, and the chests shared ("shares" by share id).</summary>
        private JsonObject Casino()
        {
            JsonObject casino = _state.Section("casino");
            if (casino["chest_id"] == null)
            {
                CasinoDeal(casino, -1);
                casino["shares"] = new JsonObject();
            }
            return casino;
        }

        /// <summary>Puts a chest (-1: none) on the table, its nine cards unturned in their slots.</summary>
        private static void CasinoDeal(JsonObject casino, long chestId)
        {
            casino["chest_id"] = chestId;
            casino["shuffle"] = 0;
            casino["opened"] = new JsonArray();
            casino["order"] = new JsonArray(Enumerable.Range(1, 9).Select(slot => (JsonNode)slot).ToArray());
            casino["multiplier"] = 1;
        }

        /// <summary>The pending chest, or with "shareid" the chest as it was shared (chest_id -1 when that share
        /// is unknown).</summary>
        [ServerAction("casino:getChest")]
        private void CasinoGetChest(JsonObject args, Reply reply)
        {
            JsonObject casino = Casino();
            JsonObject chest = args["shareid"] == null ? casino : casino["shares"]?[EvNum(args["shareid"]).ToString()] as JsonObject;
            reply.Payload = new JsonObject
            {
                ["chest_id"] = chest == null ? -1 : EvNum(chest["chest_id"]), ["shuffle"] = EvNum(chest?["shuffle"]), ["opened"] = (chest?["opened"] ?? new JsonArray()).DeepClone(),
            };
        }

        /// <summary>
        /// Turns the pending chest's card in cell "cellIndex": the first card is free, the n-th after it costs
        /// 2^(n-1) rune stones ("dragon_coin"). The card is the casino_chest slot the cell holds: an item card
        /// brings its item, as many as the multiplier cards turned since the last item card multiply (1 with
        /// none); a multiplier card ("X2", ...) multiplies the next item card.
        /// </summary>
        [ServerAction("casino:openCell")]
        private void CasinoOpenCell(JsonObject args, Reply reply)
        {
            JsonObject casino = Casino();
            JsonArray opened = (JsonArray)casino["opened"];
            long cell = EvNum(args["cellIndex"]);
            JsonObject chest = CityConfigById("casino_chest", EvNum(casino["chest_id"]));
            if (chest == null || cell < 1 || cell > 9 || opened.Any(o => EvNum(o["open_index"]) == cell))
            {
                EvFail(reply, 1, "that card cannot be turned");
                return;
            }
            JsonObject user = AlUser(_state.Uid);
            long cost = opened.Count == 0 ? 0 : 1L << (opened.Count - 1);
            if (EvNum(user["dragon_coin"]) < cost)
            {
                EvFail(reply, 2, "not enough rune stones");
                return;
            }
            user["dragon_coin"] = EvNum(user["dragon_coin"]) - cost;
            SetRow(reply, "user_info", user);
            long slot = EvNum(((JsonArray)casino["order"])[(int)cell - 1]);
            string type = Text(chest["reward_type_" + slot]) ?? "";
            if (type == "item")
            {
                EvItem(EvNum(chest["reward_item_" + slot]), Math.Max(1, EvNum(casino["multiplier"])), reply);
                casino["multiplier"] = 1;
            }
            else
            {
                casino["multiplier"] = Math.Max(1, EvNum(casino["multiplier"])) * Math.Max(1, EvNum(type.ToLowerInvariant().Replace("x", "")));
            }
            opened.Add(new JsonObject { ["open_index"] = cell, ["config_index"] = slot });
            reply.Payload = new JsonObject { ["config_index"] = slot };
        }

        /// <summary>Shuffles the pending chest's cards once, before any is turned: the cells are dealt the slots
        /// by their weight, the heaviest in the first cell (a tie in slot order).</summary>
        [ServerAction("casino:shuffle")]
        private void CasinoShuffle(JsonObject args, Reply reply)
        {
            JsonObject casino = Casino();
            JsonObject chest = CityConfigById("casino_chest", EvNum(casino["chest_id"]));
            if (chest == null || EvNum(casino["shuffle"]) == 1 || ((JsonArray)casino["opened"]).Count > 0)
            {
                EvFail(reply, 1, "the cards cannot be shuffled");
                return;
            }
            casino["order"] = new JsonArray(Enumerable.Range(1, 9).OrderByDescending(slot => EvNum(chest["weight_" + slot])).ThenBy(slot => slot).Select(slot => (JsonNode)slot).ToArray());
            casino["shuffle"] = 1;
        }

        /// <summary>Gives the pending chest up (or, all its cards turned, leaves it): no chest is pending.</summary>
        [ServerAction("casino:closeChest")]
        private void CasinoCloseChest(JsonObject args, Reply reply)
        {
            CasinoDeal(Casino(), -1);
        }

        /// <summary>Shares the pending chest as it stands: answers the share's id ("ret"), by which the chat's
        /// link shows it.</summary>
        [ServerAction("casino:share")]
        private void CasinoShare(JsonObject args, Reply reply)
        {
            JsonObject casino = Casino();
            if (EvNum(casino["chest_id"]) == -1)
            {
                EvFail(reply, 1, "no chest to share");
                return;
            }
            JsonObject shares = (JsonObject)casino["shares"];
            long id = shares.Count + 1;
            shares[id.ToString()] = new JsonObject { ["chest_id"] = EvNum(casino["chest_id"]), ["shuffle"] = EvNum(casino["shuffle"]), ["opened"] = casino["opened"].DeepClone() };
            reply.Payload = new JsonObject { ["ret"] = id };
        }

        /// <summary>
        /// A spin of the wheel: free once a UTC day (the "casino_play" counter), else the
        /// casino_roulette_cost in knucklebones. Each of the wheel's groups holds the casino_roulette row
        /// of the highest lvl_min the stronghold reached; the groups are hit in turn, each for as many spins
        /// as its weight (the player's spins so far counting round them), and the reward paid (an item, a
        /// resource, or a card chest to pick from: the casino_chest row of the stronghold's level range).
        /// </summary>
        [ServerAction("casino:play")]
        private void CasinoPlay(JsonObject args, Reply reply)
        {
            JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == _state.Uid);
            JsonArray stats = _state.Table("user_stats");
            JsonObject played = stats.OfType<JsonObject>().FirstOrDefault(r => Text(r["name"]) == "casino_play");
            bool free = played == null || EvNum(played["mtime"]) / EventDay != EventNow() / EventDay;
            long cost = EvNum(CityConfig("game_config", "casino_roulette_cost")?["value"]);
            if (!free && EvNum(user["copper_coin"]) < cost)
            {
                EvFail(reply, 1, "not enough knucklebones");
                return;
            }
            long level = _state.Table("city_map").OfType<JsonObject>().Where(b => Text(b["type"]) == "stronghold").Select(b => EvNum(b["level"])).DefaultIfEmpty(1).Max();
            Dictionary<long, JsonObject> groups = new Dictionary<long, JsonObject>();
            for (long key = 1; CityConfigById("casino_roulette", key) is JsonObject row; key++)
            {
                long group = EvNum(row["group_id"]);
                if (EvNum(row["lvl_min"]) <= level && (!groups.ContainsKey(group) || EvNum(groups[group]["lvl_min"]) <= EvNum(row["lvl_min"])))
                {
                    groups[group] = row;
                }
            }
            long total = groups.Values.Sum(r => EvNum(r["weight"]));
            if (total <= 0)
            {
                EvFail(reply, 2, "the wheel has no slots");
                return;
            }
            long roll = EvNum(played?["value"]) % total;
            KeyValuePair<long, JsonObject> hit = groups.OrderBy(g => g.Key).First(g => (roll -= EvNum(g.Value["weight"])) < 0);
            if (!free)
            {
                user["copper_coin"] = EvNum(user["copper_coin"]) - cost;
                SetRow(reply, "user_info", user);
            }
            if (played == null)
            {
                played = new JsonObject { ["uid"] = _state.Uid, ["name"] = "casino_play", ["value"] = 0 };
                stats.Add(played);
            }
            played["value"] = EvNum(played["value"]) + 1;
            played["mtime"] = EventNow();
            SetRow(reply, "user_stats", played);
            string type = Text(hit.Value["type"]);
            if (type == "item")
            {
                EvItem(EvNum(hit.Value["reward"]), EvNum(hit.Value["value"]), reply);
            }
            else if (type == "chest")
            {
                // The chest of the stronghold's level range, the heaviest group first.
                CasinoDeal(Casino(), EvConfigRows("casino_chest").Where(c => EvNum(c.Row["lvl_min"]) <= level && level <= EvNum(c.Row["lvl_max"]))
                    .OrderByDescending(c => EvNum(c.Row["group_weight"])).Select(c => c.Key).DefaultIfEmpty(-1).First());
            }
            else if (CityRow()?["resources"] is JsonObject resources)
            {
                resources[type] = CityReal(resources[type]) + EvNum(hit.Value["value"]);
                SetRow(reply, "user_city", CityRow());
            }
            reply.Payload = new JsonObject { ["group_id"] = hit.Key };
        }

        #endregion

        #region crystal-ball jackpot

        /// <summary>The pool: its base, what it holds now and the last grand-prize winners.</summary>
        private JsonObject Jackpot()
        {
            JsonObject jackpot = _state.Section("jackpot");
            if (jackpot["jackpot_gold"] == null)
            {
                jackpot["base_gold"] = 50000;
                jackpot["jackpot_gold"] = 52000;
                jackpot["top1_list"] = new JsonArray(new JsonObject { ["uid"] = 1002, ["name"] = "Guild Leader", ["acronym"] = "STG", ["portrait"] = "2", ["world_id"] = 1, ["gold"] = 61000, ["jackpot_time"] = EventNow() - EventDay });
            }
            return jackpot;
        }

        /// <summary>Every row of a config table with its internal id, in their order.</summary>
        private static List<(long Key, JsonObject Row)> EvConfigRows(string table)
        {
            CityConfig(table, string.Empty);
            JsonObject config;
            lock (CityConfigs)
            {
                CityConfigs.TryGetValue(table, out config);
            }
            return (config ?? new JsonObject()).Where(e => e.Key != "headers" && long.TryParse(e.Key, out _)).Select(e => long.Parse(e.Key)).OrderBy(id => id)
                .Select(id => (id, CityConfigById(table, id))).Where(r => r.Item2 != null).ToList();
        }

        /// <summary>The internal id (row key) of the items row with that id, 0 when there is none.</summary>
        private static long EvItemId(string id)
        {
            CityConfig("items", id);
            JsonObject items;
            lock (CityConfigs)
            {
                CityConfigs.TryGetValue("items", out items);
            }
            string key = items?.FirstOrDefault(e => e.Value is JsonArray row && row.Count > 0 && row[0]?.ToString() == id).Key;
            return key == null ? 0 : EvNum(key);
        }

        [ServerAction("jackpot:getJackpotInfo")]
        private void JackpotInfo(JsonObject args, Reply reply)
        {
            reply.Payload = Jackpot().DeepClone();
        }

        /// <summary>
        /// A bet of one jackpot coin ("other") or jackpot_cost_gold gold; the bet goes into the pool and
        /// the player gets the base reward (jackpot_base_reward_id/value). A casino_jackpot row is drawn by
        /// weight: its type is the win (0 none, 1 three of its reward, 2 five: one or five of the reward).
        /// </summary>
        [ServerAction("jackpot:gamble")]
        private void JackpotGamble(JsonObject args, Reply reply)
        {
            JsonObject jackpot = Jackpot();
            long coin = EvItemId("item_jackpot_coin");
            long gold = EvNum(CityConfig("game_config", "jackpot_cost_gold")?["value"]);
            if (Text(args["gamble_type"]) == "gold" ? !PayGold(reply, gold) : !EvItem(coin, -1, reply))
            {
                if (reply.Ok != 0)
                {
                    EvFail(reply, 1, "no jackpot coin");
                }
                return;
            }
            List<JsonObject> rows = new List<JsonObject>();
            for (long key = 1; CityConfigById("casino_jackpot", key) is JsonObject row; key++)
            {
                rows.Add(row);
            }
            long roll = CasinoDice.NextInt64(Math.Max(1, rows.Sum(r => EvNum(r["weight"]))));
            JsonObject hit = rows.FirstOrDefault(r => (roll -= EvNum(r["weight"])) < 0);
            long type = hit == null ? 0 : EvNum(hit["type"]);
            jackpot["jackpot_gold"] = EvNum(jackpot["jackpot_gold"]) + gold;
            EvItem(EvNum(CityConfig("game_config", "jackpot_base_reward_id")?["value"]), EvNum(CityConfig("game_config", "jackpot_base_reward_value")?["value"]), reply);
            if (type == 1 || type == 2)
            {
                EvItem(EvNum(hit["reward"]), type == 2 ? 5 : 1, reply);
            }
            JsonObject answer = (JsonObject)jackpot.DeepClone();
            answer["type"] = type;
            answer["id"] = type == 0 ? 0 : EvNum(hit["reward"]);
            reply.Payload = answer;
        }

        #endregion
    }
}
