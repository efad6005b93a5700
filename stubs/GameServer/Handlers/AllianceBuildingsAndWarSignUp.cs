// Stand-in for the game server's alliance-building actions: placing alliance buildings on the
// world map and taking them back (their tables, e.g. "alliance_super_ore", and the world's tiles);
// the dragon altar (alliance temple) and its spells, kept in the player's state ("alliance_temple", "magic" tables, the alliance's
// "mana_point"); the alliance war's sign-up ("alliance_war" section: its phase times and the
// registered alliances), and the kingdoms' wonders for the map.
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

        /// <summary>The alliance's spells, for the boosts list.</summary>
        [ServerAction("AllianceTemple:loadMagicBenefit")]
        private void LoadAllianceMagicBenefit(JsonObject args, Reply reply)
        {
            reply.Set["magic"] = AlCopy(AlRows("magic").Where(r => AlNum(r["alliance_id"]) == AlNum(args["alliance_id"])));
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
            long templeLevel = AlRows("alliance_tech").Where(r => AlNum(r["alliance_id"]) == allianceId)
                .Select(r => CityConfigById("alliance_tech", AlNum(r["research_id"])))
                .Where(c => c != null && c["research_type"]?.ToString() == "alliance_temple_level_1").Select(c => AlNum(c["level"])).DefaultIfEmpty(0).Max();
            if (AlNum(skill["unlock_level"]) > templeLevel)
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

        /// <summary>The alliance war's times, the alliance's registration and power rank in the kingdom, its group once matched and its final ranking once the fight is over.</summary>
        [ServerAction("AC:getActivityInfo")]
        private void AllianceWarInfo(JsonObject args, Reply reply)
        {
            JsonObject war = _state.Section("alliance_war");
            long allianceId = AlMyId;
            JsonObject alliance = AlRow(allianceId);
            JsonObject info = new JsonObject();
            foreach (string key in new[] { "activity_id", "start_time", "end_time", "register_start_time", "register_end_time", "fight_start_time", "fight_end_time", "close_time" })
            {
                info[key] = war[key]?.DeepClone();
            }
            JsonArray registered = war["registered"] as JsonArray ?? new JsonArray();
            info["is_registered"] = registered.Any(a => AlNum(a) == allianceId);
            info["register_cd_time"] = (war["register_cd"] as JsonObject)?[allianceId.ToString()]?.DeepClone() ?? 0;
            info["alliance_rank"] = alliance == null ? 0 : AlRows("alliance").Count(a => AlNum(a["world_id"]) == AlNum(alliance["world_id"]) && AlNum(a["power"]) >= AlNum(alliance["power"]));
            info["group_list"] = (war["groups"] as JsonArray)?.OfType<JsonArray>().FirstOrDefault(g => g.Any(a => AlNum(a?["alliance_id"]) == allianceId))?.DeepClone() ?? new JsonArray();
            if (AlNum(war["fight_end_time"]) > 0 && AlNow() >= AlNum(war["fight_end_time"]))
            {
                info["history_group_list"] = info["group_list"].DeepClone();
            }
            reply.Payload = info;
        }

        /// <summary>The player's war score and the score rewards claimed.</summary>
        [ServerAction("AC:getUserScoreRewardInfo")]
        private void AllianceWarUserScore(JsonObject args, Reply reply)
        {
            JsonObject war = _state.Section("alliance_war");
            JsonObject mine = (war["user_scores"] as JsonObject)?[_state.Uid.ToString()] as JsonObject;
            reply.Payload = new JsonObject { ["score"] = mine?["score"]?.DeepClone() ?? 0, ["received"] = mine?["received"]?.DeepClone() ?? new JsonArray() };
        }

        /// <summary>
        /// The high lord signs the alliance up while registration is open: the alliance needs its
        /// fortress and no sign-up cool-down.
        /// </summary>
        [ServerAction("AC:register")]
        private void AllianceWarRegister(JsonObject args, Reply reply)
        {
            JsonObject war = _state.Section("alliance_war");
            long allianceId = AlMyId;
            long now = AlNow();
            if (!AlWarLeader(reply, war, now))
            {
                return;
            }
            JsonArray registered = war["registered"] as JsonArray ?? new JsonArray();
            war["registered"] = registered;
            if (registered.Any(a => AlNum(a) == allianceId))
            {
                AlFail(reply, 1402, "already registered");
                return;
            }
            if (!AlRows("alliance_fortress").Any(f => AlNum(f["alliance_id"]) == allianceId))
            {
                AlFail(reply, 1403, "no alliance fortress");
                return;
            }
            if (AlNum((war["register_cd"] as JsonObject)?[allianceId.ToString()]) > now)
            {
                AlFail(reply, 1404, "sign-up cooling down");
                return;
            }
            registered.Add(allianceId);
        }

        /// <summary>The high lord takes the sign-up back; signing up again waits the game's sign-up cool-down.</summary>
        [ServerAction("AC:cancelRegister")]
        private void AllianceWarCancelRegister(JsonObject args, Reply reply)
        {
            JsonObject war = _state.Section("alliance_war");
            long allianceId = AlMyId;
            long now = AlNow();
            if (!AlWarLeader(reply, war, now))
            {
                return;
            }
            JsonArray registered = war["registered"] as JsonArray ?? new JsonArray();
            JsonNode entry = registered.FirstOrDefault(a => AlNum(a) == allianceId);
            if (entry == null)
            {
                AlFail(reply, 1405, "not registered");
                return;
            }
            registered.Remove(entry);
            JsonObject cd = war["register_cd"] as JsonObject ?? new JsonObject();
            war["register_cd"] = cd;
            cd[allianceId.ToString()] = now + AlNum(CityConfig("game_config", "alliance_warfare_sign_up_cd")?["value"]);
        }

        /// <summary>The player leads an alliance (its creator) and the war's registration is open.</summary>
        private bool AlWarLeader(Reply reply, JsonObject war, long now)
        {
            JsonObject alliance = AlRow(AlMyId);
            if (alliance == null || AlNum(alliance["creator_id"]) != _state.Uid)
            {
                AlFail(reply, 1400, "only the high lord");
                return false;
            }
            if (now < AlNum(war["register_start_time"]) || now >= AlNum(war["register_end_time"]))
            {
                AlFail(reply, 1401, "registration closed");
                return false;
            }
            return true;
        }

        /// <summary>The wonders of the kingdoms asked for ("world_ids").</summary>
        [ServerAction("wonder:loadWonderMapData")]
        private void LoadWonderMapData(JsonObject args, Reply reply)
        {
            JsonArray ids = args["world_ids"] as JsonArray ?? new JsonArray();
            reply.Set["wonder"] = new JsonArray((_state.Section("world")["wonder"] as JsonArray ?? new JsonArray())
                .Where(w => ids.Any(id => AlNum(id) == AlNum(w?["world_id"]))).Select(w => w.DeepClone()).ToArray());
        }

        /// <summary>The table, id column and map tile type of each kind ("type" of alliance_buildings) placed by map:placeAllianceBuilding.</summary>
        private static readonly (long[] Types, string Table, string Id, long Tile)[] AlBuildingKinds =
        {
            (new long[] { 2 }, "alliance_warehouse", "warehouse_id", 17),
            (new long[] { 3, 4, 5, 6 }, "alliance_super_ore", "super_mine_id", 18),
            (new long[] { 7 }, "alliance_portal", "portal_id", 19),
            (new long[] { 8 }, "alliance_hospital", "building_id", 20),
            (new long[] { 10 }, "alliance_hallvalor", "building_id", 21),
        };

        /// <summary>True when a tile or an alliance building stands on the tile.</summary>
        private bool AlTileTaken(long k, long x, long y)
        {
            Func<JsonNode, bool> at = n => n != null && AlNum(n["k"]) == k && AlNum(n["x"]) == x && AlNum(n["y"]) == y;
            if ((_state.Section("world")["tiles"] as JsonArray ?? new JsonArray()).Any(at))
            {
                return true;
            }
            return new[] { "alliance_fortress", "alliance_temple" }.Concat(AlBuildingKinds.Select(kind => kind.Table)).Any(table => AlRows(table).Any(r => at(r["location"])));
        }

        /// <summary>
        /// An R4/R5 places an alliance building ("config_id") on a free tile ("k", "x", "y") inside the
        /// alliance's territory (its "zone_border" rows): the alliance needs the building's level and none of it yet (one resource building
        /// at a time); it stands there unbuilt until the members build it.
        /// </summary>
        [ServerAction("map:placeAllianceBuilding")]
        private void PlaceAllianceBuilding(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long allianceId = AlMyId;
            long configId = AlNum(args["config_id"]);
            long k = AlNum(args["k"]), x = AlNum(args["x"]), y = AlNum(args["y"]);
            JsonObject config = CityConfigById("alliance_buildings", configId);
            var kind = config == null ? default : AlBuildingKinds.FirstOrDefault(b => b.Types.Contains(AlNum(config["type"])));
            if (kind.Table == null)
            {
                AlFail(reply, 1, "not an alliance building");
                return;
            }
            if (AlNum(AlRow(allianceId)["level"]) < AlNum(CityConfigById("alliance_level", AlNum(config["req_alliance_lv"]))?["level"]))
            {
                AlFail(reply, 1500, "alliance level too low");
                return;
            }
            if (AlRows(kind.Table).Any(r => AlNum(r["alliance_id"]) == allianceId))
            {
                AlFail(reply, 1501, "the alliance has this building");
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
            JsonArray rows = _state.Table(kind.Table);
            long id = AlBuildingKinds.SelectMany(b => AlRows(b.Table).Select(r => AlNum(r[b.Id]))).DefaultIfEmpty(7300).Max() + 1;
            JsonObject location = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y };
            JsonObject row = new JsonObject
            {
                [kind.Id] = id,
                ["alliance_id"] = allianceId,
                ["world_id"] = k,
                ["config_id"] = configId,
                ["name"] = string.Empty,
                ["location"] = location,
                ["state"] = "unComplete",
                ["owner_uid"] = _state.Uid,
                ["durability"] = AlNum(config["init_durability"]),
                ["create_time"] = AlNow(),
            };
            rows.Add(row);
            JsonObject tile = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y, ["resource_type"] = kind.Tile, ["resource_id"] = id, ["owner_id"] = 0 };
            JsonArray tiles = _state.Section("world")["tiles"] as JsonArray;
            tiles?.Add(tile);
            SetRow(reply, kind.Table, row);
            SetRow(reply, "kingdom_map", tile);
        }

        /// <summary>
        /// An R4/R5 takes an alliance building of the alliance back down ("building_id", its map tile
        /// type as "building_type"): the building and its tile go.
        /// </summary>
        [ServerAction("Map:takeBackAllianceBuilding")]
        private void TakeBackAllianceBuilding(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlDuke))
            {
                return;
            }
            long allianceId = AlMyId;
            long buildingId = AlNum(args["building_id"]);
            var kind = AlBuildingKinds.FirstOrDefault(b => b.Tile == AlNum(args["building_type"]));
            JsonObject row = kind.Table == null ? null : AlRows(kind.Table).FirstOrDefault(r => AlNum(r[kind.Id]) == buildingId && AlNum(r["alliance_id"]) == allianceId);
            if (row == null)
            {
                AlFail(reply, 1502, "no such building of the alliance");
                return;
            }
            _state.Table(kind.Table).Remove(row);
            JsonNode location = row["location"];
            JsonArray tiles = _state.Section("world")["tiles"] as JsonArray ?? new JsonArray();
            tiles.Where(t => t != null && AlNum(t["k"]) == AlNum(location["k"]) && AlNum(t["x"]) == AlNum(location["x"]) && AlNum(t["y"]) == AlNum(location["y"])).ToList().ForEach(t => tiles.Remove(t));
            DelRow(reply, kind.Table, new JsonObject { [kind.Id] = buildingId });
            DelRow(reply, "kingdom_map", (JsonObject)location.DeepClone());
        }
    }
}
