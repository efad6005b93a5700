// Stand-in for the game server's further event actions (Merlin trials' daily chest, ...), answered
// from the player's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        #region Merlin trials daily chest

        /// <summary>Claims a day's chest once: the day must hold one (rewardable 1); the chest of the
        /// battle (merlin_trials_main daily_reward_id, merlin_trials_rewards) goes to the bag.</summary>
        [ServerAction("Merlin:claimDailyReward")]
        private void MerlinClaimDailyReward(JsonObject args, Reply reply)
        {
            JsonArray daily = (JsonArray)MerlinWeek()["daily"];
            long day = EvNum(args["day"]);
            JsonObject entry = day >= 0 && day < daily.Count ? daily[(int)day] as JsonObject : null;
            JsonObject battle = CityConfigById("merlin_trials_main", EvNum(args["battleId"]));
            if (entry == null || EvNum(entry["rewardable"]) != 1 || battle == null)
            {
                EvFail(reply, 1, "no daily reward");
                return;
            }
            entry["rewardable"] = 0;
            JsonObject chest = CityConfigById("merlin_trials_rewards", EvNum(battle["daily_reward_id"]));
            JsonObject items = chest?["Rewards"] as JsonObject;
            if (items != null)
            {
                foreach (KeyValuePair<string, JsonNode> item in items)
                {
                    EvItem(long.Parse(item.Key), EvNum(item.Value), reply);
                }
            }
            reply.Payload = new JsonObject { ["day"] = day };
        }

        #endregion

        #region Merlin tower

        /// <summary>The tower run of the player (or of uid) ("magic_tower" section, by uid): the floor reached
        /// (magic_tower_main internal id, 0 before the first climb), the highest floor level ever reached, no
        /// mine-field stay; the run's troops are the player's march capacity (user_benefit).</summary>
        private JsonObject MagicTower(long uid = 0)
        {
            JsonObject towers = _state.Section("magic_tower");
            string key = (uid != 0 ? uid : _state.Uid).ToString();
            if (!(towers[key] is JsonObject tower))
            {
                tower = new JsonObject { ["top_level"] = 0 };
                towers[key] = tower;
            }
            if (tower["userData"] == null)
            {
                long capacity = MagicTowerMarchCapacity(uid != 0 ? uid : _state.Uid);
                tower["userData"] = new JsonObject
                {
                    ["towerId"] = 0, ["magic"] = 0, ["mineFieldJobId"] = 0, ["mineId"] = 0, ["mineJobId"] = 0,
                    ["maxCapacity"] = capacity, ["capacity"] = capacity, ["battleCdTime"] = 0, ["canBattle"] = 0, ["showRedPoint"] = 0,
                    ["shopItems"] = new JsonArray(), ["cleared"] = 0, ["version"] = 1,
                };
            }
            return tower;
        }

        /// <summary>A player's march capacity: the shares of prop_march_capacity_base_value in user_benefit.</summary>
        private long MagicTowerMarchCapacity(long uid)
        {
            JsonObject row = _state.Table("user_benefit").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == uid);
            return (row?["prop_march_capacity_base_value"] as JsonObject ?? new JsonObject()).Sum(share => EvNum(share.Value));
        }

        /// <summary>The tower event is open; the run and the highest floor reached.</summary>
        [ServerAction("magicTower:getInfo")]
        private void MagicTowerInfo(JsonObject args, Reply reply)
        {
            JsonObject tower = MagicTower();
            reply.Payload = new JsonObject { ["opened"] = "true", ["top_level"] = EvNum(tower["top_level"]), ["userData"] = tower["userData"].DeepClone() };
        }

        /// <summary>Climbs to a floor ("towerId"): only the floor one level above the one reached, past its
        /// guardian (if any) once beaten; the new floor's guardian stands.</summary>
        [ServerAction("magicTower:climbTower")]
        private void MagicTowerClimb(JsonObject args, Reply reply)
        {
            JsonObject tower = MagicTower();
            JsonObject user = (JsonObject)tower["userData"];
            JsonObject floor = CityConfigById("magic_tower_main", EvNum(args["towerId"]));
            JsonObject here = CityConfigById("magic_tower_main", EvNum(user["towerId"]));
            long current = EvNum(here?["level"]);
            if (floor == null || EvNum(floor["level"]) != current + 1 || (EvNum(here?["monster_id"]) != 0 && EvNum(user["cleared"]) == 0))
            {
                EvFail(reply, 1, "not the next floor");
                return;
            }
            user["towerId"] = EvNum(args["towerId"]);
            user["cleared"] = 0;
            tower["top_level"] = Math.Max(EvNum(tower["top_level"]), EvNum(floor["level"]));
            reply.Payload = new JsonObject { ["userData"] = user.DeepClone() };
        }

        /// <summary>A page of the mine field of the floor's mine level ("page", 0 for the page of the player's
        /// mine): nine mines, the occupied ones as their rows of "magic_tower_mine", the free ones null; the
        /// stay ends the floor's detained_time after the first entry.</summary>
        [ServerAction("magicTower:enterMineField")]
        private void MagicTowerEnterMineField(JsonObject args, Reply reply)
        {
            JsonObject user = (JsonObject)MagicTower()["userData"];
            JsonObject floor = CityConfigById("magic_tower_main", EvNum(user["towerId"]));
            if (floor == null)
            {
                EvFail(reply, 1, "not in the tower");
                return;
            }
            if (EvNum(MagicTower()["exit_time"]) == 0)
            {
                MagicTower()["exit_time"] = EventNow() + EvNum(floor["detained_time"]);
            }
            long page = EvNum(args["page"]);
            reply.Payload = MagicTowerPage(EvNum(floor["mine_level"]), page > 0 ? page : (EvNum(user["mineId"]) - 1) / 9 + 1);
        }

        private JsonObject MagicTowerPage(long mineLevel, long page, long uid = 0)
        {
            List<JsonObject> mines = _state.Table("magic_tower_mine").OfType<JsonObject>().Where(m => EvNum(m["mine_level"]) == mineLevel).ToList();
            JsonArray list = new JsonArray();
            for (long index = (page - 1) * 9 + 1; index <= page * 9; index++)
            {
                list.Add(mines.FirstOrDefault(m => EvNum(m["index"]) == index)?.DeepClone());
            }
            return new JsonObject
            {
                ["page"] = page, ["max_page"] = Math.Max(page, mines.Select(m => (EvNum(m["index"]) - 1) / 9 + 1).DefaultIfEmpty(1).Max()),
                ["exit_time"] = EvNum(MagicTower(uid)["exit_time"]), ["show_index"] = 0, ["mine_list"] = list,
                ["with_dragon"] = MagicTowerMine(uid != 0 ? uid : _state.Uid)?["with_dragon"]?.DeepClone() ?? "0",
            };
        }

        #endregion

        #region Valhalla (hall of valor) and its sacrifice ceremony

        /// <summary>The hall's features (all switched on), the next celebration reset (next Monday 0:00
        /// UTC) and the ceremonies running in the player's alliance.</summary>
        [ServerAction("AllianceHallvalor:loadAllianceHallValor")]
        private void LoadAllianceHallValor(JsonObject args, Reply reply)
        {
            long now = EventNow();
            long today = now / EventDay;
            long monday = today + 7 - (today + 3) % 7;
            reply.Set["alliance_sacrifice"] = new JsonArray(_state.Table("alliance_sacrifice").OfType<JsonObject>()
                .Where(r => AlMyId != 0 && EvNum(r["alliance_id"]) == AlMyId).Select(r => (JsonNode)SacrificeSeenBy(r, _state.Uid)).ToArray());
            reply.Payload = new JsonObject
            {
                ["cele_refresh_time"] = monday * EventDay,
                ["switch"] = new JsonObject
                {
                    ["hallavlor_sacrifice"] = true, ["hallavlor_celebration"] = true, ["hallavlor_achievement"] = true,
                    ["hallavlor_shop"] = true, ["hallavlor_leaderboard"] = true,
                },
            };
        }

        /// <summary>A ceremony as a member sees it: "times" the member's own offerings to it.</summary>
        private static JsonObject SacrificeSeenBy(JsonObject ceremony, long uid)
        {
            JsonObject seen = (JsonObject)ceremony.DeepClone();
            seen["times"] = EvNum(ceremony["donors"]?[uid.ToString()]);
            return seen;
        }

        /// <summary>When the player may start that ceremony ("sacrifice_id") again: 0 when now.</summary>
        private long SacrificeCdEnd(long sacrificeId)
        {
            JsonObject cds = _state.Section("alliance_sacrifice_cd");
            long end = EvNum(cds[sacrificeId.ToString()]);
            return end > EventNow() ? end : 0;
        }

        [ServerAction("AllianceHallvalor:getSacrificeCdTime")]
        private void GetSacrificeCdTime(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["ret"] = SacrificeCdEnd(EvNum(args["sacrifice_id"])) };
        }

        /// <summary>A member starts a ceremony (alliance_sacrifice row "sacrifice_id"): its sponsor cost in
        /// valor coins is paid, the ceremony runs for the alliance, and the player waits its cd_time to
        /// start that one again.</summary>
        [ServerAction("AllianceHallvalor:startSacrifice")]
        private void StartSacrifice(JsonObject args, Reply reply)
        {
            long sacrificeId = EvNum(args["sacrifice_id"]);
            JsonObject config = CityConfigById("alliance_sacrifice", sacrificeId);
            JsonObject me = AlUser(_state.Uid);
            long cost = EvNum(config?["valor_coin_price_sponsor_cost_value"]);
            if (AlMyId == 0 || config == null)
            {
                EvFail(reply, 1, "no such ceremony");
                return;
            }
            if (SacrificeCdEnd(sacrificeId) != 0 || EvNum(me["valor_coin"]) < cost)
            {
                EvFail(reply, 2, "ceremony not allowed now");
                return;
            }
            long now = EventNow();
            me["valor_coin"] = EvNum(me["valor_coin"]) - cost;
            _state.Section("alliance_sacrifice_cd")[sacrificeId.ToString()] = now + EvNum(config["cd_time"]);
            JsonObject ceremony = new JsonObject
            {
                ["sacrifice_key"] = _state.Uid + "_" + sacrificeId + "_" + now,
                ["uid"] = _state.Uid,
                ["alliance_id"] = AlMyId,
                ["sacrifice_id"] = sacrificeId,
                ["ctime"] = now,
                ["times"] = 0,
                ["help_times"] = 0,
                ["help_total_need"] = EvNum(config["sacrifice_times_max"]),
            };
            _state.Table("alliance_sacrifice").Add(ceremony);
            SacrificeLog(AlMyId, "start", me);
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            reply.Set["alliance_sacrifice"] = new JsonArray(ceremony.DeepClone());
        }

        /// <summary>Adds an entry to the alliance's ceremony log: what happened ("start", "donate", "sucsess",
        /// as the client spells them) and the member it names.</summary>
        private void SacrificeLog(long allianceId, string action, JsonObject member)
        {
            JsonObject logs = _state.Section("alliance_sacrifice_log");
            if (!(logs[allianceId.ToString()] is JsonArray log))
            {
                logs[allianceId.ToString()] = log = new JsonArray();
            }
            log.Insert(0, new JsonObject { ["action"] = action, ["parameters"] = new JsonArray(Text(member?["name"]) ?? ""), ["time"] = EventNow() });
        }

        /// <summary>The ceremony log of the player's alliance, newest first.</summary>
        [ServerAction("AllianceHallvalor:getSacrificeLog")]
        private void GetSacrificeLog(JsonObject args, Reply reply)
        {
            reply.Payload = (_state.Section("alliance_sacrifice_log")[AlMyId.ToString()] ?? new JsonArray()).DeepClone();
        }

        /// <summary>
        /// A member offers to another member's running ceremony ("opp_uid", "sacrifice_id"): only a member of
        /// alliance_sacrifice_new_member_time_limit or more, at most individual_sacrifice_times_max times a
        /// ceremony. The offering's sacrifice items leave the member's bag and bring the member the ceremony's
        /// valor coins for one offering (its sponsor cost over its sacrifice_times_max); the ceremony counts it.
        /// Its last offering completes it: its rewards go to its organizer, its prestige and sacrifice crystals
        /// to the alliance, and it ends.
        /// </summary>
        [ServerAction("AllianceHallvalor:sacrificeDonate")]
        private void SacrificeDonate(JsonObject args, Reply reply)
        {
            long uid = _state.Uid;
            long allianceId = AlMyId;
            long sacrificeId = EvNum(args["sacrifice_id"]);
            long now = EventNow();
            JsonObject config = CityConfigById("alliance_sacrifice", sacrificeId);
            JsonObject ceremony = _state.Table("alliance_sacrifice").OfType<JsonObject>().FirstOrDefault(r => allianceId != 0
                && EvNum(r["alliance_id"]) == allianceId && EvNum(r["uid"]) == EvNum(args["opp_uid"]) && EvNum(r["sacrifice_id"]) == sacrificeId
                && EvNum(r["ctime"]) + EvNum(config?["duration"]) > now && EvNum(r["help_times"]) < EvNum(r["help_total_need"]));
            if (ceremony == null || config == null || EvNum(ceremony["uid"]) == uid)
            {
                EvFail(reply, 1, "no such ceremony to offer to");
                return;
            }
            if (now - EvNum(AlMember(allianceId, uid)?["join_time"]) < AlGameConfig("alliance_sacrifice_new_member_time_limit"))
            {
                EvFail(reply, 2, "a new member cannot offer yet");
                return;
            }
            if (!(ceremony["donors"] is JsonObject donors))
            {
                ceremony["donors"] = donors = new JsonObject();
            }
            long times = EvNum(donors[uid.ToString()]);
            long item = EvNum(config["sacrifice_item_id"]);
            long cost = EvNum(config["sacrifice_item_value"]);
            if (times >= EvNum(config["individual_sacrifice_times_max"]) || EvItemCount(item) < cost)
            {
                EvFail(reply, 3, "no more offerings");
                return;
            }
            EvItem(item, -cost, reply);
            JsonObject me = AlUser(uid);
            me["valor_coin"] = EvNum(me["valor_coin"]) + EvNum(config["valor_coin_price_sponsor_cost_value"]) / Math.Max(1, EvNum(config["sacrifice_times_max"]));
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            donors[uid.ToString()] = times + 1;
            ceremony["help_times"] = EvNum(ceremony["help_times"]) + 1;
            SacrificeLog(allianceId, "donate", me);
            if (EvNum(ceremony["help_times"]) < EvNum(ceremony["help_total_need"]))
            {
                reply.Set["alliance_sacrifice"] = new JsonArray(SacrificeSeenBy(ceremony, uid));
                return;
            }
            long organizer = EvNum(ceremony["uid"]);
            foreach (var reward in config["Rewards"] as JsonObject ?? new JsonObject())
            {
                JsonObject row = BagRow(long.Parse(reward.Key), organizer);
                if (row == null)
                {
                    row = new JsonObject { ["uid"] = organizer, ["item_id"] = long.Parse(reward.Key), ["quantity"] = 0 };
                    _state.Table("user_consumable").Add(row);
                }
                row["quantity"] = EvNum(row["quantity"]) + EvNum(reward.Value);
                // The organizer's bag is told to the organizer's client alone: another client's offering
                // queues it for the player (whose own rows alone pass), the player's own offering does not answer it.
                if (_state.ActingUid != 0)
                {
                    EvRows(reply.Set, "user_consumable").Add(row.DeepClone());
                }
            }
            JsonObject alliance = AlRow(allianceId);
            alliance["current_prestige"] = EvNum(alliance["current_prestige"]) + EvNum(config["prestige"]);
            alliance["sacrifice_prestige"] = EvNum(alliance["sacrifice_prestige"]) + EvNum(config["prestige"]);
            alliance["sacrifice_crystal"] = EvNum(alliance["sacrifice_crystal"]) + EvNum(config["sacrifice_crystal_price"]);
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            _state.Table("alliance_sacrifice").Remove(ceremony);
            reply.Del["alliance_sacrifice"] = new JsonArray(ceremony.DeepClone());
            SacrificeLog(allianceId, "sucsess", AlUser(organizer));
        }

        #endregion

        #region trading hall

        private const long TradingListingTime = 3 * EventDay;

        /// <summary>The player's listings in the trading hall ("exchange_sell" table).</summary>
        private JsonArray TradingListings()
        {
            return new JsonArray(_state.Table("exchange_sell").OfType<JsonObject>().Where(r => EvNum(r["uid"]) == _state.Uid)
                .Select(r => (JsonNode)new JsonObject
                {
                    ["exchange_id"] = EvNum(r["exchange_id"]), ["equipment_id"] = EvNum(r["equipment_id"]), ["price"] = EvNum(r["price"]),
                    ["quantity"] = EvNum(r["quantity"]), ["ext_time"] = EvNum(r["ext_time"]),
                }).ToArray());
        }

        [ServerAction("exchange:getSellGoods")]
        private void TradingGetSellGoods(JsonObject args, Reply reply)
        {
            reply.Payload = TradingListings();
        }

        /// <summary>Lists goods of an exchange_hall row ("exchange_id", "amount" from the bag, unit "price"
        /// between the row's lowest and highest price scale) on a free shelf (exchange_hall_field_num)
        /// for three days; the goods leave the bag.</summary>
        [ServerAction("exchange:sell")]
        private void TradingSell(JsonObject args, Reply reply)
        {
            long exchangeId = EvNum(args["exchange_id"]);
            long price = EvNum(args["price"]);
            long amount = EvNum(args["amount"]);
            JsonObject row = CityConfigById("exchange_hall", exchangeId);
            long shelves = EvNum(CityConfig("game_config", "exchange_hall_field_num")?["value"]);
            long now = EventNow();
            if (row == null || amount <= 0)
            {
                EvFail(reply, 3000011, "no such goods");
                return;
            }
            double basePrice = double.Parse(row["price"].ToJsonString().Trim('"'), System.Globalization.CultureInfo.InvariantCulture);
            double[] scales = Enumerable.Range(1, 11).Select(i => row["price_scale_" + i]).Where(v => v != null)
                .Select(v => double.Parse(v.ToJsonString().Trim('"'), System.Globalization.CultureInfo.InvariantCulture)).Where(v => v > 0).ToArray();
            bool priceOk = scales.Length > 0 && price >= (long)Math.Floor(scales.Min() * basePrice) && price <= (long)Math.Floor(scales.Max() * basePrice);
            int listed = _state.Table("exchange_sell").OfType<JsonObject>().Count(r => EvNum(r["uid"]) == _state.Uid && EvNum(r["ext_time"]) >= now);
            if (!priceOk || listed >= shelves)
            {
                EvFail(reply, 3000061, "price or shelf not allowed");
                return;
            }
            if (!EvItem(EvNum(row["item_id"]), -amount, reply))
            {
                EvFail(reply, 3000041, "not enough items");
                return;
            }
            _state.Table("exchange_sell").Add(new JsonObject
            {
                ["uid"] = _state.Uid, ["exchange_id"] = exchangeId, ["equipment_id"] = 0, ["price"] = price,
                ["quantity"] = amount, ["ext_time"] = now + TradingListingTime,
            });
            reply.Payload = TradingListings();
        }

        #endregion

        #region tavern roulette wheel

        /// <summary>The player's wheel (tavern_wheel_group 24001): luck, tokens claimed, gold bought while it
        /// runs ("payment", which nothing raises while payment answers unpaid), the reward pool (tavern_wheel_main
        /// ids) with its slots of each grade, the day the free token was last claimed, and the draws made so far.</summary>
        private JsonObject TavernWheel()
        {
            JsonObject wheel = _state.Section("tavern_wheel");
            if (wheel["rewards"] == null)
            {
                wheel["group_id"] = 24001;
                wheel["luck"] = 0;
                wheel["claimed_tokens"] = 0;
                wheel["payment"] = 0;
                wheel["daily_claimed_day"] = 0;
                wheel["draws"] = 0;
                wheel["rewards"] = new JsonArray(24201, 24202, 24203);
                wheel["grade_slots"] = new JsonObject { ["1"] = 2, ["2"] = 1 };
            }
            return wheel;
        }

        /// <summary>The group's rewards to pick from (tavern_wheel_main rows of the group).</summary>
        private static List<long> TavernWheelPool(long groupId)
        {
            return EvConfigRows("tavern_wheel_main").Where(r => EvNum(r.Row["group_id"]) == groupId).Select(r => r.Key).ToList();
        }

        [ServerAction("tavernWheel:getUserData")]
        private void TavernWheelUserData(JsonObject args, Reply reply)
        {
            JsonObject wheel = TavernWheel();
            reply.Payload = new JsonObject
            {
                ["luck"] = EvNum(wheel["luck"]), ["claimed_tokens"] = EvNum(wheel["claimed_tokens"]), ["payment"] = EvNum(wheel["payment"]),
                ["rewards"] = wheel["rewards"].DeepClone(),
                ["daily_claimable"] = EvNum(wheel["daily_claimed_day"]) == EventNow() / EventDay ? "false" : "true",
                ["pool"] = new JsonArray(TavernWheelPool(EvNum(wheel["group_id"])).Select(id => (JsonNode)id).ToArray()),
                ["grade_slots"] = wheel["grade_slots"].DeepClone(),
            };
        }

        /// <summary>Saves the wheel's rewards ("rewards": tavern_wheel_main ids): distinct rewards of the group's
        /// pool, as many of each grade as its slots hold; the draws take them in turn from the first.</summary>
        [ServerAction("tavernWheel:setRewards")]
        private void TavernWheelSetRewards(JsonObject args, Reply reply)
        {
            JsonObject wheel = TavernWheel();
            List<long> pool = TavernWheelPool(EvNum(wheel["group_id"]));
            List<long> picks = (args["rewards"] as JsonArray ?? new JsonArray()).Select(EvNum).ToList();
            Func<long, long> grade = id => EvNum(CityConfigById("tavern_wheel_grade", EvNum(CityConfigById("tavern_wheel_main", id)?["grade_id"]))?["grade"]);
            JsonObject slots = (JsonObject)wheel["grade_slots"];
            bool fits = picks.Distinct().Count() == picks.Count && picks.All(pool.Contains)
                && picks.Count == slots.Sum(g => EvNum(g.Value)) && slots.All(g => picks.Count(id => grade(id).ToString() == g.Key) == EvNum(g.Value));
            if (!fits)
            {
                EvFail(reply, 1, "picks not allowed");
                return;
            }
            wheel["rewards"] = new JsonArray(picks.Select(id => (JsonNode)id).ToArray());
            wheel["draws"] = 0;
            reply.Payload = new JsonObject { ["rewards"] = wheel["rewards"].DeepClone() };
        }

        /// <summary>Claims free wheel coins (the group's item): "type" 1 those the gold bought earns
        /// (item_number for each item_gold, less those claimed), 2 today's (item_daily_number) once a UTC
        /// day when the day's activity points reach item_daily_score.</summary>
        [ServerAction("tavernWheel:claimTokenItem")]
        private void TavernWheelClaimToken(JsonObject args, Reply reply)
        {
            JsonObject wheel = TavernWheel();
            JsonObject group = CityConfigById("tavern_wheel_group", EvNum(wheel["group_id"]));
            long type = EvNum(args["type"]);
            long today = EventNow() / EventDay;
            long gold = EvNum(group?["item_gold"]);
            long count = group == null ? 0
                : type == 1 ? (gold > 0 ? EvNum(wheel["payment"]) / gold * EvNum(group["item_number"]) - EvNum(wheel["claimed_tokens"]) : 0)
                : type == 2 && EvNum(wheel["daily_claimed_day"]) != today && EvNum(DailySummary()["point"]) >= EvNum(group["item_daily_score"]) ? EvNum(group["item_daily_number"])
                : 0;
            if (count <= 0)
            {
                EvFail(reply, 1, "no coins to claim");
                return;
            }
            if (type == 1)
            {
                wheel["claimed_tokens"] = EvNum(wheel["claimed_tokens"]) + count;
            }
            else
            {
                wheel["daily_claimed_day"] = today;
            }
            EvItem(EvNum(group["item_id"]), count, reply);
            reply.Payload = new JsonObject { ["claimed_tokens"] = EvNum(wheel["claimed_tokens"]) };
        }

        /// <summary>Draws "times" times for the group's spend in wheel coins each: the pool's rewards come
        /// in turn, each draw adds a point of luck.</summary>
        [ServerAction("tavernWheel:draw")]
        private void TavernWheelDraw(JsonObject args, Reply reply)
        {
            JsonObject wheel = TavernWheel();
            JsonObject group = CityConfigById("tavern_wheel_group", EvNum(wheel["group_id"]));
            JsonArray pool = (JsonArray)wheel["rewards"];
            long times = EvNum(args["times"]);
            if (group == null || times <= 0 || pool.Count == 0)
            {
                EvFail(reply, 1, "no draw");
                return;
            }
            if (!EvItem(EvNum(group["item_id"]), -EvNum(group["spend"]) * times, reply))
            {
                EvFail(reply, 2, "not enough coins");
                return;
            }
            JsonObject won = new JsonObject();
            Dictionary<long, long> items = new Dictionary<long, long>();
            for (long i = 0; i < times; i++)
            {
                long mainId = EvNum(pool[(int)(EvNum(wheel["draws"]) % pool.Count)]);
                wheel["draws"] = EvNum(wheel["draws"]) + 1;
                won[mainId.ToString()] = EvNum(won[mainId.ToString()]) + 1;
                JsonObject main = CityConfigById("tavern_wheel_main", mainId);
                foreach (KeyValuePair<string, JsonNode> item in (JsonObject)main["Rewards"])
                {
                    long id = long.Parse(item.Key);
                    items[id] = (items.ContainsKey(id) ? items[id] : 0) + EvNum(item.Value);
                }
            }
            foreach (KeyValuePair<long, long> item in items)
            {
                EvItem(item.Key, item.Value, reply);
            }
            wheel["luck"] = EvNum(wheel["luck"]) + times;
            reply.Payload = new JsonObject { ["rewards"] = won, ["changes"] = new JsonObject { ["luck"] = times } };
        }

        #endregion
    }
}
