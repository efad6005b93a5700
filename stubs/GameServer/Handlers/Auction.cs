// Stand-in for the game server's auction house actions: the lots of the public (1) and private (2)
// auction, bids on them, the outbid gold to take back and today's finished lots, on the player's state.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The auction section: lots by type (open a day, nobody bidding yet), outbid gold
        /// waiting by type, and the lots won today.</summary>
        private JsonObject AuctionHouse()
        {
            JsonObject auction = _state.Section("auction");
            if (auction["lots"] == null)
            {
                long end = EventNow() + EventDay;
                auction["lots"] = new JsonArray(
                    new JsonObject { ["auction_type"] = 1, ["index"] = 1, ["item_id"] = 20002, ["count"] = 5, ["end_time"] = end, ["price"] = 10, ["min_add"] = 5, ["bidder"] = 0 },
                    new JsonObject { ["auction_type"] = 1, ["index"] = 2, ["item_id"] = 20003, ["count"] = 1, ["end_time"] = end, ["price"] = 20, ["min_add"] = 5, ["bidder"] = 0 },
                    new JsonObject { ["auction_type"] = 2, ["index"] = 1, ["item_id"] = 20021, ["count"] = 1, ["end_time"] = end, ["price"] = 15, ["min_add"] = 5, ["bidder"] = 0 });
                auction["return_gold"] = new JsonObject { ["1"] = 0, ["2"] = 0 };
                auction["today"] = new JsonArray(
                    new JsonObject { ["auction_type"] = 1, ["item_id"] = 20001, ["count"] = 10, ["time"] = EventNow() - 7200, ["price"] = 300, ["name"] = "Guild Leader" });
            }
            return auction;
        }

        private JsonObject AuctionLotReply(JsonObject lot)
        {
            bool mine = EvNum(lot["bidder"]) == _state.Uid;
            return new JsonObject
            {
                ["index"] = EvNum(lot["index"]),
                ["item_id"] = EvNum(lot["item_id"]),
                ["count"] = EvNum(lot["count"]),
                ["remain_time"] = System.Math.Max(0, EvNum(lot["end_time"]) - EventNow()),
                ["price"] = EvNum(lot["price"]),
                ["min_add"] = EvNum(lot["min_add"]),
                ["my_price"] = mine ? EvNum(lot["price"]) : 0,
                ["is_mine"] = mine ? 1 : 0,
            };
        }

        [ServerAction("auction:getAuction")]
        private void AuctionGetAuction(JsonObject args, Reply reply)
        {
            long type = EvNum(args["type"]);
            JsonObject auction = AuctionHouse();
            reply.Payload = new JsonObject
            {
                ["return_gold"] = EvNum(auction["return_gold"][type.ToString()]),
                ["items"] = new JsonArray(((JsonArray)auction["lots"]).OfType<JsonObject>().Where(l => EvNum(l["auction_type"]) == type)
                    .Select(l => (JsonNode)AuctionLotReply(l)).ToArray()),
            };
        }

        /// <summary>A bid must beat the lot's price by its least step; the gold is taken and the gold
        /// of the bid it beats (when the player's own) waits to be taken back.</summary>
        [ServerAction("auction:bid")]
        private void AuctionBid(JsonObject args, Reply reply)
        {
            long type = EvNum(args["type"]);
            long price = EvNum(args["price"]);
            JsonObject auction = AuctionHouse();
            JsonObject lot = ((JsonArray)auction["lots"]).OfType<JsonObject>()
                .FirstOrDefault(l => EvNum(l["auction_type"]) == type && EvNum(l["index"]) == EvNum(args["index"]));
            if (lot == null || EvNum(lot["end_time"]) <= EventNow())
            {
                EvFail(reply, 1, "no such lot");
                return;
            }
            if (price < EvNum(lot["price"]) + EvNum(lot["min_add"]))
            {
                EvFail(reply, 2, "bid too low");
                return;
            }
            if (!PayGold(reply, price))
            {
                return;
            }
            if (EvNum(lot["bidder"]) == _state.Uid)
            {
                auction["return_gold"][type.ToString()] = EvNum(auction["return_gold"][type.ToString()]) + EvNum(lot["price"]);
            }
            lot["price"] = price;
            lot["bidder"] = _state.Uid;
            reply.Payload = AuctionLotReply(lot);
        }

        /// <summary>Gives the outbid gold of that auction type back to the player.</summary>
        [ServerAction("auction:returnGold")]
        private void AuctionReturnGold(JsonObject args, Reply reply)
        {
            string type = EvNum(args["type"]).ToString();
            JsonObject auction = AuctionHouse();
            long gold = EvNum(auction["return_gold"][type]);
            JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == _state.Uid);
            if (gold > 0 && user != null)
            {
                user["gold"] = EvNum(user["gold"]) + gold;
                SetRow(reply, "user_info", user);
            }
            auction["return_gold"][type] = 0;
            reply.Payload = new JsonObject { ["gold"] = gold };
        }

        /// <summary>The lots of that auction type won today.</summary>
        [ServerAction("auction:getTodayAuction")]
        private void AuctionGetToday(JsonObject args, Reply reply)
        {
            long type = EvNum(args["type"]);
            reply.Payload = new JsonArray(((JsonArray)AuctionHouse()["today"]).OfType<JsonObject>().Where(r => EvNum(r["auction_type"]) == type)
                .Select(r => (JsonNode)new JsonObject { ["item_id"] = r["item_id"].DeepClone(), ["count"] = r["count"].DeepClone(), ["time"] = r["time"].DeepClone(), ["price"] = r["price"].DeepClone(), ["name"] = r["name"].DeepClone() }).ToArray());
        }
    }
}
