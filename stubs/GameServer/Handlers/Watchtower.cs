// Stand-in for the game server's watchtower: the marches coming at the player's city (other players'
// marches of the world's "march" table on their way to it), their owners and, for the watchtower's
// detail, what the scout report of the march shows.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private JsonObject IncomingMarch(JsonObject args)
        {
            return WorldFindMarch(WorldNumber(args["march_id"]));
        }

        /// <summary>The marches of other players on their way to the player's city, as "march" rows.</summary>
        [ServerAction("PVP:getWatchTowerEvents")]
        private void WatchTowerEvents(JsonObject args, Reply reply)
        {
            reply.Set["march"] = new JsonArray(_state.Table("march").OfType<JsonObject>()
                .Where(m => WorldNumber(m["target_uid"]) == _state.Uid && WorldNumber(m["owner_uid"]) != _state.Uid && Text(m["state"]) == "marching")
                .Select(m => m.DeepClone()).ToArray());
        }

        /// <summary>
        /// Who sends the march ({"march_id"}): name, portrait, alliance tag and city, where it goes and
        /// when it arrives.
        /// </summary>
        [ServerAction("PVP:getIncomingMarchOwnerDefaultInfo")]
        private void IncomingMarchOwner(JsonObject args, Reply reply)
        {
            JsonObject march = IncomingMarch(args);
            JsonObject owner = march == null ? null : KingdomUser(WorldNumber(march["owner_uid"]));
            if (owner == null)
            {
                WorldError(reply, 1, "no such march");
                return;
            }
            JsonObject alliance = _state.Table("alliance").OfType<JsonObject>().FirstOrDefault(a => WorldNumber(a["alliance_id"]) == WorldNumber(owner["alliance_id"]));
            reply.Payload = new JsonObject
            {
                ["user_name"] = Text(owner["name"]),
                ["portrait"] = Text(owner["portrait"]),
                ["icon"] = Text(owner["icon"]) ?? string.Empty,
                ["lord_title"] = WorldNumber(owner["lord_title"]),
                ["acronym"] = Text(alliance?["acronym"]),
                ["k"] = Text(march["start_location"]?["k"]),
                ["x"] = Text(march["start_location"]?["x"]),
                ["y"] = Text(march["start_location"]?["y"]),
                ["end_x"] = Text(march["end_location"]?["x"]),
                ["end_y"] = Text(march["end_location"]?["y"]),
                ["end_time"] = Text(march["end_time"]),
            };
        }

        /// <summary>The march ({"march_id"}) as a scout report shows it: its owner, where from and its power.</summary>
        [ServerAction("PVP:getIncomingMarchDetail")]
        private void IncomingMarchDetail(JsonObject args, Reply reply)
        {
            IncomingMarchOwner(args, reply);
            if (reply.Ok == 1)
            {
                reply.Payload["power"] = Text(KingdomUser(WorldNumber(IncomingMarch(args)["owner_uid"]))["power"]);
            }
        }
    }
}
