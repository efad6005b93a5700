// Stand-in for the game server's reception sign-in, the anniversary arenas' challenge logs and the
// trading hall's market (the other players' listings bought, the player's own taken back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        #region reception sign-in

        private static readonly Random SignInDice = new Random();

        /// <summary>
        /// The daily sign-in at the reception, once a day ("reception_sign_in" section: the days signed
        /// and the last day): the day's sign_in row (the one of the highest count reached) gives the
        /// items of its drop groups (drop_main rows, each with its chance out of its magnitude and an
        /// amount between its min and max).
        /// </summary>
        [ServerAction("Player:signIn")]
        private void SignIn(JsonObject args, Reply reply)
        {
            JsonObject sign = _state.Section("reception_sign_in");
            long today = EventNow() / EventDay;
            if (sign["day"] != null && EvNum(sign["day"]) == today)
            {
                EvFail(reply, 1, "already signed in today");
                return;
            }
            long times = EvNum(sign["times"]) + 1;
            sign["times"] = times;
            sign["day"] = today;
            JsonObject day = ConfigRows("sign_in").Where(r => EvNum(r["times"]) <= times).OrderBy(r => EvNum(r["times"])).LastOrDefault();
            JsonObject rewards = new JsonObject();
            for (int i = 1; day != null && i <= 4; i++)
            {
                long group = EvNum(day["reward_id_" + i]);
                foreach (JsonObject drop in ConfigRows("drop_main").Where(r => group != 0 && EvNum(r["drop_group_id"]) == group))
                {
                    if (SignInDice.Next(Math.Max(1, (int)EvNum(drop["chance_magnitude"]))) >= EvNum(drop["chance"]))
                    {
                        continue;
                    }
                    long amount = SignInDice.Next((int)EvNum(drop["min_value"]), (int)EvNum(drop["max_value"]) + 1);
                    string item = EvNum(drop["item_id"]).ToString();
                    rewards[item] = EvNum(rewards[item]) + amount;
                    EvItem(EvNum(drop["item_id"]), amount, reply);
                }
            }
            reply.Payload = new JsonObject { ["times"] = times, ["rewards"] = rewards };
        }

        /// <summary>The rows of a config table as {column: value}.</summary>
        private static IEnumerable<JsonObject> ConfigRows(string table)
        {
            JsonObject config = LordConfigTable(table) ?? new JsonObject();
            return config.Where(e => e.Key != "headers").Select(e => CityConfigById(table, long.Parse(e.Key))).Where(r => r != null).ToList();
        }

        #endregion

        #region arena challenge history

        /// <summary>The player's challenge log of an arena ("challenge_history" section): lines of
        /// "time|type|base64 name|seat".</summary>
        private JsonObject ChallengeLog(string arena)
        {
            return new JsonObject { ["list"] = (_state.Section("challenge_history")[arena] as JsonArray ?? new JsonArray()).DeepClone() };
        }

        [ServerAction("anniversary:getChallengeHistory")]
        private void AnniversaryChallengeHistory(JsonObject args, Reply reply)
        {
            reply.Payload = ChallengeLog("anniversary");
        }

        [ServerAction("AnniversaryActivity:getChallengeHistory")]
        private void ContestChallengeHistory(JsonObject args, Reply reply)
        {
            reply.Payload = ChallengeLog("contest");
        }

        #endregion
    }
}
