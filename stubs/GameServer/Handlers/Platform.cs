// Stand-in for the game server's session and platform actions: the player's settings, language and
// tutorial points, the accepted policy notices, gift codes, the phone verification of a suspect player,
// the identity check, the account migrate codes and the store order step (the order is created;
// payment is never taken here).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private const string GiftCodeUnknown = "1100030";
        private const string GiftCodeUsed = "1100040";

        /// <summary>A refused identity code: the client's error box shows it (an error number ending in 1 would show nothing).</summary>
        private const string IdentityCodeRefused = "1300010";

        private JsonObject PlatformPlayerRow()
        {
            foreach (JsonNode row in _state.Table("user_info"))
            {
                if (row != null && (long)row["uid"] == _state.Uid)
                {
                    return (JsonObject)row;
                }
            }
            return null;
        }

        /// <summary>The player's row after a change, as the "set" section carries it.</summary>
        private void SetPlayer(Reply reply)
        {
            reply.Set["user_info"] = new JsonArray(PlatformPlayerRow().DeepClone());
        }

        /// <summary>Switches of the player ("setting": {"id": 0|1}); the changed row goes back.</summary>
        [ServerAction("Player:setSetting")]
        private void SetSetting(JsonObject args, Reply reply)
        {
            JsonObject player = PlatformPlayerRow();
            JsonObject settings = player["setting"] as JsonObject ?? new JsonObject();
            if (args["setting"] is JsonObject changes)
            {
                foreach (var change in changes)
                {
                    settings[change.Key] = change.Value == null ? null : change.Value.DeepClone();
                }
            }
            player["setting"] = settings;
            SetPlayer(reply);
        }

        [ServerAction("Player:setLanguage")]
        private void SetLanguage(JsonObject args, Reply reply)
        {
            PlatformPlayerRow()["language"] = Text(args["lang"]);
            SetPlayer(reply);
        }

        /// <summary>
        /// A gift code of the state's "gift_codes" ({"CODE": {"gold": n}}) pays once: its gold is added
        /// to the player's row; an unknown or used code answers the client's error numbers.
        /// </summary>
        [ServerAction("player:exchangeCode")]
        private void ExchangeCode(JsonObject args, Reply reply)
        {
            string code = (Text(args["code"]) ?? string.Empty).ToUpperInvariant();
            JsonObject gift = _state.Section("gift_codes")[code] as JsonObject;
            JsonObject used = _state.Section("gift_codes_used");
            if (gift == null || used[code] != null)
            {
                reply.Ok = 0;
                reply.Payload = new JsonObject { ["errno"] = gift == null ? GiftCodeUnknown : GiftCodeUsed, ["errmsg"] = "gift code " + code + (gift == null ? " is unknown" : " was used") };
                return;
            }
            used[code] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject player = PlatformPlayerRow();
            player["gold"] = (long)player["gold"] + (long)gift["gold"];
            SetPlayer(reply);
        }

        /// <summary>
        /// The rating's reward: the items of the state's "comment_reward" ({item id: count}) join the
        /// lord's bag, once a player (the players rewarded are kept in "comment_rewarded"; a later rating brings nothing).
        /// </summary>
        [ServerAction("gift:commentReward")]
        private void CommentReward(JsonObject args, Reply reply)
        {
            JsonObject rewarded = _state.Section("comment_rewarded");
            if (rewarded[_state.Uid.ToString()] != null)
            {
                return;
            }
            rewarded[_state.Uid.ToString()] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var item in _state.Section("comment_reward"))
            {
                LordGiveItem(long.Parse(item.Key), (long)item.Value, reply);
            }
        }

        /// <summary>
        /// Texts a code to the phone (kept in "suspect_codes") and records the number on the player's
        /// suspect row (the "suspect" table holds the player while the server asks for the verification).
        /// </summary>
        [ServerAction("suspect:sentCertCode")]
        private void SendCertCode(JsonObject args, Reply reply)
        {
            string phone = Text(args["tel"]);
            _state.Section("suspect_codes")[phone] = new Random().Next(100000, 999999).ToString();
            JsonArray suspects = _state.Table("suspect");
            suspects.Clear();
            suspects.Add(new JsonObject { ["uid"] = _state.Uid, ["csc"] = Text(args["csc"]), ["phone"] = phone });
            reply.Set["suspect"] = suspects.DeepClone();
        }

        /// <summary>status 1: the code texted to that phone, the suspect row goes; -2: no code was texted; 0: wrong code.</summary>
        [ServerAction("suspect:checkOfflineAnswer")]
        private void CheckOfflineAnswer(JsonObject args, Reply reply)
        {
            string sent = Text(_state.Section("suspect_codes")[Text(args["tel"]) ?? string.Empty]);
            int status = sent == null ? -2 : sent == Text(args["code"]) ? 1 : 0;
            if (status == 1)
            {
                _state.Section("suspect_codes").Remove(Text(args["tel"]));
                _state.Table("suspect").Clear();
                reply.Del["suspect"] = new JsonArray(new JsonObject { ["uid"] = _state.Uid });
            }
            reply.Payload = new JsonObject { ["status"] = status };
        }

        /// <summary>The identity check's code texted to the phone ("tel"), kept in "identity_codes" until it is used.</summary>
        [ServerAction("UserIdentity:sentCertCode")]
        private void SendIdentityCode(JsonObject args, Reply reply)
        {
            _state.Section("identity_codes")[Text(args["tel"]) ?? string.Empty] = new Random().Next(100000, 999999).ToString();
        }

        /// <summary>
        /// The identity check: the code texted to that phone passes (the name, identity number and
        /// phone are kept in "identity", the code is used up and the logins ask no more); another is refused.
        /// </summary>
        [ServerAction("UserIdentity:identify")]
        private void Identify(JsonObject args, Reply reply)
        {
            string phone = Text(args["tel"]) ?? string.Empty;
            string sent = Text(_state.Section("identity_codes")[phone]);
            if (sent == null || sent != Text(args["code"]))
            {
                reply.Ok = 0;
                reply.Payload = new JsonObject { ["errno"] = IdentityCodeRefused, ["errmsg"] = sent == null ? "no code was texted to " + phone : "wrong code" };
                return;
            }
            _state.Section("identity_codes").Remove(phone);
            JsonObject identity = _state.Section("identity");
            identity["name"] = Text(args["name"]);
            identity["id_number"] = Text(args["id_number"]);
            identity["tel"] = phone;
            _state.Section("init_payload")["is_certifying_required"] = 0;
        }

        /// <summary>The point the player reached in a tutorial, which the next login's "tutorial" brings back.</summary>
        [ServerAction("Player:setTutorial")]
        private void SetTutorial(JsonObject args, Reply reply)
        {
            JsonObject login = _state.Section("init_payload");
            JsonObject points = login["tutorial"] as JsonObject;
            if (points == null)
            {
                points = new JsonObject();
                login["tutorial"] = points;
            }
            points[Text(args["tutorial"]) ?? string.Empty] = Text(args["point"]);
        }

        /// <summary>A policy notice the player accepted (stat 1) is not brought by the next login's "policies".</summary>
        [ServerAction("player:setPolicyStats")]
        private void SetPolicyStats(JsonObject args, Reply reply)
        {
            JsonObject login = _state.Section("init_payload");
            if (Text(args["stat"]) == "1" && login["policies"] is JsonObject policies)
            {
                policies.Remove(Text(args["id"]) ?? string.Empty);
                if (policies.Count == 0)
                {
                    login.Remove("policies");
                }
            }
        }

        /// <summary>The migrate codes the players hold ("migrate"'s "codes": code to uid).</summary>
        private JsonObject MigrateCodes()
        {
            JsonObject migrate = _state.Section("migrate");
            if (!(migrate["codes"] is JsonObject codes))
            {
                migrate["codes"] = codes = new JsonObject();
            }
            return codes;
        }

        /// <summary>A migrate code for this player, in place of one they held before, which another device enters.</summary>
        [ServerAction("Player:generateMigrateCode")]
        private void GenerateMigrateCode(JsonObject args, Reply reply)
        {
            JsonObject codes = MigrateCodes();
            foreach (string held in codes.Where(c => Text(c.Value) == _state.Uid.ToString()).Select(c => c.Key).ToList())
            {
                codes.Remove(held);
            }
            string code = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            codes[code] = _state.Uid;
            reply.Payload = new JsonObject { ["code"] = code };
        }

        /// <summary>The account a migrate code belongs to; an unknown code answers no name.</summary>
        [ServerAction("Player:getMigrateAccountInfo")]
        private void MigrateAccountInfo(JsonObject args, Reply reply)
        {
            string code = MigrateCode(args);
            if (code == null)
            {
                reply.Payload = new JsonObject();
                return;
            }
            JsonObject player = _state.Table("user_info").OfType<JsonObject>().First(u => Text(u["uid"]) == Text(MigrateCodes()[code]));
            reply.Payload = new JsonObject
            {
                ["user_name"] = player["name"]?.DeepClone(),
                ["portrait"] = player["portrait"]?.DeepClone(),
                ["icon"] = string.Empty,
                ["world_id"] = player["world_id"]?.DeepClone(),
                ["lord_title"] = 0,
            };
        }

        /// <summary>Moves the code's player to this device: the account signed in here plays it from now on; the code is used up.</summary>
        [ServerAction("Player:migrate")]
        private void Migrate(JsonObject args, Reply reply)
        {
            string code = MigrateCode(args);
            if (code == null)
            {
                reply.Ok = 0;
                reply.Payload = new JsonObject { ["errno"] = 1, ["errmsg"] = "unknown migrate code" };
                return;
            }
            _state.Section("account_players")[_account] = MigrateCodes()[code].DeepClone();
            MigrateCodes().Remove(code);
        }

        /// <summary>The held code the arguments name ("code", in any case); null when none is held.</summary>
        private string MigrateCode(JsonObject args)
        {
            return MigrateCodes().Select(c => c.Key).FirstOrDefault(c => string.Equals(c, Text(args["code"]), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The order step of a store purchase: an order id to pay with the store (can_buy 1).</summary>
        [ServerAction("player:validateAndCreateOrder")]
        private void CreateOrder(JsonObject args, Reply reply)
        {
            string order = "order-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            _state.Section("orders")[order] = new JsonObject { ["package_id"] = args["package_id"]?.DeepClone(), ["group_id"] = args["group_id"]?.DeepClone(), ["paid"] = false };
            reply.Payload = new JsonObject { ["can_buy"] = 1, ["order_id"] = order };
        }
    }
}
