// Stand-in for what another player's client does by itself once the server has answered its action
// (HandleFromOtherClient): the chat messages it posts, which reach the player as the "chat_message"
// push.
using System;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>An alliance's chat channel is this and the alliance's id (as the client numbers it).</summary>
        private const long AllianceChatChannelBase = 2000000000L;

        /// <summary>
        /// The other client's follow-up of its answered action: a rally it started is told in its
        /// alliance's chat, as the game's MarchSystem.StartRally does: the rally's id as the text,
        /// its target in the text's parameters and a trace that opens the rally.
        /// </summary>
        private void OtherClientFollowUp(string action, long uid, Reply reply)
        {
            if (action != "Rally:startRally" || reply.Ok != 1 || !(reply.Set["rally"] is JsonArray rallies) || rallies.Count == 0)
            {
                return;
            }
            JsonNode rally = rallies[rallies.Count - 1];
            JsonObject user = KingdomUser(uid);
            string rallyId = WorldNumber(rally["rally_id"]).ToString();
            QueuePush("chat_message", new JsonObject
            {
                ["uid"] = uid,
                ["name"] = (user?["name"] ?? "").DeepClone(),
                ["from_channel"] = WorldNumber(user?["channel_id"]),
                ["to_channel"] = AllianceChatChannelBase + WorldNumber(rally["owner_alliance_id"]),
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["text"] = rallyId,
                ["loc_key"] = Text(rally["subtype"]) == "TYPE_RALLY_SUPER" ? "chat_alliance_mega_rally_started_description" : "chat_alliance_rally_started_description",
                ["loc_param"] = new JsonObject { ["x,y"] = WorldNumber(rally["location"]?["x"]) + "," + WorldNumber(rally["location"]?["y"]) },
                // The trace's type is the client's ChatTraceData.TraceType.Rally.
                ["trace"] = new JsonObject { ["type"] = 2, ["speaker"] = 0, ["data"] = new JsonArray(rallyId) },
            });
        }
    }
}
