// Stand-in for the game server's alliance mails and the alliance buildings' own marches: a member's
// teleport invitation to another member (a mail in the invited member's alliance tab); the weekly
// donation reward of the alliance technology, sent as a system mail.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        #region donation rankings and the weekly donation reward

        /// <summary>The members' tech donations, one entry a donation ({uid, alliance_id, time, donation, alliance_exp, honor}).</summary>
        private JsonArray AlDonations()
        {
            JsonObject section = _state.Section("alliance_donations");
            if (!(section["list"] is JsonArray list))
            {
                section["list"] = list = new JsonArray();
            }
            return list;
        }

        /// <summary>
        /// The last settlement of the donation reward at or before the time: the weekday
        /// ("alliance_devote_reward_settlement_day", 1 Monday to 7 Sunday) and the clock
        /// ("alliance_devote_reward_settlement_time") of its week, as AllianceUtilities.DevoteRewardSettleTime reckons them.
        /// </summary>
        private static long AlDevoteSettlement(long time)
        {
            int day = (int)AlNum(CityConfig("game_config", "alliance_devote_reward_settlement_day")?["value"]);
            day = day <= 0 || day > 7 ? 1 : day;
            TimeSpan clock;
            if (!TimeSpan.TryParse(Text(CityConfig("game_config", "alliance_devote_reward_settlement_time")?["value"]) ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture, out clock))
            {
                clock = TimeSpan.Zero;
            }
            DateTime now = DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime;
            DateTime moment = now.Date.AddDays(day - 1 - ((int)now.DayOfWeek + 6) % 7) + clock;
            long settlement = new DateTimeOffset(moment, TimeSpan.Zero).ToUnixTimeSeconds();
            return settlement > time ? settlement - 7 * 86400 : settlement;
        }

        /// <summary>Each member's donations to the alliance at or after "from" and before "to": uid -> the entries.</summary>
        private ILookup<long, JsonObject> AlDonationsOf(long allianceId, long from, long to)
        {
            return AlDonations().OfType<JsonObject>().Where(d => AlNum(d["alliance_id"]) == allianceId && AlNum(d["time"]) >= from && AlNum(d["time"]) < to)
                .ToLookup(d => AlNum(d["uid"]));
        }

        /// <summary>
        /// The alliance's donation ranking ("index" 0 of the day, 1 of the week since the last
        /// settlement, 2 of all time): the members who donated, most donations first, and the seconds
        /// until the period starts anew.
        /// </summary>
        [ServerAction("Alliance:getRank")]
        private void GetDonationRank(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            long index = AlNum(args["index"]);
            long now = AlNow();
            long from = index == 0 ? now - now % 86400 : index == 1 ? AlDevoteSettlement(now) : 0;
            string period = index == 0 ? "day" : index == 1 ? "week" : "history";
            JsonArray rank = new JsonArray();
            foreach (IGrouping<long, JsonObject> member in AlDonationsOf(AlMyId, from, long.MaxValue)
                .Where(m => AlMember(AlMyId, m.Key) != null).OrderByDescending(m => m.Sum(d => AlNum(d["donation"]))))
            {
                JsonObject user = AlUser(member.Key);
                rank.Add(new JsonObject
                {
                    ["uid"] = member.Key, ["name"] = Text(user?["name"]) ?? string.Empty, ["portrait"] = AlNum(user?["portrait"]), ["lord_title"] = 0,
                    [period + "_donation"] = member.Sum(d => AlNum(d["donation"])), [period + "_alliance_exp"] = member.Sum(d => AlNum(d["alliance_exp"])),
                    [period + "_honor"] = member.Sum(d => AlNum(d["honor"])),
                });
            }
            reply.Payload = new JsonObject { ["rank"] = rank, ["countdown"] = index == 2 ? 0 : from + (index == 0 ? 86400 : 7 * 86400) - now };
        }

        /// <summary>When the player last collected the donation reward (the settlement it was for), 0 for never.</summary>
        private JsonObject AlDevoteCollected => _state.Section("alliance_devote_collected");

        /// <summary>The player donated to their alliance before the last settlement and after the one they were last rewarded for.</summary>
        private bool AlDevoteRewardDue()
        {
            long settlement = AlDevoteSettlement(AlNow());
            long last = AlNum(AlDevoteCollected[_state.Uid.ToString()]);
            return AlMyId != 0 && last < settlement && AlDonationsOf(AlMyId, last, settlement).Contains(_state.Uid);
        }

        /// <summary>
        /// The player collects the donation reward of the settled period: the reward of their place
        /// ("alliance_devote_rewards", by place, the last for any place below) among the members by
        /// donations in it, sent as an alliance donation mail with its items to collect.
        /// </summary>
        [ServerAction("AllianceTech:devoteRewardCollect")]
        private void DevoteRewardCollect(JsonObject args, Reply reply)
        {
            if (!AlDevoteRewardDue())
            {
                AlFail(reply, 158, "no donation reward to collect");
                return;
            }
            long settlement = AlDevoteSettlement(AlNow());
            long last = AlNum(AlDevoteCollected[_state.Uid.ToString()]);
            ILookup<long, JsonObject> donations = AlDonationsOf(AlMyId, last, settlement);
            long mine = donations[_state.Uid].Sum(d => AlNum(d["donation"]));
            int place = 1 + donations.Count(m => m.Key != _state.Uid && AlMember(AlMyId, m.Key) != null && m.Sum(d => AlNum(d["donation"])) > mine);
            JsonArray rewards = _state.Section("alliance_devote_rewards")["list"] as JsonArray ?? new JsonArray();
            JsonObject items = (rewards.Count == 0 ? new JsonObject() : rewards[Math.Min(place, rewards.Count) - 1]).DeepClone().AsObject();
            AlDevoteCollected[_state.Uid.ToString()] = settlement;
            AlMail(_state.Uid, 2, 207, "mail_subject_alliance_donation_reward", "mail_body_alliance_donation_reward",
                new JsonObject { ["rank"] = place.ToString(), ["donation"] = mine.ToString() }, items);
        }

        #endregion

        /// <summary>
        /// A mail into a player's mailbox (every value a string, as the client reads mails), with its
        /// items to collect, if any; the player hears of one of their own by the "mail" push.
        /// </summary>
        private JsonObject AlMail(long uid, int category, int type, string title, string body, JsonObject data, JsonObject items = null)
        {
            long id = Mails.OfType<JsonObject>().Select(m => Social.Number(m["mail_id"])).DefaultIfEmpty(0).Max() + 1;
            JsonObject mail = new JsonObject
            {
                ["mail_id"] = id.ToString(), ["uid"] = uid.ToString(), ["category"] = category.ToString(), ["type"] = type.ToString(),
                ["status"] = "0", ["favorite"] = "0", ["attachment_status"] = items == null ? "0" : "1", ["ctime"] = AlNow().ToString(),
                ["subject"] = "", ["title"] = new JsonObject { ["key"] = title, ["params"] = new JsonArray() },
                ["body"] = new JsonObject { ["key"] = body, ["params"] = new JsonArray() }, ["data"] = data,
            };
            if (items != null)
            {
                mail["attachment"] = new JsonObject { ["item"] = items };
                mail["attachment_expiration_time"] = (AlNow() + 30 * 86400).ToString();
            }
            Mails.Add(mail);
            if (uid == _state.Uid)
            {
                QueuePush("mail", new JsonObject { ["mail"] = mail.DeepClone() });
            }
            return mail;
        }

        /// <summary>
        /// A member invites another member ("invite_uid") to teleport next to the player's city: the
        /// invited member finds the invitation (the city's place, the inviter's name and portrait) in
        /// their mail's alliance tab.
        /// </summary>
        [ServerAction("Alliance:inviteTeleport")]
        private void InviteTeleport(JsonObject args, Reply reply)
        {
            long invited = AlNum(args["invite_uid"]);
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            if (invited == _state.Uid || AlMember(AlMyId, invited) == null)
            {
                AlFail(reply, 170, "not another member of the alliance");
                return;
            }
            JsonObject me = AlUser(_state.Uid);
            JsonNode at = AlRows("user_city").First(c => AlNum(c["uid"]) == _state.Uid)["location"];
            JsonObject mail = AlMail(invited, 2, 205, "mail_subject_alliance_teleport_invite", "alliance_teleport_invite", new JsonObject
            {
                ["k"] = AlNum(at["k"]), ["x"] = AlNum(at["x"]), ["y"] = AlNum(at["y"]), ["portrait"] = AlNum(me["portrait"]), ["icon"] = "",
                ["lord_title"] = 0, ["name"] = Text(me["name"]),
            });
            mail["from_uid"] = _state.Uid.ToString();
            mail["from_uname"] = Text(me["name"]);
        }
    }
}
