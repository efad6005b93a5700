// Stand-in for the game server's alliance-war matching: when registration has closed, the server
// groups the registered alliances of each kingdom (strongest first), gives the war its fight window
// ("alliance_war" section: "groups", "fight_start_time", "fight_end_time") and tells the players
// ("ac_grouping_finished"); AC:getActivityInfo then reports each alliance's group.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>
        /// The server's matching run (its scheduler calls it once registration is over): the registered
        /// alliances of each kingdom form one group ranked by power, each with the ore left in its
        /// fortress and temple and no score yet; the fight runs from fightStart to fightEnd.
        /// </summary>
        public void GroupAllianceWar(long fightStart, long fightEnd)
        {
            lock (_lock)
            {
                JsonObject war = _state.Section("alliance_war");
                JsonArray registered = war["registered"] as JsonArray ?? new JsonArray();
                JsonArray groups = new JsonArray();
                foreach (IGrouping<long, JsonObject> kingdom in AlRows("alliance")
                    .Where(a => registered.Any(r => AlNum(r) == AlNum(a["alliance_id"])))
                    .GroupBy(a => AlNum(a["world_id"])))
                {
                    JsonArray group = new JsonArray();
                    int rank = 0;
                    foreach (JsonObject alliance in kingdom.OrderByDescending(a => AlNum(a["power"])))
                    {
                        long id = AlNum(alliance["alliance_id"]);
                        long ore = new[] { "alliance_fortress", "alliance_temple" }
                            .Sum(table => AlRows(table).Where(r => AlNum(r["alliance_id"]) == id).Sum(r => AlNum(r["ore"])));
                        group.Add(new JsonObject
                        {
                            ["alliance_id"] = id,
                            ["alliance_name"] = alliance["name"]?.DeepClone(),
                            ["alliance_tag"] = alliance["acronym"]?.DeepClone(),
                            ["symbol_code"] = alliance["symbol_code"]?.DeepClone(),
                            ["world_id"] = kingdom.Key,
                            ["score"] = 0,
                            ["ore"] = ore,
                            ["rank"] = ++rank,
                        });
                    }
                    groups.Add(group);
                }
                war["groups"] = groups;
                war["fight_start_time"] = fightStart;
                war["fight_end_time"] = fightEnd;
                _pendingPushes.Add(new JsonObject { ["cmd"] = "ac_grouping_finished", ["payload"] = new JsonObject() });
            }
        }
    }
}
