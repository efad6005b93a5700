// Stand-in for the game server's city teleports: a used teleport item moves the player's city
// (user_city "location", "last_location") and its tile in the world section to a free spot, the
// target the client sent (targeted and alliance teleports) or one the server picks in the city's
// kingdom (random teleport). A target in another kingdom (the cross-kingdom teleport and its way
// back) also sets the lord's current kingdom (user_info "current_world_id"). A city the administration
// cleared off the map is placed again on a free tile of a kingdom the lord picks.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private static readonly System.Random TeleportDice = new System.Random();

        /// <summary>
        /// What a used teleport item does; false when the item is no teleport. A taken target gives the
        /// item back and answers errno 1400040 (the client then reloads the block).
        /// </summary>
        private bool TeleportItemEffect(string type, long itemId, long amount, JsonObject args, Reply reply)
        {
            if (type != "randomteleport" && type != "targetteleport" && type != "allianceteleport")
            {
                return false;
            }
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => WorldNumber(c["uid"]) == _state.Uid);
            if (city == null)
            {
                return true;
            }
            long k = WorldNumber(city["location"]?["k"]);
            JsonObject target = null;
            if (type == "randomteleport")
            {
                for (int i = 0; i < 1000 && target == null; i++)
                {
                    JsonObject spot = new JsonObject { ["k"] = k, ["x"] = TeleportDice.Next(10, 1270), ["y"] = TeleportDice.Next(10, 2550) };
                    target = TeleportFree(spot, city) ? spot : null;
                }
            }
            else
            {
                JsonObject spot = new JsonObject { ["k"] = WorldNumber(args["kingdom_id"]), ["x"] = WorldNumber(args["map_x"]), ["y"] = WorldNumber(args["map_y"]) };
                target = TeleportFree(spot, city) ? spot : null;
            }
            if (target == null)
            {
                LordGiveItem(itemId, amount, reply);
                WorldError(reply, 1400040, "the place is taken");
                return true;
            }
            TeleportMoveCity(city, target, reply);
            // A city moved into another kingdom (or back home) makes the lord a foreigner there: his
            // current kingdom is where the city stands, his own kingdom (world_id) stays.
            if (WorldNumber(LordRow(_state.Table("user_info"), "uid", _state.Uid)["current_world_id"]) != WorldNumber(target["k"]))
            {
                LordSetUser(reply, "current_world_id", WorldNumber(target["k"]));
            }
            return true;
        }

        /// <summary>
        /// Places the city that waits for its place in a kingdom ("clear_away" 4, its home taken
        /// away) on the tile sent ("k", "x", "y"); a taken tile answers errno 1400040.
        /// </summary>
        [ServerAction("city:placeInTargetKingdom")]
        private void PlaceInTargetKingdom(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject spot = new JsonObject { ["k"] = WorldNumber(args["k"]), ["x"] = WorldNumber(args["x"]), ["y"] = WorldNumber(args["y"]) };
            if (city["trigger_clear_away"]?.GetValue<bool>() != true || WorldNumber(city["clear_away"]) != 4 || !TeleportFree(spot, city))
            {
                WorldError(reply, 1400040, "the place is taken");
                return;
            }
            AbyssPlaceCity(city, spot, reply);
        }

        /// <summary>
        /// The administration tool clears the player's city off the map (its tile goes): the game's
        /// next start asks the lord to place it in a kingdom ("clear_away" 4).
        /// </summary>
        [ServerAction("Admin:clearAwayCity")]
        private void AdminClearAwayCity(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject tile = WorldTile(city["location"]);
            if (tile != null && WorldNumber(tile["city_id"]) == WorldNumber(city["city_id"]))
            {
                ((JsonArray)_state.Section("world")["tiles"]).Remove(tile);
            }
            city["clear_away"] = 4;
            city["trigger_clear_away"] = true;
        }

        /// <summary>Moves the city and its tile; answers the city row and the tile it left.</summary>
        private void TeleportMoveCity(JsonObject city, JsonObject target, Reply reply)
        {
            JsonObject tile = WorldTile(city["location"]);
            if (tile != null && WorldNumber(tile["city_id"]) == WorldNumber(city["city_id"]))
            {
                WorldDelRow(reply, "kingdom_map", new JsonObject { ["k"] = tile["k"].DeepClone(), ["x"] = tile["x"].DeepClone(), ["y"] = tile["y"].DeepClone() });
                tile["k"] = WorldNumber(target["k"]);
                tile["x"] = WorldNumber(target["x"]);
                tile["y"] = WorldNumber(target["y"]);
            }
            city["last_location"] = city["location"].DeepClone();
            city["location"] = target.DeepClone();
            WorldSetRow(reply, "user_city", city);
        }

        /// <summary>
        /// A city covers its tile and the three below it: (x-1, y+1), (x+1, y+1), (x, y+2). The spot is
        /// free when none of them lies under another tile (or another city's cover).
        /// </summary>
        private bool TeleportFree(JsonObject spot, JsonObject city)
        {
            long k = WorldNumber(spot["k"]), x = WorldNumber(spot["x"]), y = WorldNumber(spot["y"]);
            if (k <= 0 || x <= 0 || y <= 0)
            {
                return false;
            }
            var cover = TeleportCover(x, y).ToList();
            foreach (JsonObject tile in (_state.Section("world")["tiles"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                if (WorldNumber(tile["k"]) != k || (WorldNumber(tile["city_id"]) == WorldNumber(city["city_id"]) && WorldNumber(tile["city_id"]) > 0))
                {
                    continue;
                }
                var taken = WorldNumber(tile["city_id"]) > 0 ? TeleportCover(WorldNumber(tile["x"]), WorldNumber(tile["y"])) : new[] { (WorldNumber(tile["x"]), WorldNumber(tile["y"])) };
                if (taken.Any(cover.Contains))
                {
                    return false;
                }
            }
            return true;
        }

        private static (long, long)[] TeleportCover(long x, long y)
        {
            return new[] { (x, y), (x - 1, y + 1), (x + 1, y + 1), (x, y + 2) };
        }
    }
}
