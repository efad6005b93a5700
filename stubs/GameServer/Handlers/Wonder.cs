// Stand-in for the game server's wonder (throne) actions past taking it: joining its garrison, the
// garrison's room, its super defense's leader and time, sending a member's troops home, the throne's
// log and its kings, and the king's flag and castle for the kingdom. The throne's state is the world
// section's "wonder" rows; its log is the world's "wonder_log" (by kingdom).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>
        /// Sends troops to join the garrison of the throne on the tile ("k", "x", "y"), which the
        /// player's alliance holds: a march of type "wonder_reinforce".
        /// </summary>
        [ServerAction("PVP:startJoinWonder")]
        private void StartJoinWonder(JsonObject args, Reply reply)
        {
            JsonObject wonder = WonderAt(args);
            long alliance = WorldNumber(KingdomUser(_state.Uid)?["alliance_id"]);
            if (wonder == null || alliance == 0 || WorldNumber(wonder["owner_alliance_id"]) != alliance || wonder["troops"]?[_state.Uid.ToString()] != null)
            {
                WorldError(reply, 1200210, "not a garrison of the alliance to join");
                return;
            }
            WorldMarch(args, "wonder_reinforce", reply);
        }

        /// <summary>
        /// A march joining the throne's garrison arrives: while the owner's alliance still holds the
        /// throne it stays in it (the wonder's "troops", the log telling of it); else it turns home.
        /// </summary>
        private void WonderJoin(JsonObject march, Reply reply)
        {
            long uid = WorldNumber(march["owner_uid"]);
            JsonObject wonder = WonderAt(march["target_location"]);
            if (wonder == null || WorldNumber(wonder["owner_alliance_id"]) == 0 || WorldNumber(wonder["owner_alliance_id"]) != WorldNumber(KingdomUser(uid)?["alliance_id"]))
            {
                WorldTurnHome(march, reply);
                return;
            }
            ((JsonObject)wonder["troops"])[uid.ToString()] = march["march_id"].DeepClone();
            WorldStay(march, "defending", reply);
            WonderLog(wonder, 1, uid, 0);
            WorldSetRow(reply, "wonder", wonder);
        }

        /// <summary>The throne ("wonder" row) on the tile, or null when the tile is no throne.</summary>
        private JsonObject WonderAt(JsonNode at)
        {
            JsonObject tile = WorldTile(new JsonObject { ["k"] = WorldNumber(at["k"]), ["x"] = WorldNumber(at["x"]), ["y"] = WorldNumber(at["y"]) });
            return WorldNumber(tile?["resource_type"]) != 26 ? null
                : (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(w => WorldNumber(w["world_id"]) == WorldNumber(at["k"]));
        }

        /// <summary>
        /// A line of the throne's log (the world's "wonder_log" of its kingdom): a garrison joined
        /// (type 1), the throne taken (2) or taken in a fight (3), by whom and from whom.
        /// </summary>
        private void WonderLog(JsonObject wonder, int type, long attacker, long defender)
        {
            Func<long, string> name = uid =>
            {
                JsonObject user = KingdomUser(uid);
                JsonObject alliance = WorldNumber(user?["alliance_id"]) > 0 ? AlRow(WorldNumber(user["alliance_id"])) : null;
                return (alliance == null ? "" : "(" + Text(alliance["acronym"]) + ")") + (Text(user?["name"]) ?? "");
            };
            JsonObject log = KingdomPart("wonder_log", WorldNumber(wonder["world_id"]));
            EvRows(log, "list").Add(new JsonObject { ["type"] = type, ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["atk"] = name(attacker), ["def"] = defender == 0 ? "" : name(defender) });
        }

        /// <summary>The throne's log of the kingdom ("kingdom_id"): its lines, oldest first.</summary>
        [ServerAction("wonder:loadWonderLog")]
        private void LoadWonderLog(JsonObject args, Reply reply)
        {
            reply.Payload = (KingdomPart("wonder_log", WorldNumber(args["kingdom_id"]))["list"] ?? new JsonArray()).DeepClone();
        }

        /// <summary>
        /// The kings of the kingdom ("target_world_id") as its hall of kings has them: by the start of
        /// each reign, the king's name, portrait, alliance tag and place in the line.
        /// </summary>
        [ServerAction("wonder:loadKingHistory")]
        private void LoadKingHistory(JsonObject args, Reply reply)
        {
            JsonObject kings = new JsonObject();
            int index = 0;
            foreach (JsonObject reign in KingdomHall().OfType<JsonObject>().Where(r => WorldNumber(r["world_id"]) == WorldNumber(args["target_world_id"])).OrderBy(r => WorldNumber(r["start_time"])))
            {
                JsonObject user = KingdomUser(WorldNumber(reign["uid"]));
                JsonObject alliance = AlRow(WorldNumber(user?["alliance_id"]));
                kings[WorldNumber(reign["start_time"]).ToString()] = new JsonObject
                {
                    ["king_name"] = (reign["name"] ?? "").DeepClone(), ["king_portrait"] = WorldNumber(user?["portrait"]),
                    ["king_alliance_tag"] = Text(alliance?["acronym"]) ?? "", ["king_index"] = ++index,
                };
            }
            reply.Payload = kings;
        }

        /// <summary>
        /// The room of the kingdom's throne ("world_id") for a garrison: its "max_troops_count", for
        /// the whole garrison and for its leader.
        /// </summary>
        [ServerAction("wonder:getWonderCapacity")]
        private void GetWonderCapacity(JsonObject args, Reply reply)
        {
            JsonNode wonder = (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).FirstOrDefault(w => WorldNumber(w?["world_id"]) == WorldNumber(args["world_id"]));
            reply.Payload = new JsonObject { ["capacity"] = WorldNumber(wonder?["max_troops_count"]), ["ownerCapacity"] = WorldNumber(wonder?["max_troops_count"]) };
        }

        /// <summary>
        /// The garrison on the tile ("current_world_id", "x", "y") whose super defense runs, when the
        /// player is in it; else null and an error.
        /// </summary>
        private JsonObject WonderDefendedTile(JsonObject args, Reply reply)
        {
            JsonObject tile = WorldTile(new JsonObject { ["k"] = WorldNumber(args["current_world_id"]), ["x"] = WorldNumber(args["x"]), ["y"] = WorldNumber(args["y"]) });
            bool member = tile != null && _state.Table("march").OfType<JsonObject>().Any(m => Text(m["state"]) == "defending" && WorldNumber(m["owner_uid"]) == _state.Uid && WorldSameTile(m["target_location"], tile));
            if (!member || WorldNumber(tile["super_defend"]) <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                WorldError(reply, 1200201, "only the garrison of a super defense does that");
                return null;
            }
            return tile;
        }

        /// <summary>
        /// A member of the garrison takes the lead of its running super defense for the gold of
        /// super_defense_captain_change_gold_cost: the tile (and the throne there) is his, and the
        /// defense runs super_defense_captain_change_duration from now.
        /// </summary>
        [ServerAction("PVP:exchangeSuperDefendOwner")]
        private void ExchangeSuperDefendOwner(JsonObject args, Reply reply)
        {
            JsonObject tile = WonderDefendedTile(args, reply);
            if (tile == null || !PayGold(reply, AlGameConfig("super_defense_captain_change_gold_cost")))
            {
                return;
            }
            tile["owner_id"] = _state.Uid;
            tile["super_defend"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + AlGameConfig("super_defense_captain_change_duration");
            JsonObject wonder = WonderAt(tile);
            if (wonder != null)
            {
                wonder["owner_uid"] = _state.Uid;
                WorldSetRow(reply, "wonder", wonder);
            }
            WorldSetRow(reply, "kingdom_map", tile);
        }

        /// <summary>
        /// A member of the garrison adds super_defense_add_duration to its running super defense for
        /// the gold of super_defense_add_gold_cost, up to super_defense_duration_max from now; the
        /// answer is its new end ("super_defend").
        /// </summary>
        [ServerAction("PVP:increaseSuperDefendTime")]
        private void IncreaseSuperDefendTime(JsonObject args, Reply reply)
        {
            JsonObject tile = WonderDefendedTile(args, reply);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (tile == null)
            {
                return;
            }
            if (WorldNumber(tile["super_defend"]) - now >= AlGameConfig("super_defense_duration_max"))
            {
                WorldError(reply, 1200202, "the super defense runs as long as it can");
                return;
            }
            if (!PayGold(reply, AlGameConfig("super_defense_add_gold_cost")))
            {
                return;
            }
            tile["super_defend"] = Math.Min(WorldNumber(tile["super_defend"]) + AlGameConfig("super_defense_add_duration"), now + AlGameConfig("super_defense_duration_max"));
            WorldSetRow(reply, "kingdom_map", tile);
            reply.Payload = new JsonObject { ["super_defend"] = WorldNumber(tile["super_defend"]) };
        }

        /// <summary>
        /// A member of the alliance holding the throne sends another's troops ("back_uid") out of its
        /// garrison: that march turns home, leaving the garrison (the last one out leaves the throne).
        /// </summary>
        [ServerAction("Wonder:sendWonderTroopsBack")]
        private void SendWonderTroopsBack(JsonObject args, Reply reply)
        {
            string back = WorldNumber(args["back_uid"]).ToString();
            JsonObject wonder = (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(w => w["troops"]?[back] != null);
            JsonObject march = wonder == null ? null : WorldFindMarch(WorldNumber(wonder["troops"][back]));
            long alliance = WorldNumber(KingdomUser(_state.Uid)?["alliance_id"]);
            if (march == null || alliance == 0 || WorldNumber(wonder["owner_alliance_id"]) != alliance)
            {
                WorldError(reply, 1200211, "no such troops in the alliance's garrison");
                return;
            }
            ThroneLeave(march, reply);
            WorldTurnHome(march, reply);
        }

        /// <summary>The king gives the kingdom one of world_flag's flags ("flag"); the wonder row is answered.</summary>
        [ServerAction("wonder:changeKingdomFlag")]
        private void ChangeKingdomFlag(JsonObject args, Reply reply)
        {
            long flag = WorldNumber(args["flag"]);
            WonderKingChange(reply, "flag", flag, flag > 0 && CityConfig("world_flag", flag.ToString()) != null);
        }

        /// <summary>The king gives the kingdom's throne one of its castles ("portrait", 1 to game_config's world_map_wonder_max).</summary>
        [ServerAction("wonder:changeKingdomPortrait")]
        private void ChangeKingdomPortrait(JsonObject args, Reply reply)
        {
            long portrait = WorldNumber(args["portrait"]);
            WonderKingChange(reply, "portrait", portrait, portrait >= 1 && portrait <= AlGameConfig("world_map_wonder_max"));
        }

        /// <summary>The king's change of the kingdom's wonder row ("flag" or "portrait" and the time of its last change).</summary>
        private void WonderKingChange(Reply reply, string field, long value, bool allowed)
        {
            JsonObject wonder = KingdomWonder(out _);
            if (wonder == null || WorldNumber(wonder["king_uid"]) != _state.Uid || !allowed)
            {
                WorldError(reply, 1200177, "only the king changes the kingdom's " + field);
                return;
            }
            wonder[field] = value;
            wonder["last_change_" + field + "_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            WorldSetRow(reply, "wonder", wonder);
        }
    }
}
