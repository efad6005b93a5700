// Stand-in for the game server's accounts: which player an account plays ("account_players": account
// id -> uid), the seeded player being the first account's, and a new player for an account the server
// does not know yet (a new game): a profile, a lord and a city with a level-1 stronghold and walls. A login
// brings the player's own rows of the tables that hold one player's things, not another's.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The tables that hold one player's own things (each row carries its player's uid).</summary>
        private static readonly string[] OwnTables =
        {
            "job", "city_map", "user_achievement", "user_consumable", "user_alliance_celebration", "user_benefit", "user_hero",
            "user_gem", "user_stats", "user_inventory", "user_card", "user_quest", "timer_quest", "legend", "legend_temple",
            "user_dragon", "dragon_skill", "user_bookmark", "dragon_knight_talent", "user_treasure_chest", "daily_quest",
        };

        /// <summary>The tables of the seeded player's own things whose rows name no player (seven days, contacts, tavern, chat rooms, researches...): another player has none of them.</summary>
        private static readonly string[] SeededPlayerTables =
        {
            "seven_days", "seven_days_quest", "user_contacts", "user_legend", "chat_room", "research", "treasure_map", "hero_skill", "user_npc_store",
        };

        /// <summary>The buildings a new city starts with, on their slots.</summary>
        private static readonly (string Type, long Slot)[] StartingBuildings = { ("stronghold", 201), ("walls", 202) };

        /// <summary>The account that logged in last, whose player the client plays.</summary>
        private string _account = string.Empty;

        /// <summary>The account's player plays from now on: the seeded player for the first account, a new player for an account not seen before.</summary>
        private void SignIn(string account)
        {
            JsonObject players = _state.Section("account_players");
            if (players[account] == null)
            {
                players[account] = players.Count == 0 ? _state.Uid : NewPlayer();
            }
            _account = account;
            _state.Play((long)players[account]);
        }

        /// <summary>A section of one player's own things that names no player: the seed's for the seeded player, another player's of their own.</summary>
        private JsonObject OwnSection(string name)
        {
            return _state.Section(_state.Uid == _state.SeededUid ? name : name + "_" + _state.Uid);
        }

        /// <summary>Every table, less the rows of another player in the tables of one player's own things (and the seeded player's tables for another player).</summary>
        private JsonObject PlayerTables()
        {
            JsonObject tables = (JsonObject)_state.Tables.DeepClone();
            if (_state.Uid != _state.SeededUid)
            {
                foreach (string table in SeededPlayerTables)
                {
                    tables.Remove(table);
                }
            }
            foreach (string table in OwnTables)
            {
                if (tables[table] is JsonArray rows)
                {
                    foreach (JsonNode row in rows.Where(r => Text(r?["uid"]) != _state.Uid.ToString()).ToList())
                    {
                        rows.Remove(row);
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// A new player of the kingdom: the next uid, a profile, a lord, and a city (the next city id, at a free
        /// place of the kingdom's map) with the starting buildings at level 1 and their benefits.
        /// </summary>
        private long NewPlayer()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long uid = _state.Table("user_info").OfType<JsonObject>().Max(u => CityNum(u["uid"])) + 1;
            long world = CityNum(_state.Section("kingdom")["world_id"]);
            _state.Table("user_info").Add(new JsonObject
            {
                ["uid"] = uid, ["name"] = "Lord " + uid, ["portrait"] = 1, ["alliance_id"] = 0, ["channel_id"] = 30000 + uid % 1000,
                ["world_id"] = world, ["current_world_id"] = world, ["power"] = 0, ["vip_point"] = 0, ["language"] = "en",
                ["ctime"] = now, ["last_login"] = now, ["gold"] = 0, ["honor"] = 0, ["steel"] = 0,
            });
            _state.Table("user_hero").Add(new JsonObject
            {
                ["uid"] = uid, ["level"] = 1, ["xp"] = 0, ["spirit"] = CityNum(CityConfig("game_config", "spirit_max")?["value"]), ["spirit_recover_time"] = 0,
                ["skill_points"] = 0, ["skill_group_id"] = 1, ["equip_switch_index"] = 0, ["equipments"] = new JsonObject(), ["skills"] = new JsonObject(), ["artifacts"] = new JsonObject(),
            });
            JsonArray cities = _state.Table("user_city");
            long cityId = cities.OfType<JsonObject>().Max(c => CityNum(c["city_id"])) + 1;
            long x = 100;
            while (KingdomCities().Any(c => CityNum(c["location"]?["x"]) == x && CityNum(c["location"]?["y"]) == 300))
            {
                x += 2;
            }
            cities.Add(new JsonObject
            {
                ["city_id"] = cityId, ["uid"] = uid, ["name"] = "Keep " + uid, ["location"] = new JsonObject { ["k"] = world, ["x"] = x, ["y"] = 300 },
                ["level"] = 1, ["march_slot"] = 1, ["set_march_slot"] = 1, ["troops"] = new JsonObject(), ["buildings"] = new JsonObject { ["level_stronghold"] = 1 },
                ["resources"] = new JsonObject { ["food"] = 0, ["wood"] = 0, ["ore"] = 0, ["silver"] = 0, ["utime"] = now },
            });
            long buildingId = _state.Table("city_map").OfType<JsonObject>().Select(b => CityNum(b["building_id"])).DefaultIfEmpty(0).Max();
            long player = _state.Uid;
            _state.Play(uid);
            foreach (var (type, slot) in StartingBuildings)
            {
                _state.Table("city_map").Add(new JsonObject
                {
                    ["uid"] = uid, ["city_id"] = cityId, ["building_id"] = ++buildingId, ["type"] = type, ["level"] = 1,
                    ["status"] = 0, ["job_id"] = 0, ["slot_id"] = slot, ["glory_level"] = 0,
                });
                BuildingBenefits(new Reply(), type, 0, 1);
            }
            _state.Play(player);
            return uid;
        }
    }
}
