// Stand-in for the game server's recall event and its rebate. The event runs from a day before it is
// first asked for, for 30 days; the players away return_player_not_login_days_min days or more (game_config)
// when it is set up are its returning players (type 1) once they come back, the others recall them (type 0)
// with their codes. The state's "recall" section keeps each player's part by uid ("players": a recaller's
// code and claimed rewards; a returning player's recaller, return time and claims; a recalled player's
// activity points), the seed's holding the seeded player's and the friends they recalled before; its
// "callback_payment_return" holds the returning players' rebate: the tiers and each one's paid sum.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The title an activated returning player claims (lord_title_main).</summary>
        private const string ReturningKingTitle = "lord_title_returning_king";

        /// <summary>The event: its window, switches, days to recall and to play back, and the players it calls back.</summary>
        private JsonObject Recall()
        {
            JsonObject recall = _state.Section("recall");
            if (recall["start_time"] == null)
            {
                long now = EventNow();
                long away = AlGameConfig("return_player_not_login_days_min") * EventDay;
                recall["start_time"] = now - EventDay;
                recall["end_time"] = now + 30 * EventDay;
                recall["call_switch"] = 1;
                recall["paused"] = 0;
                recall["call_days"] = 7;
                recall["back_days"] = 7;
                recall["back_users"] = new JsonArray(_state.Table("user_info").OfType<JsonObject>()
                    .Where(u => EvNum(u["last_login"]) <= now - away).Select(u => (JsonNode)EvNum(u["uid"])).ToArray());
            }
            return recall;
        }

        /// <summary>A player's part of the event; a recaller's code is made once ("R" and the uid) when the seed has none.</summary>
        private JsonObject RecallPlayer(long uid)
        {
            JsonObject players = Recall()["players"] as JsonObject;
            if (players == null)
            {
                Recall()["players"] = players = new JsonObject();
            }
            if (!(players[uid.ToString()] is JsonObject player))
            {
                players[uid.ToString()] = player = new JsonObject();
            }
            if (RecallType(uid) == 0 && player["code"] == null)
            {
                player["code"] = "R" + uid;
            }
            return player;
        }

        /// <summary>1 for a player the event calls back, 0 for one who recalls.</summary>
        private long RecallType(long uid)
        {
            return ((JsonArray)Recall()["back_users"]).Any(u => EvNum(u) == uid) ? 1 : 0;
        }

        /// <summary>The players back by the recaller's code.</summary>
        private List<KeyValuePair<long, JsonObject>> Recalled(long uid)
        {
            return (Recall()["players"] as JsonObject ?? new JsonObject()).Where(p => EvNum(p.Value?["call_uid"]) == uid)
                .Select(p => new KeyValuePair<long, JsonObject>(long.Parse(p.Key), (JsonObject)p.Value)).ToList();
        }

        /// <summary>A recaller's activity points: their recalled players' together.</summary>
        private long RecallActiveValue(long uid)
        {
            return Recalled(uid).Sum(p => EvNum(p.Value["active_value"]));
        }

        /// <summary>When a returning player came back: their first request during the event (the seed's recalled friends at its start).</summary>
        private long RecallBackTime(long uid, JsonObject player)
        {
            if (player["back_time"] == null)
            {
                player["back_time"] = uid == _state.Uid && EvNum(player["call_uid"]) == 0 ? EventNow() : EvNum(Recall()["start_time"]);
            }
            return EvNum(player["back_time"]);
        }

        /// <summary>The player's own part as the client reads it: a recaller's code, recall count, activity and claims; a returning player's recaller, return, login days and claims.</summary>
        private JsonObject RecallMine()
        {
            long uid = _state.Uid;
            JsonObject player = RecallPlayer(uid);
            if (RecallType(uid) == 0)
            {
                return new JsonObject
                {
                    ["type"] = 0, ["code"] = player["code"].DeepClone(), ["call_number"] = Recalled(uid).Count,
                    ["call_number_reward"] = player["call_number_reward"]?.DeepClone() ?? new JsonArray(),
                    ["active_value"] = RecallActiveValue(uid), ["active_reward"] = player["active_reward"]?.DeepClone() ?? new JsonArray(),
                };
            }
            long back = RecallBackTime(uid, player);
            return new JsonObject
            {
                ["type"] = 1, ["call_uid"] = EvNum(player["call_uid"]), ["claim_lord_title"] = EvNum(player["claim_lord_title"]), ["back_time"] = back,
                ["cumulative_login"] = (EventNow() - back) / EventDay + 1,
                ["cumulative_login_reward"] = player["cumulative_login_reward"]?.DeepClone() ?? new JsonArray(),
            };
        }

        /// <summary>The claimed ids of a list of the player's part, made when missing.</summary>
        private static JsonArray RecallClaims(JsonObject player, string key)
        {
            if (!(player[key] is JsonArray claims))
            {
                player[key] = claims = new JsonArray();
            }
            return claims;
        }

        /// <summary>A player's row in a list: uid, name, portrait, title and alliance.</summary>
        private JsonObject RecallUser(long uid)
        {
            JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(u => EvNum(u["uid"]) == uid) ?? new JsonObject();
            JsonObject alliance = AlRow(EvNum(user["alliance_id"]));
            return new JsonObject
            {
                ["uid"] = uid, ["name"] = Text(user["name"]), ["icon"] = string.Empty, ["portrait"] = EvNum(user["portrait"]), ["lord_title"] = EvNum(user["lord_title"]),
                ["tag"] = Text(alliance?["acronym"]) ?? string.Empty, ["alliance_name"] = Text(alliance?["name"]) ?? string.Empty,
            };
        }

        /// <summary>Refuses a player of the other side of the event; true when the player may go on.</summary>
        private bool RecallSide(long type, Reply reply)
        {
            if (RecallType(_state.Uid) != type)
            {
                EvFail(reply, 1, type == 0 ? "only a recaller can do that" : "only a returning player can do that");
                return false;
            }
            return true;
        }

        /// <summary>Whether the returning player has given a recaller's code (or the event asks for none).</summary>
        private bool RecallActivated(JsonObject player)
        {
            return EvNum(player["call_uid"]) > 0 || EvNum(Recall()["call_switch"]) == 0;
        }

        [ServerAction("CB:getActivityInfo")]
        private void RecallActivity(JsonObject args, Reply reply)
        {
            JsonObject payload = (JsonObject)Recall().DeepClone();
            payload.Remove("back_users");
            payload.Remove("players");
            JsonObject mine = RecallMine();
            payload["type"] = mine["type"].DeepClone();
            payload["call_number"] = mine["call_number"]?.DeepClone() ?? 0;
            payload["my_info"] = mine;
            reply.Payload = payload;
        }

        [ServerAction("CB:getMyInfo")]
        private void RecallMyInfo(JsonObject args, Reply reply)
        {
            reply.Payload = RecallMine();
        }

        /// <summary>The players the recaller may call back: those away when the event was set up who have not come back.</summary>
        [ServerAction("CB:getBackUser")]
        private void RecallBackUsers(JsonObject args, Reply reply)
        {
            if (!RecallSide(0, reply))
            {
                return;
            }
            JsonObject players = Recall()["players"] as JsonObject ?? new JsonObject();
            JsonArray list = new JsonArray();
            foreach (long uid in ((JsonArray)Recall()["back_users"]).Select(u => EvNum(u)))
            {
                if (uid == _state.Uid || players[uid.ToString()]?["back_time"] != null || EvNum(players[uid.ToString()]?["call_uid"]) > 0)
                {
                    continue;
                }
                JsonObject row = RecallUser(uid);
                row["last_login_time"] = EvNum(_state.Table("user_info").OfType<JsonObject>().First(u => EvNum(u["uid"]) == uid)["last_login"]);
                list.Add(row);
            }
            reply.Payload = list;
        }

        /// <summary>The players back by the recaller's code with their activity points of today and in all.</summary>
        [ServerAction("CB:getCallUserActiveList")]
        private void RecallActiveList(JsonObject args, Reply reply)
        {
            if (!RecallSide(0, reply))
            {
                return;
            }
            JsonArray list = new JsonArray();
            foreach (var recalled in Recalled(_state.Uid))
            {
                JsonObject row = RecallUser(recalled.Key);
                row["active_value"] = EvNum(recalled.Value["active_value"]);
                row["active_total_value"] = Math.Max(EvNum(recalled.Value["active_total_value"]), EvNum(recalled.Value["active_value"]));
                row["active_time"] = RecallBackTime(recalled.Key, recalled.Value);
                list.Add(row);
            }
            reply.Payload = list;
        }

        /// <summary>Claims the reward of a recall count the player has reached (callback_number_reward's num), once.</summary>
        [ServerAction("CB:claimCallNumberReward")]
        private void RecallClaimNumberReward(JsonObject args, Reply reply)
        {
            if (!RecallSide(0, reply))
            {
                return;
            }
            long count = EvNum(args["call_number"]);
            long id = (LordConfigTable("callback_number_reward") ?? new JsonObject()).Where(e => e.Key != "headers" && EvNum((e.Value as JsonArray)?[1]) == count)
                .Select(e => long.Parse(e.Key)).FirstOrDefault();
            RecallClaim(RecallClaims(RecallPlayer(_state.Uid), "call_number_reward"), id, "callback_number_reward", id > 0 && Recalled(_state.Uid).Count >= count, reply);
        }

        /// <summary>Claims a chest of the recalled players' activity (callback_active_reward, "step_value" its id) the recaller's points reach, once.</summary>
        [ServerAction("CB:claimCallActiveReward")]
        private void RecallClaimActiveReward(JsonObject args, Reply reply)
        {
            if (!RecallSide(0, reply))
            {
                return;
            }
            long id = EvNum(args["step_value"]);
            JsonObject chest = CityConfigById("callback_active_reward", id);
            RecallClaim(RecallClaims(RecallPlayer(_state.Uid), "active_reward"), id, "callback_active_reward", chest != null && RecallActiveValue(_state.Uid) >= EvNum(chest["active_score"]), reply);
        }

        /// <summary>A returning player gives a recaller's code while the recall days last: the recaller counts them.</summary>
        [ServerAction("CB:active")]
        private void RecallActivate(JsonObject args, Reply reply)
        {
            if (!RecallSide(1, reply))
            {
                return;
            }
            JsonObject player = RecallPlayer(_state.Uid);
            string code = Text(args["code"]) ?? string.Empty;
            long recaller = (Recall()["players"] as JsonObject).Where(p => string.Equals(Text(p.Value?["code"]), code, StringComparison.OrdinalIgnoreCase))
                .Select(p => long.Parse(p.Key)).FirstOrDefault(uid => RecallType(uid) == 0);
            if (EvNum(player["call_uid"]) > 0 || recaller == 0 || EventNow() > EvNum(Recall()["start_time"]) + EvNum(Recall()["call_days"]) * EventDay)
            {
                EvFail(reply, 2, "the code cannot be given");
                return;
            }
            player["call_uid"] = recaller;
            reply.Payload = RecallMine();
        }

        /// <summary>An activated returning player claims the returning king's title, for good, once.</summary>
        [ServerAction("CB:claimLordTitle")]
        private void RecallClaimLordTitle(JsonObject args, Reply reply)
        {
            if (!RecallSide(1, reply))
            {
                return;
            }
            JsonObject player = RecallPlayer(_state.Uid);
            string title = (LordConfigTable("lord_title_main") ?? new JsonObject()).Where(e => Text((e.Value as JsonArray)?[0]) == ReturningKingTitle).Select(e => e.Key).FirstOrDefault();
            if (!RecallActivated(player) || EvNum(player["claim_lord_title"]) > 0 || title == null)
            {
                EvFail(reply, 3, "the title cannot be claimed");
                return;
            }
            player["claim_lord_title"] = long.Parse(title);
            OwnSection("lord_titles")[title] = -1;
            reply.Payload = RecallMine();
        }

        /// <summary>An activated returning player claims the reward of a day of logins back (return_login_rewards, "reward_id"), once.</summary>
        [ServerAction("CB:claimCumulativeLoginReward")]
        private void RecallClaimLoginReward(JsonObject args, Reply reply)
        {
            if (!RecallSide(1, reply))
            {
                return;
            }
            JsonObject player = RecallPlayer(_state.Uid);
            long id = EvNum(args["reward_id"]);
            JsonObject day = CityConfigById("return_login_rewards", id);
            bool reached = day != null && RecallActivated(player) && EvNum(day["day"]) <= EvNum(RecallMine()["cumulative_login"]);
            RecallClaim(RecallClaims(player, "cumulative_login_reward"), id, "return_login_rewards", reached, reply);
        }

        /// <summary>An activated returning player opens a chest of today's activity points (return_daily_active_rewards, "chest_id")
        /// the points reach, once (the daily activity's "cb_opened").</summary>
        [ServerAction("CB:claimActiveReward")]
        private void RecallClaimScoreReward(JsonObject args, Reply reply)
        {
            if (!RecallSide(1, reply))
            {
                return;
            }
            long id = EvNum(args["chest_id"]);
            JsonObject chest = CityConfigById("return_daily_active_rewards", id);
            JsonObject summary = DailySummary();
            bool reached = chest != null && RecallActivated(RecallPlayer(_state.Uid)) && EvNum(summary["point"]) >= EvNum(chest["daily_active_score"]);
            if (!RecallClaim(RecallClaims(summary, "cb_opened"), id, "return_daily_active_rewards", reached, reply))
            {
                return;
            }
            reply.Set["daily_quest"] = new JsonArray(summary.DeepClone());
        }

        /// <summary>Claims a reward row once when reached: its "Rewards" go to the bag and the player's part is answered.</summary>
        private bool RecallClaim(JsonArray claims, long id, string table, bool reached, Reply reply)
        {
            if (!reached || claims.Any(c => EvNum(c) == id))
            {
                EvFail(reply, 4, "that reward cannot be claimed");
                return false;
            }
            claims.Add(id);
            reply.Set["user_consumable"] = GrantItems(CityConfigById(table, id)["Rewards"] as JsonObject);
            reply.Payload = RecallMine();
            return true;
        }

        /// <summary>The returning player's rebate: its tiers within the event's recall days, and the player's paid sum and tiers collected.</summary>
        private JsonObject RecallRebate()
        {
            JsonObject rebate = _state.Section("callback_payment_return");
            JsonObject mine = (rebate["players"] as JsonObject)?[_state.Uid.ToString()] as JsonObject ?? new JsonObject();
            return new JsonObject
            {
                ["ret"] = 1,
                ["payment_return_info"] = new JsonObject
                {
                    ["start_time"] = Recall()["start_time"].DeepClone(), ["end_time"] = Recall()["end_time"].DeepClone(),
                    ["call_days"] = Recall()["call_days"].DeepClone(), ["rewards"] = rebate["rewards"]?.DeepClone(),
                },
                ["user_payment_return_info"] = new JsonObject { ["total_payment"] = EvNum(mine["total_payment"]), ["has_gain_rewards"] = mine["has_gain_rewards"]?.DeepClone() ?? new JsonArray() },
            };
        }

        [ServerAction("CB:getPaymentReturnInfo")]
        private void RecallRebateInfo(JsonObject args, Reply reply)
        {
            if (RecallSide(1, reply))
            {
                reply.Payload = RecallRebate();
            }
        }

        /// <summary>Collects a rebate tier ("step") the returning player's paid sum reaches, once; its items come.</summary>
        [ServerAction("CB:gainPaymentReturnRewards")]
        private void RecallRebateCollect(JsonObject args, Reply reply)
        {
            if (!RecallSide(1, reply))
            {
                return;
            }
            JsonObject rebate = _state.Section("callback_payment_return");
            JsonObject mine = (rebate["players"] as JsonObject)?[_state.Uid.ToString()] as JsonObject;
            if (!CollectPaymentReturnTier(rebate["rewards"] as JsonObject, mine, EvNum(args["step"]), 5, reply))
            {
                return;
            }
            JsonObject info = RecallRebate();
            info.Remove("payment_return_info");
            reply.Payload = info;
        }
    }
}
