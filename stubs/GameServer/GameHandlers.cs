// Stand-in for the game server's action handling. It takes the bodies the client's network code
// builds ({"class", "method", "params"}; "call"/"commit" with params "op"/"args"; "call"/"init" to
// log in, refused to a blocked player; "call"/"manifest" for the boot's manifest) and answers {"ok": 1, "time": ms, "payload": ...,
// "data": {"set": ..., "del": ...}}: the login answers the account's player's state ("data" holds the
// tables directly), the manifest its operating parameters with this server's own addresses, the load actions
// answer their part of the state, and any other action answers success with an empty payload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    /// <summary>Marks a method of GameHandlers (any file of the partial class) as the handler of an action.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerActionAttribute : Attribute
    {
        public ServerActionAttribute(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public sealed partial class GameHandlers
    {
        public sealed class Reply
        {
            public int Ok = 1;
            public JsonNode Payload = new JsonObject();
            public readonly JsonObject Set = new JsonObject();
            public readonly JsonObject Del = new JsonObject();

            /// <summary>Server messages riding on this reply: {"cmd": push name, "payload": ...}.</summary>
            public readonly JsonArray Push = new JsonArray();
        }

        private readonly JsonArray _pendingPushes = new JsonArray();

        /// <summary>A server message for the player, delivered with the next reply.</summary>
        public void QueuePush(string cmd, JsonNode payload)
        {
            lock (_lock)
            {
                _pendingPushes.Add(new JsonObject { ["cmd"] = cmd, ["payload"] = payload });
            }
        }

        private readonly Reply _pendingRows = new Reply();

        /// <summary>A row the server changed (a "set") or removed (del) for the player outside their requests, delivered with the next reply.</summary>
        private void QueueRow(string table, JsonNode row, bool del = false)
        {
            JsonObject section = del ? _pendingRows.Del : _pendingRows.Set;
            if (!(section[table] is JsonArray rows))
            {
                section[table] = rows = new JsonArray();
            }
            rows.Add(row.DeepClone());
        }

        public delegate void ActionHandler(JsonObject args, Reply reply);

        private readonly GameState _state;
        private readonly Dictionary<string, ActionHandler> _actions = new Dictionary<string, ActionHandler>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        public GameHandlers(GameState state)
        {
            _state = state;
            _actions["call:account"] = BoundAccounts;
            _actions["call:manifest"] = Manifest;
            _actions["player:loadUserBank"] = LoadUserBank;
            _actions["gift:getBigTimeChest"] = BigTimeChest;
            _actions["Wishing:loadData"] = WishingData;
            _actions["Mail:getUnReadCount"] = MailUnreadCount;
            _actions["legend:getHeroList"] = HeroList;
            _actions["anniversary2:getInfo"] = TournamentInfo;
            foreach (MethodInfo method in typeof(GameHandlers).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                ServerActionAttribute action = method.GetCustomAttribute<ServerActionAttribute>();
                if (action != null)
                {
                    _actions[action.Action] = (ActionHandler)method.CreateDelegate(typeof(ActionHandler), this);
                }
            }
        }

        /// <summary>The player's state, as the handlers keep it.</summary>
        public GameState State
        {
            get { return _state; }
        }

        private readonly List<KeyValuePair<string, JsonObject>> _received = new List<KeyValuePair<string, JsonObject>>();

        /// <summary>Every action received so far, in order ("class:method" and its arguments).</summary>
        public List<KeyValuePair<string, JsonObject>> Received()
        {
            lock (_lock)
            {
                return new List<KeyValuePair<string, JsonObject>>(_received);
            }
        }

        /// <summary>The server's own address ("http://127.0.0.1:port"), set when it starts listening.</summary>
        public string BaseUrl { get; set; }

        public JsonObject Handle(JsonObject body)
        {
            string cls = Text(body["class"]);
            string method = Text(body["method"]);
            JsonObject parameters = body["params"] as JsonObject ?? new JsonObject();
            if (string.IsNullOrEmpty(cls) || string.IsNullOrEmpty(method))
            {
                return Error(1, "class and method are required");
            }
            lock (_lock)
            {
                if (cls == "call" && method == "init")
                {
                    return Login(Text(parameters["fpid"]) ?? string.Empty);
                }
                if (cls == "call" && method == "commit")
                {
                    string op = Text(parameters["op"]);
                    if (string.IsNullOrEmpty(op) || op.Split(':').Length != 2)
                    {
                        return Error(2, "op must be class:method");
                    }
                    return Run(op, parameters["args"] as JsonObject ?? new JsonObject());
                }
                return Run(cls + ":" + method, parameters);
            }
        }

        /// <summary>
        /// An action sent by another client of the server (another player's, uid, or the kingdom's
        /// administration tool): it changes the kept state as it would from that player, and the rows
        /// it changes and the pushes it makes for the player (with what that client then posts in the
        /// chat) wait for the player's next reply.
        /// </summary>
        public JsonObject HandleFromOtherClient(string action, JsonObject args, long uid = 0)
        {
            lock (_lock)
            {
                Reply reply = new Reply();
                ActionHandler handler;
                if (action == "call:init")
                {
                    reply.Set["user_info"] = new JsonArray(RecordLogin(uid, DateTimeOffset.UtcNow.ToUnixTimeSeconds()).DeepClone());
                }
                else if (_actions.TryGetValue(action, out handler))
                {
                    _state.ActingUid = uid;
                    try
                    {
                        handler(args, reply);
                        OtherClientFollowUp(action, uid, reply);
                    }
                    finally
                    {
                        _state.ActingUid = 0;
                    }
                }
                foreach (var rows in reply.Set)
                {
                    // Another player's jobs, city and bag are theirs alone.
                    foreach (JsonNode row in (rows.Value as JsonArray ?? new JsonArray()).Where(r => (rows.Key != "job" && rows.Key != "user_city" && rows.Key != "user_consumable") || Text(r?["uid"]) == _state.Uid.ToString()))
                    {
                        QueueRow(rows.Key, row);
                    }
                }
                foreach (var rows in reply.Del)
                {
                    foreach (JsonNode row in rows.Value as JsonArray ?? new JsonArray())
                    {
                        QueueRow(rows.Key, row, true);
                    }
                }
                return ToJson(reply);
            }
        }

        /// <summary>The success answer to an action without a body of its own (a plain GET or a form post).</summary>
        public JsonObject Success()
        {
            return ToJson(new Reply());
        }

        private JsonObject Run(string action, JsonObject args)
        {
            // The payment service's notices of a paid purchase reach the server from that service alone
            // (HandleFromOtherClient), never from a game client.
            if (action.StartsWith("Payment:", StringComparison.OrdinalIgnoreCase))
            {
                return Error(3, "not a game client's action");
            }
            Reply reply = new Reply();
            _received.Add(new KeyValuePair<string, JsonObject>(action, (JsonObject)args.DeepClone()));
            FinishDueJobs(reply);
            ActionHandler handler;
            if (_actions.TryGetValue(action, out handler))
            {
                handler(args, reply);
            }
            foreach (var queued in _pendingRows.Set)
            {
                if (!(reply.Set[queued.Key] is JsonArray rows))
                {
                    reply.Set[queued.Key] = rows = new JsonArray();
                }
                foreach (JsonNode row in (JsonArray)queued.Value)
                {
                    rows.Insert(0, row.DeepClone());
                }
            }
            foreach (var queued in _pendingRows.Del)
            {
                if (!(reply.Del[queued.Key] is JsonArray rows))
                {
                    reply.Del[queued.Key] = rows = new JsonArray();
                }
                foreach (JsonNode row in (JsonArray)queued.Value)
                {
                    rows.Add(row.DeepClone());
                }
            }
            _pendingRows.Set.Clear();
            _pendingRows.Del.Clear();
            WorldTotalTroops(reply.Set["user_city"] as JsonArray);
            while (_pendingPushes.Count > 0)
            {
                JsonNode push = _pendingPushes[0];
                _pendingPushes.RemoveAt(0);
                reply.Push.Add(push);
            }
            return ToJson(reply);
        }

        /// <summary>
        /// The login of an account ("fpid"): session token, the account's player, kingdom and every
        /// table of the player; a blocked player (the state's "ban" section: "reason", "timestamp" its
        /// end, below 0 for good) gets an error whose payload's "ban" names the player, the reason and
        /// the end.
        /// </summary>
        private JsonObject Login(string account)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            SignIn(account);
            JsonObject ban = _state.Section("ban");
            if (ban["reason"] != null)
            {
                JsonObject blocked = (JsonObject)ban.DeepClone();
                blocked["username"] = Text(PlatformPlayerRow()?["name"]);
                return new JsonObject
                {
                    ["ok"] = 0,
                    ["time"] = now,
                    ["payload"] = new JsonObject { ["errno"] = 1, ["errmsg"] = "account blocked", ["ban"] = blocked },
                };
            }
            StampResources(now / 1000);
            RecordLogin(_state.Uid, now / 1000);
            FinishDueJobs(new Reply());
            JsonObject payload = (JsonObject)_state.Section("init_payload").DeepClone();
            payload["token"] = SessionToken.Create(_state.Uid, _state.TokenSecret, now / 1000);
            payload["user"] = new JsonObject { ["uid"] = _state.Uid };
            payload["kingdom"] = _state.Section("kingdom").DeepClone();
            payload["city_ids"] = new JsonArray(_state.Table("user_city").Where(c => Text(c?["uid"]) == _state.Uid.ToString()).Select(c => c["city_id"].DeepClone()).ToArray());
            JsonObject tables = PlayerTables();
            WorldTotalTroops(tables["user_city"] as JsonArray);
            return new JsonObject
            {
                ["ok"] = 1,
                ["time"] = now,
                ["payload"] = payload,
                ["data"] = tables,
            };
        }

        /// <summary>A player's login: their "last_login" (the alliance counts members active by it).</summary>
        private JsonObject RecordLogin(long uid, long nowSeconds)
        {
            JsonObject user = null;
            foreach (JsonNode row in _state.Table("user_info"))
            {
                if (row is JsonObject candidate && Text(candidate["uid"]) == uid.ToString())
                {
                    user = candidate;
                }
            }
            user["last_login"] = nowSeconds;
            return user;
        }

        /// <summary>
        /// Resource amounts the seed leaves undated ("utime" 0) count from the first login on.
        /// </summary>
        private void StampResources(long nowSeconds)
        {
            foreach (JsonNode city in _state.Table("user_city"))
            {
                JsonObject resources = city == null ? null : city["resources"] as JsonObject;
                if (resources != null && (resources["utime"] == null || resources["utime"].ToJsonString() == "0"))
                {
                    resources["utime"] = nowSeconds;
                }
            }
        }

        /// <summary>
        /// The manifest the client's boot asks for: the seed's "manifest" section (app version state,
        /// config and bundle versions, translation versions, encryption flag) with every address pointing
        /// at this server: the CDN list and the translation files' base_url.
        /// </summary>
        private void Manifest(JsonObject args, Reply reply)
        {
            JsonObject manifest = (JsonObject)_state.Section("manifest").DeepClone();
            manifest["cdn"] = new JsonArray(BaseUrl, BaseUrl);
            JsonObject translate = manifest["translate"] as JsonObject ?? new JsonObject();
            translate["base_url"] = BaseUrl + AssetFiles.LanguagePath;
            manifest["translate"] = translate;
            reply.Payload = manifest;
        }

        /// <summary>The social accounts bound to the game account (the seed's are the seeded player's), "account_name_N"/"account_type_N"/"account_mtime_N".</summary>
        private void BoundAccounts(JsonObject args, Reply reply)
        {
            JsonObject payload = new JsonObject();
            JsonArray accounts = (_state.Uid == _state.SeededUid ? _state.Section("accounts")["list"] as JsonArray : null) ?? new JsonArray();
            for (int i = 0; i < accounts.Count && i < 5; i++)
            {
                JsonObject account = accounts[i] as JsonObject;
                if (account == null)
                {
                    continue;
                }
                payload["account_name_" + (i + 1)] = Text(account["name"]);
                payload["account_type_" + (i + 1)] = Text(account["type"]);
                payload["account_mtime_" + (i + 1)] = Text(account["mtime"]);
            }
            reply.Payload = payload;
        }

        /// <summary>The player's vault rows, as the payload the vault code stores.</summary>
        private void LoadUserBank(JsonObject args, Reply reply)
        {
            reply.Payload = _state.Table("user_bank").DeepClone();
        }

        /// <summary>The big timer chest; a payload with "ret" means there is none.</summary>
        private void BigTimeChest(JsonObject args, Reply reply)
        {
            JsonObject chest = _state.Section("big_timer_chest");
            reply.Payload = chest.Count > 0 ? chest.DeepClone() : new JsonObject { ["ret"] = 0 };
        }

        private void WishingData(JsonObject args, Reply reply)
        {
            reply.Payload = _state.Section("wishing").DeepClone();
        }

        /// <summary>Unread mails by category id.</summary>
        private void MailUnreadCount(JsonObject args, Reply reply)
        {
            reply.Payload = _state.Section("mail_unread").DeepClone();
        }

        /// <summary>The hero cards, as the "legend" table.</summary>
        private void HeroList(JsonObject args, Reply reply)
        {
            reply.Set["legend"] = _state.Table("legend").DeepClone();
        }

        /// <summary>The tournament's schedule and sign-up state ("conf" with its "phases"), its rounds' progress and
        /// the player's placings and cheer-ups, as the game start loads it.</summary>
        private void TournamentInfo(JsonObject args, Reply reply)
        {
            reply.Payload = TournamentInfoPayload();
        }

        private static JsonObject ToJson(Reply reply)
        {
            JsonObject data = new JsonObject { ["set"] = reply.Set, ["del"] = reply.Del };
            if (reply.Push.Count > 0)
            {
                data["push"] = reply.Push;
            }
            return new JsonObject
            {
                ["ok"] = reply.Ok,
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["payload"] = reply.Payload,
                ["data"] = data,
            };
        }

        private static JsonObject Error(int errno, string errmsg)
        {
            return new JsonObject
            {
                ["ok"] = 0,
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["payload"] = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg },
            };
        }

        private static string Text(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            JsonValue value = node as JsonValue;
            string text;
            if (value != null && value.TryGetValue(out text))
            {
                return text;
            }
            return node.ToJsonString();
        }
    }
}
