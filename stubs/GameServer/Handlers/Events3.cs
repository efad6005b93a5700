// Stand-in for the game server's reception sign-in, the anniversary arenas' challenge logs and the
// trading hall's market (the other players' listings of the "exchange_sell" table bought, the
// player's own taken back).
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
    }
}
