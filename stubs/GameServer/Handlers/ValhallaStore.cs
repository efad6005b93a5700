// Stand-in for the game server's Valhalla valor store (the alliance store's "hallvalor" type): a duke
// or the high lord stocks it with the alliance's sacrifice crystals, the members buy its stock with
// their valor coins (prices from alliance_hero_hall_shop); the alliance store's actions hand their
// "hallvalor" requests here.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private JsonObject ValorStock(long allianceId, long internalId)
        {
            return AlRows("alliance_store").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId && AlNum(r["item_id"]) == internalId && Text(r["type"]) == "hallvalor");
        }

        /// <summary>Stocks "quantity" of a store row ("internalId") with the alliance's sacrifice crystals.</summary>
        private void ValorStoreAdd(JsonObject args, Reply reply)
        {
            JsonObject shop = CityConfigById("alliance_hero_hall_shop", AlNum(args["internalId"]));
            long quantity = AlNum(args["quantity"]);
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            JsonObject alliance = AlRow(AlMyId);
            if (shop == null || quantity <= 0 || AlNum(shop["alliance_lv"]) > AlNum(alliance["level"]))
            {
                AlFail(reply, 120, "no such item for the alliance");
                return;
            }
            long cost = AlNum(shop["sacrifice_crystal_price"]) * quantity;
            if (AlNum(alliance["sacrifice_crystal"]) < cost)
            {
                AlFail(reply, 121, "not enough sacrifice crystals");
                return;
            }
            alliance["sacrifice_crystal"] = AlNum(alliance["sacrifice_crystal"]) - cost;
            JsonObject stock = ValorStock(AlMyId, AlNum(args["internalId"]));
            if (stock == null)
            {
                stock = new JsonObject { ["alliance_id"] = AlMyId, ["item_id"] = AlNum(args["internalId"]), ["quantity"] = 0L, ["type"] = "hallvalor" };
                _state.Table("alliance_store").Add(stock);
            }
            stock["quantity"] = AlNum(stock["quantity"]) + quantity;
            AlHistory("hallvalor_crystal", alliance, shop, quantity, cost);
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            reply.Set["alliance_store"] = new JsonArray(stock.DeepClone());
        }

        /// <summary>A member buys "quantity" of a stocked row ("internalId") with valor coins.</summary>
        private void ValorStoreBuy(JsonObject args, Reply reply)
        {
            JsonObject shop = CityConfigById("alliance_hero_hall_shop", AlNum(args["internalId"]));
            JsonObject stock = ValorStock(AlMyId, AlNum(args["internalId"]));
            long quantity = AlNum(args["quantity"]);
            JsonObject me = AlUser(_state.Uid);
            if (AlMyId == 0 || shop == null || stock == null || quantity <= 0 || AlNum(stock["quantity"]) < quantity)
            {
                AlFail(reply, 122, "not in stock");
                return;
            }
            long cost = AlNum(shop["valor_coin_price"]) * quantity;
            if (AlNum(me["valor_coin"]) < cost)
            {
                AlFail(reply, 123, "not enough valor coins");
                return;
            }
            me["valor_coin"] = AlNum(me["valor_coin"]) - cost;
            stock["quantity"] = AlNum(stock["quantity"]) - quantity;
            if (AlNum(stock["quantity"]) == 0)
            {
                _state.Table("alliance_store").Remove(stock);
                reply.Del["alliance_store"] = new JsonArray(stock.DeepClone());
            }
            else
            {
                reply.Set["alliance_store"] = new JsonArray(stock.DeepClone());
            }
            AlHistory("hallvalor_coin", AlRow(AlMyId), shop, quantity, cost);
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            CityGiveItem(reply, AlNum(shop["itemid"]), quantity);
        }
    }
}
