// Stand-in for the game server's destiny seal actions (the card board of the event calendar): the
// player's picks, the card plays that walk the board and the reset, answered from the player's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The reward group of the running event (destiny_seal_group).</summary>
        private const long FateSealGroup = 9400;

        /// <summary>The player's board ("fate_seal" section): the picked rewards (destiny_seal_main ids)
        /// with the step each was reached at (0 while not reached), the rewards reached in order and the
        /// plays made so far.</summary>
        private JsonObject FateSeal()
        {
            JsonObject seal = _state.Section("fate_seal");
            if (seal["item_step"] == null)
            {
                seal["item_step"] = new JsonObject();
                seal["reward_steps"] = new JsonArray();
                seal["plays"] = 0;
            }
            return seal;
        }

        private JsonObject FateSealReply(JsonObject seal)
        {
            return new JsonObject
            {
                ["item_step"] = seal["item_step"].DeepClone(),
                ["reward_steps"] = seal["reward_steps"].DeepClone(),
                ["daily_score"] = EvNum(DailySummary()["point"]),
                ["daily_claimed"] = EvNum(seal["daily_claimed_day"]) == EventNow() / EventDay ? 1 : 0,
                ["can_claim_count"] = FateSealRechargeClaims(seal),
            };
        }

        /// <summary>The recharge claims open: one for each get_item_gold of gold bought while the event
        /// runs ("paid_gold", which nothing raises while payment answers unpaid), less those taken.</summary>
        private static long FateSealRechargeClaims(JsonObject seal)
        {
            long gold = EvNum(CityConfigById("destiny_seal_group", FateSealGroup)?["get_item_gold"]);
            return gold <= 0 ? 0 : Math.Max(0, EvNum(seal["paid_gold"]) / gold - EvNum(seal["recharge_claimed"]));
        }

        [ServerAction("fateSeal:getMyInfo")]
        private void FateSealMyInfo(JsonObject args, Reply reply)
        {
            reply.Payload = FateSealReply(FateSeal());
        }

        /// <summary>Saves the picks ("selected"): nine distinct rewards of the group, as many of each
        /// rank as the group allows (rank_N_max); none is reached yet.</summary>
        [ServerAction("fateSeal:saveLottery")]
        private void FateSealSaveLottery(JsonObject args, Reply reply)
        {
            JsonObject seal = FateSeal();
            JsonObject group = CityConfigById("destiny_seal_group", FateSealGroup);
            List<long> ids = (args["selected"] as JsonArray ?? new JsonArray()).Select(EvNum).Distinct().ToList();
            List<JsonObject> rows = ids.Select(id => CityConfigById("destiny_seal_main", id)).ToList();
            bool fits = group != null && rows.All(r => r != null && EvNum(r["group"]) == FateSealGroup)
                && Enumerable.Range(1, 3).All(rank => rows.Count(r => EvNum(r["rank"]) == rank) == EvNum(group["rank_" + rank + "_max"]));
            if (((JsonObject)seal["item_step"]).Count > 0 || !fits)
            {
                EvFail(reply, 1, "picks not allowed");
                return;
            }
            JsonObject steps = new JsonObject();
            foreach (long id in ids)
            {
                steps[id.ToString()] = 0;
            }
            seal["item_step"] = steps;
            seal["reward_steps"] = new JsonArray();
            reply.Payload = FateSealReply(seal);
        }

        /// <summary>One play for the spend items of the next step (spend_number_N): as many cards match
        /// as the play's turn gives (1, 2, 3, 1, ...), and the board moves that many steps (no further
        /// than its end); each step reached gives the not yet reached pick of the highest weight
        /// (then lowest id), whose reward goes to the bag.</summary>
        [ServerAction("fateSeal:open")]
        private void FateSealOpen(JsonObject args, Reply reply)
        {
            JsonObject seal = FateSeal();
            JsonObject group = CityConfigById("destiny_seal_group", FateSealGroup);
            JsonObject steps = (JsonObject)seal["item_step"];
            JsonArray reached = (JsonArray)seal["reward_steps"];
            if (group == null || steps.Count == 0 || reached.Count >= steps.Count)
            {
                EvFail(reply, 1, "nothing to play");
                return;
            }
            if (!EvItem(EvNum(group["spend_item"]), -EvNum(group["spend_number_" + (reached.Count + 1)]), reply))
            {
                EvFail(reply, 2, "not enough items");
                return;
            }
            long plays = EvNum(seal["plays"]);
            seal["plays"] = plays + 1;
            long same = plays % 3 + 1;
            if (same == 3)
            {
                seal["lucky_plays"] = EvNum(seal["lucky_plays"]) + 1;
            }
            JsonArray gained = new JsonArray();
            for (long i = 0; i < same && reached.Count < steps.Count; i++)
            {
                long id = steps.Where(s => EvNum(s.Value) == 0).Select(s => long.Parse(s.Key))
                    .OrderByDescending(k => EvNum(CityConfigById("destiny_seal_main", k)["weight"])).ThenBy(k => k).First();
                JsonObject next = CityConfigById("destiny_seal_main", id);
                reached.Add(id);
                steps[id.ToString()] = reached.Count;
                gained.Add(id);
                EvItem(EvNum(next["reward"]), EvNum(next["number"]), reply);
            }
            JsonObject payload = FateSealReply(seal);
            payload["new_rewards"] = gained;
            payload["delta_step"] = gained.Count;
            payload["open_result"] = same;
            reply.Payload = payload;
        }

        /// <summary>Claims seal cards (the group's spend item): "type" 1 the daily ones (get_item_daily_number),
        /// once a UTC day, when the day's activity points reach get_item_daily_score; 0 a recharge claim
        /// (get_item_number) while one is open.</summary>
        [ServerAction("fateSeal:claim")]
        private void FateSealClaim(JsonObject args, Reply reply)
        {
            JsonObject seal = FateSeal();
            JsonObject group = CityConfigById("destiny_seal_group", FateSealGroup);
            bool daily = EvNum(args["type"]) == 1;
            long today = EventNow() / EventDay;
            bool open = group != null && (daily
                ? EvNum(DailySummary()["point"]) >= EvNum(group["get_item_daily_score"]) && EvNum(seal["daily_claimed_day"]) != today
                : FateSealRechargeClaims(seal) > 0);
            if (!open)
            {
                EvFail(reply, 1, "nothing to claim");
                return;
            }
            if (daily)
            {
                seal["daily_claimed_day"] = today;
            }
            else
            {
                seal["recharge_claimed"] = EvNum(seal["recharge_claimed"]) + 1;
            }
            EvItem(EvNum(group["spend_item"]), EvNum(group[daily ? "get_item_daily_number" : "get_item_number"]), reply);
            reply.Payload = FateSealReply(seal);
        }

        /// <summary>Announces the player's luck (a play that matched three cards) in the kingdom's chat, naming
        /// the player and the event, once for each such play.</summary>
        [ServerAction("fateSeal:sendBroadcast")]
        private void FateSealSendBroadcast(JsonObject args, Reply reply)
        {
            JsonObject seal = FateSeal();
            JsonObject user = AlUser(_state.Uid);
            if (EvNum(seal["lucky_plays"]) <= EvNum(seal["broadcasts"]))
            {
                EvFail(reply, 1, "nothing to announce");
                return;
            }
            seal["broadcasts"] = EvNum(seal["broadcasts"]) + 1;
            // A server announcement (no player's message: the player's own client drops those it did not send itself).
            QueuePush("chat_message", new JsonObject
            {
                ["uid"] = 0,
                ["name"] = "",
                // The kingdom's channel as the client numbers it (ChatManager.KINGDOM_CHANNEL_BASE and the kingdom).
                ["to_channel"] = 1000000000L + EvNum(user["world_id"]),
                ["time"] = EventNow(),
                ["text"] = Text(user["name"]),
                ["loc_key"] = "chat_destiny_seal_announce_description",
                ["loc_param"] = new JsonObject { ["0"] = Text(user["name"]), ["1"] = Text(CityConfigById("destiny_seal_group", FateSealGroup)?["title"]) },
            });
        }

        /// <summary>Starts the board over ("type" 0: with the same picks, none reached; 1: back to picking
        /// them again).</summary>
        [ServerAction("fateSeal:reset")]
        private void FateSealReset(JsonObject args, Reply reply)
        {
            JsonObject seal = FateSeal();
            JsonObject steps = new JsonObject();
            if (EvNum(args["type"]) == 0)
            {
                foreach (KeyValuePair<string, JsonNode> pick in (JsonObject)seal["item_step"])
                {
                    steps[pick.Key] = 0;
                }
            }
            seal["item_step"] = steps;
            seal["reward_steps"] = new JsonArray();
            seal["plays"] = 0;
            reply.Payload = FateSealReply(seal);
        }
    }
}
