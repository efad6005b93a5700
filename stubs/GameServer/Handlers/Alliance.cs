// Stand-in for the game server's alliance actions: finding, creating, joining and leaving alliances,
// members and titles, invitations and applications, help requests, settings and the alliance's own
// features, kept in the player's state ("alliance", "alliance_roster", "alliance_help", ... tables).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private const int AlHighlord = 6;
        private const int AlDuke = 4;

        #region state helpers

        private static long AlNum(JsonNode node)
        {
            if (node == null)
            {
                return 0;
            }
            string text = node.ToJsonString().Trim('"');
            long value;
            if (long.TryParse(text, out value))
            {
                return value;
            }
            double real;
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out real))
            {
                return (long)real;
            }
            return text == "true" ? 1 : 0;
        }

        private static long AlNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static void AlFail(Reply reply, int errno, string errmsg)
        {
            reply.Ok = 0;
            reply.Payload = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg };
        }

        private IEnumerable<JsonObject> AlRows(string table)
        {
            return _state.Table(table).OfType<JsonObject>();
        }

        private JsonObject AlUser(long uid)
        {
            return AlRows("user_info").FirstOrDefault(r => AlNum(r["uid"]) == uid);
        }

        private JsonObject AlRow(long allianceId)
        {
            return AlRows("alliance").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId);
        }

        private long AlMyId
        {
            get { return AlNum(AlUser(_state.Uid)["alliance_id"]); }
        }

        private List<JsonObject> AlRoster(long allianceId)
        {
            return AlRows("alliance_roster").Where(r => AlNum(r["alliance_id"]) == allianceId).ToList();
        }

        private JsonObject AlMember(long allianceId, long uid)
        {
            return AlRoster(allianceId).FirstOrDefault(r => AlNum(r["uid"]) == uid);
        }

        /// <summary>The player's title in their alliance, 0 outside one.</summary>
        private long AlMyTitle
        {
            get
            {
                JsonObject member = AlMember(AlMyId, _state.Uid);
                return member == null ? 0 : AlNum(member["title"]);
            }
        }

        private static JsonArray AlCopy(IEnumerable<JsonObject> rows)
        {
            JsonArray array = new JsonArray();
            foreach (JsonObject row in rows)
            {
                array.Add(row.DeepClone());
            }
            return array;
        }

        /// <summary>The alliance row with its member count brought up to date with its roster.</summary>
        private JsonObject AlCounted(long allianceId)
        {
            JsonObject alliance = AlRow(allianceId);
            if (alliance != null)
            {
                alliance["member_count"] = (long)AlRoster(allianceId).Count;
            }
            return alliance;
        }

        /// <summary>Sends the alliance, its roster and its members' profiles.</summary>
        private void AlSet(Reply reply, long allianceId)
        {
            JsonObject alliance = AlCounted(allianceId);
            if (alliance == null)
            {
                return;
            }
            List<JsonObject> roster = AlRoster(allianceId);
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            reply.Set["alliance_roster"] = AlCopy(roster);
            reply.Set["user_info"] = AlCopy(roster.Select(r => AlUser(AlNum(r["uid"]))).Where(u => u != null));
        }

        /// <summary>A player's alliance id and roster row change together.</summary>
        private void AlEnter(Reply reply, long allianceId, long uid, long title)
        {
            AlUser(uid)["alliance_id"] = allianceId;
            _state.Table("alliance_roster").Add(new JsonObject
            {
                ["alliance_id"] = allianceId, ["uid"] = uid, ["title"] = title, ["join_time"] = AlNow(), ["status"] = 0L,
            });
            AlRows("alliance_invite_apply").Where(r => AlNum(r["uid"]) == uid).ToList().ForEach(r => _state.Table("alliance_invite_apply").Remove(r));
            AlSet(reply, allianceId);
            AllianceFirstJoinReward(uid);
        }

        private void AlExit(Reply reply, long allianceId, long uid)
        {
            JsonObject member = AlMember(allianceId, uid);
            if (member != null)
            {
                _state.Table("alliance_roster").Remove(member);
            }
            JsonObject user = AlUser(uid);
            user["alliance_id"] = 0L;
            reply.Del["alliance_roster"] = new JsonArray(new JsonObject { ["alliance_id"] = allianceId, ["uid"] = uid });
            reply.Set["user_info"] = new JsonArray(user.DeepClone());
            JsonObject alliance = AlCounted(allianceId);
            if (alliance != null)
            {
                reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            }
        }

        /// <summary>The actions of an alliance's officers: the player must be in it at the title given or higher.</summary>
        private bool AlOfficer(Reply reply, long minTitle)
        {
            if (AlMyId == 0)
            {
                AlFail(reply, 101, "not in an alliance");
                return false;
            }
            if (AlMyTitle < minTitle)
            {
                AlFail(reply, 102, "title too low");
                return false;
            }
            return true;
        }

        /// <summary>An alliance as the search and recommendation lists show it.</summary>
        private JsonObject AlListing(JsonObject alliance)
        {
            JsonObject item = (JsonObject)alliance.DeepClone();
            item["member_count"] = (long)AlRoster(AlNum(alliance["alliance_id"])).Count;
            JsonObject creator = AlUser(AlNum(alliance["creator_id"]));
            item["creator_portrait"] = creator == null ? 0 : AlNum(creator["portrait"]);
            return item;
        }

        #endregion

        #region finding, creating, joining and leaving

        /// <summary>Open alliances with room, for a player without one.</summary>
        [ServerAction("Alliance:recommendAllianceList")]
        private void RecommendAllianceList(JsonObject args, Reply reply)
        {
            reply.Payload = AlCopy(AlRows("alliance").Where(a => AlRoster(AlNum(a["alliance_id"])).Count < AlNum(a["member_max"])).Select(AlListing));
        }

        /// <summary>Alliances whose name or tag holds the text ("context").</summary>
        [ServerAction("Alliance:searchAllianceByUser")]
        private void SearchAllianceByUser(JsonObject args, Reply reply)
        {
            string text = (Text(args["context"]) ?? string.Empty).Trim();
            reply.Payload = AlCopy(AlRows("alliance").Where(a => (Text(a["name"]) ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (Text(a["acronym"]) ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Select(AlListing));
        }

        [ServerAction("Alliance:checkAllianceNameAvailable")]
        private void CheckAllianceNameAvailable(JsonObject args, Reply reply)
        {
            string name = (Text(args["name"]) ?? string.Empty).Trim();
            if (AlRows("alliance").Any(a => string.Equals(Text(a["name"]), name, StringComparison.OrdinalIgnoreCase)))
            {
                AlFail(reply, 110, "the name is taken");
            }
        }

        /// <summary>Founds an alliance with the player as its high lord.</summary>
        [ServerAction("Alliance:createAlliance")]
        private void CreateAlliance(JsonObject args, Reply reply)
        {
            string name = (Text(args["name"]) ?? string.Empty).Trim();
            if (AlMyId != 0)
            {
                AlFail(reply, 103, "already in an alliance");
                return;
            }
            if (name.Length < 3 || AlRows("alliance").Any(a => string.Equals(Text(a["name"]), name, StringComparison.OrdinalIgnoreCase)))
            {
                AlFail(reply, 110, "the name is taken or too short");
                return;
            }
            long allianceId = AlRows("alliance").Select(a => AlNum(a["alliance_id"])).DefaultIfEmpty(500).Max() + 1;
            string acronym = Text(args["acronym"]);
            _state.Table("alliance").Add(new JsonObject
            {
                ["alliance_id"] = allianceId, ["name"] = name,
                ["acronym"] = string.IsNullOrEmpty(acronym) ? name.Substring(0, 3).ToUpperInvariant() : acronym,
                ["symbol_code"] = AlNum(args["symbol_code"]), ["level"] = 1L, ["power"] = AlNum(AlUser(_state.Uid)["power"]),
                ["member_max"] = 50L, ["language"] = Text(args["language"]) ?? "en", ["is_private"] = AlNum(args["is_private"]),
                ["level_limit"] = 0L, ["power_limit"] = AlNum(args["power_limit"]), ["creator_id"] = _state.Uid, ["world_id"] = 1L,
                ["announcement"] = string.Empty, ["public_message"] = Text(args["public_message"]) ?? string.Empty,
            });
            AlEnter(reply, allianceId, _state.Uid, AlHighlord);
        }

        [ServerAction("Alliance:joinAlliance")]
        private void JoinAlliance(JsonObject args, Reply reply)
        {
            long allianceId = AlNum(args["alliance_id"]);
            JsonObject alliance = AlRow(allianceId);
            if (alliance == null)
            {
                AlFail(reply, 104, "no such alliance");
            }
            else if (AlMyId != 0)
            {
                AlFail(reply, 103, "already in an alliance");
            }
            else if (AlNum(alliance["is_private"]) != 0)
            {
                AlFail(reply, 105, "the alliance takes applications only");
            }
            else if (AlRoster(allianceId).Count >= AlNum(alliance["member_max"]))
            {
                AlFail(reply, 106, "the alliance is full");
            }
            else if (AlNum(CityRow()?["level"]) < AlNum(alliance["level_limit"])
                || AlNum(AlUser(_state.Uid)["power"]) < AlNum(alliance["power_limit"]))
            {
                AlFail(reply, 107, "below the alliance's join limits");
            }
            else
            {
                AlEnter(reply, allianceId, _state.Uid, 1);
                AlFeed(allianceId, "join_in", Text(AlUser(_state.Uid)["name"]));
            }
        }

        [ServerAction("Alliance:leaveAlliance")]
        private void LeaveAlliance(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            if (allianceId == 0 || AlNum(args["alliance_id"]) != allianceId)
            {
                AlFail(reply, 101, "not in that alliance");
                return;
            }
            if (AlNum(AlRow(allianceId)["creator_id"]) == _state.Uid)
            {
                AlFail(reply, 107, "the high lord cannot leave");
                return;
            }
            AlExit(reply, allianceId, _state.Uid);
        }

        /// <summary>The high lord of an alliance without other members ends it.</summary>
        [ServerAction("Alliance:disbandAlliance")]
        private void DisbandAlliance(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            if (!AlOfficer(reply, AlHighlord))
            {
                return;
            }
            if (AlRoster(allianceId).Count > 1)
            {
                AlFail(reply, 108, "the alliance still has members");
                return;
            }
            AlExit(reply, allianceId, _state.Uid);
            _state.Table("alliance").Remove(AlRow(allianceId));
            reply.Set.Remove("alliance");
            reply.Del["alliance"] = new JsonArray(allianceId);
        }

        #endregion

        #region alliance data

        /// <summary>Adds an entry to the alliance's news feed ({"type", "data", "time"}).</summary>
        private void AlFeed(long allianceId, string type, params string[] data)
        {
            JsonArray feed = _state.Section("alliance_dynamic")[allianceId.ToString()] as JsonArray;
            if (feed == null)
            {
                feed = new JsonArray();
                _state.Section("alliance_dynamic")[allianceId.ToString()] = feed;
            }
            JsonArray values = new JsonArray();
            foreach (string value in data)
            {
                values.Add(value);
            }
            feed.Add(new JsonObject { ["type"] = type, ["data"] = values, ["time"] = AlNow().ToString() });
        }

        /// <summary>The player's alliance's news feed, newest first, at most 20 entries.</summary>
        [ServerAction("Alliance:loadAllianceDynamic")]
        private void LoadAllianceDynamic(JsonObject args, Reply reply)
        {
            JsonArray feed = _state.Section("alliance_dynamic")[AlMyId.ToString()] as JsonArray ?? new JsonArray();
            reply.Payload = AlCopy(feed.OfType<JsonObject>().Reverse().Take(20));
        }

        /// <summary>The feed's entry types of each category of the alliance log (0 members, 1 events, 2 battles).</summary>
        private static readonly string[][] AlLogCategories =
        {
            new[] { "join_in", "permited_in", "invited_in", "title_up", "title_down", "leader_change" },
            new[] { "research_level_up", "research_speed_up", "research_choose", "research_mark", "shop_item_online", "building_destroyed", "building_completed",
                "destroy_building", "building_move", "building_settle", "BOSS_failed", "BOSS_killed", "BOSS_start" },
            new[] { "building_attack", "building_destroy", "member_attacked", "member_city_attacked", "member_attack", "member_attack_city" },
        };

        /// <summary>The entries of one category ("category") of the player's alliance's log, newest first, at most 20.</summary>
        [ServerAction("Alliance:loadAllianceDynamicByCategory")]
        private void LoadAllianceDynamicByCategory(JsonObject args, Reply reply)
        {
            long category = AlNum(args["category"]);
            string[] types = category >= 0 && category < AlLogCategories.Length ? AlLogCategories[category] : new string[0];
            JsonArray feed = _state.Section("alliance_dynamic")[AlMyId.ToString()] as JsonArray ?? new JsonArray();
            reply.Payload = AlCopy(feed.OfType<JsonObject>().Where(e => types.Contains(Text(e["type"]))).Reverse().Take(20));
        }

        [ServerAction("Alliance:getAllianceInfo")]
        private void GetAllianceInfo(JsonObject args, Reply reply)
        {
            AlSet(reply, AlNum(args["alliance_id"]));
        }

        [ServerAction("Alliance:getAllianceDetailInfo")]
        private void GetAllianceDetailInfo(JsonObject args, Reply reply)
        {
            if (AlRow(AlNum(args["alliance_id"])) == null)
            {
                AlFail(reply, 104, "no such alliance");
                return;
            }
            AlSet(reply, AlNum(args["alliance_id"]));
        }

        /// <summary>The roster, the members' profiles and cities, the alliance's open help requests and the members' mutual-aid rows.</summary>
        [ServerAction("Alliance:getAllianceMemberInfo")]
        private void GetAllianceMemberInfo(JsonObject args, Reply reply)
        {
            long allianceId = AlNum(args["alliance_id"]);
            AlSet(reply, allianceId);
            reply.Set["alliance_help"] = AlCopy(AlRows("alliance_help").Where(h => AlNum(h["alliance_id"]) == allianceId));
            // The members' cities (the alliance teleport looks up the creator's).
            List<long> members = AlRoster(allianceId).Select(r => AlNum(r["uid"])).ToList();
            reply.Set["user_city"] = AlCopy(AlRows("user_city").Where(c => members.Contains(AlNum(c["uid"]))));
            reply.Set["alliance_trade"] = AlCopy(AlRows("alliance_trade").Where(t => AlNum(t["alliance_id"]) == allianceId));
            reply.Set["user_marketplace"] = AlCopy(AlRows("user_marketplace").Where(m => members.Contains(AlNum(m["uid"]))));
        }

        /// <summary>
        /// A member asks the alliance for one resource ("class": food, wood, ore or silver; "amount" up
        /// to the game's single request limit of it): one open request a member, for a day.
        /// </summary>
        [ServerAction("Alliance:askForTradeHelp")]
        private void AskForTradeHelp(JsonObject args, Reply reply)
        {
            string resource = Text(args["class"]) ?? string.Empty;
            long amount = AlNum(args["amount"]);
            JsonObject limit = CityConfig("game_config", "marketplace_" + resource + "_single_request_max");
            if (AlMyId == 0 || limit == null || amount <= 0 || amount > AlNum(limit["value"]))
            {
                AlFail(reply, 1, "no such request");
                return;
            }
            if (AlRows("alliance_trade").Any(t => AlNum(t["uid"]) == _state.Uid))
            {
                AlFail(reply, 1, "a request is open");
                return;
            }
            JsonObject row = new JsonObject
            {
                ["alliance_id"] = AlMyId, ["uid"] = _state.Uid, ["job_id"] = AlRows("alliance_trade").Select(t => AlNum(t["job_id"])).DefaultIfEmpty(9500).Max() + 1,
                ["class"] = resource, ["amount"] = amount, ["received"] = 0L, ["end_time"] = AlNow() + 86400,
            };
            _state.Table("alliance_trade").Add(row);
            reply.Set["alliance_trade"] = new JsonArray(row.DeepClone());
        }

        /// <summary>The member takes their own request back.</summary>
        [ServerAction("Alliance:cancelTradeHelp")]
        private void CancelTradeHelp(JsonObject args, Reply reply)
        {
            JsonObject row = AlRows("alliance_trade").FirstOrDefault(t => AlNum(t["uid"]) == _state.Uid && AlNum(t["job_id"]) == AlNum(args["job_id"]));
            if (row == null)
            {
                AlFail(reply, 1, "no such request");
                return;
            }
            _state.Table("alliance_trade").Remove(row);
            reply.Del["alliance_trade"] = new JsonArray(new JsonObject { ["alliance_id"] = AlNum(row["alliance_id"]), ["uid"] = _state.Uid });
        }

        #endregion

        #region invitations and applications

        private JsonObject AlApplication(long allianceId, long uid)
        {
            return AlRows("alliance_invite_apply").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId && AlNum(r["uid"]) == uid);
        }

        private static JsonObject AlUserListing(JsonObject user)
        {
            return new JsonObject
            {
                ["uid"] = AlNum(user["uid"]), ["name"] = Text(user["name"]), ["power"] = AlNum(user["power"]),
                ["portrait"] = AlNum(user["portrait"]), ["language"] = Text(user["language"]), ["level"] = 1L,
            };
        }

        /// <summary>
        /// Players outside the player's alliance whose name holds the text ("context"); the invite list
        /// asks for those in no alliance, the block list ("type" "banned") for anyone else. One page:
        /// {"lang", "offset", "res"}.
        /// </summary>
        [ServerAction("Alliance:searchUserByAlliance")]
        private void SearchUserByAlliance(JsonObject args, Reply reply)
        {
            string text = Text(args["context"]) ?? string.Empty;
            bool banning = Text(args["type"]) == "banned";
            long mine = AlMyId;
            List<JsonObject> found = AlRows("user_info").Where(u => AlNum(u["uid"]) != _state.Uid
                && (banning ? AlNum(u["alliance_id"]) != mine : AlNum(u["alliance_id"]) == 0)
                && (Text(u["name"]) ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            long offset = AlNum(args["offset"]);
            reply.Payload = new JsonObject
            {
                ["lang"] = false,
                ["offset"] = offset + found.Skip((int)offset).Take(20).Count(),
                ["res"] = AlCopy(found.Skip((int)offset).Take(20).Select(AlUserListing)),
            };
        }

        /// <summary>An officer (duke or high lord) invites a player without an alliance.</summary>
        [ServerAction("Alliance:allianceSendInvite")]
        private void AllianceSendInvite(JsonObject args, Reply reply)
        {
            long uid = AlNum(args["uid"]);
            JsonObject user = AlUser(uid);
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            if (user == null || AlNum(user["alliance_id"]) != 0)
            {
                AlFail(reply, 111, "the player is in an alliance");
                return;
            }
            JsonObject row = AlApplication(AlMyId, uid);
            if (row == null)
            {
                row = new JsonObject { ["alliance_id"] = AlMyId, ["uid"] = uid, ["comment"] = string.Empty };
                _state.Table("alliance_invite_apply").Add(row);
            }
            row["status"] = 2L;
            reply.Set["alliance_invite_apply"] = new JsonArray(row.DeepClone());
        }

        /// <summary>An officer lets an applicant in ("accept") or turns them down; the application goes either way.</summary>
        [ServerAction("Alliance:AcceptOrDenyApplyByAlliance")]
        private void AcceptOrDenyApplyByAlliance(JsonObject args, Reply reply)
        {
            long uid = AlNum(args["uid"]);
            JsonObject row = AlApplication(AlMyId, uid);
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            if (row == null || AlNum(row["status"]) != 1)
            {
                AlFail(reply, 112, "no such application");
                return;
            }
            long allianceId = AlMyId;
            _state.Table("alliance_invite_apply").Remove(row);
            reply.Del["alliance_invite_apply"] = new JsonArray(new JsonObject { ["alliance_id"] = allianceId, ["uid"] = uid });
            if (Text(args["accept"]) == "true" && AlNum(AlUser(uid)["alliance_id"]) == 0)
            {
                AlEnter(reply, allianceId, uid, 1);
            }
        }

        /// <summary>The player applies to an alliance, with a message ("comment").</summary>
        [ServerAction("Alliance:applyComment")]
        private void ApplyComment(JsonObject args, Reply reply)
        {
            long allianceId = AlNum(args["alliance_id"]);
            if (AlRow(allianceId) == null || AlMyId != 0)
            {
                AlFail(reply, 103, "cannot apply");
                return;
            }
            JsonObject row = AlApplication(allianceId, _state.Uid);
            if (row == null)
            {
                row = new JsonObject { ["alliance_id"] = allianceId, ["uid"] = _state.Uid };
                _state.Table("alliance_invite_apply").Add(row);
            }
            row["status"] = 1L;
            row["comment"] = Text(args["comment"]) ?? string.Empty;
            reply.Set["alliance_invite_apply"] = new JsonArray(row.DeepClone());
        }

        [ServerAction("Alliance:applyAlliance")]
        private void ApplyAlliance(JsonObject args, Reply reply)
        {
            ApplyComment(args, reply);
        }

        [ServerAction("Alliance:revokeApplyByUser")]
        private void RevokeApplyByUser(JsonObject args, Reply reply)
        {
            long allianceId = AlNum(args["alliance_id"]);
            JsonObject row = AlApplication(allianceId, _state.Uid);
            if (row != null)
            {
                _state.Table("alliance_invite_apply").Remove(row);
            }
            reply.Del["alliance_invite_apply"] = new JsonArray(new JsonObject { ["alliance_id"] = allianceId, ["uid"] = _state.Uid });
        }

        #endregion

        #region members and titles

        /// <summary>An officer of the alliance and a member below them, or a failure.</summary>
        private JsonObject AlSubordinate(JsonObject args, Reply reply, long minTitle)
        {
            if (!AlOfficer(reply, minTitle))
            {
                return null;
            }
            JsonObject member = AlMember(AlMyId, AlNum(args["uid"]));
            if (member == null || AlNum(member["uid"]) == _state.Uid || AlNum(member["title"]) >= AlMyTitle)
            {
                AlFail(reply, 113, "not a member below the player");
                return null;
            }
            return member;
        }

        /// <summary>A baron or higher gives a member below them a new title below their own.</summary>
        [ServerAction("Alliance:setMemberRank")]
        private void SetMemberRank(JsonObject args, Reply reply)
        {
            JsonObject member = AlSubordinate(args, reply, 3);
            long title = AlNum(args["title"]);
            if (member == null)
            {
                return;
            }
            if (title < 1 || title >= AlMyTitle)
            {
                AlFail(reply, 114, "the title is out of reach");
                return;
            }
            long old = AlNum(member["title"]);
            member["title"] = title;
            AlFeed(AlMyId, title > old ? "title_up" : "title_down", Text(AlUser(AlNum(member["uid"]))["name"]));
            reply.Set["alliance_roster"] = new JsonArray(member.DeepClone());
        }

        /// <summary>A duke or the high lord puts a member below them out.</summary>
        [ServerAction("Alliance:kickUserFromAlliance")]
        private void KickUserFromAlliance(JsonObject args, Reply reply)
        {
            JsonObject member = AlSubordinate(args, reply, AlDuke);
            if (member != null)
            {
                AlExit(reply, AlMyId, AlNum(member["uid"]));
            }
        }

        /// <summary>The high lord hands the title to a member and becomes a duke.</summary>
        [ServerAction("Alliance:transferHighlord")]
        private void TransferHighlord(JsonObject args, Reply reply)
        {
            JsonObject member = AlSubordinate(args, reply, AlHighlord);
            if (member == null)
            {
                return;
            }
            JsonObject me = AlMember(AlMyId, _state.Uid);
            member["title"] = (long)AlHighlord;
            me["title"] = (long)AlDuke;
            AlRow(AlMyId)["creator_id"] = AlNum(member["uid"]);
            AlSet(reply, AlMyId);
        }

        /// <summary>Takes the high lord title for 1000 gold.</summary>
        [ServerAction("Alliance:applyForHighlord")]
        private void ApplyForHighlord(JsonObject args, Reply reply)
        {
            JsonObject me = AlUser(_state.Uid);
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            if (AlNum(me["gold"]) < 1000)
            {
                AlFail(reply, 115, "not enough gold");
                return;
            }
            me["gold"] = AlNum(me["gold"]) - 1000;
            foreach (JsonObject member in AlRoster(AlMyId).Where(m => AlNum(m["title"]) == AlHighlord))
            {
                member["title"] = (long)AlDuke;
            }
            AlMember(AlMyId, _state.Uid)["title"] = (long)AlHighlord;
            AlRow(AlMyId)["creator_id"] = _state.Uid;
            AlSet(reply, AlMyId);
        }

        /// <summary>A duke or the high lord blocks ("ban") a player from the alliance or lifts it ("unban").</summary>
        [ServerAction("Alliance:banByAdmin")]
        private void BanByAdmin(JsonObject args, Reply reply)
        {
            long uid = AlNum(args["banned_uid"]);
            long allianceId = AlMyId;
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            JsonObject row = AlMember(allianceId, uid);
            if (Text(args["operate"]) == "ban")
            {
                if (row != null && AlNum(row["status"]) != -1)
                {
                    AlFail(reply, 116, "members cannot be blocked");
                    return;
                }
                if (row == null)
                {
                    row = new JsonObject { ["alliance_id"] = allianceId, ["uid"] = uid, ["title"] = 0L, ["join_time"] = AlNow(), ["status"] = -1L };
                    _state.Table("alliance_roster").Add(row);
                }
                reply.Set["alliance_roster"] = new JsonArray(row.DeepClone());
                reply.Set["user_info"] = new JsonArray(AlUser(uid).DeepClone());
                reply.Set["user_city"] = AlCopy(AlRows("user_city").Where(c => AlNum(c["uid"]) == uid));
            }
            else if (row != null && AlNum(row["status"]) == -1)
            {
                _state.Table("alliance_roster").Remove(row);
                reply.Del["alliance_roster"] = new JsonArray(new JsonObject { ["alliance_id"] = allianceId, ["uid"] = uid });
            }
        }

        #endregion

        #region help

        /// <summary>
        /// A member asks their alliance to help a running job of theirs: the request (the job, its
        /// kind and trace, game_config's alliance_help_max_times_base helps open, the helpers in "log")
        /// stays in alliance_help, where the members find it, until the job ends.
        /// </summary>
        [ServerAction("Alliance:askForHelp")]
        private void AskForHelp(JsonObject args, Reply reply)
        {
            long jobId = AlNum(args["job_id"]);
            JsonObject job = AlRows("job").FirstOrDefault(j => AlNum(j["job_id"]) == jobId && AlNum(j["uid"]) == _state.Uid);
            if (AlMyId == 0 || job == null || AlRows("alliance_help").Any(h => AlNum(h["job_id"]) == jobId && AlNum(h["uid"]) == _state.Uid))
            {
                AlFail(reply, 101, AlMyId == 0 ? "not in an alliance" : job == null ? "no such job" : "help was asked already");
                return;
            }
            JsonObject trace = (job["trace"] ?? new JsonObject()).DeepClone() as JsonObject ?? new JsonObject();
            trace["event_type"] = job["event_type"]?.DeepClone();
            JsonObject help = new JsonObject
            {
                ["alliance_id"] = AlMyId, ["uid"] = _state.Uid, ["job_id"] = jobId, ["trace"] = trace, ["log"] = new JsonArray(),
                ["help_available"] = AlGameConfig("alliance_help_max_times_base"),
            };
            _state.Table("alliance_help").Add(help);
            reply.Set["alliance_help"] = new JsonArray(help.DeepClone());
        }

        /// <summary>
        /// The player helps every open request of the other members that they have not helped yet;
        /// each help takes game_config's alliance_help_time_base seconds off the request's job.
        /// </summary>
        [ServerAction("Alliance:helpMembers")]
        private void HelpMembers(JsonObject args, Reply reply)
        {
            JsonArray changed = new JsonArray();
            long helper = _state.ActingUid;
            foreach (JsonObject help in AlRows("alliance_help").Where(h => AlNum(h["alliance_id"]) == AlMyId && AlNum(h["uid"]) != _state.Uid).ToList())
            {
                JsonArray log = help["log"] as JsonArray ?? new JsonArray();
                if (AlNum(help["help_available"]) <= 0 || log.Any(l => AlNum(l) == _state.Uid))
                {
                    continue;
                }
                log.Add(_state.Uid);
                help["log"] = log;
                help["help_available"] = AlNum(help["help_available"]) - 1;
                changed.Add(help.DeepClone());
                JsonObject job = JobRow(AlNum(help["job_id"]));
                if (job != null && AlNum(job["uid"]) == AlNum(help["uid"]))
                {
                    // The job is its owner's, also when it ends with this help.
                    _state.ActingUid = AlNum(job["uid"]);
                    try
                    {
                        SpeedUpJob(reply, job, AlGameConfig("alliance_help_time_base"));
                    }
                    finally
                    {
                        _state.ActingUid = helper;
                    }
                }
            }
            reply.Set["alliance_help"] = changed;
        }

        #endregion

        #region settings and board

        /// <summary>A duke or the high lord writes the announcement.</summary>
        [ServerAction("Alliance:updateAnnouncement")]
        private void UpdateAnnouncement(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            JsonObject alliance = AlRow(AlMyId);
            alliance["announcement"] = Text(args["content"]) ?? string.Empty;
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
        }

        /// <summary>A duke or the high lord sets the language, public message and privacy.</summary>
        [ServerAction("Alliance:setupAllianceInfo")]
        private void SetupAllianceInfo(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            JsonObject alliance = AlRow(AlMyId);
            alliance["language"] = Text(args["language"]) ?? "en";
            alliance["public_message"] = Text(args["public_message"]) ?? string.Empty;
            alliance["is_private"] = Text(args["is_private"]) == "true" ? 1L : 0L;
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
        }

        /// <summary>A duke or the high lord sets the city level ("level_limit") and power ("power_limit") a player needs to join.</summary>
        [ServerAction("Alliance:setAllianceJoinLimit")]
        private void SetAllianceJoinLimit(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            JsonObject alliance = AlRow(AlMyId);
            alliance["level_limit"] = Math.Max(0, AlNum(args["level_limit"]));
            alliance["power_limit"] = Math.Max(0, AlNum(args["power_limit"]));
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
        }

        /// <summary>The high lord sets everything at once.</summary>
        [ServerAction("Alliance:setupAlliance")]
        private void SetupAlliance(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlHighlord))
            {
                return;
            }
            JsonObject alliance = AlRow(AlMyId);
            foreach (string key in new[] { "name", "acronym", "language", "public_message" })
            {
                alliance[key] = Text(args[key]) ?? string.Empty;
            }
            alliance["symbol_code"] = AlNum(args["symbol_code"]);
            alliance["power_limit"] = AlNum(args["power_limit"]);
            alliance["is_private"] = Text(args["is_private"]) == "true" ? 1L : 0L;
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
        }

        /// <summary>A tag is three bytes and no other alliance's.</summary>
        private bool AlTagFree(Reply reply, string acronym)
        {
            if (System.Text.Encoding.UTF8.GetByteCount(acronym) != 3)
            {
                AlFail(reply, 117, "a tag has three characters");
                return false;
            }
            if (AlRows("alliance").Any(a => AlNum(a["alliance_id"]) != AlMyId && string.Equals(Text(a["acronym"]), acronym, StringComparison.OrdinalIgnoreCase)))
            {
                AlFail(reply, 118, "the tag is taken");
                return false;
            }
            return true;
        }

        [ServerAction("Alliance:checkAllianceAcronymAvailable")]
        private void CheckAllianceAcronymAvailable(JsonObject args, Reply reply)
        {
            AlTagFree(reply, Text(args["name"]) ?? string.Empty);
        }

        /// <summary>
        /// The high lord gives the alliance a new tag: the first change is free, each later one costs
        /// "alliance_tag_rename_price_base" gold and "alliance_tag_rename_price_addition" more for each
        /// paid one before it, at most "alliance_tag_rename_price_max"; the alliance's
        /// "edit_alliance_acronym" counter (alliance_info_stats) counts the changes.
        /// </summary>
        [ServerAction("Alliance:editAllianceAcronym")]
        private void EditAllianceAcronym(JsonObject args, Reply reply)
        {
            string acronym = Text(args["acronym"]) ?? string.Empty;
            if (!AlOfficer(reply, AlHighlord) || !AlTagFree(reply, acronym))
            {
                return;
            }
            JsonObject count = AlRows("alliance_info_stats").FirstOrDefault(s => AlNum(s["alliance_id"]) == AlMyId && Text(s["name"]) == "edit_alliance_acronym");
            long changed = count == null ? 0 : AlNum(count["value"]);
            long price = changed == 0 ? 0 : Math.Min(AlGameConfig("alliance_tag_rename_price_base")
                + (changed - 1) * AlGameConfig("alliance_tag_rename_price_addition"), AlGameConfig("alliance_tag_rename_price_max"));
            if (!PayGold(reply, price))
            {
                return;
            }
            if (count == null)
            {
                count = new JsonObject { ["alliance_id"] = AlMyId, ["name"] = "edit_alliance_acronym", ["value"] = 0L };
                _state.Table("alliance_info_stats").Add(count);
            }
            count["value"] = changed + 1;
            JsonObject alliance = AlRow(AlMyId);
            alliance["acronym"] = acronym;
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            reply.Set["alliance_info_stats"] = new JsonArray(count.DeepClone());
        }

        /// <summary>The message board, oldest first.</summary>
        [ServerAction("Alliance:loadComments")]
        private void LoadComments(JsonObject args, Reply reply)
        {
            JsonArray board = _state.Section("alliance_board")[AlNum(args["alliance_id"]).ToString()] as JsonArray ?? new JsonArray();
            reply.Payload = board.DeepClone();
        }

        [ServerAction("Alliance:addComment")]
        private void AddComment(JsonObject args, Reply reply)
        {
            string key = AlNum(args["alliance_id"]).ToString();
            JsonArray board = _state.Section("alliance_board")[key] as JsonArray;
            if (board == null)
            {
                board = new JsonArray();
                _state.Section("alliance_board")[key] = board;
            }
            JsonObject me = AlUser(_state.Uid);
            board.Add(new JsonObject
            {
                ["uid"] = _state.Uid, ["name"] = Text(me["name"]), ["portrait"] = AlNum(me["portrait"]),
                ["content"] = Text(args["content"]) ?? string.Empty, ["ctime"] = AlNow(),
            });
        }

        #endregion

        #region diplomacy

        private const long AlFriend = 1;
        private const long AlEnemy = 2;
        private const long AlInvited = 4;

        private JsonObject AlRelation(long allianceId, long oppId)
        {
            return AlRows("alliance_diplomacy").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId && AlNum(r["opp_alliance_id"]) == oppId);
        }

        /// <summary>Sets one side's status towards the other; 0 removes the row.</summary>
        private void AlSetRelation(Reply reply, long allianceId, long oppId, long status)
        {
            JsonObject row = AlRelation(allianceId, oppId);
            if (status == 0)
            {
                if (row != null)
                {
                    _state.Table("alliance_diplomacy").Remove(row);
                }
                JsonArray gone = reply.Del["alliance_diplomacy"] as JsonArray ?? new JsonArray();
                gone.Add(new JsonObject { ["alliance_id"] = allianceId, ["opp_alliance_id"] = oppId });
                reply.Del["alliance_diplomacy"] = gone;
                return;
            }
            if (row == null)
            {
                row = new JsonObject { ["alliance_id"] = allianceId, ["opp_alliance_id"] = oppId };
                _state.Table("alliance_diplomacy").Add(row);
            }
            row["status"] = status;
            JsonArray set = reply.Set["alliance_diplomacy"] as JsonArray ?? new JsonArray();
            set.Add(row.DeepClone());
            reply.Set["alliance_diplomacy"] = set;
        }

        /// <summary>The high lord declares another alliance an enemy ("enemy") or ends a relation ("neutral").</summary>
        [ServerAction("Alliance:setDiplomacyRelationship")]
        private void SetDiplomacyRelationship(JsonObject args, Reply reply)
        {
            long oppId = AlNum(args["alliance_id"]);
            if (!AlOfficer(reply, AlHighlord))
            {
                return;
            }
            if (AlRow(oppId) == null || oppId == AlMyId)
            {
                AlFail(reply, 104, "no such alliance");
                return;
            }
            bool enemy = Text(args["relationship"]) == "enemy";
            AlSetRelation(reply, AlMyId, oppId, enemy ? AlEnemy : 0);
            if (!enemy && AlRelation(oppId, AlMyId) != null && (AlNum(AlRelation(oppId, AlMyId)["status"]) & AlFriend) != 0)
            {
                AlSetRelation(reply, oppId, AlMyId, 0);
            }
        }

        /// <summary>
        /// Friendship invitations between high lords: "send" marks the other side invited; "accept",
        /// "deny" and "revoke" settle it.
        /// </summary>
        [ServerAction("Alliance:manageDiplomacyInvite")]
        private void ManageDiplomacyInvite(JsonObject args, Reply reply)
        {
            long oppId = AlNum(args["alliance_id"]);
            string operate = Text(args["operate"]);
            if (!AlOfficer(reply, AlHighlord))
            {
                return;
            }
            if (AlRow(oppId) == null || oppId == AlMyId)
            {
                AlFail(reply, 104, "no such alliance");
                return;
            }
            if (operate == "send")
            {
                AlSetRelation(reply, oppId, AlMyId, AlInvited);
            }
            else if (operate == "accept")
            {
                AlSetRelation(reply, AlMyId, oppId, AlFriend);
                AlSetRelation(reply, oppId, AlMyId, AlFriend);
            }
            else
            {
                AlSetRelation(reply, operate == "revoke" ? oppId : AlMyId, operate == "revoke" ? AlMyId : oppId, 0);
            }
        }

        #endregion

        #region store

        /// <summary>
        /// An alliance store: the config of its goods (the alliance level a row needs), what a duke or
        /// the high lord stocks it with (an alliance row's field, at the row's price) and what members
        /// buy with (a user_info field, at the row's price), the type of its stock rows and its two histories.
        /// </summary>
        private sealed class AlStore
        {
            public string Shop, Level, Fund, FundPrice, FundName, Coin, CoinPrice, CoinName, Type, FundHistory, CoinHistory;
        }

        /// <summary>The honor store ("default" type): stocked with the alliance's fund, bought with honor.</summary>
        private static readonly AlStore AlHonorStore = new AlStore
        {
            Shop = "alliance_shop", Level = "allianceLv", Fund = "fund", FundPrice = "fund_price", FundName = "fund",
            Coin = "honor", CoinPrice = "honor_price", CoinName = "honor", Type = "default", FundHistory = "fund", CoinHistory = "honor",
        };

        /// <summary>The store the request's "store_type" names: the valor store ("hallvalor") or the honor store.</summary>
        private static AlStore AlStoreOf(JsonObject args)
        {
            return Text(args["store_type"]) == "hallvalor" ? AlValorStore : AlHonorStore;
        }

        private JsonObject AlStock(AlStore store, long allianceId, long internalId)
        {
            return AlRows("alliance_store").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId && AlNum(r["item_id"]) == internalId && Text(r["type"]) == store.Type);
        }

        /// <summary>The stock of the player's alliance's store ("store_type": the honor store's by default).</summary>
        [ServerAction("AllianceStore:getAllianceStoreItems")]
        private void GetAllianceStoreItems(JsonObject args, Reply reply)
        {
            string type = AlStoreOf(args).Type;
            JsonArray rows = AlCopy(AlRows("alliance_store").Where(r => AlNum(r["alliance_id"]) == AlMyId && Text(r["type"]) == type));
            reply.Set["alliance_store"] = rows;
            reply.Payload = rows.DeepClone();
        }

        /// <summary>A duke or the high lord stocks the store ("internalId", "quantity") with what the alliance has for it.</summary>
        [ServerAction("AllianceStore:addItemToStore")]
        private void AddItemToStore(JsonObject args, Reply reply)
        {
            AlStore store = AlStoreOf(args);
            JsonObject shop = CityConfigById(store.Shop, AlNum(args["internalId"]));
            long quantity = AlNum(args["quantity"]);
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            JsonObject alliance = AlRow(AlMyId);
            if (shop == null || quantity <= 0 || AlNum(shop[store.Level]) > AlNum(alliance["level"]))
            {
                AlFail(reply, 120, "no such item for the alliance");
                return;
            }
            long cost = AlNum(shop[store.FundPrice]) * quantity;
            if (AlNum(alliance[store.Fund]) < cost)
            {
                AlFail(reply, 121, "not enough " + store.FundName);
                return;
            }
            alliance[store.Fund] = AlNum(alliance[store.Fund]) - cost;
            JsonObject stock = AlStock(store, AlMyId, AlNum(args["internalId"]));
            if (stock == null)
            {
                stock = new JsonObject { ["alliance_id"] = AlMyId, ["item_id"] = AlNum(args["internalId"]), ["quantity"] = 0L, ["type"] = store.Type };
                _state.Table("alliance_store").Add(stock);
            }
            stock["quantity"] = AlNum(stock["quantity"]) + quantity;
            AlHistory(store.FundHistory, alliance, shop, quantity, cost);
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            reply.Set["alliance_store"] = new JsonArray(stock.DeepClone());
        }

        /// <summary>A member buys stocked items ("internalId", "quantity") with what the store takes.</summary>
        [ServerAction("AllianceStore:buyAllianceStoreItem")]
        private void BuyAllianceStoreItem(JsonObject args, Reply reply)
        {
            AlStore store = AlStoreOf(args);
            JsonObject shop = CityConfigById(store.Shop, AlNum(args["internalId"]));
            JsonObject stock = AlStock(store, AlMyId, AlNum(args["internalId"]));
            long quantity = AlNum(args["quantity"]);
            JsonObject me = AlUser(_state.Uid);
            if (AlMyId == 0 || shop == null || stock == null || quantity <= 0 || AlNum(stock["quantity"]) < quantity)
            {
                AlFail(reply, 122, "not in stock");
                return;
            }
            long cost = AlNum(shop[store.CoinPrice]) * quantity;
            if (AlNum(me[store.Coin]) < cost)
            {
                AlFail(reply, 123, "not enough " + store.CoinName);
                return;
            }
            me[store.Coin] = AlNum(me[store.Coin]) - cost;
            stock["quantity"] = AlNum(stock["quantity"]) - quantity;
            if (AlNum(stock["quantity"]) == 0)
            {
                _state.Table("alliance_store").Remove(stock);
                reply.Del["alliance_store"] = new JsonArray(stock.DeepClone());
            }
            else
            {
                reply.Set["alliance_store"] = new JsonArray(stock.DeepClone());
            }
            AlHistory(store.CoinHistory, AlRow(AlMyId), shop, quantity, cost);
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            CityGiveItem(reply, AlNum(shop["itemid"]), quantity);
        }

        /// <summary>Keeps a purchase in the store's history, per alliance and store.</summary>
        private void AlHistory(string store, JsonObject alliance, JsonObject shop, long quantity, long cost)
        {
            string key = AlNum(alliance["alliance_id"]) + "_" + store;
            JsonArray history = _state.Section("alliance_store_history")[key] as JsonArray;
            if (history == null)
            {
                history = new JsonArray();
                _state.Section("alliance_store_history")[key] = history;
            }
            history.Add(new JsonObject
            {
                ["uid"] = _state.Uid, ["name"] = Text(AlUser(_state.Uid)["name"]), ["item_id"] = AlNum(shop["itemid"]),
                ["amount"] = quantity, ["price"] = cost, ["ctime"] = AlNow(),
            });
        }

        /// <summary>The honor store's (type 0) or the fund's (type 1) purchases, newest first; of the valor
        /// store ("hallvalor"), the valor coins' or the sacrifice crystals'.</summary>
        [ServerAction("allianceStore:getStoreHistory")]
        private void GetStoreHistory(JsonObject args, Reply reply)
        {
            AlStore store = AlStoreOf(args);
            string key = AlMyId + "_" + (AlNum(args["type"]) == 1 ? store.FundHistory : store.CoinHistory);
            JsonArray history = _state.Section("alliance_store_history")[key] as JsonArray ?? new JsonArray();
            reply.Payload = AlCopy(history.OfType<JsonObject>().Reverse());
        }

        #endregion

        #region treasury vault (alliance chests)

        /// <summary>The vault's chests ("treasury_vault" section, "chests"): each of an alliance, "alliance" (sent to
        /// the members, claimed once by each) or "library" (earned, waiting to be handed out).</summary>
        private IEnumerable<JsonObject> AlChests(long allianceId, string type)
        {
            JsonArray chests = _state.Section("treasury_vault")["chests"] as JsonArray ?? new JsonArray();
            return chests.OfType<JsonObject>().Where(c => AlNum(c["alliance_id"]) == allianceId && Text(c["type"]) == type);
        }

        private bool AlClaimed(JsonObject chest)
        {
            return (chest["claimed_uids"] as JsonArray ?? new JsonArray()).Any(u => AlNum(u) == _state.Uid);
        }

        /// <summary>Tells the player how many of the alliance's chests they have not opened.</summary>
        private void AlPushChestCount(Reply reply)
        {
            long count = AlChests(AlMyId, "alliance").Count(c => !AlClaimed(c));
            reply.Push.Add(new JsonObject { ["cmd"] = "alliance_treasury_vault_count", ["payload"] = new JsonObject { ["count"] = count } });
        }

        [ServerAction("TreasuryVault:getTreasuryVaultList")]
        private void GetTreasuryVaultList(JsonObject args, Reply reply)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject chest in AlChests(AlMyId, Text(args["type"]) ?? "alliance"))
            {
                JsonObject entry = (JsonObject)chest.DeepClone();
                entry.Remove("claimed_uids");
                entry["claimed"] = AlClaimed(chest) ? 1L : 0L;
                list.Add(entry);
            }
            reply.Payload = list;
        }

        /// <summary>A member opens a chest sent to the alliance and takes its gold.</summary>
        [ServerAction("TreasuryVault:claimTreasury")]
        private void ClaimTreasury(JsonObject args, Reply reply)
        {
            JsonObject chest = AlChests(AlMyId, "alliance").FirstOrDefault(c => AlNum(c["chest_id"]) == AlNum(args["chest_id"]));
            if (chest == null || AlClaimed(chest))
            {
                AlFail(reply, 130, "no chest to claim");
                return;
            }
            JsonArray claimed = chest["claimed_uids"] as JsonArray ?? new JsonArray();
            claimed.Add(_state.Uid);
            chest["claimed_uids"] = claimed;
            JsonObject me = AlUser(_state.Uid);
            me["gold"] = AlNum(me["gold"]) + AlNum(chest["gold"]);
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            reply.Payload = new JsonObject { ["gold"] = AlNum(chest["gold"]) };
            AlPushChestCount(reply);
        }

        /// <summary>A member hands a chest of the alliance's library out to the members, as its sender.</summary>
        [ServerAction("TreasuryVault:sendAllianceTreasury")]
        private void SendAllianceTreasury(JsonObject args, Reply reply)
        {
            JsonObject chest = AlChests(AlMyId, "library").FirstOrDefault(c => AlNum(c["chest_id"]) == AlNum(args["chest_id"]));
            if (chest == null || AlNum(chest["end_time"]) < AlNow())
            {
                AlFail(reply, 131, "no chest to send");
                return;
            }
            chest["type"] = "alliance";
            chest["sender_uid"] = _state.Uid;
            chest["sender_uname"] = Text(AlUser(_state.Uid)["name"]);
            chest["claimed_uids"] = new JsonArray();
            AlPushChestCount(reply);
        }

        /// <summary>The player's own chests ("user_treasure_chest" rows: config, gold, whether sent to the alliance).</summary>
        [ServerAction("TreasuryVault:getUserTreasureChestInfo")]
        private void GetUserTreasureChestInfo(JsonObject args, Reply reply)
        {
            reply.Payload = AlCopy(AlRows("user_treasure_chest").Where(c => AlNum(c["uid"]) == _state.Uid));
        }

        /// <summary>The player shares a chest of their own ("chest_id", not sent yet) with the alliance: its gold waits in the vault for each member, the player as its sender.</summary>
        [ServerAction("TreasuryVault:sendUserTreasury")]
        private void SendUserTreasury(JsonObject args, Reply reply)
        {
            JsonObject mine = AlRows("user_treasure_chest").FirstOrDefault(c => AlNum(c["uid"]) == _state.Uid && AlNum(c["chest_id"]) == AlNum(args["chest_id"]));
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            if (mine == null || AlNum(mine["sent"]) != 0)
            {
                AlFail(reply, 132, "no chest of the player's to send");
                return;
            }
            mine["sent"] = true;
            JsonArray chests = EvRows(_state.Section("treasury_vault"), "chests");
            chests.Add(new JsonObject
            {
                ["chest_id"] = chests.OfType<JsonObject>().Select(c => AlNum(c["chest_id"])).DefaultIfEmpty(8000).Max() + 1, ["alliance_id"] = AlMyId, ["type"] = "alliance",
                ["config_id"] = AlNum(mine["config_id"]), ["sender_uid"] = _state.Uid, ["sender_uname"] = Text(AlUser(_state.Uid)["name"]),
                ["gold"] = AlNum(mine["gold"]), ["claimed_uids"] = new JsonArray(),
            });
            reply.Set["user_treasure_chest"] = new JsonArray(mine.DeepClone());
            AlPushChestCount(reply);
        }

        #endregion

        #region alliance technology

        /// <summary>Seconds of cool-down each donation adds, and how much may stack before donating stops.</summary>
        private const long AlDonateCooldown = 2400;
        private const long AlDonateCooldownLimit = 3600;

        /// <summary>
        /// A tech's donation slot: the resource its config starts with, its tier's ("alliance_tech_tier"
        /// row the tech's "tier" names) amount of it and the tier's rewards, the donor's (donation,
        /// alliance experience, honor) raised by "alliance_donate_mark_boost" for the tech its alliance
        /// marked.
        /// </summary>
        private static JsonArray AlDonateSlots(JsonObject tech, bool marked)
        {
            JsonObject tier = CityConfigById("alliance_tech_tier", AlNum(tech["tier"]));
            string resource = Text(tech["init_resource"]);
            double boost = 1 + (marked ? CityReal(CityConfig("game_config", "alliance_donate_mark_boost")?["value"]) : 0);
            Func<string, long> reward = column => (long)Math.Round(AlNum(tier[column]) * boost);
            JsonArray slots = new JsonArray();
            if (tier != null)
            {
                slots.Add(new JsonObject
                {
                    ["type"] = resource, ["value"] = AlNum(tier["donate_" + resource + "_value"]),
                    ["reward_donation"] = reward("reward_donation_value"), ["reward_alliance_exp"] = reward("reward_alliance_exp_value"),
                    ["reward_honor"] = reward("reward_honor_value"), ["reward_fund"] = AlNum(tier["reward_fund_value"]),
                });
            }
            return slots;
        }

        /// <summary>The player's donation cool-down: when it ends ("cd") and from when donating is open again ("can_donation").</summary>
        private JsonObject AlDonateCooldownOf()
        {
            JsonObject cooldowns = _state.Section("alliance_tech_cool_down");
            string key = _state.Uid.ToString();
            if (!(cooldowns[key] is JsonObject cooldown))
            {
                cooldown = new JsonObject { ["cd"] = 0L, ["can_donation"] = 0L };
                cooldowns[key] = cooldown;
            }
            return cooldown;
        }

        /// <summary>
        /// Ends a donation cool-down for the gold of its time left (a started
        /// "alliance_donate_cd_second_per_gold" seconds counting a whole gold) and answers it
        /// ("cool_down"); an error with no cool-down running or too little gold.
        /// </summary>
        private void AlClearCooldown(Reply reply, JsonObject cooldown)
        {
            long left = AlNum(cooldown["cd"]) - AlNow();
            if (left <= 0)
            {
                AlFail(reply, 156, "no cool-down to clear");
                return;
            }
            if (!PayGold(reply, GoldFor(left, "alliance_donate_cd_second_per_gold")))
            {
                return;
            }
            cooldown["cd"] = 0L;
            cooldown["can_donation"] = 0L;
            reply.Payload = new JsonObject { ["cool_down"] = cooldown.DeepClone() };
        }

        private JsonObject AlTechRow(long allianceId, long researchId)
        {
            return AlRows("alliance_tech").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId && AlNum(r["research_id"]) == researchId);
        }

        /// <summary>The researches of the player's alliance, the player's cool-down and the donation slot of each tech.</summary>
        [ServerAction("AllianceTech:getResearches")]
        private void GetAllianceResearches(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            reply.Set["alliance_tech"] = AlCopy(AlRows("alliance_tech").Where(r => AlNum(r["alliance_id"]) == AlMyId));
            JsonObject donate = new JsonObject();
            CityConfig("alliance_tech", string.Empty);
            JsonObject config;
            lock (CityConfigs)
            {
                CityConfigs.TryGetValue("alliance_tech", out config);
            }
            foreach (string id in config?.Where(e => e.Key != "headers").Select(e => e.Key).ToList() ?? new List<string>())
            {
                donate[id] = AlDonateSlots(CityConfigById("alliance_tech", long.Parse(id)), AlNum(AlRow(AlMyId)["tech_mark"]) == long.Parse(id));
            }
            reply.Payload = new JsonObject { ["cool_down"] = AlDonateCooldownOf().DeepClone(), ["donate"] = donate, ["alliance_devote_rewardable"] = AlDevoteRewardDue() ? 1 : 0 };
        }

        /// <summary>
        /// A member donates a tech's slot ("research_id", "index"): the slot's resource leaves the city, the tech gains
        /// the donation, the player the honor, the alliance the fund; each donation adds to the cool-down.
        /// </summary>
        [ServerAction("AllianceTech:donate")]
        private void DonateAllianceTech(JsonObject args, Reply reply)
        {
            long researchId = AlNum(args["research_id"]);
            JsonObject tech = CityConfigById("alliance_tech", researchId);
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            JsonArray slots = tech == null ? new JsonArray() : AlDonateSlots(tech, AlNum(AlRow(AlMyId)["tech_mark"]) == researchId);
            JsonObject slot = AlNum(args["index"]) < slots.Count ? slots[(int)AlNum(args["index"])] as JsonObject : null;
            JsonObject row = AlTechRow(AlMyId, researchId);
            if (slot == null || (row != null && AlNum(row["donation"]) >= AlNum(tech["exp5"])))
            {
                AlFail(reply, 150, "nothing to donate to");
                return;
            }
            JsonObject cooldown = AlDonateCooldownOf();
            long now = AlNow();
            if (AlNum(cooldown["can_donation"]) > now)
            {
                AlFail(reply, 151, "donating is cooling down");
                return;
            }
            JsonObject city = AlRows("user_city").First(c => AlNum(c["uid"]) == _state.Uid);
            JsonObject resources = (JsonObject)city["resources"];
            string resource = Text(slot["type"]);
            long amount = AlNum(slot["value"]);
            if (AlNum(resources[resource]) < amount)
            {
                AlFail(reply, 152, "not enough " + resource);
                return;
            }
            resources[resource] = AlNum(resources[resource]) - amount;
            if (row == null)
            {
                row = new JsonObject { ["alliance_id"] = AlMyId, ["research_id"] = researchId, ["donation"] = 0L, ["job_id"] = 0L };
                _state.Table("alliance_tech").Add(row);
            }
            row["donation"] = AlNum(row["donation"]) + AlNum(slot["reward_donation"]);
            JsonObject me = AlUser(_state.Uid);
            me["honor"] = AlNum(me["honor"]) + AlNum(slot["reward_honor"]);
            JsonObject alliance = AlCounted(AlMyId);
            alliance["fund"] = AlNum(alliance["fund"]) + AlNum(slot["reward_fund"]);
            alliance["xp"] = AlNum(alliance["xp"]) + AlNum(slot["reward_alliance_exp"]);
            cooldown["cd"] = Math.Max(now, AlNum(cooldown["cd"])) + AlDonateCooldown;
            cooldown["can_donation"] = AlNum(cooldown["cd"]) - AlDonateCooldownLimit;
            AlDonations().Add(new JsonObject
            {
                ["uid"] = _state.Uid, ["alliance_id"] = AlMyId, ["time"] = now, ["donation"] = AlNum(slot["reward_donation"]),
                ["alliance_exp"] = AlNum(slot["reward_alliance_exp"]), ["honor"] = AlNum(slot["reward_honor"]),
            });
            reply.Set["user_city"] = new JsonArray(city.DeepClone());
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            reply.Set["alliance_tech"] = new JsonArray(row.DeepClone());
            reply.Payload = new JsonObject { ["cool_down"] = cooldown.DeepClone(), ["donate"] = new JsonObject { [researchId.ToString()] = slots } };
        }

        /// <summary>
        /// A duke or the high lord starts the research of a fully donated tech ("research_id"), one
        /// research of the alliance at a time: a job of the tech's "duration" seconds, named by the
        /// tech's row ("job_id").
        /// </summary>
        [ServerAction("AllianceTech:research")]
        private void ResearchAllianceTech(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long researchId = AlNum(args["research_id"]);
            JsonObject tech = CityConfigById("alliance_tech", researchId);
            JsonObject row = AlTechRow(AlMyId, researchId);
            if (tech == null || row == null || AlNum(row["donation"]) < AlNum(tech["exp5"]))
            {
                AlFail(reply, 153, "the donations are not complete");
                return;
            }
            if (AlRows("alliance_tech").Any(r => AlNum(r["alliance_id"]) == AlMyId && AlNum(r["job_id"]) != 0))
            {
                AlFail(reply, 154, "a research is running");
                return;
            }
            row["job_id"] = StartJob(reply, 0, AlNum(tech["duration"]), new JsonObject { ["alliance_research_id"] = researchId })["job_id"]?.DeepClone();
            reply.Set["alliance_tech"] = new JsonArray(row.DeepClone());
        }

        /// <summary>
        /// A duke or the high lord speeds the running research ("research_id") up by "amount" units of
        /// "alliance_research_duration_speedup_time" minutes, each paid with
        /// "alliance_research_duration_speedup_credit_cost" of the alliance's fund; the research ends
        /// when they cover its time.
        /// </summary>
        [ServerAction("AllianceTech:speedUp")]
        private void SpeedUpAllianceTech(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long amount = AlNum(args["amount"]);
            JsonObject row = AlTechRow(AlMyId, AlNum(args["research_id"]));
            JsonObject job = row == null ? null : JobRow(AlNum(row["job_id"]));
            JsonObject alliance = AlRow(AlMyId);
            long fund = amount * AlGameConfig("alliance_research_duration_speedup_credit_cost");
            if (job == null || amount <= 0 || AlNum(alliance["fund"]) < fund)
            {
                AlFail(reply, 155, "nothing to speed up or too little fund");
                return;
            }
            alliance["fund"] = AlNum(alliance["fund"]) - fund;
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            SpeedUpJob(reply, job, amount * AlGameConfig("alliance_research_duration_speedup_time") * 60);
        }

        /// <summary>The player ends their donation cool-down for gold.</summary>
        [ServerAction("AllianceTech:clearCdTime")]
        private void ClearAllianceTechCdTime(JsonObject args, Reply reply)
        {
            AlClearCooldown(reply, AlDonateCooldownOf());
        }

        /// <summary>
        /// A duke or the high lord marks the tech the members should donate to ("research_id", one not
        /// fully donated nor researching); its donations bring the marked boost from now on.
        /// </summary>
        [ServerAction("AllianceTech:mark")]
        private void MarkAllianceTech(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long researchId = AlNum(args["research_id"]);
            JsonObject tech = CityConfigById("alliance_tech", researchId);
            JsonObject row = AlTechRow(AlMyId, researchId);
            if (tech == null || (row != null && (AlNum(row["donation"]) >= AlNum(tech["exp5"]) || AlNum(row["job_id"]) != 0)))
            {
                AlFail(reply, 157, "the tech takes no donations");
                return;
            }
            JsonObject alliance = AlRow(AlMyId);
            alliance["tech_mark"] = researchId;
            AlFeed(AlMyId, "research_mark", Text(AlUser(_state.Uid)["name"]), Text(tech["loc_research_name_id"]));
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
        }

        /// <summary>A research ends: the tech's row moves on to its next level, with no donations yet.</summary>
        private void FinishAllianceResearch(Reply reply, JsonObject trace)
        {
            long researchId = AlNum(trace["alliance_research_id"]);
            JsonObject row = AlRows("alliance_tech").FirstOrDefault(r => AlNum(r["research_id"]) == researchId && AlNum(r["job_id"]) != 0);
            if (row == null)
            {
                return;
            }
            row["job_id"] = 0L;
            JsonObject tech = CityConfigById("alliance_tech", researchId);
            JsonObject config;
            lock (CityConfigs)
            {
                CityConfigs.TryGetValue("alliance_tech", out config);
            }
            string next = config?.Where(e => e.Value is JsonArray r && r.Count > 8 && Text(r[1]) == Text(tech["research_type"]) && AlNum(r[8]) == AlNum(tech["level"]) + 1).Select(e => e.Key).FirstOrDefault();
            if (next != null)
            {
                reply.Del["alliance_tech"] = new JsonArray(new JsonObject { ["research_id"] = researchId });
                row["research_id"] = long.Parse(next);
                row["donation"] = 0L;
            }
            reply.Set["alliance_tech"] = new JsonArray(row.DeepClone());
        }

        #endregion

        #region portal boss

        private JsonObject AlPortal(long allianceId)
        {
            return AlRows("alliance_portal").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId);
        }

        private static long AlGameConfig(string name)
        {
            JsonObject row = CityConfig("game_config", name);
            return row == null ? 0 : AlNum(row["value"]);
        }

        /// <summary>The player's energy donation cool-down at the portal: when it ends ("cd") and from when donating is open ("can_donation").</summary>
        private JsonObject AlBossCooldown()
        {
            JsonObject cooldowns = _state.Section("alliance_boss_cool_down");
            string key = _state.Uid.ToString();
            if (!(cooldowns[key] is JsonObject cooldown))
            {
                cooldown = new JsonObject { ["cd"] = 0L, ["can_donation"] = 0L };
                cooldowns[key] = cooldown;
            }
            return cooldown;
        }

        [ServerAction("alliance:loadBossCdTime")]
        private void LoadBossCdTime(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["cool_down"] = AlBossCooldown().DeepClone() };
        }

        /// <summary>The player ends the portal's donation cool-down for gold.</summary>
        [ServerAction("alliance:clearDonateBossCdTime")]
        private void ClearDonateBossCdTime(JsonObject args, Reply reply)
        {
            AlClearCooldown(reply, AlBossCooldown());
        }

        /// <summary>The damage each member of the alliance ("alliance_id") did to its portal's bosses (uid -> damage, the "alliance_boss_damage" section).</summary>
        [ServerAction("alliance:loadBossDamageRank")]
        private void LoadBossDamageRank(JsonObject args, Reply reply)
        {
            reply.Payload = (_state.Section("alliance_boss_damage")[AlNum(args["alliance_id"]).ToString()] as JsonObject ?? new JsonObject()).DeepClone();
        }

        /// <summary>
        /// A member gives one energy item to the alliance's portal ("building_id"): the portal gains the item's energy
        /// up to the summoning maximum, the player the honor and the alliance the fund of a donation; each adds to the cool-down.
        /// </summary>
        [ServerAction("alliance:donateAllianceBoss")]
        private void DonateAllianceBoss(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            JsonObject portal = AlPortal(AlMyId);
            long max = AlGameConfig("alliance_boss_donate_energy_max");
            if (portal == null || AlNum(portal["portal_id"]) != AlNum(args["building_id"]) || AlNum(portal["current_energy"]) >= max)
            {
                AlFail(reply, 160, "the portal takes no energy");
                return;
            }
            JsonObject cooldown = AlBossCooldown();
            long now = AlNow();
            if (AlNum(cooldown["can_donation"]) > now)
            {
                AlFail(reply, 161, "donating is cooling down");
                return;
            }
            JsonObject energy = CityConfig("items", "item_alliance_boss_energy");
            JsonObject items;
            lock (CityConfigs)
            {
                CityConfigs.TryGetValue("items", out items);
            }
            long energyId = items?.Where(e => e.Value is JsonArray row && row.Count > 0 && row[0]?.ToString() == "item_alliance_boss_energy").Select(e => long.Parse(e.Key)).FirstOrDefault() ?? 0;
            if (energy == null || !CityTakeItem(reply, energyId, 1))
            {
                AlFail(reply, 162, "no energy item");
                return;
            }
            portal["current_energy"] = Math.Min(max, AlNum(portal["current_energy"]) + AlNum(energy["value"]));
            JsonObject me = AlUser(_state.Uid);
            me["honor"] = AlNum(me["honor"]) + AlGameConfig("alliance_boss_donate_honor");
            JsonObject alliance = AlCounted(AlMyId);
            alliance["fund"] = AlNum(alliance["fund"]) + AlGameConfig("alliance_boss_donate_fund");
            cooldown["cd"] = Math.Max(now, AlNum(cooldown["cd"])) + AlDonateCooldown;
            cooldown["can_donation"] = AlNum(cooldown["cd"]) - AlDonateCooldownLimit;
            reply.Set["alliance_portal"] = new JsonArray(portal.DeepClone());
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            reply.Set["alliance"] = new JsonArray(alliance.DeepClone());
            reply.Payload = new JsonObject { ["cool_down"] = cooldown.DeepClone() };
        }

        /// <summary>The alliance's boss while it is out: summoned less than "alliance_boss_duration" minutes ago.</summary>
        private JsonObject AlBoss(long allianceId)
        {
            return AlRows("alliance_boss").FirstOrDefault(b => AlNum(b["alliance_id"]) == allianceId && AlNum(b["ctime"]) + AlGameConfig("alliance_boss_duration") * 60 > AlNow());
        }

        /// <summary>The portal's summons, newest first ({"time", "user_name", "boss_id"}).</summary>
        [ServerAction("alliance:loadAllianceBossHistory")]
        private void LoadAllianceBossHistory(JsonObject args, Reply reply)
        {
            JsonArray history = _state.Section("alliance_boss_history")[AlMyId.ToString()] as JsonArray ?? new JsonArray();
            reply.Payload = AlCopy(history.OfType<JsonObject>().Reverse());
        }

        /// <summary>
        /// A member summons a boss of the alliance_boss table ("boss_id") at the portal its energy
        /// filled: the boss comes out with its units' troops, the portal's energy starts again from
        /// nothing and the summon goes into the portal's history.
        /// </summary>
        [ServerAction("Alliance:summonBoss")]
        private void SummonAllianceBoss(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            JsonObject portal = AlPortal(AlMyId);
            JsonObject boss = CityConfigById("alliance_boss", AlNum(args["boss_id"]));
            if (portal == null || boss == null || AlNum(portal["current_energy"]) < AlGameConfig("alliance_boss_donate_energy_max")
                || AlNum(portal["cd_time"]) > AlNow() || AlBoss(AlMyId) != null)
            {
                AlFail(reply, 163, "the portal cannot summon");
                return;
            }
            long troops = Enumerable.Range(1, 10).Sum(i => AlNum(boss["unit_value_" + i]));
            JsonObject summoned = AlRows("alliance_boss").FirstOrDefault(b => AlNum(b["alliance_id"]) == AlMyId);
            if (summoned == null)
            {
                summoned = new JsonObject { ["alliance_id"] = AlMyId };
                _state.Table("alliance_boss").Add(summoned);
            }
            summoned["boss_id"] = AlNum(args["boss_id"]);
            summoned["ctime"] = AlNow();
            summoned["troops_count"] = troops;
            summoned["start_troops_count"] = troops;
            portal["current_energy"] = 0L;
            portal["boss_id"] = AlNum(args["boss_id"]);
            EvRows(_state.Section("alliance_boss_history"), AlMyId.ToString()).Add(new JsonObject { ["time"] = AlNow(), ["user_name"] = Text(AlUser(_state.Uid)["name"]), ["boss_id"] = AlNum(args["boss_id"]) });
            reply.Set["alliance_boss"] = new JsonArray(summoned.DeepClone());
            reply.Set["alliance_portal"] = new JsonArray(portal.DeepClone());
        }

        /// <summary>A rally on the boss out at the player's alliance's portal (its tile): a rally of the boss kind, naming the boss.</summary>
        [ServerAction("Rally:startAllianceBossRally")]
        private void StartAllianceBossRally(JsonObject args, Reply reply)
        {
            JsonObject portal = AlPortal(AlMyId);
            JsonObject boss = AlBoss(AlMyId);
            if (portal?["location"] == null || boss == null || !WorldSameTile(portal["location"], args))
            {
                WorldError(reply, 1200134, "no boss at the portal");
                return;
            }
            JsonObject rally = WorldRally(args, reply, "rab_rally_attack", "TYPE_RALLY_RAB");
            if (rally != null)
            {
                rally["boss_id"] = boss["boss_id"].DeepClone();
                reply.Set["rally"] = new JsonArray(rally.DeepClone());
            }
        }

        #endregion

        #region timer quests

        private JsonObject AlTimerQuest(long questId)
        {
            return AlRows("timer_quest").FirstOrDefault(q => AlNum(q["quest_id"]) == questId && AlNum(q["uid"]) == _state.Uid);
        }

        /// <summary>The player's alliance quest board.</summary>
        [ServerAction("Quest:loadAllianceQuest")]
        private void LoadAllianceQuest(JsonObject args, Reply reply)
        {
            reply.Payload = AlCopy(AlRows("timer_quest").Where(q => AlNum(q["uid"]) == _state.Uid));
        }

        /// <summary>Starts an alliance quest: one at a time, for its config's duration.</summary>
        [ServerAction("Quest:startTimerQuest")]
        private void StartTimerQuest(JsonObject args, Reply reply)
        {
            JsonObject quest = AlTimerQuest(AlNum(args["quest_id"]));
            JsonObject config = CityConfigById("alliance_quest", AlNum(args["quest_id"]));
            if (AlMyId == 0 || quest == null || config == null || AlNum(quest["status"]) != 0)
            {
                AlFail(reply, 140, "the quest cannot start");
                return;
            }
            if (AlRows("timer_quest").Any(q => AlNum(q["uid"]) == _state.Uid && AlNum(q["status"]) == 1))
            {
                AlFail(reply, 141, "another quest is running");
                return;
            }
            JsonObject job = StartJob(reply, 0, AlNum(config["duration_time"]), new JsonObject { ["quest_id"] = AlNum(quest["quest_id"]) });
            quest["status"] = 1L;
            quest["job_id"] = AlNum(job["job_id"]);
            reply.Set["timer_quest"] = new JsonArray(quest.DeepClone());
        }

        /// <summary>Collects a completed alliance quest: its item, resources and the player's honor.</summary>
        [ServerAction("Quest:collectTimerQuestReward")]
        private void CollectTimerQuestReward(JsonObject args, Reply reply)
        {
            JsonObject quest = AlTimerQuest(AlNum(args["quest_id"]));
            JsonObject config = CityConfigById("alliance_quest", AlNum(args["quest_id"]));
            if (quest == null || config == null || AlNum(quest["status"]) != 2)
            {
                AlFail(reply, 142, "the quest is not complete");
                return;
            }
            quest["status"] = 3L;
            CityGiveItem(reply, AlNum(config["reward_id_1"]), AlNum(config["reward_value_1"]));
            JsonObject city = AlRows("user_city").First(c => AlNum(c["uid"]) == _state.Uid);
            JsonObject resources = (JsonObject)city["resources"];
            foreach (string resource in new[] { "food", "wood", "ore", "silver" })
            {
                resources[resource] = AlNum(resources[resource]) + AlNum(config[resource + "_payout"]);
            }
            reply.Set["user_city"] = new JsonArray(city.DeepClone());
            JsonObject me = AlUser(_state.Uid);
            me["honor"] = AlNum(me["honor"]) + AlNum(config["honor"]);
            reply.Set["user_info"] = new JsonArray(me.DeepClone());
            reply.Set["timer_quest"] = new JsonArray(quest.DeepClone());
        }

        #endregion
    }
}
