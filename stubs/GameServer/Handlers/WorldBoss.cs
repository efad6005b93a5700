// Stand-in for the game server's world boss event (the kingdom giant): its schedule in the event list
// and its next one, the kingdom's boss as the event shows it (the player's damage, rank and the damage
// all attackers dealt, from the world section's "world_boss_damage") and the attackers' damage ranking;
// and the festival's bosses a boss summoner places on the map and its visit NPCs the players visit.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>
        /// The event running now or next ("world_boss_event": start and end). One that never ran started
        /// an hour ago and lasts a day; the next comes a day after one ends and lasts as long.
        /// </summary>
        private JsonObject WorldBossEvent(long now)
        {
            JsonObject world = _state.Section("world");
            if (!(world["world_boss_event"] is JsonObject schedule))
            {
                world["world_boss_event"] = schedule = new JsonObject { ["activity_id"] = 1, ["start_time"] = now - 3600, ["end_time"] = now + EventDay };
            }
            while (WorldNumber(schedule["end_time"]) <= now)
            {
                long length = WorldNumber(schedule["end_time"]) - WorldNumber(schedule["start_time"]);
                schedule["start_time"] = WorldNumber(schedule["end_time"]) + EventDay;
                schedule["end_time"] = WorldNumber(schedule["start_time"]) + length;
            }
            return schedule;
        }

        /// <summary>The event list's "world_boss" section: the event's schedule.</summary>
        private void WorldBossListing(JsonObject payload, long now)
        {
            payload["world_boss"] = WorldBossEvent(now).DeepClone();
        }

        /// <summary>The schedule of the event after the one that ends now.</summary>
        [ServerAction("WorldBoss:loadActivity")]
        private void WorldBossLoadActivity(JsonObject args, Reply reply)
        {
            reply.Payload = WorldBossEvent(EventNow() + 1).DeepClone();
        }

        /// <summary>
        /// The kingdom's boss ("kingdom_id") as the event shows it: its row ("world_boss"), whether it
        /// stands while the event runs ("ready"), the player's damage and rank (none before the first
        /// hit) and the damage all attackers dealt.
        /// </summary>
        [ServerAction("worldBoss:loadBossInfo")]
        private void WorldBossLoadInfo(JsonObject args, Reply reply)
        {
            long now = EventNow();
            JsonObject schedule = WorldBossEvent(now);
            JsonNode boss = KingdomWorldBoss(args["kingdom_id"]);
            JsonObject payload = new JsonObject { ["ready"] = boss != null && WorldNumber(schedule["start_time"]) <= now ? 1 : 0 };
            if (boss != null)
            {
                WorldSetRow(reply, "world_boss", boss);
                JsonObject damage = WorldBossDamage(boss);
                payload["total_damage"] = damage.Sum(d => WorldNumber(d.Value));
                if (damage[_state.Uid.ToString()] != null)
                {
                    long own = WorldNumber(damage[_state.Uid.ToString()]);
                    payload["damage"] = own;
                    payload["rank"] = 1 + damage.Count(d => WorldNumber(d.Value) > own);
                }
            }
            reply.Payload = payload;
        }

        /// <summary>The attackers of the kingdom's boss ("kingdom_id") ranked by their damage, and the player's own row.</summary>
        [ServerAction("WorldBoss:getRank")]
        private void WorldBossRank(JsonObject args, Reply reply)
        {
            JsonNode boss = KingdomWorldBoss(args["kingdom_id"]);
            var ranked = (boss == null ? new JsonObject() : WorldBossDamage(boss)).OrderByDescending(d => WorldNumber(d.Value)).ThenBy(d => long.Parse(d.Key)).Select((d, i) =>
            {
                JsonObject user = KingdomUser(long.Parse(d.Key));
                return PlayerRank(new JsonObject
                {
                    ["uid"] = long.Parse(d.Key), ["name"] = (string)user?["name"], ["portrait"] = WorldNumber(user?["portrait"]),
                    ["power"] = WorldNumber(user?["power"]), ["world_id"] = WorldNumber(user?["world_id"]), ["damage"] = WorldNumber(d.Value),
                }, "damage", i + 1);
            }).ToList();
            JsonObject mine = ranked.FirstOrDefault(r => (string)r["uid"] == _state.Uid.ToString());
            reply.Payload = new JsonObject
            {
                ["ranks"] = new JsonArray(ranked.Select(r => (JsonNode)r).ToArray()),
                ["mine"] = mine?.DeepClone(),
                ["my_score"] = WorldNumber(mine?["score"]),
            };
        }

        /// <summary>
        /// Summons a festival boss with a boss summoner ("item_id", whose para1 names its world_boss row)
        /// onto a free spot ("k", "x", "y": the four tiles a city covers): the item goes, the boss row
        /// ("festival_boss": full health, placed now) and its tile (type 23, the boss's id) come.
        /// </summary>
        [ServerAction("Map:placeFestivalBoss")]
        private void PlaceFestivalBoss(JsonObject args, Reply reply)
        {
            long itemId = WorldNumber(args["item_id"]);
            JsonArray item = LordConfigRow("items", itemId);
            string configId = (LordConfigTable("world_boss") ?? new JsonObject()).FirstOrDefault(r => r.Key != "headers" && item != null && Text(item[1]) == "boss_summoner" && Text(r.Value?[0]) == Text(item[11])).Key;
            JsonObject spot = new JsonObject { ["k"] = WorldNumber(args["k"]), ["x"] = WorldNumber(args["x"]), ["y"] = WorldNumber(args["y"]) };
            if (configId == null || !TeleportFree(spot, new JsonObject()))
            {
                WorldError(reply, 1400040, "no boss can stand there");
                return;
            }
            if (!LordTakeItem(itemId, 1, reply))
            {
                WorldError(reply, 1001, "not enough items");
                return;
            }
            JsonObject world = _state.Section("world");
            JsonArray bosses = EvRows(world, "festival_boss");
            long id = bosses.Select(b => WorldNumber(b?["boss_id"])).DefaultIfEmpty(0).Max() + 1;
            JsonObject boss = new JsonObject { ["boss_id"] = id, ["config_id"] = long.Parse(configId), ["hp"] = 100, ["place_time"] = EventNow(), ["location"] = spot.DeepClone() };
            JsonObject tile = (JsonObject)spot.DeepClone();
            tile["resource_type"] = 23;
            tile["resource_id"] = id;
            tile["owner_id"] = 0;
            bosses.Add(boss);
            ((JsonArray)world["tiles"]).Add(tile);
            WorldSetRow(reply, "festival_boss", boss);
            WorldSetRow(reply, "kingdom_map", tile);
        }

        /// <summary>
        /// Visits the festival's NPC on the tile ("k", "x", "y"; type 25, its festival_visit row by its
        /// resource id): while it has visits left ("resource_amt") one of the visit's cost item goes,
        /// the NPC has one visit less and the visitors march there (no troops) and home.
        /// </summary>
        [ServerAction("PVP:startVisitNpc")]
        private void StartVisitNpc(JsonObject args, Reply reply)
        {
            WorldAdvanceMarches(reply);
            JsonObject tile = WorldTile(args);
            JsonArray visit = tile == null || WorldNumber(tile["resource_type"]) != 25 ? null : LordConfigRow("festival_visit", WorldNumber(tile["resource_id"]));
            if (visit == null || WorldNumber(tile["resource_amt"]) <= 0)
            {
                WorldError(reply, 1200180, "nobody to visit there");
                return;
            }
            if (EvItemCount(WorldNumber(visit[6])) < 1)
            {
                WorldError(reply, 1001, "not enough items");
                return;
            }
            if (WorldMarch(args, "visit", reply, false) == null)
            {
                return;
            }
            LordTakeItem(WorldNumber(visit[6]), 1, reply);
            tile["resource_amt"] = WorldNumber(tile["resource_amt"]) - 1;
            WorldSetRow(reply, "kingdom_map", tile);
        }

        /// <summary>The world boss row of the kingdom, or null.</summary>
        private JsonNode KingdomWorldBoss(JsonNode kingdomId)
        {
            return (_state.Section("world")["world_boss"] as JsonArray ?? new JsonArray()).FirstOrDefault(b => WorldNumber(b?["kingdom_id"]) == WorldNumber(kingdomId));
        }

        /// <summary>The damage each attacker dealt the boss, by uid.</summary>
        private JsonObject WorldBossDamage(JsonNode boss)
        {
            return _state.Section("world")["world_boss_damage"]?[WorldNumber(boss["boss_id"]).ToString()] as JsonObject ?? new JsonObject();
        }
    }
}
