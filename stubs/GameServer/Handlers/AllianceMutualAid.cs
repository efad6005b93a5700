// Stand-in for the game server's alliance mutual-aid marketplace: a member asks the alliance for goods of a
// trade assistance group (config trade_assistance_group/_main), other members send them from their bags. A
// member's row of a group ("user_marketplace": uid, group_id) holds the open request (item_id, item_num,
// receive_num, requesting), the weight asked in the group (request_weight) and the weight sent to others
// (send_weight), each within the group's limit.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The goods' trade assistance row and its group's row; false when the item is not traded.</summary>
        private static bool AidGoods(long itemId, out JsonObject goods, out JsonObject group)
        {
            goods = HdConfig("trade_assistance_main", "item_id", itemId);
            group = goods == null ? null : HdConfig("trade_assistance_group", null, null, AlNum(goods["group_id"]));
            return group != null;
        }

        private JsonObject AidRow(long uid, long groupId, bool make = false)
        {
            JsonObject row = AlRows("user_marketplace").FirstOrDefault(r => AlNum(r["uid"]) == uid && AlNum(r["group_id"]) == groupId);
            if (row == null && make)
            {
                row = new JsonObject
                {
                    ["uid"] = uid, ["group_id"] = groupId, ["item_id"] = 0L, ["item_num"] = 0L, ["receive_num"] = 0L,
                    ["requesting"] = false, ["request_weight"] = 0L, ["send_weight"] = 0L,
                };
                _state.Table("user_marketplace").Add(row);
            }
            return row;
        }

        private static bool AidRequesting(JsonObject row)
        {
            return row != null && AlNum(row["requesting"]) != 0;
        }

        /// <summary>The player asks for goods ("item_id", "item_num"): one open request a group, within its request weight.</summary>
        [ServerAction("alliance:requestMarketplace")]
        private void RequestMarketplace(JsonObject args, Reply reply)
        {
            long itemId = AlNum(args["item_id"]);
            long num = AlNum(args["item_num"]);
            JsonObject goods, group;
            if (AlMyId == 0 || !AidGoods(itemId, out goods, out group) || num <= 0)
            {
                AlFail(reply, 1, "no such goods");
                return;
            }
            JsonObject row = AidRow(_state.Uid, AlNum(goods["group_id"]));
            long weight = num * AlNum(goods["weight"]);
            if (AidRequesting(row))
            {
                AlFail(reply, 1, "a request of the group is open");
                return;
            }
            if ((row == null ? 0 : AlNum(row["request_weight"])) + weight > AlNum(group["request_weight"]))
            {
                AlFail(reply, 1, "over the group's request weight");
                return;
            }
            row = AidRow(_state.Uid, AlNum(goods["group_id"]), true);
            row["item_id"] = itemId;
            row["item_num"] = num;
            row["receive_num"] = 0L;
            row["requesting"] = true;
            row["request_weight"] = AlNum(row["request_weight"]) + weight;
            SetRow(reply, "user_marketplace", row);
        }

        /// <summary>The player takes back their open request for the goods ("item_id"); what was received stays theirs.</summary>
        [ServerAction("alliance:cancelMarketplace")]
        private void CancelMarketplace(JsonObject args, Reply reply)
        {
            long itemId = AlNum(args["item_id"]);
            JsonObject goods, group;
            JsonObject row = AidGoods(itemId, out goods, out group) ? AidRow(_state.Uid, AlNum(goods["group_id"])) : null;
            if (!AidRequesting(row) || AlNum(row["item_id"]) != itemId)
            {
                AlFail(reply, 1, "no such request");
                return;
            }
            row["requesting"] = false;
            SetRow(reply, "user_marketplace", row);
        }

        /// <summary>
        /// The player sends goods from the bag ("item_id", "item_num") to another member's open request ("to_uid"):
        /// no more than it still lacks and the group's send weight leaves; the request ends once filled.
        /// </summary>
        [ServerAction("alliance:sendMarketplace")]
        private void SendMarketplace(JsonObject args, Reply reply)
        {
            long itemId = AlNum(args["item_id"]);
            long num = AlNum(args["item_num"]);
            long to = AlNum(args["to_uid"]);
            JsonObject goods, group;
            JsonObject wanted = AidGoods(itemId, out goods, out group) ? AidRow(to, AlNum(goods["group_id"])) : null;
            if (AlMyId == 0 || to == _state.Uid || AlMember(AlMyId, to) == null || !AidRequesting(wanted) || AlNum(wanted["item_id"]) != itemId
                || num <= 0 || num > AlNum(wanted["item_num"]) - AlNum(wanted["receive_num"]))
            {
                AlFail(reply, 1, "no such request");
                return;
            }
            JsonObject mine = AidRow(_state.Uid, AlNum(goods["group_id"]));
            long weight = num * AlNum(goods["weight"]);
            if ((mine == null ? 0 : AlNum(mine["send_weight"])) + weight > AlNum(group["send_weight"]))
            {
                AlFail(reply, 1, "over the group's send weight");
                return;
            }
            if (!CityTakeItem(reply, itemId, num))
            {
                AlFail(reply, 1, "not enough items");
                return;
            }
            mine = AidRow(_state.Uid, AlNum(goods["group_id"]), true);
            mine["send_weight"] = AlNum(mine["send_weight"]) + weight;
            wanted["receive_num"] = AlNum(wanted["receive_num"]) + num;
            wanted["requesting"] = AlNum(wanted["receive_num"]) < AlNum(wanted["item_num"]);
            SetRow(reply, "user_marketplace", mine);
            SetRow(reply, "user_marketplace", wanted);
        }
    }
}
