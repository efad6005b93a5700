// Stand-in for the game server's garrison actions: the room an ally's embassy has for reinforcements
// and the reinforcements in it, the throne's garrison (an attack that takes the throne stays in it)
// and a garrison's super defense.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>
        /// The reinforcements in the city of the player "opp_uid" (as their "march" rows) and its room
        /// for them: "capacity_info" with the troops in it and the capacity of its embassy (the first
        /// benefit of the building row of its level; 0 without an embassy).
        /// </summary>
        [ServerAction("PVP:getReinforceList")]
        private void GetReinforceList(JsonObject args, Reply reply)
        {
            long uid = WorldNumber(args["opp_uid"]);
            JsonObject city = KingdomCities().FirstOrDefault(c => WorldNumber(c["uid"]) == uid);
            long level = WorldNumber(city?["buildings"]?["level_embassy"]);
            long capacity = level > 0 ? (long)CityReal(CityConfig("building", "embassy_" + level)?["benefit_value_1"]) : 0;
            var marches = _state.Table("march").OfType<JsonObject>().Where(m => Text(m["type"]) == "reinforce" && Text(m["state"]) != "returning" && WorldNumber(m["target_uid"]) == uid)
                .Concat(uid == _state.Uid ? EmbassyMarches() : Enumerable.Empty<JsonObject>()).ToList();
            foreach (JsonObject march in marches)
            {
                WorldSetRow(reply, "march", march);
            }
            long troops = marches.Sum(m => (m["troops"] as JsonObject ?? new JsonObject()).Sum(t => WorldNumber(t.Value)));
            reply.Payload = new JsonObject { ["capacity_info"] = new JsonObject { ["troops_amount"] = troops, ["capacity"] = capacity } };
        }

        /// <summary>
        /// An attack that reaches the kingdom's throne while it is fought over and no alliance holds
        /// it takes it for the attacker's alliance: the march stays in it as its garrison (holding
        /// it, its owner the holder) and the throne's row and tile name the holder. False (the march
        /// fights and turns home) for a throne held already or an attacker without an alliance.
        /// </summary>
        private bool ThroneTake(JsonObject march, Reply reply)
        {
            JsonObject tile = WorldTile(march["target_location"]);
            JsonObject wonder = (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(w => WorldNumber(w["world_id"]) == WorldNumber(march["target_location"]["k"]));
            long uid = WorldNumber(march["owner_uid"]);
            long alliance = WorldNumber(KingdomUser(uid)?["alliance_id"]);
            if (tile == null || WorldNumber(tile["resource_type"]) != 26 || wonder == null || Text(wonder["state"]) != "fighting" || WorldNumber(wonder["owner_alliance_id"]) != 0 || alliance == 0)
            {
                return false;
            }
            WorldStay(march, "defending", reply);
            wonder["owner_uid"] = uid;
            wonder["owner_alliance_id"] = alliance;
            wonder["troops"] = new JsonObject { [uid.ToString()] = march["march_id"].DeepClone() };
            tile["owner_id"] = uid;
            tile["march_id"] = march["march_id"].DeepClone();
            WorldSetRow(reply, "kingdom_map", tile);
            WorldSetRow(reply, "wonder", wonder);
            WonderLog(wonder, 2, uid, 0);
            return true;
        }

        /// <summary>A march called back from the throne leaves its garrison; the last one out leaves the throne unheld, its super defense over.</summary>
        private void ThroneLeave(JsonObject march, Reply reply)
        {
            long uid = WorldNumber(march["owner_uid"]);
            JsonObject wonder = (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .FirstOrDefault(w => w["troops"] is JsonObject troops && WorldNumber(troops[uid.ToString()]) == WorldNumber(march["march_id"]));
            if (wonder == null)
            {
                return;
            }
            JsonObject garrison = (JsonObject)wonder["troops"];
            garrison.Remove(uid.ToString());
            if (garrison.Count == 0)
            {
                wonder["owner_uid"] = 0;
                wonder["owner_alliance_id"] = 0;
                JsonObject tile = WorldTile(march["target_location"]);
                if (tile != null)
                {
                    tile["super_defend"] = 0;
                    WorldSetRow(reply, "kingdom_map", tile);
                }
            }
            WorldSetRow(reply, "wonder", wonder);
        }

        /// <summary>
        /// A member of the garrison on the tile ("current_world_id", "x", "y") starts its super
        /// defense for the gold of game_config's super_defense_gold_cost: it runs for
        /// super_defense_duration ("super_defend" of the tile, answered as its "kingdom_map" row),
        /// led by that member (the tile's owner), and the garrison's marches are marked.
        /// </summary>
        [ServerAction("PVP:startSuperDefend")]
        private void StartSuperDefend(JsonObject args, Reply reply)
        {
            JsonObject tile = WorldTile(new JsonObject { ["k"] = WorldNumber(args["current_world_id"]), ["x"] = WorldNumber(args["x"]), ["y"] = WorldNumber(args["y"]) });
            var garrison = _state.Table("march").OfType<JsonObject>().Where(m => tile != null && Text(m["state"]) == "defending" && WorldSameTile(m["target_location"], tile)).ToList();
            if (!garrison.Any(m => WorldNumber(m["owner_uid"]) == _state.Uid))
            {
                WorldError(reply, 1200200, "only the garrison starts its super defense");
                return;
            }
            if (!PayGold(reply, AlGameConfig("super_defense_gold_cost")))
            {
                return;
            }
            tile["super_defend"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + AlGameConfig("super_defense_duration");
            tile["owner_id"] = _state.Uid;
            foreach (JsonObject march in garrison)
            {
                march["super_defend"] = true;
                WorldSetRow(reply, "march", march);
            }
            WorldSetRow(reply, "kingdom_map", tile);
        }
    }
}
