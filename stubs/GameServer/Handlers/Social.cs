// Stand-in for the game server's social actions: the player's mail (lists by category, read and
// favourite marks, deleting, sending, collecting attachments), kept in the state's "mails" section
// as the records the client reads (every value a string, as the client parses them); contacts
// (the "user_contacts" table: friends, blocks and invitations), chat rooms, moderators (granted and
// taken back by the kingdom's administration, found by players) and their actions, and the
// leaderboards (ranked from the players' and alliances' rows); quests ("user_quest" rows, their
// rewards in the "quest_rewards" section by quest id) and the daily activity ("daily_quest" rows and
// the points summary row, each player's by uid; the chests' required points and items in "daily_chests") and the seven-day
// event ("seven_days" and "seven_days_quest" rows; their rewards in "seven_days_rewards"; the day's store
// sells at the day's discount); the store's offers (packages on sale now, from "iap_packages"), the
// month card's daily award and the subscription's. Nothing here takes payment: purchases go to the
// payment stand-in, which refuses them unless a test's own call pays one; the payment service's notice of
// a paid subscription (Payment:notify) runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private const int MailPageSize = 20;
        private const int FavoriteCategory = 5;

        /// <summary>Helpers of the social handlers (names kept apart from the other handler files).</summary>
        private static class Social
        {
            public static long Number(JsonNode node)
            {
                if (node == null)
                {
                    return 0;
                }
                long value;
                return long.TryParse(node.ToJsonString().Trim('"'), out value) ? value : 0;
            }

            public static List<long> Numbers(JsonNode node)
            {
                JsonArray list = node as JsonArray;
                return list == null ? new List<long>() : list.Select(Number).ToList();
            }

            public static void Fail(Reply reply, int errno, string errmsg)
            {
                reply.Ok = 0;
                reply.Payload = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg };
            }
        }

        private JsonArray Mails
        {
            get
            {
                JsonObject section = _state.Section("mails");
                JsonArray list = section["list"] as JsonArray;
                if (list == null)
                {
                    list = new JsonArray();
                    section["list"] = list;
                }
                return list;
            }
        }

        private JsonObject MailById(long mailId)
        {
            return Mails.OfType<JsonObject>().FirstOrDefault(m => Social.Number(m["mail_id"]) == mailId);
        }

        /// <summary>A player of the state's users, or of the world's (the players met on the map).</summary>
        private JsonObject SocialUser(long uid)
        {
            return _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(r => Social.Number(r["uid"]) == uid)
                ?? (_state.Section("world")["users"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(r => Social.Number(r["uid"]) == uid);
        }

        /// <summary>A page of the player's mails of a category, newest first, below last_mail_id (the favourites for category 5).</summary>
        [ServerAction("Mail:getList")]
        private void MailGetList(JsonObject args, Reply reply)
        {
            long category = Social.Number(args["category"]);
            long below = Social.Number(args["last_mail_id"]);
            List<JsonObject> page = Mails.OfType<JsonObject>().Where(m => Social.Number(m["uid"]) == _state.Uid)
                .Where(m => category == FavoriteCategory ? (string)m["favorite"] == "1" : Social.Number(m["category"]) == category)
                .Where(m => below <= 0 || Social.Number(m["mail_id"]) < below)
                .OrderByDescending(m => Social.Number(m["mail_id"]))
                .Take(MailPageSize)
                .ToList();
            reply.Payload = new JsonObject
            {
                ["list"] = new JsonArray(page.Select(m => m.DeepClone()).ToArray()),
                ["last_mail_id"] = page.Count > 0 ? Social.Number(page[page.Count - 1]["mail_id"]) : below,
            };
        }

        [ServerAction("Mail:tagRead")]
        private void MailTagRead(JsonObject args, Reply reply)
        {
            foreach (long id in Social.Numbers(args["mail_ids"]))
            {
                JsonObject mail = MailById(id);
                if (mail != null)
                {
                    mail["status"] = "2";
                }
            }
        }

        /// <summary>"mails": mail id -> 1 (tag) or 0 (untag).</summary>
        [ServerAction("Mail:tagFavorite")]
        private void MailTagFavorite(JsonObject args, Reply reply)
        {
            foreach (KeyValuePair<string, JsonNode> entry in args["mails"] as JsonObject ?? new JsonObject())
            {
                JsonObject mail = MailById(Social.Number(JsonValue.Create(entry.Key)));
                if (mail != null)
                {
                    mail["favorite"] = Social.Number(entry.Value) == 1 ? "1" : "0";
                }
            }
        }

        /// <summary>"mails": mail id -> its category.</summary>
        [ServerAction("Mail:batchUnTagFavorite")]
        private void MailBatchUnTagFavorite(JsonObject args, Reply reply)
        {
            foreach (KeyValuePair<string, JsonNode> entry in args["mails"] as JsonObject ?? new JsonObject())
            {
                JsonObject mail = MailById(Social.Number(JsonValue.Create(entry.Key)));
                if (mail != null)
                {
                    mail["favorite"] = "0";
                }
            }
        }

        [ServerAction("Mail:deleteMail")]
        private void MailDelete(JsonObject args, Reply reply)
        {
            foreach (long id in Social.Numbers(args["mail_ids"]))
            {
                JsonObject mail = MailById(id);
                if (mail != null)
                {
                    Mails.Remove(mail);
                }
            }
        }

        /// <summary>The uids of the players named ("user_names"), by name; unknown names are left out.</summary>
        [ServerAction("Mail:validateRecipient")]
        private void MailValidateRecipient(JsonObject args, Reply reply)
        {
            JsonObject found = new JsonObject();
            foreach (JsonNode name in args["user_names"] as JsonArray ?? new JsonArray())
            {
                JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(r => (string)r["name"] == (string)name);
                if (user != null)
                {
                    found[(string)name] = Social.Number(user["uid"]);
                }
            }
            reply.Payload = found;
        }

        /// <summary>A player mail to each uid of "to_uids"; answers the sender's copies (the mails the client shows).</summary>
        [ServerAction("Mail:sendMail")]
        private void MailSend(JsonObject args, Reply reply)
        {
            JsonObject me = SocialUser(_state.Uid);
            JsonArray sent = new JsonArray();
            foreach (long to in Social.Numbers(args["to_uids"]))
            {
                JsonObject recipient = SocialUser(to);
                if (recipient == null || to == _state.Uid)
                {
                    Social.Fail(reply, 201, "unknown recipient");
                    return;
                }
                long id = NextMailId();
                string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                JsonObject mail = new JsonObject
                {
                    ["mail_id"] = id.ToString(), ["uid"] = _state.Uid.ToString(), ["category"] = "0", ["type"] = "0",
                    ["status"] = "2", ["favorite"] = "0", ["attachment_status"] = "0", ["ctime"] = now,
                    ["from_uid"] = _state.Uid.ToString(), ["from_uname"] = (string)me["name"], ["to_uid"] = to.ToString(), ["to_username"] = (string)recipient["name"],
                    ["subject"] = "", ["data"] = new JsonObject { ["text"] = (string)args["text"] },
                    ["body"] = new JsonObject { ["params"] = new JsonArray(new JsonObject { ["t"] = now, ["c"] = (string)args["text"], ["u"] = _state.Uid.ToString() }) },
                };
                Mails.Add(mail);
                sent.Add(mail.DeepClone());
            }
            reply.Payload = sent;
        }

        /// <summary>
        /// A mail to every member of the player's alliance ("alliance_id", "text"): each member's copy in
        /// their alliance tab (category 2), the player's own read; the player hears of it by the "mail" push.
        /// </summary>
        [ServerAction("Mail:sendAllianceMail")]
        private void MailSendAlliance(JsonObject args, Reply reply)
        {
            long allianceId = Social.Number(args["alliance_id"]);
            List<long> members = _state.Table("alliance_roster").OfType<JsonObject>()
                .Where(r => Social.Number(r["alliance_id"]) == allianceId && Social.Number(r["status"]) != -1).Select(r => Social.Number(r["uid"])).ToList();
            if (allianceId == 0 || !members.Contains(_state.Uid))
            {
                Social.Fail(reply, 203, "not a member of the alliance");
                return;
            }
            JsonObject me = SocialUser(_state.Uid);
            string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            foreach (long member in members)
            {
                long id = NextMailId();
                JsonObject mail = new JsonObject
                {
                    ["mail_id"] = id.ToString(), ["uid"] = member.ToString(), ["category"] = "2", ["type"] = "0",
                    ["status"] = member == _state.Uid ? "2" : "0", ["favorite"] = "0", ["attachment_status"] = "0", ["ctime"] = now,
                    ["from_uid"] = _state.Uid.ToString(), ["from_uname"] = (string)me["name"], ["subject"] = "", ["data"] = new JsonObject { ["text"] = (string)args["text"] },
                    ["body"] = new JsonObject { ["params"] = new JsonArray(new JsonObject { ["t"] = now, ["c"] = (string)args["text"], ["u"] = _state.Uid.ToString() }) },
                };
                Mails.Add(mail);
                if (member == _state.PlayerUid)
                {
                    QueuePush("mail", new JsonObject { ["mail"] = mail.DeepClone() });
                }
            }
        }

        /// <summary>
        /// A mail into a player's mailbox (every value a string, as the client reads mails): unread, of
        /// the category and type given, its title and body keys (a report's body has none) and data, with
        /// its items to collect for a month, if any; the client's player hears of their own by the "mail" push.
        /// </summary>
        private JsonObject Mail(long uid, int category, int type, string title, string body, JsonObject data, JsonObject items = null)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject mail = new JsonObject
            {
                ["mail_id"] = NextMailId().ToString(), ["uid"] = uid.ToString(), ["category"] = category.ToString(), ["type"] = type.ToString(),
                ["status"] = "0", ["favorite"] = "0", ["attachment_status"] = items == null ? "0" : "1", ["ctime"] = now.ToString(),
                ["subject"] = "", ["title"] = new JsonObject { ["key"] = title, ["params"] = new JsonArray() },
                ["body"] = body == null ? new JsonObject { ["params"] = new JsonArray() } : new JsonObject { ["key"] = body, ["params"] = new JsonArray() }, ["data"] = data,
            };
            if (items != null)
            {
                mail["attachment"] = new JsonObject { ["item"] = items };
                mail["attachment_expiration_time"] = (now + 30 * 86400).ToString();
            }
            Mails.Add(mail);
            if (uid == _state.PlayerUid)
            {
                QueuePush("mail", new JsonObject { ["mail"] = mail.DeepClone() });
            }
            return mail;
        }

        /// <summary>The id of the next mail in the mailbox.</summary>
        private long NextMailId()
        {
            return Mails.OfType<JsonObject>().Select(m => Social.Number(m["mail_id"])).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>A player's first alliance: its reward ("alliance_first_join"'s rewards) comes by mail (type 201), once a player.</summary>
        private void AllianceFirstJoinReward(long uid)
        {
            JsonObject first = _state.Section("alliance_first_join");
            if (!(first["joined"] is JsonArray joined))
            {
                first["joined"] = joined = new JsonArray();
            }
            if (joined.Any(u => Social.Number(u) == uid))
            {
                return;
            }
            joined.Add(uid);
            Mail(uid, 2, 201, "mail_subject_alliance_first_join", "mail_body_alliance_first_join", new JsonObject(), first["rewards"]?.DeepClone().AsObject() ?? new JsonObject());
        }

        /// <summary>A report another player shared in the chat ("mail_uid" its owner, "mail_id"): its mail record.</summary>
        [ServerAction("Mail:getSharedMail")]
        private void MailGetShared(JsonObject args, Reply reply)
        {
            JsonObject mail = MailById(Social.Number(args["mail_id"]));
            if (mail == null || Social.Number(mail["uid"]) != Social.Number(args["mail_uid"]))
            {
                Social.Fail(reply, 204, "no such report");
                return;
            }
            reply.Payload = mail.DeepClone();
        }

        [ServerAction("Mail:gainAttachment")]
        private void MailGainAttachment(JsonObject args, Reply reply)
        {
            GainAttachments(new List<long> { Social.Number(args["mail_id"]) }, reply);
        }

        [ServerAction("Mail:batchGainAttachment")]
        private void MailBatchGainAttachment(JsonObject args, Reply reply)
        {
            GainAttachments(Social.Numbers(args["mail_ids"]), reply);
        }

        /// <summary>Marks the attachments collected and adds their items to the player's "user_consumable" rows.</summary>
        private void GainAttachments(List<long> mailIds, Reply reply)
        {
            JsonArray changed = new JsonArray();
            foreach (long id in mailIds)
            {
                JsonObject mail = MailById(id);
                if (mail == null || (string)mail["attachment_status"] != "1")
                {
                    Social.Fail(reply, 202, "no attachment to collect");
                    return;
                }
                mail["attachment_status"] = "2";
                JsonObject items = (mail["attachment"] as JsonObject)?["item"] as JsonObject ?? new JsonObject();
                foreach (KeyValuePair<string, JsonNode> item in items)
                {
                    changed.Add(AddConsumable(long.Parse(item.Key), Social.Number(item.Value)).DeepClone());
                }
            }
            reply.Set["user_consumable"] = changed;
        }

        /// <summary>Adds to the player's count of an item; answers the changed row.</summary>
        private JsonObject AddConsumable(long itemId, long amount)
        {
            JsonObject row = BagRow(itemId);
            if (row == null)
            {
                row = new JsonObject { ["uid"] = _state.Uid, ["item_id"] = itemId, ["quantity"] = 0L };
                _state.Table("user_consumable").Add(row);
            }
            row["quantity"] = Social.Number(row["quantity"]) + amount;
            return row;
        }

        /// <summary>A player mail from a moderator to each uid of "to_uid"; answers the sender's copies.</summary>
        [ServerAction("Mail:sendModMail")]
        private void MailSendMod(JsonObject args, Reply reply)
        {
            MailSend(new JsonObject { ["text"] = args["text"]?.DeepClone(), ["to_uids"] = args["to_uid"]?.DeepClone() }, reply);
        }

        private JsonObject ContactRow(long uid, string type)
        {
            return _state.Table("user_contacts").OfType<JsonObject>().FirstOrDefault(r => Social.Number(r["uid"]) == uid && (string)r["type"] == type);
        }

        private void SetContact(Reply reply, long uid, string type)
        {
            if (ContactRow(uid, type) == null)
            {
                _state.Table("user_contacts").Add(new JsonObject { ["uid"] = uid, ["type"] = type });
            }
            JsonArray set = reply.Set["user_contacts"] as JsonArray ?? new JsonArray();
            set.Add(new JsonObject { ["uid"] = uid, ["type"] = type });
            reply.Set["user_contacts"] = set;
        }

        private void DropContact(Reply reply, long uid, string type)
        {
            JsonObject row = ContactRow(uid, type);
            if (row == null)
            {
                return;
            }
            _state.Table("user_contacts").Remove(row);
            JsonArray del = reply.Del["user_contacts"] as JsonArray ?? new JsonArray();
            del.Add(new JsonObject { ["uid"] = uid, ["type"] = type });
            reply.Del["user_contacts"] = del;
        }

        /// <summary>"operate" add (the player becomes a friend) or remove.</summary>
        [ServerAction("Player:addOrRemoveContacts")]
        private void ContactsAddOrRemove(JsonObject args, Reply reply)
        {
            long uid = Social.Number(args["contact_uid"]);
            if (SocialUser(uid) == null)
            {
                Social.Fail(reply, 301, "unknown player");
                return;
            }
            if ((string)args["operate"] == "add")
            {
                SetContact(reply, uid, "friend");
            }
            else
            {
                DropContact(reply, uid, "friend");
            }
        }

        /// <summary>"operate" accept (the asking player becomes a friend) or deny; either way the invitation goes.</summary>
        [ServerAction("Player:acceptOrDenyContactsInvite")]
        private void ContactsAcceptOrDeny(JsonObject args, Reply reply)
        {
            long uid = Social.Number(args["contact_uid"]);
            if (ContactRow(uid, "invited") == null)
            {
                Social.Fail(reply, 303, "no invitation from that player");
                return;
            }
            DropContact(reply, uid, "invited");
            if ((string)args["operate"] == "accept")
            {
                SetContact(reply, uid, "friend");
            }
        }

        /// <summary>"operate" block (a friend stops being one) or unblock.</summary>
        [ServerAction("Player:blockOrUnblockContacts")]
        private void ContactsBlockOrUnblock(JsonObject args, Reply reply)
        {
            long uid = Social.Number(args["contact_uid"]);
            if ((string)args["operate"] == "block")
            {
                DropContact(reply, uid, "friend");
                SetContact(reply, uid, "blocking");
            }
            else
            {
                DropContact(reply, uid, "blocking");
            }
        }

        /// <summary>The player's user record ("target_uid") as a "user_info" row.</summary>
        [ServerAction("Player:loadUserBasicInfo")]
        private void LoadUserBasicInfo(JsonObject args, Reply reply)
        {
            JsonObject user = SocialUser(Social.Number(args["target_uid"]));
            if (user == null)
            {
                Social.Fail(reply, 301, "unknown player");
                return;
            }
            reply.Set["user_info"] = new JsonArray(user.DeepClone());
            // The player's city too (invites and alliance teleports read the target's location).
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => Social.Number(c["uid"]) == Social.Number(user["uid"]));
            if (city != null)
            {
                reply.Set["user_city"] = new JsonArray(city.DeepClone());
            }
        }

        /// <summary>A moderator silences a player for "time" seconds (their "shut_up_end_time").</summary>
        [ServerAction("Player:mute")]
        private void MutePlayer(JsonObject args, Reply reply)
        {
            JsonObject user = SocialUser(Social.Number(args["target_uid"]));
            if (user == null || Social.Number(args["time"]) <= 0)
            {
                Social.Fail(reply, 302, "nothing to mute");
                return;
            }
            user["shut_up_end_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Social.Number(args["time"]);
            reply.Set["user_info"] = new JsonArray(user.DeepClone());
        }

        /// <summary>The kingdom's moderators ("moderators" section): uid, world, name, language.</summary>
        private JsonArray Moderators
        {
            get
            {
                JsonObject section = _state.Section("moderators");
                JsonArray list = section["list"] as JsonArray;
                if (list == null)
                {
                    list = new JsonArray();
                    section["list"] = list;
                }
                return list;
            }
        }

        private void DropModerator(long uid)
        {
            foreach (JsonObject mod in Moderators.OfType<JsonObject>().Where(m => Social.Number(m["uid"]) == uid).ToList())
            {
                Moderators.Remove(mod);
            }
        }

        /// <summary>The kingdom's moderators the player can ask for help: their names and languages.</summary>
        [ServerAction("Player:searchModerator")]
        private void SearchModerator(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonArray(Moderators.OfType<JsonObject>()
                .Select(m => (JsonNode)new JsonObject { ["mod_name"] = (string)m["mod_name"], ["mod_language"] = (string)m["mod_language"] }).ToArray());
        }

        /// <summary>
        /// The kingdom's administration makes a player ("target_uid") a moderator under their name, speaking
        /// "mod_language"; the player hears it by the "moderator" push, and their next login by the
        /// "moderator" table.
        /// </summary>
        [ServerAction("Player:mod")]
        private void GrantModerator(JsonObject args, Reply reply)
        {
            JsonObject user = SocialUser(Social.Number(args["target_uid"]));
            if (user == null)
            {
                Social.Fail(reply, 301, "unknown player");
                return;
            }
            long uid = Social.Number(user["uid"]);
            DropModerator(uid);
            JsonObject mod = new JsonObject
            {
                ["uid"] = uid, ["world_id"] = Social.Number(user["world_id"]), ["mod_name"] = (string)user["name"], ["mod_language"] = (string)args["mod_language"] ?? "en",
            };
            Moderators.Add(mod);
            if (uid == _state.Uid)
            {
                _state.Tables["moderator"] = new JsonArray(mod.DeepClone());
                JsonObject push = (JsonObject)mod.DeepClone();
                push["mod_status"] = 1;
                QueuePush("moderator", push);
            }
        }

        /// <summary>The administration takes a player's moderator rights back; the player hears it by the "moderator" push.</summary>
        [ServerAction("Player:unMod")]
        private void RevokeModerator(JsonObject args, Reply reply)
        {
            long uid = Social.Number(args["target_uid"]);
            DropModerator(uid);
            if (uid == _state.Uid)
            {
                _state.Tables["moderator"] = new JsonArray();
                QueuePush("moderator", new JsonObject { ["uid"] = uid, ["mod_status"] = 0 });
            }
        }

        /// <summary>The chat rooms the player is in: the room records (payload and "chat_room" rows).</summary>
        [ServerAction("Chat:getInitChatRooms")]
        private void ChatInitRooms(JsonObject args, Reply reply)
        {
            JsonArray rooms = _state.Table("chat_room");
            reply.Payload = rooms.DeepClone();
            reply.Set["chat_room"] = rooms.DeepClone();
        }

        /// <summary>A player's leaderboard row: rank, score (the category's value), name and portrait.</summary>
        private static JsonObject PlayerRank(JsonObject user, string category, int rank)
        {
            return new JsonObject
            {
                ["uid"] = Social.Number(user["uid"]).ToString(), ["name"] = (string)user["name"], ["rank"] = rank,
                ["score"] = Social.Number(user[category]), ["power"] = Social.Number(user["power"]),
                ["portrait"] = Social.Number(user["portrait"]), ["world_id"] = Social.Number(user["world_id"]),
            };
        }

        private static JsonObject AllianceRank(JsonObject alliance, string category, int rank)
        {
            return new JsonObject
            {
                ["alliance_id"] = Social.Number(alliance["alliance_id"]), ["name"] = (string)alliance["name"], ["tag"] = (string)alliance["acronym"],
                ["symbol_code"] = Social.Number(alliance["symbol_code"]), ["lang"] = (string)alliance["language"] ?? "en",
                ["member"] = Social.Number(alliance["member_count"]), ["rank"] = rank, ["score"] = Social.Number(alliance[category]),
                ["world_id"] = Social.Number(alliance["world_id"]),
            };
        }

        /// <summary>The players ranked by "category": the asking player's kingdom's, or every kingdom's ("world").</summary>
        private List<JsonObject> RankedUsers(string category, bool world)
        {
            long kingdom = Social.Number(SocialUser(_state.Uid)["world_id"]);
            return _state.Table("user_info").OfType<JsonObject>().Where(u => world || Social.Number(u["world_id"]) == kingdom)
                .OrderByDescending(u => Social.Number(u[category])).ThenBy(u => Social.Number(u["uid"])).ToList();
        }

        private List<JsonObject> RankedAlliances(string category, bool world)
        {
            long kingdom = Social.Number(SocialUser(_state.Uid)["world_id"]);
            return _state.Table("alliance").OfType<JsonObject>().Where(a => world || Social.Number(a["world_id"]) == kingdom)
                .OrderByDescending(a => Social.Number(a[category])).ThenBy(a => Social.Number(a["alliance_id"])).ToList();
        }

        /// <summary>The first of each ranking the state holds values for: "user" and "alliance" by category.</summary>
        [ServerAction("player:loadAllLeaderboard")]
        private void LoadAllLeaderboard(JsonObject args, Reply reply) => AllLeaderboard(reply, false);

        private void AllLeaderboard(Reply reply, bool world)
        {
            List<JsonObject> users = RankedUsers("power", world);
            List<JsonObject> alliances = RankedAlliances("power", world);
            reply.Payload = new JsonObject
            {
                ["user"] = new JsonObject { ["power"] = users.Count > 0 ? PlayerRank(users[0], "power", 1) : null },
                ["alliance"] = new JsonObject { ["power"] = alliances.Count > 0 ? AllianceRank(alliances[0], "power", 1) : null },
            };
        }

        /// <summary>The world rankings: every kingdom's.</summary>
        [ServerAction("player:loadAllLeaderboardForGlobal")]
        private void LoadAllLeaderboardForGlobal(JsonObject args, Reply reply) => AllLeaderboard(reply, true);

        /// <summary>The players ranked by "category" ("ranks"), the player's own row ("mine") and score.</summary>
        [ServerAction("Player:loadUserLeaderboard")]
        private void LoadUserLeaderboard(JsonObject args, Reply reply) => UserLeaderboard(args, reply, false);

        private void UserLeaderboard(JsonObject args, Reply reply, bool world)
        {
            string category = (string)args["category"] ?? "power";
            List<JsonObject> users = RankedUsers(category, world);
            int mine = users.FindIndex(u => Social.Number(u["uid"]) == _state.Uid);
            reply.Payload = new JsonObject
            {
                ["ranks"] = new JsonArray(users.Select((u, i) => (JsonNode)PlayerRank(u, category, i + 1)).ToArray()),
                ["mine"] = mine >= 0 ? PlayerRank(users[mine], category, mine + 1) : null,
                ["my_score"] = mine >= 0 ? Social.Number(users[mine][category]) : 0,
            };
        }

        [ServerAction("Player:loadUserLeaderboardForGlobal")]
        private void LoadUserLeaderboardForGlobal(JsonObject args, Reply reply) => UserLeaderboard(args, reply, true);

        /// <summary>The alliances ranked by "category".</summary>
        [ServerAction("Alliance:loadAllianceLeaderboard")]
        private void LoadAllianceLeaderboard(JsonObject args, Reply reply) => AllianceLeaderboard(args, reply, false);

        private void AllianceLeaderboard(JsonObject args, Reply reply, bool world)
        {
            string category = (string)args["category"] ?? "power";
            List<JsonObject> alliances = RankedAlliances(category, world);
            reply.Payload = new JsonObject
            {
                ["ranks"] = new JsonArray(alliances.Select((a, i) => (JsonNode)AllianceRank(a, category, i + 1)).ToArray()),
            };
        }

        /// <summary>The world's alliance rankings: every kingdom's.</summary>
        [ServerAction("Alliance:loadAllianceLeaderboardForGlobal")]
        private void LoadAllianceLeaderboardForGlobal(JsonObject args, Reply reply) => AllianceLeaderboard(args, reply, true);

        private JsonObject QuestRow(long questId)
        {
            return _state.Table("user_quest").OfType<JsonObject>().FirstOrDefault(q => Social.Number(q["quest_id"]) == questId);
        }

        /// <summary>Claims a completed quest (status 1): it goes, and its reward items come ("quest_rewards").</summary>
        [ServerAction("Quest:collectEmpireQuestReward")]
        private void QuestCollectEmpireReward(JsonObject args, Reply reply)
        {
            long questId = Social.Number(args["quest_id"]);
            JsonObject quest = QuestRow(questId);
            if (quest == null || Social.Number(quest["status"]) != 1)
            {
                Social.Fail(reply, 401, "the quest is not complete");
                return;
            }
            _state.Table("user_quest").Remove(quest);
            reply.Del["user_quest"] = new JsonArray(new JsonObject { ["uid"] = _state.Uid, ["quest_id"] = questId });
            JsonArray items = new JsonArray();
            foreach (KeyValuePair<string, JsonNode> item in _state.Section("quest_rewards")[questId.ToString()] as JsonObject ?? new JsonObject())
            {
                items.Add(AddConsumable(long.Parse(item.Key), Social.Number(item.Value)).DeepClone());
            }
            reply.Set["user_consumable"] = items;
        }

        /// <summary>The player followed a link quest's page ("goto_facebook"): the quest is complete (status 0 becomes 1).</summary>
        [ServerAction("Quest:jumpToFacebook")]
        private void QuestJumpToFacebook(JsonObject args, Reply reply)
        {
            JsonObject quest = QuestRow(Social.Number(args["quest_id"]));
            if (quest == null || (string)quest["category"] != "goto_facebook" || Social.Number(quest["status"]) != 0)
            {
                Social.Fail(reply, 409, "no link quest to complete");
                return;
            }
            quest["status"] = 1L;
            reply.Set["user_quest"] = new JsonArray(quest.DeepClone());
        }

        /// <summary>The player's points summary row of the daily activity, made when missing.</summary>
        private JsonObject DailySummary()
        {
            JsonObject summary = _state.Table("daily_quest").OfType<JsonObject>().FirstOrDefault(r => r["point"] != null && Social.Number(r["uid"]) == _state.Uid);
            if (summary == null)
            {
                summary = new JsonObject { ["uid"] = _state.Uid, ["point"] = 0L, ["opened"] = new JsonArray() };
                _state.Table("daily_quest").Add(summary);
            }
            return summary;
        }

        /// <summary>The player's activities of today and points, as the "daily_quest" rows.</summary>
        [ServerAction("Quest:refreshDailyQuest")]
        private void QuestRefreshDaily(JsonObject args, Reply reply)
        {
            DailySummary();
            reply.Set["daily_quest"] = new JsonArray(_state.Table("daily_quest").OfType<JsonObject>().Where(r => Social.Number(r["uid"]) == _state.Uid).Select(r => r.DeepClone()).ToArray());
        }

        /// <summary>Opens a chest ("chest_id") the points reach, once a day; its items come.</summary>
        [ServerAction("Quest:openDailyChest")]
        private void QuestOpenDailyChest(JsonObject args, Reply reply)
        {
            long chestId = Social.Number(args["chest_id"]);
            JsonObject chest = _state.Section("daily_chests")[chestId.ToString()] as JsonObject;
            JsonObject summary = DailySummary();
            JsonArray opened = summary["opened"] as JsonArray;
            if (opened == null)
            {
                opened = new JsonArray();
                summary["opened"] = opened;
            }
            if (chest == null || Social.Number(summary["point"]) < Social.Number(chest["req_score"]) || opened.Any(o => Social.Number(o) == chestId))
            {
                Social.Fail(reply, 402, "the chest cannot be opened");
                return;
            }
            opened.Add(chestId);
            reply.Set["daily_quest"] = new JsonArray(summary.DeepClone());
            JsonArray items = new JsonArray();
            foreach (KeyValuePair<string, JsonNode> item in chest["item"] as JsonObject ?? new JsonObject())
            {
                items.Add(AddConsumable(long.Parse(item.Key), Social.Number(item.Value)).DeepClone());
            }
            reply.Set["user_consumable"] = items;
        }

        /// <summary>Claims one finished quest of the chapter (status 1 becomes 2).</summary>
        [ServerAction("Quest:collectGroupQuestMainReward")]
        private void QuestCollectGroupMainReward(JsonObject args, Reply reply)
        {
            JsonObject quest = QuestRow(Social.Number(args["quest_id"]));
            if (quest == null || Social.Number(quest["status"]) != 1)
            {
                Social.Fail(reply, 401, "the quest is not complete");
                return;
            }
            quest["status"] = 2L;
            reply.Set["user_quest"] = new JsonArray(quest.DeepClone());
        }

        /// <summary>Claims a chapter ("group_id": its quests' type) once all its quests are claimed:
        /// they go, and the chapter's reward items come ("quest_rewards" by group).</summary>
        [ServerAction("Quest:collectGroupQuestReward")]
        private void QuestCollectGroupReward(JsonObject args, Reply reply)
        {
            long group = Social.Number(args["group_id"]);
            List<JsonObject> quests = _state.Table("user_quest").OfType<JsonObject>().Where(q => Social.Number(q["type"]) == group).ToList();
            if (quests.Count == 0 || quests.Any(q => Social.Number(q["status"]) != 2))
            {
                Social.Fail(reply, 403, "the chapter is not complete");
                return;
            }
            JsonArray gone = new JsonArray();
            foreach (JsonObject quest in quests)
            {
                _state.Table("user_quest").Remove(quest);
                gone.Add(new JsonObject { ["uid"] = _state.Uid, ["quest_id"] = Social.Number(quest["quest_id"]) });
            }
            reply.Del["user_quest"] = gone;
            JsonArray items = new JsonArray();
            foreach (KeyValuePair<string, JsonNode> item in _state.Section("quest_rewards")[group.ToString()] as JsonObject ?? new JsonObject())
            {
                items.Add(AddConsumable(long.Parse(item.Key), Social.Number(item.Value)).DeepClone());
            }
            reply.Set["user_consumable"] = items;
        }

        private JsonArray GrantItems(JsonObject items)
        {
            JsonArray rows = new JsonArray();
            foreach (KeyValuePair<string, JsonNode> item in items ?? new JsonObject())
            {
                rows.Add(AddConsumable(long.Parse(item.Key), Social.Number(item.Value)).DeepClone());
            }
            return rows;
        }

        /// <summary>Claims a finished seven-day quest (status 1 becomes 2); its items come.</summary>
        [ServerAction("sevenDays:collectReward")]
        private void SevenDaysCollectReward(JsonObject args, Reply reply)
        {
            long questId = Social.Number(args["quest_id"]);
            JsonObject quest = _state.Table("seven_days_quest").OfType<JsonObject>().FirstOrDefault(q => Social.Number(q["quest_id"]) == questId);
            if (quest == null || Social.Number(quest["status"]) != 1)
            {
                Social.Fail(reply, 404, "the quest is not finished");
                return;
            }
            quest["status"] = 2L;
            reply.Set["seven_days_quest"] = new JsonArray(quest.DeepClone());
            reply.Set["user_consumable"] = GrantItems((_state.Section("seven_days_rewards")["quests"] as JsonObject)?[questId.ToString()] as JsonObject);
        }

        /// <summary>Claims the welfare of the day running now, once that day is finished.</summary>
        [ServerAction("sevenDays:welfare")]
        private void SevenDaysWelfare(JsonObject args, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject day = _state.Table("seven_days").OfType<JsonObject>().Where(d => Social.Number(d["start_time"]) <= now)
                .OrderByDescending(d => Social.Number(d["day"])).FirstOrDefault();
            if (day == null || !(bool)day["finish"] || (bool)day["claim"])
            {
                Social.Fail(reply, 405, "no welfare to claim");
                return;
            }
            day["claim"] = true;
            reply.Set["seven_days"] = new JsonArray(day.DeepClone());
            reply.Set["user_consumable"] = GrantItems((_state.Section("seven_days_rewards")["welfare"] as JsonObject)?[Social.Number(day["day"]).ToString()] as JsonObject);
        }

        /// <summary>
        /// Buys from the store of the seven-day event's day running now ("item_id", "amount"): the day's
        /// price less its discount (config "seven_day_rewards") in gold, within what is left of the day's
        /// stock; the items come and the day counts them ("bought").
        /// </summary>
        [ServerAction("sevenDays:buyItems")]
        private void SevenDaysBuyItems(JsonObject args, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long itemId = Social.Number(args["item_id"]), amount = Math.Max(1, Social.Number(args["amount"]));
            JsonObject day = _state.Table("seven_days").OfType<JsonObject>().Where(d => Social.Number(d["start_time"]) <= now && Social.Number(d["end_time"]) > now)
                .OrderByDescending(d => Social.Number(d["day"])).FirstOrDefault();
            JsonArray sale = day == null ? null : (LordConfigTable("seven_day_rewards") ?? new JsonObject()).Select(r => r.Value as JsonArray)
                .FirstOrDefault(r => r != null && Social.Number(r[1]) == Social.Number(day["day"]));
            // Four slots of item, most, price and discount from the fourth column on.
            int slot = sale == null ? -1 : Enumerable.Range(0, 4).FirstOrDefault(i => Social.Number(sale[3 + 4 * i]) == itemId, -1);
            JsonObject bought = day?["bought"] as JsonObject ?? new JsonObject();
            if (slot < 0 || Social.Number(bought[itemId.ToString()]) + amount > Social.Number(sale[4 + 4 * slot]))
            {
                Social.Fail(reply, 406, "not on sale today");
                return;
            }
            long price = (long)Math.Ceiling(Social.Number(sale[5 + 4 * slot]) * (1 - (double)sale[6 + 4 * slot])) * amount;
            if (!LordGold(-price, reply))
            {
                Social.Fail(reply, 1004, "not enough gold");
                return;
            }
            bought[itemId.ToString()] = Social.Number(bought[itemId.ToString()]) + amount;
            day["bought"] = bought;
            reply.Set["seven_days"] = new JsonArray(day.DeepClone());
            reply.Set["user_consumable"] = new JsonArray(AddConsumable(itemId, amount).DeepClone());
        }

        /// <summary>The store's packages on sale now (from an hour ago for three days) with their purchase counts.</summary>
        [ServerAction("Player:getIapPackage")]
        private void GetIapPackage(JsonObject args, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonArray content = new JsonArray();
            foreach (JsonObject package in (_state.Section("iap_packages")["list"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                JsonObject offer = (JsonObject)package.DeepClone();
                offer["start_time"] = now - 3600;
                offer["end_time"] = now + 3 * 86400;
                content.Add(offer);
            }
            reply.Payload = new JsonObject { ["show_btn"] = "1", ["iap_policy"] = 0, ["content"] = content };
        }
    
        /// <summary>The player's subscription: when it ends ("expiration_date"), its last daily reward, whether it ever started.</summary>
        [ServerAction("player:getSubscriptionState")]
        private void GetSubscriptionState(JsonObject args, Reply reply)
        {
            reply.Payload = _state.Section("subscription").DeepClone();
        }

        /// <summary>The subscription sold as the product (subscription.json, by its pay_id), by column; null for another product.</summary>
        private static JsonObject SubscriptionOf(string productId)
        {
            foreach (KeyValuePair<string, JsonNode> entry in LordConfigTable("subscription") ?? new JsonObject())
            {
                if (entry.Key != "headers" && entry.Value is JsonArray row && Text(row[1]) == productId)
                {
                    return CityConfig("subscription", Text(row[0]));
                }
            }
            return null;
        }

        /// <summary>
        /// The payment service's notice of a purchase the store took (another client; "product_id", and
        /// "through_cargo" as the game made it, its player first): a subscription runs its effective_duration
        /// days more, from now or from the end of the one running; the player hears of it ("payment_success").
        /// </summary>
        [ServerAction("Payment:notify")]
        private void PaymentNotify(JsonObject args, Reply reply)
        {
            JsonObject subscription = SubscriptionOf(Text(args["product_id"]));
            string buyer = (Text(args["through_cargo"]) ?? string.Empty).Split('|')[0];
            if (subscription == null || buyer != _state.Uid.ToString())
            {
                Social.Fail(reply, 410, "no such product for the player");
                return;
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject state = _state.Section("subscription");
            state["expiration_date"] = Math.Max(now, Social.Number(state["expiration_date"])) + Social.Number(subscription["effective_duration"]) * 86400;
            state["is_subscribed"] = 1;
            state["package_name"] = Text(subscription["pay_id"]);
            QueuePush("payment_success", new JsonObject { ["product_id"] = Text(args["product_id"]) });
        }

        /// <summary>The running subscription's rewards of the day (its Rewards in subscription.json), once a UTC day.</summary>
        [ServerAction("player:subscriptionRewards")]
        private void SubscriptionRewards(JsonObject args, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject state = _state.Section("subscription");
            JsonObject subscription = SubscriptionOf(Text(state["package_name"]));
            if (subscription == null || Social.Number(state["expiration_date"]) <= now || Social.Number(state["last_award_time"]) / 86400 == now / 86400)
            {
                Social.Fail(reply, 411, "no subscription reward to collect");
                return;
            }
            state["last_award_time"] = now;
            reply.Set["user_consumable"] = GrantItems(subscription["Rewards"] as JsonObject);
            reply.Payload = state.DeepClone();
        }

        /// <summary>The running month card's award of the day ("month_card" section's "daily_rewards"), once a UTC day.</summary>
        [ServerAction("Player:monthCardRewards")]
        private void MonthCardRewards(JsonObject args, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject card = _state.Table("user_card").OfType<JsonObject>().FirstOrDefault(c => Social.Number(c["uid"]) == _state.Uid);
            if (card == null || Social.Number(card["expiration_date"]) <= now || Social.Number(card["last_award_time"]) / 86400 == now / 86400)
            {
                Social.Fail(reply, 408, "no month card award to collect");
                return;
            }
            card["last_award_time"] = now;
            reply.Set["user_card"] = new JsonArray(card.DeepClone());
            reply.Set["user_consumable"] = GrantItems(_state.Section("month_card")["daily_rewards"] as JsonObject);
        }

        /// <summary>Today's daily recharge packs (keyed by their place), on sale until the next UTC midnight.</summary>
        [ServerAction("DailyPackage:getDailyPackages")]
        private void GetDailyPackages(JsonObject args, Reply reply)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long midnight = (now / 86400 + 1) * 86400;
            JsonObject packages = new JsonObject();
            int place = 1;
            foreach (JsonObject package in (_state.Section("daily_packages")["packages"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                JsonObject offer = (JsonObject)package.DeepClone();
                offer["start_time"] = midnight - 86400;
                offer["end_time"] = midnight;
                packages[(place++).ToString()] = offer;
            }
            reply.Payload = new JsonObject { ["expires"] = midnight, ["packages"] = packages };
        }

        /// <summary>How many of each pack were bought today ("buyTimes" by pack id) and whether all are.</summary>
        [ServerAction("DailyPackage:getStatusOfToday")]
        private void GetDailyPackageStatus(JsonObject args, Reply reply)
        {
            JsonObject section = _state.Section("daily_packages");
            JsonObject bought = section["bought"] as JsonObject ?? new JsonObject();
            bool all = (section["packages"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .All(p => Social.Number(bought[Social.Number(p["Internal_ID"]).ToString()]) >= Social.Number(p["times"]));
            reply.Payload = new JsonObject { ["all"] = all, ["buyTimes"] = bought.DeepClone() };
        }

        /// <summary>The recharge rebate: its tiers ("payment_return_info", running from yesterday for a week)
        /// and the player's total paid and tiers collected ("user_payment_return_info").</summary>
        private JsonObject PaymentReturnInfo()
        {
            JsonObject rebate = _state.Section("payment_return");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return new JsonObject
            {
                ["ret"] = 1,
                ["payment_return_info"] = new JsonObject { ["start"] = now - 86400, ["end"] = now + 6 * 86400, ["rewards"] = rebate["rewards"]?.DeepClone() },
                ["user_payment_return_info"] = new JsonObject { ["total_payment"] = Social.Number(rebate["total_payment"]), ["has_gain_rewards"] = rebate["has_gain_rewards"]?.DeepClone() ?? new JsonArray() },
            };
        }

        [ServerAction("PaymentReturn:getPaymentReturnInfo")]
        private void GetPaymentReturnInfo(JsonObject args, Reply reply)
        {
            reply.Payload = PaymentReturnInfo();
        }

        /// <summary>The rebate offer the game start loads: the recharge rebate running (its tiers and window) and the player's part.</summary>
        [ServerAction("player:paymentPackage")]
        private void GetPaymentPackage(JsonObject args, Reply reply)
        {
            reply.Payload = PaymentReturnInfo();
        }

        /// <summary>Collects a tier ("step") the player's payments reach, once; its items come.</summary>
        [ServerAction("PaymentReturn:gainPaymentReturnRewards")]
        private void GainPaymentReturnRewards(JsonObject args, Reply reply)
        {
            JsonObject rebate = _state.Section("payment_return");
            if (!CollectPaymentReturnTier(rebate["rewards"] as JsonObject, rebate, Social.Number(args["step"]), 407, reply))
            {
                return;
            }
            // The tiers themselves are unchanged: the answer carries the player's part only.
            JsonObject info = PaymentReturnInfo();
            info.Remove("payment_return_info");
            reply.Payload = info;
        }

        /// <summary>
        /// Collects a rebate's tier (of "tiers", by step) the player's part (its paid sum "total_payment" and
        /// tiers collected "has_gain_rewards") reaches, once: its items come. Refused (errno) when there is no
        /// such tier or part, the sum falls short or the tier was collected.
        /// </summary>
        private bool CollectPaymentReturnTier(JsonObject tiers, JsonObject part, long step, int errno, Reply reply)
        {
            JsonObject tier = tiers?[step.ToString()] as JsonObject;
            if (tier == null || part == null || Social.Number(tier["payment_amount"]) > Social.Number(part["total_payment"]) || RecallClaims(part, "has_gain_rewards").Any(c => Social.Number(c) == step))
            {
                Social.Fail(reply, errno, "the tier cannot be collected");
                return false;
            }
            RecallClaims(part, "has_gain_rewards").Add(step);
            JsonObject items = new JsonObject();
            foreach (JsonObject group in (tier["rewards"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                foreach (KeyValuePair<string, JsonNode> item in group)
                {
                    // Rewards are named by the item's text id; "item_id" is its number.
                    items[Social.Number(item.Value?["item_id"]).ToString()] = Social.Number(item.Value?["item_amount"]);
                }
            }
            reply.Set["user_consumable"] = GrantItems(items);
            return true;
        }
    }
}
