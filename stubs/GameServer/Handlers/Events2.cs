// Stand-in for the game server's further event actions (Merlin trials' daily chest, ...), answered
// from the player's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        #region Merlin trials daily chest

        /// <summary>Claims a day's chest once: the day must hold one (rewardable 1); the chest of the
        /// battle (merlin_trials_main daily_reward_id, merlin_trials_rewards) goes to the bag.</summary>
        [ServerAction("Merlin:claimDailyReward")]
        private void MerlinClaimDailyReward(JsonObject args, Reply reply)
        {
            JsonArray daily = (JsonArray)MerlinWeek()["daily"];
            long day = EvNum(args["day"]);
            JsonObject entry = day >= 0 && day < daily.Count ? daily[(int)day] as JsonObject : null;
            JsonObject battle = CityConfigById("merlin_trials_main", EvNum(args["battleId"]));
            if (entry == null || EvNum(entry["rewardable"]) != 1 || battle == null)
            {
                EvFail(reply, 1, "no daily reward");
                return;
            }
            entry["rewardable"] = 0;
            JsonObject chest = CityConfigById("merlin_trials_rewards", EvNum(battle["daily_reward_id"]));
            JsonObject items = chest?["Rewards"] as JsonObject;
            if (items != null)
            {
                foreach (KeyValuePair<string, JsonNode> item in items)
                {
                    EvItem(long.Parse(item.Key), EvNum(item.Value), reply);
                }
            }
            reply.Payload = new JsonObject { ["day"] = day };
        }

        #endregion

        #region Merlin tower

        /// <summary>The player's tower run ("magic_tower" section): the floor reached (magic_tower_main
        /// internal id, 0 before the first climb), the highest floor level ever reached, no mine-field stay.</summary>
        private JsonObject MagicTower()
        {
            JsonObject tower = _state.Section("magic_tower");
            if (tower["userData"] == null)
            {
                tower["top_level"] = 0;
                tower["userData"] = new JsonObject
                {
                    ["towerId"] = 0, ["magic"] = 0, ["mineFieldJobId"] = 0, ["mineId"] = 0, ["mineJobId"] = 0,
                    ["maxCapacity"] = 0, ["capacity"] = 0, ["battleCdTime"] = 0, ["canBattle"] = 1, ["showRedPoint"] = 0,
                    ["shopItems"] = new JsonArray(), ["cleared"] = 0, ["version"] = 1,
                };
            }
            return tower;
        }

        /// <summary>The tower event is open; the run and the highest floor reached.</summary>
        [ServerAction("magicTower:getInfo")]
        private void MagicTowerInfo(JsonObject args, Reply reply)
        {
            JsonObject tower = MagicTower();
            reply.Payload = new JsonObject { ["opened"] = "true", ["top_level"] = EvNum(tower["top_level"]), ["userData"] = tower["userData"].DeepClone() };
        }

        /// <summary>Climbs to a floor ("towerId"): only the floor one level above the one reached.</summary>
        [ServerAction("magicTower:climbTower")]
        private void MagicTowerClimb(JsonObject args, Reply reply)
        {
            JsonObject tower = MagicTower();
            JsonObject user = (JsonObject)tower["userData"];
            JsonObject floor = CityConfigById("magic_tower_main", EvNum(args["towerId"]));
            long current = EvNum(CityConfigById("magic_tower_main", EvNum(user["towerId"]))?["level"]);
            if (floor == null || EvNum(floor["level"]) != current + 1)
            {
                EvFail(reply, 1, "not the next floor");
                return;
            }
            user["towerId"] = EvNum(args["towerId"]);
            tower["top_level"] = Math.Max(EvNum(tower["top_level"]), EvNum(floor["level"]));
            reply.Payload = new JsonObject { ["userData"] = user.DeepClone() };
        }

        #endregion
    }
}
