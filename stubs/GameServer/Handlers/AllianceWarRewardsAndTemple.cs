// Stand-in for the game server's alliance-war score rewards: each player's war score and the score
// rewards claimed are kept in the "alliance_war" section ("user_scores": uid -> score, received);
// a reward (alliance_war_score_reward) is given once the score reaches its requirement. Also the
// alliance's dragon altar (alliance temple, "alliance_temple" table and its world tile) taken back
// from the map and placed again. The alliance rewards of a finished war are kept per alliance
// ("alliance_rewards": alliance id -> rank, reward_list of items with the member given each,
// member_scores, leave_users) and handed out one item a member by the high lord. The war's ranking
// of the player's group and the ore buildings (fortress, temple) of an alliance of the group.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>
        /// The player claims a score reward ("reward_id"): the score must reach its "score_req" and it
        /// must not be claimed yet; its items go to the bag and the claimed list is returned.
        /// </summary>
        [ServerAction("AC:gainScoreReward")]
        private void AllianceWarGainScoreReward(JsonObject args, Reply reply)
        {
            JsonObject war = _state.Section("alliance_war");
            string rewardId = args["reward_id"]?.ToString() ?? string.Empty;
            JsonObject config = CityConfig("alliance_war_score_reward", rewardId);
            JsonObject scores = war["user_scores"] as JsonObject ?? new JsonObject();
            war["user_scores"] = scores;
            JsonObject mine = scores[_state.Uid.ToString()] as JsonObject ?? new JsonObject { ["score"] = 0, ["received"] = new JsonArray() };
            scores[_state.Uid.ToString()] = mine;
            JsonArray received = mine["received"] as JsonArray ?? new JsonArray();
            mine["received"] = received;
            if (config == null)
            {
                AlFail(reply, 1, "no such reward");
                return;
            }
            if (AlNum(mine["score"]) < AlNum(config["score_req"]))
            {
                AlFail(reply, 1410, "score too low");
                return;
            }
            if (received.Any(r => r?.ToString() == rewardId))
            {
                AlFail(reply, 1411, "reward already claimed");
                return;
            }
            received.Add(rewardId);
            foreach (var item in config["Rewards"] as JsonObject ?? new JsonObject())
            {
                CityGiveItem(reply, long.Parse(item.Key), AlNum(item.Value));
            }
            reply.Payload = new JsonObject { ["received"] = received.DeepClone() };
        }

        /// <summary>
        /// An R4/R5 takes the alliance's temple ("temple_id") back down: the temple and its tile go.
        /// </summary>
        [ServerAction("Map:takeBackAllianceTemple")]
        private void TakeBackAllianceTemple(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long templeId = AlNum(args["temple_id"]);
            JsonObject row = AlRows("alliance_temple").FirstOrDefault(r => AlNum(r["temple_id"]) == templeId && AlNum(r["alliance_id"]) == AlMyId);
            if (row == null)
            {
                AlFail(reply, 1502, "no such temple of the alliance");
                return;
            }
            _state.Table("alliance_temple").Remove(row);
            JsonNode location = row["location"];
            JsonArray tiles = _state.Section("world")["tiles"] as JsonArray ?? new JsonArray();
            tiles.Where(t => t != null && AlNum(t["k"]) == AlNum(location["k"]) && AlNum(t["x"]) == AlNum(location["x"]) && AlNum(t["y"]) == AlNum(location["y"])).ToList().ForEach(t => tiles.Remove(t));
            DelRow(reply, "alliance_temple", new JsonObject { ["temple_id"] = templeId });
            DelRow(reply, "kingdom_map", (JsonObject)location.DeepClone());
        }

        /// <summary>
        /// An R4/R5 places the alliance's temple ("config_id", a building of type 9) on a free tile
        /// ("k", "x", "y") inside the alliance's territory: the alliance needs the temple's level and no
        /// temple yet; it stands there unbuilt until the members build it.
        /// </summary>
        [ServerAction("map:placeAllianceTemple")]
        private void PlaceAllianceTemple(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long allianceId = AlMyId;
            long configId = AlNum(args["config_id"]);
            long k = AlNum(args["k"]), x = AlNum(args["x"]), y = AlNum(args["y"]);
            JsonObject config = CityConfigById("alliance_buildings", configId);
            if (config == null || AlNum(config["type"]) != 9)
            {
                AlFail(reply, 1, "not an alliance temple");
                return;
            }
            if (AlNum(AlRow(allianceId)["level"]) < AlNum(CityConfigById("alliance_level", AlNum(config["req_alliance_lv"]))?["level"]))
            {
                AlFail(reply, 1500, "alliance level too low");
                return;
            }
            if (AlRows("alliance_temple").Any(r => AlNum(r["alliance_id"]) == allianceId))
            {
                AlFail(reply, 1501, "the alliance has a temple");
                return;
            }
            if (AlTileTaken(k, x, y))
            {
                AlFail(reply, 1400040, "the tile is taken");
                return;
            }
            if (!AlRows("zone_border").Any(z => AlNum(z["alliance_id"]) == allianceId && AlNum(z["location"]?["k"]) == k
                && Math.Abs(x - AlNum(z["location"]?["x"])) <= AlNum(z["radius"]) && Math.Abs(y - AlNum(z["location"]?["y"])) <= AlNum(z["radius"])))
            {
                AlFail(reply, 1503, "outside the alliance territory");
                return;
            }
            long id = AlRows("alliance_temple").Select(r => AlNum(r["temple_id"])).DefaultIfEmpty(7100).Max() + 1;
            JsonObject row = new JsonObject
            {
                ["temple_id"] = id,
                ["alliance_id"] = allianceId,
                ["world_id"] = k,
                ["config_id"] = configId,
                ["name"] = string.Empty,
                ["location"] = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y },
                ["state"] = "unComplete",
                ["owner_uid"] = _state.Uid,
                ["owner_alliance_id"] = allianceId,
                ["durability"] = AlNum(config["init_durability"]),
            };
            _state.Table("alliance_temple").Add(row);
            JsonObject tile = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y, ["resource_type"] = 22, ["resource_id"] = id, ["owner_id"] = 0 };
            (_state.Section("world")["tiles"] as JsonArray)?.Add(tile);
            SetRow(reply, "alliance_temple", row);
            SetRow(reply, "kingdom_map", tile);
        }

        /// <summary>The alliance's war rewards; "ret" null while the war's rewards are not made yet.</summary>
        [ServerAction("AC:getAllianceReward")]
        private void AllianceWarAllianceReward(JsonObject args, Reply reply)
        {
            JsonObject rewards = (_state.Section("alliance_war")["alliance_rewards"] as JsonObject)?[AlMyId.ToString()] as JsonObject;
            reply.Payload = rewards == null ? new JsonObject { ["ret"] = null } : (JsonObject)rewards.DeepClone();
        }

        /// <summary>
        /// The high lord gives one reward item ("idx": "rank:item_id:index") to a member ("to_uid") who
        /// scored in the war, is still in the alliance and has no item yet; the item must be unassigned.
        /// </summary>
        [ServerAction("AC:assignAllianceReward")]
        private void AllianceWarAssignReward(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            JsonObject rewards = (_state.Section("alliance_war")["alliance_rewards"] as JsonObject)?[allianceId.ToString()] as JsonObject;
            JsonObject alliance = AlRow(allianceId);
            if (alliance == null || AlNum(alliance["creator_id"]) != _state.Uid)
            {
                AlFail(reply, 1400, "only the high lord");
                return;
            }
            string[] idx = (args["idx"]?.ToString() ?? string.Empty).Split(':');
            long toUid = AlNum(args["to_uid"]);
            JsonArray list = rewards?["reward_list"] as JsonArray ?? new JsonArray();
            JsonObject entry = idx.Length == 3 && rewards?["rank"]?.ToString() == idx[0]
                ? list.OfType<JsonObject>().FirstOrDefault(r => r["item_id"]?.ToString() == idx[1] && r["index"]?.ToString() == idx[2]) : null;
            if (entry == null || AlNum(entry["uid"]) != 0)
            {
                AlFail(reply, 1420, "no such unassigned reward");
                return;
            }
            if (list.OfType<JsonObject>().Any(r => AlNum(r["uid"]) == toUid))
            {
                AlFail(reply, 1421, "the member has a reward");
                return;
            }
            if (AlMember(allianceId, toUid) == null || (rewards["leave_users"] as JsonArray ?? new JsonArray()).Any(u => AlNum(u) == toUid))
            {
                AlFail(reply, 1422, "not in the alliance");
                return;
            }
            if (AlNum((rewards["member_scores"] as JsonObject)?[toUid.ToString()]) <= 0)
            {
                AlFail(reply, 1423, "the member has no score");
                return;
            }
            entry["uid"] = toUid;
            if (toUid == _state.Uid)
            {
                CityGiveItem(reply, AlNum(entry["item_id"]), 1);
            }
        }

        /// <summary>The group of the player's alliance once matched (the "groups" of the war), or null.</summary>
        private JsonArray AlWarGroup()
        {
            long allianceId = AlMyId;
            return (_state.Section("alliance_war")["groups"] as JsonArray)?.OfType<JsonArray>().FirstOrDefault(g => g.Any(a => AlNum(a?["alliance_id"]) == allianceId));
        }

        /// <summary>The alliances of the player's war group with their score, ore, leader and members ("rank").</summary>
        [ServerAction("AC:getScoreRank")]
        private void AllianceWarScoreRank(JsonObject args, Reply reply)
        {
            JsonArray rank = new JsonArray();
            foreach (JsonObject entry in (AlWarGroup() ?? new JsonArray()).OfType<JsonObject>())
            {
                JsonObject alliance = AlRow(AlNum(entry["alliance_id"]));
                JsonObject row = (JsonObject)entry.DeepClone();
                row["name"] = entry["alliance_name"]?.DeepClone();
                row["alliance_creator"] = AlUser(AlNum(alliance?["creator_id"]))?["name"]?.DeepClone();
                row["language"] = alliance?["language"]?.DeepClone();
                row["power"] = alliance?["power"]?.DeepClone();
                row["member_count"] = AlRoster(AlNum(entry["alliance_id"])).Count;
                row["member_max"] = alliance?["member_max"]?.DeepClone();
                rank.Add(row);
            }
            reply.Payload = new JsonObject { ["rank"] = rank };
        }

        /// <summary>An alliance of the player's war group ("alliance_id"): its fortress and temple rows, and its war score.</summary>
        [ServerAction("AC:loadGroupOreInfo")]
        private void AllianceWarGroupOre(JsonObject args, Reply reply)
        {
            long allianceId = AlNum(args["alliance_id"]);
            JsonObject entry = AlWarGroup()?.OfType<JsonObject>().FirstOrDefault(a => AlNum(a["alliance_id"]) == allianceId);
            if (entry == null)
            {
                AlFail(reply, 1430, "not an alliance of the war group");
                return;
            }
            reply.Set["alliance_fortress"] = AlCopy(AlRows("alliance_fortress").Where(r => AlNum(r["alliance_id"]) == allianceId));
            reply.Set["alliance_temple"] = AlCopy(AlRows("alliance_temple").Where(r => AlNum(r["alliance_id"]) == allianceId));
            reply.Payload = new JsonObject { ["score"] = entry["score"]?.DeepClone() ?? 0 };
        }
    }
}
