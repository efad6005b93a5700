// Stand-in for the game server's storage: the player's state, seeded from a JSON file and kept in
// memory (the player is the one of the account that logged in last). "tables" holds the rows by the section names the client's DBManager routes (user_info,
// user_city, city_map, user_consumable, alliance, ...); the other keys hold what the load actions answer.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed class GameState
    {
        private readonly JsonObject _seed;

        private GameState(JsonObject seed)
        {
            _seed = seed;
            SeededUid = (long)seed["uid"];
        }

        public static GameState Load(string seedPath)
        {
            JsonObject seed = JsonNode.Parse(File.ReadAllText(seedPath)) as JsonObject;
            if (seed == null)
            {
                throw new InvalidDataException("the seed " + seedPath + " is not a JSON object");
            }
            return new GameState(seed);
        }

        public string EncryptKey
        {
            get { return (string)_seed["encrypt_key"]; }
        }

        public string TokenSecret
        {
            get { return (string)_seed["token_secret"]; }
        }

        /// <summary>The player's uid; while the action of another client's player is handled, theirs.</summary>
        public long Uid
        {
            get { return ActingUid != 0 ? ActingUid : (long)_seed["uid"]; }
        }

        /// <summary>The seeded player's uid, whose the seed's rows and sections naming no player are.</summary>
        public long SeededUid { get; }

        /// <summary>The player the client plays from now on (the player of the account that logged in).</summary>
        public void Play(long uid)
        {
            _seed["uid"] = uid;
        }

        /// <summary>The player the client plays, even while another client's action is handled.</summary>
        public long PlayerUid
        {
            get { return (long)_seed["uid"]; }
        }

        /// <summary>The player of another client whose action is being handled (0: the player's own).</summary>
        public long ActingUid { get; set; }

        /// <summary>The player's tables by section name.</summary>
        public JsonObject Tables
        {
            get { return Section("tables"); }
        }

        /// <summary>A top-level object of the state, made empty when the seed has none.</summary>
        public JsonObject Section(string name)
        {
            JsonObject section = _seed[name] as JsonObject;
            if (section == null)
            {
                section = new JsonObject();
                _seed[name] = section;
            }
            return section;
        }

        /// <summary>The rows of one table, made empty when the seed has none.</summary>
        public JsonArray Table(string name)
        {
            JsonArray table = Tables[name] as JsonArray;
            if (table == null)
            {
                table = new JsonArray();
                Tables[name] = table;
            }
            return table;
        }
    }
}
