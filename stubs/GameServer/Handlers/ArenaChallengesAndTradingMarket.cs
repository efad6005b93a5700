// Stand-in for the game server's reception sign-in, the anniversary arenas' challenges (their fights,
// logs, rankings and the seat holder's defence) and the trading hall's market (the other players'
// listings of the "exchange_sell" table bought, the player's own taken back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        #region reception sign-in

        /// <summary>
        /// The daily sign-in at the reception, once a day ("reception_sign_in" section: the days signed
        /// and the last day): the items of the day reached ("sign_in_rewards": the items of each count of
        /// days signed; the highest count reached gives them).
        /// </summary>
        [ServerAction("Player:signIn")]
        private void SignIn(JsonObject args, Reply reply)
        {
            JsonObject sign = _state.Section("reception_sign_in");
            long today = EventNow() / EventDay;
            if (sign["day"] != null && EvNum(sign["day"]) == today)
            {
                EvFail(reply, 1, "already signed in today");
                return;
            }
            long times = EvNum(sign["times"]) + 1;
            sign["times"] = times;
            sign["day"] = today;
            JsonObject day = _state.Section("sign_in_rewards").Where(d => long.Parse(d.Key) <= times).OrderBy(d => long.Parse(d.Key)).Select(d => d.Value as JsonObject).LastOrDefault();
            JsonObject rewards = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> item in day ?? new JsonObject())
            {
                rewards[item.Key] = EvNum(item.Value);
                EvItem(long.Parse(item.Key), EvNum(item.Value), reply);
            }
            reply.Payload = new JsonObject { ["times"] = times, ["rewards"] = rewards };
        }

        #endregion

        #region trading hall market

        /// <summary>The valid listings of the other players, of the exchange_hall rows within the catalog
        /// ids sent ("sort_1".."sort_3", -1 for any).</summary>
        private List<JsonObject> TradingMarket(JsonObject args)
        {
            long now = EventNow();
            return _state.Table("exchange_sell").OfType<JsonObject>()
                .Where(r => EvNum(r["uid"]) != _state.Uid && EvNum(r["quantity"]) > 0 && EvNum(r["ext_time"]) >= now)
                .Where(r =>
                {
                    JsonObject row = CityConfigById("exchange_hall", EvNum(r["exchange_id"]));
                    return row != null && Enumerable.Range(1, 3).All(i => EvNum(args["sort_" + i]) <= 0 || EvNum(args["sort_" + i]) == EvNum(row["sort_" + i + "_id"]));
                }).ToList();
        }

        /// <summary>The market by goods: the amount on sale at each unit price and the average price.</summary>
        private JsonArray TradingMarketList(JsonObject args)
        {
            JsonArray list = new JsonArray();
            foreach (IGrouping<long, JsonObject> goods in TradingMarket(args).GroupBy(r => EvNum(r["exchange_id"])))
            {
                JsonObject prices = new JsonObject();
                foreach (IGrouping<long, JsonObject> price in goods.GroupBy(r => EvNum(r["price"])))
                {
                    prices[price.Key.ToString()] = price.Sum(r => EvNum(r["quantity"]));
                }
                long amount = goods.Sum(r => EvNum(r["quantity"]));
                list.Add(new JsonObject
                {
                    ["exchange_id"] = goods.Key,
                    ["average_price"] = goods.Sum(r => EvNum(r["price"]) * EvNum(r["quantity"])) / amount,
                    ["price_and_quantity"] = prices,
                });
            }
            return list;
        }

        [ServerAction("exchange:getList")]
        private void TradingGetList(JsonObject args, Reply reply)
        {
            reply.Payload = TradingMarketList(args);
        }

        /// <summary>Buys "amount" of the goods ("exchange_id") at the unit "price" from the listings on sale
        /// at that price (the oldest first): the gold goes to their sellers less the hall's tax
        /// (exchange_hall_transaction_tax_rate), the goods to the bag.</summary>
        [ServerAction("exchange:buy")]
        private void TradingBuy(JsonObject args, Reply reply)
        {
            long exchangeId = EvNum(args["exchange_id"]);
            long price = EvNum(args["price"]);
            long amount = EvNum(args["amount"]);
            JsonObject row = CityConfigById("exchange_hall", exchangeId);
            List<JsonObject> listings = TradingMarket(new JsonObject()).Where(r => EvNum(r["exchange_id"]) == exchangeId && EvNum(r["price"]) == price).ToList();
            JsonObject me = AlUser(_state.Uid);
            if (row == null || amount <= 0 || listings.Sum(r => EvNum(r["quantity"])) < amount)
            {
                EvFail(reply, 3000011, "sold out");
                return;
            }
            if (EvNum(me["gold"]) < price * amount)
            {
                EvFail(reply, 3000021, "not enough gold");
                return;
            }
            double tax = CityReal(CityConfig("game_config", "exchange_hall_transaction_tax_rate")?["value"]);
            me["gold"] = EvNum(me["gold"]) - price * amount;
            long left = amount;
            foreach (JsonObject listing in listings)
            {
                long taken = Math.Min(left, EvNum(listing["quantity"]));
                listing["quantity"] = EvNum(listing["quantity"]) - taken;
                left -= taken;
                JsonObject seller = AlUser(EvNum(listing["uid"]));
                if (seller != null)
                {
                    seller["gold"] = EvNum(seller["gold"]) + (long)Math.Floor(price * taken * (1 - tax));
                }
                if (EvNum(listing["quantity"]) == 0)
                {
                    _state.Table("exchange_sell").Remove(listing);
                }
                if (left == 0)
                {
                    break;
                }
            }
            EvItem(EvNum(row["item_id"]), amount, reply);
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            reply.Payload = TradingMarketList(args);
        }

        /// <summary>Takes the player's listing of the goods at that "price" off the shelf (on sale or
        /// expired): the goods go back to the bag.</summary>
        [ServerAction("exchange:retrieveGoods")]
        private void TradingRetrieve(JsonObject args, Reply reply)
        {
            JsonObject listing = _state.Table("exchange_sell").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == _state.Uid
                && EvNum(r["exchange_id"]) == EvNum(args["exchange_id"]) && EvNum(r["price"]) == EvNum(args["price"]) && EvNum(r["equipment_id"]) == EvNum(args["equipment_id"]));
            JsonObject row = CityConfigById("exchange_hall", EvNum(args["exchange_id"]));
            if (listing == null || row == null)
            {
                EvFail(reply, 3000011, "no such listing");
                return;
            }
            _state.Table("exchange_sell").Remove(listing);
            EvItem(EvNum(row["item_id"]), EvNum(listing["quantity"]), reply);
            reply.Payload = TradingListings();
        }

        #endregion

        #region arena challenge history

        /// <summary>The player's challenge log of an arena ("challenge_history" section): lines of
        /// "time|type|base64 name|seat".</summary>
        private JsonObject ChallengeLog(string arena)
        {
            return new JsonObject { ["list"] = (_state.Section("challenge_history")[arena] as JsonArray ?? new JsonArray()).DeepClone() };
        }

        [ServerAction("anniversary:getChallengeHistory")]
        private void AnniversaryChallengeHistory(JsonObject args, Reply reply)
        {
            reply.Payload = ChallengeLog("anniversary");
        }

        [ServerAction("AnniversaryActivity:getChallengeHistory")]
        private void ContestChallengeHistory(JsonObject args, Reply reply)
        {
            reply.Payload = ChallengeLog("contest");
        }

        #endregion

        #region arena challenges

        /// <summary>Uids from this one up hold no player: the arenas' unheld seats.</summary>
        private const long ArenaNoPlayer = 6000000000;

        /// <summary>The troops guarding an unheld seat: its anniversary_champion_main Units (unit internal id -> count), by unit id.</summary>
        private static JsonObject ArenaSeatUnits(string slot)
        {
            JsonObject troops = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> unit in CityConfig("anniversary_champion_main", slot)?["Units"] as JsonObject ?? new JsonObject())
            {
                troops[Text(CityConfigById("unit_statistics", long.Parse(unit.Key))?["id"])] = EvNum(unit.Value);
            }
            return troops;
        }

        /// <summary>Whether the troops sent (class -> count) are some, each class at least one and no more than the player's city holds.</summary>
        private bool ArenaTroopsInCity(JsonObject troops)
        {
            JsonObject city = CityRow()?["troops"] as JsonObject ?? new JsonObject();
            return !(troops.Count == 0 || troops.Any(t => EvNum(t.Value) <= 0 || EvNum(t.Value) > EvNum(city[t.Key])));
        }

        /// <summary>
        /// A challenge of an arena's seat ("slot", its holder as the player saw it "kuid", the "troops" sent,
        /// "dragon"), by the rules both arenas share: the player holds no seat, his stronghold reaches
        /// anniversary_champion_challenge_level_min (and a held seat's city is less than
        /// anniversary_champion_challenge_level_disc_min above it), his last challenge of the seat is
        /// anniversary_champion_attack_cd behind and the troops are in his city. The troops fight the seat's
        /// (a player's its "troops", an unheld one's its config's Units) by the fight rule and win when none
        /// of the seat's are left. A win gives the seat to the player, the troops sent its defence (their
        /// power its troop_power); the challenge goes into the arena's log
        /// (1 won, 3 lost) and the battle is answered (null when refused).
        /// </summary>
        private JsonObject ArenaChallenge(JsonObject args, JsonObject kings, JsonObject mine, string arena, Reply reply)
        {
            string slot = EvNum(args["slot"]).ToString();
            JsonObject king = kings[slot] as JsonObject;
            JsonObject troops = args["troops"] as JsonObject ?? new JsonObject();
            long level = _state.Table("city_map").OfType<JsonObject>().Where(b => Text(b["type"]) == "stronghold").Select(b => EvNum(b["level"])).DefaultIfEmpty(1).Max();
            bool unheld = EvNum(king?["uid"]) >= ArenaNoPlayer;
            if (king == null || EvNum(king["uid"]) != EvNum(args["kuid"]) || kings.Any(k => EvNum(k.Value?["uid"]) == _state.Uid))
            {
                EvFail(reply, 1, "that seat cannot be challenged");
                return null;
            }
            if (level < EvNum(CityConfig("game_config", "anniversary_champion_challenge_level_min")?["value"])
                || (!unheld && EvNum(king["city_level"]) - level >= EvNum(CityConfig("game_config", "anniversary_champion_challenge_level_disc_min")?["value"])))
            {
                EvFail(reply, 2, "the city is too low");
                return null;
            }
            if (EvNum(mine["cha_" + slot]) + EvNum(CityConfig("game_config", "anniversary_champion_attack_cd")?["value"]) > EventNow())
            {
                EvFail(reply, 3, "the seat was challenged lately");
                return null;
            }
            if (!ArenaTroopsInCity(troops))
            {
                EvFail(reply, 4, "those troops are not in the city");
                return null;
            }
            JsonObject defence = unheld ? ArenaSeatUnits(slot) : king["troops"] as JsonObject ?? new JsonObject();
            bool won = WorldWon(WorldFight(troops, defence));
            JsonObject me = AlUser(_state.Uid);
            JsonObject alliance = AlRow(EvNum(me["alliance_id"]));
            JsonObject attacker = new JsonObject
            {
                ["uid"] = _state.Uid, ["name"] = Text(me["name"]), ["portrait"] = EvNum(me["portrait"]), ["city_level"] = level,
                ["acronym"] = Text(alliance?["acronym"]) ?? string.Empty, ["symbol_code"] = EvNum(alliance?["symbol_code"]),
                ["start_total_troops"] = troops.Sum(t => EvNum(t.Value)), ["kill_total_troops"] = 0,
            };
            string name = unheld ? "id_mysterious_troops_name" : Text(king["name"]);
            JsonObject defender = new JsonObject
            {
                ["uid"] = EvNum(king["uid"]), ["name"] = name, ["portrait"] = EvNum(king["portrait"]), ["city_level"] = EvNum(king["city_level"]),
                ["acronym"] = Text(king["acronym"]) ?? string.Empty, ["symbol_code"] = EvNum(king["symbol_code"]),
                ["start_total_troops"] = unheld ? defence.Sum(t => EvNum(t.Value)) : EvNum(king["troop_count"]), ["kill_total_troops"] = 0,
            };
            mine["cha_" + slot] = EventNow();
            EvRows(_state.Section("challenge_history"), arena).Add(string.Join("|", EventNow(), won ? 1 : 3, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name)), slot));
            if (won)
            {
                kings[slot] = new JsonObject
                {
                    ["uid"] = _state.Uid, ["name"] = Text(me["name"]), ["acronym"] = Text(alliance?["acronym"]) ?? string.Empty, ["symbol_code"] = EvNum(alliance?["symbol_code"]),
                    ["world_id"] = EvNum(me["world_id"]), ["city_level"] = level, ["worshipped_count"] = 0, ["portrait"] = EvNum(me["portrait"]),
                    ["troop_count"] = troops.Sum(t => EvNum(t.Value)), ["troop_power"] = (long)WorldTroopSum(troops, "power"), ["troops"] = troops.DeepClone(),
                    ["end_time"] = 0, ["is_end"] = 0, ["updated_at"] = EventNow(),
                };
                mine["troops"] = troops.DeepClone();
                mine["dragon"] = EvNum(args["dragon"]);
            }
            return new JsonObject
            {
                ["attacker"] = attacker, ["defender"] = defender, ["winner_uid"] = won ? _state.Uid : EvNum(king["uid"]),
                ["attacker_troop_detail"] = new JsonArray(new JsonObject { ["uid"] = _state.Uid, ["start_troops"] = troops.DeepClone() }),
                ["defender_troop_detail"] = new JsonArray(new JsonObject { ["uid"] = EvNum(king["uid"]), ["start_troops"] = defence.DeepClone() }),
            };
        }

        [ServerAction("anniversary:challengeKing")]
        private void ArenaChallengeKing(JsonObject args, Reply reply)
        {
            JsonObject arena = Arena();
            JsonObject battle = ArenaChallenge(args, (JsonObject)arena["kings"], (JsonObject)arena["mine"], "anniversary", reply);
            if (battle != null)
            {
                JsonObject answer = (JsonObject)arena.DeepClone();
                answer["battle"] = battle;
                reply.Payload = answer;
            }
        }

        /// <summary>The champion contest's running round ("id" 1), as its challenge of a seat.</summary>
        [ServerAction("AnniversaryActivity:challengeKing")]
        private void ContestChallengeKing(JsonObject args, Reply reply)
        {
            JsonObject contest = Contest();
            JsonObject battle = EvNum(args["id"]) != 1 ? null : ArenaChallenge(args, (JsonObject)contest["kings"], (JsonObject)contest["mine"], "contest", reply);
            if (battle == null)
            {
                if (reply.Ok != 0)
                {
                    EvFail(reply, 1, "no such round");
                }
                return;
            }
            JsonObject answer = ContestRound();
            answer["battle"] = battle;
            reply.Payload = answer;
        }

        /// <summary>A seat holder of the contest's running round keeps the troops ("troops", "dragon") his seat
        /// is defended with, troops of his city: the seat's count and power are theirs.</summary>
        [ServerAction("AnniversaryActivity:saveKingsConflictTroops")]
        private void ContestSaveTroops(JsonObject args, Reply reply)
        {
            JsonObject contest = Contest();
            JsonObject troops = args["troops"] as JsonObject ?? new JsonObject();
            JsonObject seat = ((JsonObject)contest["kings"]).Select(k => k.Value as JsonObject).FirstOrDefault(k => EvNum(k?["uid"]) == _state.Uid);
            if (EvNum(args["id"]) != 1 || seat == null || !ArenaTroopsInCity(troops))
            {
                EvFail(reply, 1, "those troops cannot defend a seat");
                return;
            }
            seat["troops"] = troops.DeepClone();
            seat["troop_count"] = troops.Sum(t => EvNum(t.Value));
            seat["troop_power"] = (long)WorldTroopSum(troops, "power");
            JsonObject mine = (JsonObject)contest["mine"];
            mine["troops"] = troops.DeepClone();
            mine["dragon"] = EvNum(args["dragon"]);
            reply.Payload = ContestRound();
        }

        /// <summary>
        /// An arena's ranking ("name"): "worship" the seat holders by their worships, "challenge" the players by
        /// the seats they won (the player's log), "final_round" the holder of a seat ("slot_id") by the seconds
        /// held; highest first, with the player's own row ("mine", "my_score").
        /// </summary>
        private void ArenaBoard(JsonObject args, JsonObject kings, string arena, long roundStart, Reply reply)
        {
            List<KeyValuePair<JsonObject, long>> entries = new List<KeyValuePair<JsonObject, long>>();
            IEnumerable<JsonObject> holders = kings.Where(k => args["slot_id"] == null || k.Key == EvNum(args["slot_id"]).ToString()).Select(k => k.Value as JsonObject).Where(k => k != null && EvNum(k["uid"]) < ArenaNoPlayer);
            switch (Text(args["name"]))
            {
                case "worship":
                    entries.AddRange(holders.Select(k => new KeyValuePair<JsonObject, long>(k, EvNum(k["worshipped_count"]))));
                    break;
                case "challenge":
                    JsonObject me = AlUser(_state.Uid);
                    JsonObject seat = new JsonObject { ["uid"] = _state.Uid, ["name"] = Text(me["name"]), ["world_id"] = EvNum(me["world_id"]), ["portrait"] = EvNum(me["portrait"]), ["acronym"] = Text(AlRow(EvNum(me["alliance_id"]))?["acronym"]) ?? string.Empty };
                    entries.Add(new KeyValuePair<JsonObject, long>(seat, (_state.Section("challenge_history")[arena] as JsonArray ?? new JsonArray()).Count(l => Text(l).Split('|').ElementAtOrDefault(1) == "1")));
                    break;
                case "final_round":
                    entries.AddRange(holders.Select(k => new KeyValuePair<JsonObject, long>(k, EventNow() - Math.Max(roundStart, EvNum(k["updated_at"])))));
                    break;
            }
            JsonArray ranks = new JsonArray();
            JsonObject mine = null;
            foreach (KeyValuePair<JsonObject, long> entry in entries.Where(e => e.Value > 0).OrderByDescending(e => e.Value))
            {
                JsonObject row = new JsonObject
                {
                    ["uid"] = EvNum(entry.Key["uid"]).ToString(), ["name"] = Text(entry.Key["name"]), ["world_id"] = EvNum(entry.Key["world_id"]), ["portrait"] = EvNum(entry.Key["portrait"]),
                    ["rank"] = ranks.Count + 1, ["score"] = entry.Value, ["number"] = entry.Value,
                };
                if (!string.IsNullOrEmpty(Text(entry.Key["acronym"])))
                {
                    row["tag"] = Text(entry.Key["acronym"]);
                    row["symbol_code"] = EvNum(entry.Key["symbol_code"]);
                }
                ranks.Add(row);
                if (EvNum(entry.Key["uid"]) == _state.Uid)
                {
                    mine = (JsonObject)row.DeepClone();
                }
            }
            reply.Payload = new JsonObject { ["ranks"] = ranks, ["mine"] = mine, ["my_score"] = EvNum(mine?["score"]) };
        }

        [ServerAction("anniversary:getLeaderboard")]
        private void ArenaLeaderboard(JsonObject args, Reply reply)
        {
            ArenaBoard(args, (JsonObject)Arena()["kings"], "anniversary", 0, reply);
        }

        [ServerAction("AnniversaryActivity:getLeaderboard")]
        private void ContestLeaderboard(JsonObject args, Reply reply)
        {
            ArenaBoard(args, (JsonObject)Contest()["kings"], "contest", EvNum(Contest()["conf"]["start_time"]), reply);
        }

        #endregion
    }
}
