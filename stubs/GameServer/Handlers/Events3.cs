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
