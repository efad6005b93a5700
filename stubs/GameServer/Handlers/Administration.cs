// Stand-in for the actions of the game's administration tool, another client of the server (the game
// never sends them): it blocks a player's account and lifts the block, publishes a policy notice, switches
// a feature for the players and holds a player suspect until the phone verification. What they change
// reaches the player with the next login.
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>Blocks the player's account ("reason", "timestamp" its end, below 0 for good): logins are refused.</summary>
        [ServerAction("Admin:banPlayer")]
        private void AdminBanPlayer(JsonObject args, Reply reply)
        {
            JsonObject ban = _state.Section("ban");
            ban["reason"] = args["reason"]?.DeepClone();
            ban["timestamp"] = args["timestamp"]?.DeepClone();
        }

        [ServerAction("Admin:unbanPlayer")]
        private void AdminUnbanPlayer(JsonObject args, Reply reply)
        {
            _state.Section("ban").Clear();
        }

        /// <summary>A policy notice ("id", "title", "body") that the logins bring until the player accepts it.</summary>
        [ServerAction("Admin:publishPolicy")]
        private void AdminPublishPolicy(JsonObject args, Reply reply)
        {
            JsonObject login = _state.Section("init_payload");
            JsonObject policies = login["policies"] as JsonObject ?? new JsonObject();
            policies[Text(args["id"]) ?? string.Empty] = new JsonObject { ["title"] = Text(args["title"]), ["body"] = Text(args["body"]) };
            login["policies"] = policies;
        }

        /// <summary>A feature switch ("key", "value" "1" or "0") of the logins' "func_switch".</summary>
        [ServerAction("Admin:setSwitch")]
        private void AdminSetSwitch(JsonObject args, Reply reply)
        {
            ((JsonObject)_state.Section("init_payload")["func_switch"])[Text(args["key"]) ?? string.Empty] = Text(args["value"]);
        }

        /// <summary>Holds the player suspect ("csc", the country code of their phone): the logins ask for the phone verification.</summary>
        [ServerAction("Admin:holdSuspect")]
        private void AdminHoldSuspect(JsonObject args, Reply reply)
        {
            JsonArray suspects = _state.Table("suspect");
            suspects.Clear();
            suspects.Add(new JsonObject { ["uid"] = _state.Uid, ["csc"] = Text(args["csc"]) });
        }
    }
}
