// Stand-in for the game server's alliance-building actions: the dragon altar (alliance temple) and
// its spells, kept in the player's state ("alliance_temple", "magic" tables, the alliance's
// "mana_point").
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The alliance's temple and spells, with its mana; the payload carries no donation slots.</summary>
        [ServerAction("AllianceTemple:loadTempleInfo")]
        private void LoadAllianceTempleInfo(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, 1))
            {
                return;
            }
            long allianceId = AlMyId;
            reply.Set["alliance"] = new JsonArray(AlCounted(allianceId).DeepClone());
            reply.Set["alliance_temple"] = AlCopy(AlRows("alliance_temple").Where(r => AlNum(r["alliance_id"]) == allianceId));
            reply.Set["magic"] = AlCopy(AlRows("magic").Where(r => AlNum(r["alliance_id"]) == allianceId));
            reply.Payload = new JsonObject();
        }

        /// <summary>
        /// An R4/R5 casts a temple spell ("config_id", optional "target"): the alliance needs a complete
        /// temple, the spell's unlock level, the mana and no cool-down; the mana is spent and the spell
        /// is released for its effect time, cooling down for its cd time (hours, as the client reads it).
        /// </summary>
        [ServerAction("AllianceTemple:castSpell")]
        private void CastAllianceTempleSpell(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long allianceId = AlMyId;
            long configId = AlNum(args["config_id"]);
            JsonObject skill = CityConfigById("temple_skill", configId);
            JsonObject temple = AlRows("alliance_temple").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId);
            JsonObject alliance = AlRow(allianceId);
            long now = AlNow();
            if (skill == null)
            {
                AlFail(reply, 1, "no such spell");
                return;
            }
            string state = temple == null ? null : temple["state"]?.ToString();
            if (state == null || state == "unComplete" || state == "building")
            {
                AlFail(reply, 1301, "no complete alliance temple");
                return;
            }
            if (AlNum(skill["unlock_level"]) > 0)
            {
                AlFail(reply, 1302, "temple level too low");
                return;
            }
            if (AlRows("magic").Any(m => AlNum(m["alliance_id"]) == allianceId && AlNum(m["config_id"]) == configId && AlNum(m["cd_time"]) > now))
            {
                AlFail(reply, 1303, "spell cooling down");
                return;
            }
            long mana = AlNum(alliance["mana_point"]);
            long spend = AlNum(skill["spend"]);
            if (mana < spend)
            {
                AlFail(reply, 1304, "not enough mana");
                return;
            }
            alliance["mana_point"] = mana - spend;
            JsonArray magic = _state.Table("magic");
            long magicId = magic.OfType<JsonObject>().Select(m => AlNum(m["magic_id"])).DefaultIfEmpty(9100).Max() + 1;
            double hours = double.Parse(skill["cd_time"].ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
            double minutes = double.Parse(skill["effect_time_min"].ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
            JsonObject row = new JsonObject
            {
                ["magic_id"] = magicId,
                ["alliance_id"] = allianceId,
                ["config_id"] = configId,
                ["state"] = "releasing",
                ["donation"] = 0,
                ["timer_end"] = now + (long)(minutes * 60),
                ["cd_time"] = now + (long)(hours * 3600),
                ["interrupt"] = 0,
            };
            if (args["target"] is JsonObject target)
            {
                row["target"] = target.DeepClone();
            }
            magic.Add(row);
            SetRow(reply, "alliance", alliance);
            SetRow(reply, "magic", row);
        }
    }
}
