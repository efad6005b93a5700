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
            return EvRows(_state.Section("alliance_donations"), "list");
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
            Mail(_state.Uid, 2, 207, "mail_subject_alliance_donation_reward", "mail_body_alliance_donation_reward",
                new JsonObject { ["rank"] = place.ToString(), ["donation"] = mine.ToString() }, items);
        }

        #endregion

        #region alliance buildings: placing the fortress, moving a closed building, building and guarding them

        /// <summary>Each kind of alliance building: its table, id column and map tile type (the fortress and temple's, then map:placeAllianceBuilding's).</summary>
        private static (string Table, string Id, long Tile)[] AlAllKinds =>
            new[] { ("alliance_fortress", "fortress_id", 16L), ("alliance_temple", "temple_id", 22L) }.Concat(AlBuildingKinds.Select(k => (k.Table, k.Id, k.Tile))).ToArray();

        /// <summary>The alliance building standing on the tile, with its kind; a null row for none.</summary>
        private ((string Table, string Id, long Tile) Kind, JsonObject Row) AlBuildingAt(JsonNode at)
        {
            foreach (var kind in AlAllKinds)
            {
                JsonObject row = AlRows(kind.Table).FirstOrDefault(r => r["location"] != null && WorldSameTile(r["location"], at) && AlNum(r["clear_away"]) == 0);
                if (row != null)
                {
                    return (kind, row);
                }
            }
            return default;
        }

        /// <summary>An unbuilt alliance building ("unComplete" or "building") is finished: the fortress and temple defend, the others stand complete.</summary>
        private void AlFinishBuilding((string Table, string Id, long Tile) kind, JsonObject row, Reply reply)
        {
            string state = Text(row["state"]);
            if (state != "unComplete" && state != "building" && state != "0" && state != "1")
            {
                return;
            }
            row["state"] = kind.Tile == 16 || kind.Tile == 22 ? "defending" : (JsonNode)2;
            AlFeed(AlNum(row["alliance_id"]), "building_completed", Text(CityConfigById("alliance_buildings", AlNum(row["config_id"]))?["name"]) ?? string.Empty);
            SetRow(reply, kind.Table, row);
        }

        /// <summary>
        /// A march of an alliance's member arriving at one of the alliance's buildings: one sent to
        /// build it (alliance_city_build) finishes it and turns home; one joining a fortress or temple
        /// (fortress_reinforce, temple_reinforce) finishes it if unbuilt and stays in it as its
        /// garrison (the building's "troops", member -> march, and "troops_sort", in the order they came).
        /// False for any other march, which the march loop goes on with.
        /// </summary>
        private bool AlBuildingMarchArrives(JsonObject march, Reply reply)
        {
            string type = Text(march["type"]);
            long owner = AlNum(march["owner_uid"]);
            var building = type == "alliance_city_build" || type == "fortress_reinforce" || type == "temple_reinforce" ? AlBuildingAt(march["target_location"]) : default;
            long allianceId = AlNum(AlUser(owner)?["alliance_id"]);
            if (building.Row == null || allianceId == 0 || AlNum(building.Row["alliance_id"]) != allianceId)
            {
                return false;
            }
            AlFinishBuilding(building.Kind, building.Row, reply);
            if (type == "alliance_city_build")
            {
                WorldTurnHome(march, reply);
                return true;
            }
            WorldStay(march, "defending", reply);
            JsonObject troops = building.Row["troops"] as JsonObject ?? new JsonObject();
            JsonArray sort = building.Row["troops_sort"] as JsonArray ?? new JsonArray();
            troops[owner.ToString()] = AlNum(march["march_id"]);
            sort.Add(owner);
            building.Row["troops"] = troops;
            building.Row["troops_sort"] = sort;
            SetRow(reply, building.Kind.Table, building.Row);
            return true;
        }

        /// <summary>A march called back from an alliance building's garrison leaves it.</summary>
        private void AlGarrisonLeave(JsonObject march, Reply reply)
        {
            string owner = AlNum(march["owner_uid"]).ToString();
            foreach (var kind in AlAllKinds)
            {
                foreach (JsonObject row in AlRows(kind.Table).Where(r => r["troops"] is JsonObject t && AlNum(t[owner]) == AlNum(march["march_id"])))
                {
                    ((JsonObject)row["troops"]).Remove(owner);
                    JsonArray sort = row["troops_sort"] as JsonArray ?? new JsonArray();
                    sort.Where(u => AlNum(u).ToString() == owner).ToList().ForEach(u => sort.Remove(u));
                    SetRow(reply, kind.Table, row);
                }
            }
        }

        /// <summary>The troops a garrison's marches hold, less its leader's (the first to come, who still is there).</summary>
        private long AlGarrisonTroops(JsonObject building, out long leader)
        {
            JsonObject troops = building["troops"] as JsonObject ?? new JsonObject();
            leader = (building["troops_sort"] as JsonArray ?? new JsonArray()).Select(AlNum).FirstOrDefault(u => troops[u.ToString()] != null);
            long total = 0;
            foreach (var entry in troops)
            {
                JsonObject march = WorldFindMarch(AlNum(entry.Value));
                long count = (march?["troops"] as JsonObject ?? new JsonObject()).Sum(t => AlNum(t.Value));
                total += long.Parse(entry.Key) == leader ? 0 : count;
            }
            return total;
        }

        /// <summary>A player's rally capacity: their war rally's level's "benefit_value_1" (the player's own city's rows, another's city's "buildings").</summary>
        private long AlRallyCapacity(long uid)
        {
            long level = uid == _state.Uid
                ? AlRows("city_map").Where(b => AlNum(b["uid"]) == uid && Text(b["type"]) == "war_rally").Select(b => AlNum(b["level"])).DefaultIfEmpty(0).Max()
                : AlNum(KingdomCities().FirstOrDefault(c => AlNum(c["uid"]) == uid)?["buildings"]?["level_war_rally"]);
            return level > 0 ? (long)CityReal(CityConfig("building", "war_rally_" + level)?["benefit_value_1"]) : 0;
        }

        /// <summary>
        /// A garrison holds, besides its leader's troops, as many as its leader's rally capacity (the
        /// player's, who would lead an empty one): "capacity"; "ownerCapacity" the troops of the leader there.
        /// </summary>
        private void AlGarrisonCapacity(JsonObject building, Reply reply)
        {
            if (building == null)
            {
                AlFail(reply, 1504, "no such building of the alliance");
                return;
            }
            long leader;
            AlGarrisonTroops(building, out leader);
            JsonObject march = leader == 0 ? null : WorldFindMarch(AlNum(building["troops"][leader.ToString()]));
            reply.Payload = new JsonObject
            {
                ["capacity"] = AlRallyCapacity(leader == 0 ? _state.Uid : leader),
                ["ownerCapacity"] = (march?["troops"] as JsonObject ?? new JsonObject()).Sum(t => AlNum(t.Value)),
            };
        }

        [ServerAction("Alliance:getFortressCapacity")]
        private void GetFortressCapacity(JsonObject args, Reply reply)
        {
            AlGarrisonCapacity(AlRows("alliance_fortress").FirstOrDefault(f => AlNum(f["fortress_id"]) == AlNum(args["fortress_id"])), reply);
        }

        /// <summary>The garrison room of an alliance building ("building_id", its map tile type as "building_type").</summary>
        [ServerAction("Alliance:getAllianceBuildingCapacity")]
        private void GetAllianceBuildingCapacity(JsonObject args, Reply reply)
        {
            var kind = AlAllKinds.FirstOrDefault(k => k.Tile == AlNum(args["building_type"]));
            AlGarrisonCapacity(kind.Table == null ? null : AlRows(kind.Table).FirstOrDefault(r => AlNum(r[kind.Id]) == AlNum(args["building_id"])), reply);
        }

        [ServerAction("PVP:startJoinFortress")]
        private void StartJoinFortress(JsonObject args, Reply reply)
        {
            AlStartJoin(args, reply, "alliance_fortress", "fortress_reinforce");
        }

        [ServerAction("PVP:startJoinTemple")]
        private void StartJoinTemple(JsonObject args, Reply reply)
        {
            AlStartJoin(args, reply, "alliance_temple", "temple_reinforce");
        }

        /// <summary>
        /// Troops march to build or guard the fortress or temple of the player's alliance on the tile
        /// ("k", "x", "y"): one march of the player's there at a time, and no more troops than its
        /// garrison's room beside its leader.
        /// </summary>
        private void AlStartJoin(JsonObject args, Reply reply, string table, string type)
        {
            JsonObject building = AlRows(table).FirstOrDefault(r => WorldSameTile(r["location"], args));
            if (building == null || AlMyId == 0 || AlNum(building["alliance_id"]) != AlMyId)
            {
                WorldError(reply, 1200105, "not a building of the player's alliance");
                return;
            }
            if (_state.Table("march").OfType<JsonObject>().Any(m => AlNum(m["owner_uid"]) == _state.Uid && Text(m["type"]) == type && Text(m["state"]) != "returning" && WorldSameTile(m["target_location"], args)))
            {
                WorldError(reply, 1200106, "the player's troops are on their way there or in it");
                return;
            }
            long leader;
            long held = AlGarrisonTroops(building, out leader);
            long sent = (args["troops"] as JsonObject ?? new JsonObject()).Sum(t => AlNum(t.Value));
            long capacity = leader == 0 ? 0 : AlRallyCapacity(leader);
            if (capacity > 0 && held + sent > capacity)
            {
                WorldError(reply, 1200107, "the garrison has no room for the troops");
                return;
            }
            WorldMarch(args, type, reply);
        }

        /// <summary>
        /// The high lord places the alliance's fortress ("config_id", a building of type 0; a tower, type 1,
        /// inside its territory) on a free tile ("k", "x", "y"): the alliance needs the building's level
        /// and no fortress yet; it stands unbuilt until the members build it, and its territory (the
        /// config's "effective_area" around it) is the alliance's.
        /// </summary>
        [ServerAction("Map:placeAllianceFortress")]
        private void PlaceAllianceFortress(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlHighlord))
            {
                return;
            }
            long allianceId = AlMyId;
            long k = AlNum(args["k"]), x = AlNum(args["x"]), y = AlNum(args["y"]);
            JsonObject config = CityConfigById("alliance_buildings", AlNum(args["config_id"]));
            long type = config == null ? -1 : AlNum(config["type"]);
            if (type != 0 && type != 1)
            {
                AlFail(reply, 1, "not an alliance fortress");
                return;
            }
            if (AlNum(AlRow(allianceId)["level"]) < AlNum(CityConfigById("alliance_level", AlNum(config["req_alliance_lv"]))?["level"]))
            {
                AlFail(reply, 1500, "alliance level too low");
                return;
            }
            if (type == 0 && AlRows("alliance_fortress").Any(f => AlNum(f["alliance_id"]) == allianceId && AlNum(CityConfigById("alliance_buildings", AlNum(f["config_id"]))?["type"]) == 0))
            {
                AlFail(reply, 1501, "the alliance has a fortress");
                return;
            }
            if (AlTileTaken(k, x, y))
            {
                AlFail(reply, 1400040, "the tile is taken");
                return;
            }
            if (type == 1 && !AlInTerritory(allianceId, k, x, y))
            {
                AlFail(reply, 1503, "outside the alliance territory");
                return;
            }
            long id = AlRows("alliance_fortress").Select(f => AlNum(f["fortress_id"])).DefaultIfEmpty(7200).Max() + 1;
            JsonObject location = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y };
            JsonObject row = new JsonObject
            {
                ["fortress_id"] = id, ["alliance_id"] = allianceId, ["world_id"] = k, ["config_id"] = AlNum(args["config_id"]), ["name"] = string.Empty,
                ["location"] = location, ["state"] = "unComplete", ["owner_uid"] = _state.Uid, ["owner_alliance_id"] = allianceId,
                ["durability"] = AlNum(config["init_durability"]), ["create_time"] = AlNow(),
            };
            _state.Table("alliance_fortress").Add(row);
            JsonObject tile = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y, ["resource_type"] = 16, ["resource_id"] = id, ["owner_id"] = 0 };
            (_state.Section("world")["tiles"] as JsonArray)?.Add(tile);
            SetRow(reply, "alliance_fortress", row);
            SetRow(reply, "kingdom_map", tile);
            if (type == 0)
            {
                JsonObject border = new JsonObject
                {
                    ["border_id"] = AlRows("zone_border").Select(z => AlNum(z["border_id"])).DefaultIfEmpty(7200).Max() + 1, ["alliance_id"] = allianceId,
                    ["location"] = location.DeepClone(), ["radius"] = AlNum(config["effective_area"]),
                };
                _state.Table("zone_border").Add(border);
                SetRow(reply, "zone_border", border);
            }
            AlFeed(allianceId, "building_settle", Text(config["name"]));
        }

        /// <summary>The tile lies in a territory ("zone_border" row) of the alliance.</summary>
        private bool AlInTerritory(long allianceId, long k, long x, long y)
        {
            return AlRows("zone_border").Any(z => AlNum(z["alliance_id"]) == allianceId && AlNum(z["location"]?["k"]) == k
                && Math.Abs(x - AlNum(z["location"]?["x"])) <= AlNum(z["radius"]) && Math.Abs(y - AlNum(z["location"]?["y"])) <= AlNum(z["radius"]));
        }

        /// <summary>
        /// The high lord takes the alliance's fortress ("fortress_id") back down, its garrison gone: the
        /// fortress, its tile and its territory go, and the warehouse, hospital and hall of valor close
        /// (their "clear_away", their tiles gone) keeping what they hold, until they are moved into a
        /// territory again.
        /// </summary>
        [ServerAction("Map:takeBackAllianceFortress")]
        private void TakeBackAllianceFortress(JsonObject args, Reply reply)
        {
            if (!AlOfficer(reply, AlHighlord))
            {
                return;
            }
            long allianceId = AlMyId;
            JsonObject row = AlRows("alliance_fortress").FirstOrDefault(f => AlNum(f["fortress_id"]) == AlNum(args["fortress_id"]) && AlNum(f["alliance_id"]) == allianceId);
            if (row == null)
            {
                AlFail(reply, 1502, "no such fortress of the alliance");
                return;
            }
            if ((row["troops"] as JsonObject)?.Count > 0)
            {
                AlFail(reply, 1505, "the fortress's garrison is in it");
                return;
            }
            _state.Table("alliance_fortress").Remove(row);
            AlTileGone(row["location"], reply);
            DelRow(reply, "alliance_fortress", new JsonObject { ["fortress_id"] = AlNum(row["fortress_id"]) });
            foreach (JsonObject border in AlRows("zone_border").Where(z => AlNum(z["alliance_id"]) == allianceId && WorldSameTile(z["location"], row["location"])).ToList())
            {
                _state.Table("zone_border").Remove(border);
                DelRow(reply, "zone_border", new JsonObject { ["border_id"] = AlNum(border["border_id"]) });
            }
            foreach (var kind in AlBuildingKinds.Where(b => b.Tile == 17 || b.Tile == 20 || b.Tile == 21))
            {
                foreach (JsonObject building in AlRows(kind.Table).Where(b => AlNum(b["alliance_id"]) == allianceId && AlNum(b["clear_away"]) == 0))
                {
                    building["clear_away"] = 1;
                    AlTileGone(building["location"], reply);
                    SetRow(reply, kind.Table, building);
                }
            }
            AlFeed(allianceId, "destroy_building", Text(AlUser(_state.Uid)["name"]), Text(CityConfigById("alliance_buildings", AlNum(row["config_id"]))?["name"]));
        }

        /// <summary>The world's tile at the location goes from the map.</summary>
        private void AlTileGone(JsonNode location, Reply reply)
        {
            JsonArray tiles = _state.Section("world")["tiles"] as JsonArray ?? new JsonArray();
            tiles.Where(t => t != null && WorldSameTile(t, location)).ToList().ForEach(t => tiles.Remove(t));
            DelRow(reply, "kingdom_map", (JsonObject)location.DeepClone());
        }

        /// <summary>
        /// The high lord (an R4 too for a warehouse) moves a closed warehouse, hospital or hall of valor
        /// of the alliance ("building_id", "config_id") onto a free tile ("k", "x", "y") of the
        /// alliance's territory: it opens there again with what it held.
        /// </summary>
        [ServerAction("map:replaceAllianceBuilding")]
        private void ReplaceAllianceBuilding(JsonObject args, Reply reply)
        {
            JsonObject config = CityConfigById("alliance_buildings", AlNum(args["config_id"]));
            if (!AlOfficer(reply, AlNum(config?["type"]) == 2 ? AlDuke : AlHighlord))
            {
                return;
            }
            long allianceId = AlMyId;
            long k = AlNum(args["k"]), x = AlNum(args["x"]), y = AlNum(args["y"]);
            var kind = config == null ? default : AlBuildingKinds.FirstOrDefault(b => b.Types.Contains(AlNum(config["type"])));
            JsonObject row = kind.Table == null ? null : AlRows(kind.Table).FirstOrDefault(r => AlNum(r[kind.Id]) == AlNum(args["building_id"]) && AlNum(r["alliance_id"]) == allianceId);
            if (row == null || AlNum(row["clear_away"]) == 0)
            {
                AlFail(reply, 1506, "no closed building of the alliance to move");
                return;
            }
            JsonObject location = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y };
            bool taken = WorldSameTile(row["location"], location) ? WorldTile(location) != null : AlTileTaken(k, x, y);
            if (taken)
            {
                AlFail(reply, 1400040, "the tile is taken");
                return;
            }
            if (!AlInTerritory(allianceId, k, x, y))
            {
                AlFail(reply, 1503, "outside the alliance territory");
                return;
            }
            row["location"] = location;
            row["clear_away"] = 0;
            JsonObject tile = new JsonObject { ["k"] = k, ["x"] = x, ["y"] = y, ["resource_type"] = kind.Tile, ["resource_id"] = AlNum(row[kind.Id]), ["owner_id"] = 0 };
            (_state.Section("world")["tiles"] as JsonArray)?.Add(tile);
            SetRow(reply, kind.Table, row);
            SetRow(reply, "kingdom_map", tile);
            AlFeed(allianceId, "building_move", Text(AlUser(_state.Uid)["name"]), Text(config["name"]));
        }

        #endregion

        #region the alliance war's invasion of an enemy's kingdom

        /// <summary>The fortress of an enemy alliance ("opp_alliance_id") of the player's war group in the fight, in another kingdom than the city's; null otherwise.</summary>
        private JsonObject AlInvadedFortress(JsonObject args, JsonObject city)
        {
            JsonObject war = _state.Section("alliance_war");
            long now = AlNow();
            long enemy = AlNum(args["opp_alliance_id"]);
            bool grouped = enemy != AlMyId && (AlWarGroup() ?? new JsonArray()).Any(a => AlNum(a?["alliance_id"]) == enemy);
            JsonObject fortress = AlRows("alliance_fortress").FirstOrDefault(f => AlNum(f["alliance_id"]) == enemy && AlNum(CityConfigById("alliance_buildings", AlNum(f["config_id"]))?["type"]) == 0);
            return grouped && now >= AlNum(war["fight_start_time"]) && now < AlNum(war["fight_end_time"])
                && fortress != null && AlNum(fortress["location"]?["k"]) != AlNum(city["location"]?["k"]) ? fortress : null;
        }

        /// <summary>
        /// Where the city may invade an enemy of the war group ("opp_alliance_id") in the fight: the
        /// free spot nearest its fortress, in its kingdom ("world_id", "map_x", "map_y"; world_id 0 for none).
        /// </summary>
        [ServerAction("AC:getPositionForInvade")]
        private void GetPositionForInvade(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject fortress = AlInvadedFortress(args, city);
            JsonObject spot = null;
            for (long r = 1; fortress != null && spot == null && r <= 10; r++)
            {
                // Tiles r steps away, their x and y still both even or both odd.
                foreach ((long dx, long dy) in new[] { (0, 2 * r), (-r, r), (r, r), (0, -2 * r) })
                {
                    JsonObject near = new JsonObject { ["k"] = AlNum(fortress["location"]["k"]), ["x"] = AlNum(fortress["location"]["x"]) + dx, ["y"] = AlNum(fortress["location"]["y"]) + dy };
                    if (spot == null && TeleportFree(near, city))
                    {
                        spot = near;
                    }
                }
            }
            reply.Payload = new JsonObject { ["world_id"] = AlNum(spot?["k"]), ["map_x"] = AlNum(spot?["x"]), ["map_y"] = AlNum(spot?["y"]) };
        }

        /// <summary>
        /// The city invades the kingdom of an enemy of the war group ("opp_alliance_id") in the fight:
        /// it moves onto the free tile sent ("x", "y") there, the lord a foreigner; its home tile is
        /// kept for the way back.
        /// </summary>
        [ServerAction("AC:enter")]
        private void AllianceWarEnter(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject fortress = AlInvadedFortress(args, city);
            JsonObject target = fortress == null ? null : new JsonObject { ["k"] = AlNum(fortress["location"]["k"]), ["x"] = AlNum(args["x"]), ["y"] = AlNum(args["y"]) };
            if (target == null || !TeleportFree(target, city))
            {
                WorldError(reply, 1400040, "no place to invade");
                return;
            }
            JsonObject invaders = _state.Section("alliance_war")["invaders"] as JsonObject ?? new JsonObject();
            _state.Section("alliance_war")["invaders"] = invaders;
            invaders[_state.Uid.ToString()] = city["location"].DeepClone();
            TeleportMoveCity(city, target, reply);
            LordSetUser(reply, "current_world_id", AlNum(target["k"]));
        }

        /// <summary>
        /// The city leaves the kingdom it invaded for home: its tile there goes, and the client's next
        /// start places it near its home tile ("clear_away" 10, AC:place), the lord home again.
        /// </summary>
        [ServerAction("AC:back")]
        private void AllianceWarBack(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject invaders = _state.Section("alliance_war")["invaders"] as JsonObject;
            if (!(invaders?[_state.Uid.ToString()] is JsonObject home))
            {
                WorldError(reply, 1431, "the city invades no kingdom");
                return;
            }
            JsonObject tile = WorldTile(city["location"]);
            if (tile != null && WorldNumber(tile["city_id"]) == WorldNumber(city["city_id"]))
            {
                ((JsonArray)_state.Section("world")["tiles"]).Remove(tile);
                WorldDelRow(reply, "kingdom_map", new JsonObject { ["k"] = tile["k"].DeepClone(), ["x"] = tile["x"].DeepClone(), ["y"] = tile["y"].DeepClone() });
            }
            invaders.Remove(_state.Uid.ToString());
            city["last_location"] = city["location"].DeepClone();
            city["location"] = home.DeepClone();
            city["clear_away"] = 10;
            city["trigger_clear_away"] = true;
            WorldSetRow(reply, "user_city", city);
            LordSetUser(reply, "current_world_id", AlNum(home["k"]));
        }

        /// <summary>The city waiting for its place after the war ("clear_away" 10) is placed on the free tile sent ("x", "y") of its kingdom.</summary>
        [ServerAction("AC:place")]
        private void AllianceWarPlace(JsonObject args, Reply reply)
        {
            JsonObject city = WorldCity(_state.Uid);
            JsonObject spot = new JsonObject { ["k"] = AlNum(city["location"]["k"]), ["x"] = AlNum(args["x"]), ["y"] = AlNum(args["y"]) };
            if (AlNum(city["clear_away"]) != 10 || !TeleportFree(spot, city))
            {
                WorldError(reply, 1400040, "the place is taken");
                return;
            }
            AbyssPlaceCity(city, spot, reply);
        }

        #endregion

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
            JsonNode at = CityRow()["location"];
            JsonObject mail = Mail(invited, 2, 205, "mail_subject_alliance_teleport_invite", "alliance_teleport_invite", new JsonObject
            {
                ["k"] = AlNum(at["k"]), ["x"] = AlNum(at["x"]), ["y"] = AlNum(at["y"]), ["portrait"] = AlNum(me["portrait"]), ["icon"] = "",
                ["lord_title"] = 0, ["name"] = Text(me["name"]),
            });
            mail["from_uid"] = _state.Uid.ToString();
            mail["from_uname"] = Text(me["name"]);
        }
    }
}
