// Stand-in for the game server's dragon emblem enhance and smelt actions (emblems are bag items,
// "user_consumable", whose "properties" list the skill-bar slots they sit in; the essence is the
// player's "emblem_essence" in "user_info") and Valhalla's smelter (bag goods into the player's
// "valor_coin"), servant summon, alliance celebration chests and ranking (the alliance's "servant_id" and "celebration_point", the member's
// "user_alliance_celebration" row), answered from the player's state.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        #region dragon emblems: enhance and smelt

        /// <summary>
        /// Enhances one piece of an emblem item ("item_id"): the one in skill-bar slot "slot_id", or a
        /// free one when the slot is -1. Its essence_req_to_next essence is paid and the piece becomes
        /// the item of the next level (dragon_emblem next_level_id), keeping its slot.
        /// </summary>
        [ServerAction("dragon:emblemStrengthen")]
        private void EmblemStrengthen(JsonObject args, Reply reply)
        {
            long itemId = HdNum(args["item_id"]);
            long slot = HdNum(args["slot_id"]);
            JsonObject me = AlUser(_state.Uid);
            JsonObject emblem = HdConfig("dragon_emblem", "item_id", itemId);
            JsonObject next = emblem == null ? null : HdConfig("dragon_emblem", "id", null, HdNum(emblem["next_level_id"]));
            JsonObject piece = BagRow(itemId);
            JsonArray slots = piece?["properties"] as JsonArray ?? new JsonArray();
            bool held = slot >= 0 ? slots.Any(s => HdNum(s) == slot) : HdNum(piece?["quantity"]) > slots.Count;
            long cost = HdNum(emblem?["essence_req_to_next"]);
            if (next == null || HdNum(emblem["next_level_id"]) == 0 || !held)
            {
                HdError(reply, 1306, "the emblem cannot be enhanced");
                return;
            }
            if (HdNum(me["emblem_essence"]) < cost)
            {
                HdError(reply, 1307, "not enough essence");
                return;
            }
            me["emblem_essence"] = HdNum(me["emblem_essence"]) - cost;
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            if (slot >= 0)
            {
                piece["properties"] = new JsonArray(slots.Where(s => HdNum(s) != slot).Select(s => (JsonNode)HdNum(s)).ToArray());
            }
            HdItem(itemId, -1, reply);
            long nextItem = HdNum(next["item_id"]);
            HdItem(nextItem, 1, reply);
            if (slot >= 0)
            {
                JsonObject nextPiece = BagRow(nextItem);
                JsonArray nextSlots = nextPiece["properties"] as JsonArray ?? new JsonArray();
                nextSlots.Add(slot);
                nextPiece["properties"] = nextSlots;
                HdSet(reply, "user_consumable", nextPiece);
            }
        }

        /// <summary>
        /// Smelts free emblem pieces ("items": {item id: count}) into essence: each gives its
        /// dragon_emblem essence_contain and leaves the bag.
        /// </summary>
        [ServerAction("dragon:emblemMelting")]
        private void EmblemMelting(JsonObject args, Reply reply)
        {
            JsonObject items = args["items"] as JsonObject;
            long essence = 0;
            foreach (var pick in items ?? new JsonObject())
            {
                long itemId = long.Parse(pick.Key);
                long count = HdNum(pick.Value);
                JsonObject emblem = HdConfig("dragon_emblem", "item_id", itemId);
                JsonObject piece = BagRow(itemId);
                long free = HdNum(piece?["quantity"]) - ((piece?["properties"] as JsonArray)?.Count ?? 0);
                if (emblem == null || count <= 0 || count > free)
                {
                    HdError(reply, 1308, "no such free emblems");
                    return;
                }
                essence += HdNum(emblem["essence_contain"]) * count;
            }
            if (items == null || items.Count == 0)
            {
                HdError(reply, 1308, "no emblems picked");
                return;
            }
            foreach (var pick in items)
            {
                HdItem(long.Parse(pick.Key), -HdNum(pick.Value), reply);
            }
            JsonObject me = AlUser(_state.Uid);
            me["emblem_essence"] = HdNum(me["emblem_essence"]) + essence;
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
        }

        #endregion

        #region Valhalla: smelter, servant summon and celebration chests

        /// <summary>
        /// Smelts bag goods ("goods": {item id: count}) into valor coins: each must be the disband_item
        /// of an alliance_hero_hall_smelter row, which gives its reward_valor_coin_price_value apiece.
        /// </summary>
        [ServerAction("AllianceStore:smeltingGoods")]
        private void SmeltingGoods(JsonObject args, Reply reply)
        {
            JsonObject goods = args["goods"] as JsonObject;
            long coins = 0;
            foreach (var good in goods ?? new JsonObject())
            {
                long itemId = long.Parse(good.Key);
                long count = HdNum(good.Value);
                JsonObject smelter = HdConfig("alliance_hero_hall_smelter", "disband_item", itemId);
                if (smelter == null || count <= 0 || count > HdNum(BagRow(itemId)?["quantity"]))
                {
                    HdError(reply, 1904, "these goods cannot be smelted");
                    return;
                }
                coins += HdNum(smelter["reward_valor_coin_price_value"]) * count;
            }
            if (goods == null || goods.Count == 0)
            {
                HdError(reply, 1904, "no goods picked");
                return;
            }
            foreach (var good in goods)
            {
                HdItem(long.Parse(good.Key), -HdNum(good.Value), reply);
            }
            JsonObject me = AlUser(_state.Uid);
            me["valor_coin"] = HdNum(me["valor_coin"]) + coins;
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
        }

        /// <summary>
        /// An R4 member or the founder summons the alliance's servant of the week ("servant_id": an
        /// alliance_celebration_main row), while none is summoned yet.
        /// </summary>
        [ServerAction("AllianceHallvalor:summonServant")]
        private void SummonServant(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            JsonObject alliance = AlRow(allianceId);
            long servantId = HdNum(args["servant_id"]);
            if (alliance == null || (AlMyTitle < 4 && HdNum(alliance["creator_id"]) != _state.Uid))
            {
                HdError(reply, 1901, "only an R4 member may summon");
                return;
            }
            if (HdConfig("alliance_celebration_main", "id", null, servantId) == null || HdNum(alliance["servant_id"]) != 0)
            {
                HdError(reply, 1902, "the servant cannot be summoned");
                return;
            }
            alliance["servant_id"] = servantId;
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
        }

        /// <summary>
        /// A member claims a celebration chest ("step_id" 1-6) of the summoned servant once: the
        /// alliance's celebration points must reach the step's score_req, the member's own points its
        /// individual_score_req; the chest's items (alliance_celebration_reward Rewards) go to the bag.
        /// </summary>
        [ServerAction("AllianceHallvalor:claimAllianceChest")]
        private void ClaimAllianceChest(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            JsonObject alliance = AlRow(allianceId);
            long step = HdNum(args["step_id"]);
            JsonObject servant = alliance == null ? null : HdConfig("alliance_celebration_main", "id", null, HdNum(alliance["servant_id"]));
            JsonObject mine = _state.Table("user_alliance_celebration").OfType<JsonObject>()
                .FirstOrDefault(r => HdNum(r["uid"]) == _state.Uid && HdNum(r["alliance_id"]) == allianceId);
            JsonArray claimed = mine?["claimed_chest"] as JsonArray ?? new JsonArray();
            if (servant == null || step < 1 || step > 6 || mine == null || claimed.Any(c => HdNum(c) == step)
                || HdNum(alliance["celebration_point"]) < HdNum(servant["score_req_" + step])
                || HdNum(mine["point"]) < HdNum(servant["individual_score_req_" + step]))
            {
                HdError(reply, 1903, "the chest cannot be claimed");
                return;
            }
            claimed.Add(step);
            mine["claimed_chest"] = claimed;
            HdSet(reply, "user_alliance_celebration", mine);
            JsonObject chest = HdConfig("alliance_celebration_reward", "id", null, HdNum(servant["celebration_reward_id_" + step]));
            foreach (var item in chest?["Rewards"] as JsonObject ?? new JsonObject())
            {
                HdItem(long.Parse(item.Key), HdNum(item.Value), reply);
            }
        }

        /// <summary>
        /// The alliance's members ranked by the celebration points they gave ("type" 1: this week's,
        /// their user_alliance_celebration "point"; 2: all time, "history_point", which holds the
        /// week's too), highest first.
        /// </summary>
        [ServerAction("AllianceHallvalor:getCelebrationRank")]
        private void GetCelebrationRank(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            bool week = HdNum(args["type"]) == 1;
            var rows = _state.Table("user_alliance_celebration").OfType<JsonObject>()
                .Where(r => allianceId != 0 && HdNum(r["alliance_id"]) == allianceId && AlMember(allianceId, HdNum(r["uid"])) != null)
                .Select(r => new { Row = r, User = AlUser(HdNum(r["uid"])), Week = HdNum(r["point"]), History = Math.Max(HdNum(r["history_point"]), HdNum(r["point"])) })
                .OrderByDescending(r => week ? r.Week : r.History).ThenBy(r => HdNum(r.Row["uid"]));
            reply.Payload = new JsonObject
            {
                ["rank"] = new JsonArray(rows.Select(r => (JsonNode)new JsonObject
                {
                    ["uid"] = HdNum(r.Row["uid"]), ["name"] = Text(r.User?["name"]), ["portrait"] = HdNum(r.User?["portrait"]).ToString(),
                    ["icon"] = Text(r.User?["icon"]) ?? "", ["week_celebrate"] = r.Week, ["history_celebrate"] = r.History,
                }).ToArray()),
            };
        }

        #endregion
    }
}
