// Stand-in for the game server's world boss event (the kingdom giant): its schedule in the event list
// and its next one, the kingdom's boss as the event shows it (the player's damage, rank and the damage
// all attackers dealt, from the world section's "world_boss_damage") and the attackers' damage ranking.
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
            JsonNode boss = (_state.Section("world")["world_boss"] as JsonArray ?? new JsonArray()).FirstOrDefault(b => WorldNumber(b?["kingdom_id"]) == WorldNumber(args["kingdom_id"]));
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
            JsonNode boss = (_state.Section("world")["world_boss"] as JsonArray ?? new JsonArray()).FirstOrDefault(b => WorldNumber(b?["kingdom_id"]) == WorldNumber(args["kingdom_id"]));
            var users = new System.Collections.Generic.Dictionary<string, JsonObject>();
            foreach (JsonObject user in _state.Table("user_info").Concat(_state.Section("world")["users"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                users.TryAdd(WorldNumber(user["uid"]).ToString(), user);
            }
            var ranked = (boss == null ? new JsonObject() : WorldBossDamage(boss)).OrderByDescending(d => WorldNumber(d.Value)).ThenBy(d => long.Parse(d.Key)).Select((d, i) =>
            {
                users.TryGetValue(d.Key, out JsonObject user);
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

        /// <summary>The damage each attacker dealt the boss, by uid.</summary>
        private JsonObject WorldBossDamage(JsonNode boss)
        {
            return _state.Section("world")["world_boss_damage"]?[WorldNumber(boss["boss_id"]).ToString()] as JsonObject ?? new JsonObject();
        }
    }
}
