// Stand-in for the game server's results of marches that arrive: the fight rule (one round, from the
// troops' values of unit_statistics), attacks on a city or a wonder tower, monster hunts, gathering
// (tile_statistics' gather rate) and festival visits (drop_main's drop groups), each with its report
// in the march owner's mail: battle (301), monster (401), gathering (403) and visit (412, its drop to
// collect).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private static readonly Random WorldDice = new Random();

        /// <summary>
        /// The fight rule: one round in which each side strikes with its troops' attack
        /// (unit_statistics "attack" times their count, raised by the side's boost: 0.1 a tenth more)
        /// and loses the share of its troops' health ("health" times count) that the other side's
        /// strike reaches, every kind alike (all of them once the strike reaches the whole). Answers
        /// each side (attackers first) as the battle report has it: its troops at the start and at the
        /// end, and the foes each kind felled by its share of the side's strike ("start_troops",
        /// "end_troops", "kill_troops"; counts as texts).
        /// </summary>
        private static JsonObject[] WorldFight(JsonObject attackers, JsonObject defenders, double attackerBoost = 0, double defenderBoost = 0)
        {
            JsonObject[] sides = { attackers, defenders };
            double[] strike = { WorldTroopSum(attackers, "attack"), WorldTroopSum(defenders, "attack") };
            double[] boost = { attackerBoost, defenderBoost };
            long[] lost = new long[2];
            JsonObject[] report = new JsonObject[2];
            for (int s = 0; s < 2; s++)
            {
                double health = WorldTroopSum(sides[s], "health");
                double share = health <= 0 ? 0 : Math.Min(1, strike[1 - s] * (1 + boost[1 - s]) / health);
                JsonObject start = new JsonObject(), end = new JsonObject();
                foreach (var troop in sides[s])
                {
                    long count = WorldNumber(troop.Value);
                    long left = count - (long)Math.Round(count * share, MidpointRounding.AwayFromZero);
                    start[troop.Key] = count.ToString();
                    end[troop.Key] = left.ToString();
                    lost[s] += count - left;
                }
                report[s] = new JsonObject { ["start_troops"] = start, ["end_troops"] = end };
            }
            for (int s = 0; s < 2; s++)
            {
                JsonObject kills = new JsonObject();
                long dealt = 0;
                int kinds = sides[s].Count;
                foreach (var troop in sides[s])
                {
                    // The last kind takes what the rounding left.
                    long kill = --kinds == 0 ? lost[1 - s] - dealt : strike[s] <= 0 ? 0 : (long)(lost[1 - s] * WorldNumber(troop.Value) * WorldUnit(troop.Key, "attack") / strike[s]);
                    kills[troop.Key] = kill.ToString();
                    dealt += kill;
                }
                report[s]["kill_troops"] = kills;
            }
            return report;
        }

        /// <summary>A value of the troop's unit_statistics row.</summary>
        private static double WorldUnit(string troop, string column)
        {
            return CityReal(CityConfig("unit_statistics", troop)?[column]);
        }

        /// <summary>The troops' value of the column (unit_statistics) times their counts, summed.</summary>
        private static double WorldTroopSum(JsonObject troops, string column)
        {
            return troops.Sum(t => WorldNumber(t.Value) * WorldUnit(t.Key, column));
        }

        /// <summary>Whether the attackers won the fight: no defender is left, and some of them are.</summary>
        private static bool WorldWon(JsonObject[] fight)
        {
            return WorldTroopsLeft(fight[1]).Count == 0 && WorldTroopsLeft(fight[0]).Count > 0;
        }

        /// <summary>A side's troops left by the fight: the kinds of its "end_troops" of which any are left.</summary>
        private static JsonObject WorldTroopsLeft(JsonObject side)
        {
            JsonObject left = new JsonObject();
            foreach (var troop in (JsonObject)side["end_troops"])
            {
                if (WorldNumber(troop.Value) > 0)
                {
                    left[troop.Key] = WorldNumber(troop.Value);
                }
            }
            return left;
        }

        /// <summary>
        /// An attack reaches a city or a wonder tower of another: it fights the city's troops, or the
        /// tower's garrison (the march holding it, else the troops the tile keeps), by the fight rule;
        /// each side keeps what the fight leaves it and the attacker has the battle report. A tower
        /// whose garrison is gone while attackers are left is the attacker's: the march stays in it
        /// and the old garrison goes home. Anything else is no fight: the march turns home.
        /// </summary>
        private void WorldAttack(JsonObject march, Reply reply)
        {
            long uid = WorldNumber(march["owner_uid"]);
            JsonObject tile = WorldTile(march["target_location"]);
            long type = WorldNumber(tile?["resource_type"]);
            JsonObject city = type == 1 ? KingdomCities().FirstOrDefault(c => WorldNumber(c["city_id"]) == WorldNumber(tile["city_id"])) : null;
            JsonObject holder = type == 27 ? WorldFindMarch(WorldNumber(tile["march_id"])) : null;
            JsonObject defenders = city ?? holder ?? (type == 27 ? tile : null);
            if (defenders == null || WorldNumber(tile["owner_id"]) == uid)
            {
                WorldTurnHome(march, reply);
                return;
            }
            JsonObject[] fight = WorldFight(march["troops"] as JsonObject ?? new JsonObject(), defenders["troops"] as JsonObject ?? new JsonObject());
            march["troops"] = WorldTroopsLeft(fight[0]);
            defenders["troops"] = WorldTroopsLeft(fight[1]);
            bool won = WorldWon(fight);
            WorldBattleReport(march, fight, WorldNumber(tile["owner_id"]), won);
            if (city != null && WorldNumber(city["uid"]) == _state.Uid)
            {
                WorldSetRow(reply, "user_city", city);
            }
            if (!won || type != 27)
            {
                WorldTurnHome(march, reply);
                return;
            }
            if (holder != null)
            {
                WorldTurnHome(holder, reply);
            }
            tile.Remove("troops");
            tile["owner_id"] = uid;
            tile["march_id"] = march["march_id"].DeepClone();
            WorldStay(march, "defending", reply);
            WorldSetRow(reply, "kingdom_map", tile);
        }

        /// <summary>
        /// The attacker's battle report (a war mail of type 301): where, who won, both leaders (name,
        /// place, portrait) and both sides' troops as the fight left them.
        /// </summary>
        private void WorldBattleReport(JsonObject march, JsonObject[] fight, long defender, bool won)
        {
            long uid = WorldNumber(march["owner_uid"]);
            JsonNode at = march["target_location"];
            JsonObject data = WorldReportPlace(at);
            data["is_attacker"] = true;
            data["winner_uid"] = (won ? uid : defender).ToString();
            data["artifact"] = 0;
            data["disastrous"] = false;
            data["attacker"] = WorldReportLeader(uid, march["start_location"]);
            data["defender"] = WorldReportLeader(defender, at);
            data["attacker_troop_detail"] = new JsonArray(WorldReportTroops(uid, fight[0]));
            data["defender_troop_detail"] = new JsonArray(WorldReportTroops(defender, fight[1]));
            Mail(uid, 1, 301, won ? "mail_subject_attack_success" : "mail_subject_attack_fail", null, data);
        }

        /// <summary>The report's place: the tile's "k", "x" and "y" as texts.</summary>
        private static JsonObject WorldReportPlace(JsonNode at)
        {
            return new JsonObject { ["k"] = WorldNumber(at["k"]).ToString(), ["x"] = WorldNumber(at["x"]).ToString(), ["y"] = WorldNumber(at["y"]).ToString() };
        }

        /// <summary>A side's leader in a report: the player (uid), where the side stood, and his name and portrait.</summary>
        private JsonObject WorldReportLeader(long uid, JsonNode at)
        {
            JsonObject user = KingdomUser(uid);
            JsonObject leader = WorldReportPlace(at);
            leader["uid"] = uid.ToString();
            leader["name"] = Text(user?["name"]) ?? "";
            leader["portrait"] = WorldNumber(user?["portrait"]).ToString();
            leader["world_id"] = WorldNumber(user?["world_id"]);
            leader["incr_peace_shield_cd_time"] = 0;
            return leader;
        }

        /// <summary>A side's troops in a report (its fight row), named after its player.</summary>
        private JsonObject WorldReportTroops(long uid, JsonObject side)
        {
            JsonObject troops = (JsonObject)side.DeepClone();
            troops["uid"] = uid.ToString();
            troops["name"] = Text(KingdomUser(uid)?["name"]) ?? "";
            return troops;
        }

        /// <summary>
        /// A monster hunt costs the hero the monster's spirit (world_encounter "cost_energy") when it
        /// leaves; false (and an error) when the target is no monster or the hero lacks the spirit.
        /// </summary>
        private bool WorldHuntSpirit(JsonObject args, Reply reply, bool take)
        {
            JsonObject tile = WorldTile(args);
            JsonObject monster = WorldNumber(tile?["resource_type"]) == 9 ? HdConfig("world_encounter", "id", null, WorldNumber(tile["resource_id"])) : null;
            JsonObject hero = _state.Table("user_hero").OfType<JsonObject>().FirstOrDefault(h => WorldNumber(h["uid"]) == _state.Uid);
            long cost = CityNum(monster?["cost_energy"]);
            if (monster == null || hero == null || WorldNumber(hero["spirit"]) < cost)
            {
                WorldError(reply, 1200105, "no monster to hunt or not enough spirit");
                return false;
            }
            if (take)
            {
                hero["spirit"] = WorldNumber(hero["spirit"]) - cost;
                WorldSetRow(reply, "user_hero", hero);
            }
            return true;
        }

        /// <summary>
        /// A hunt reaches the monster: its health (the tile's "resource_amt", hundredths of the whole)
        /// loses the share of the monster's recommended power (world_encounter) that the march's power
        /// (unit_statistics "power" times count) makes, a slain monster going from the map. The
        /// troops come through unharmed; the hunter has the report (a war mail of type 401, won when
        /// the monster is slain) and turns home.
        /// </summary>
        private void WorldHunt(JsonObject march, Reply reply)
        {
            long uid = WorldNumber(march["owner_uid"]);
            JsonNode at = march["target_location"];
            JsonObject tile = WorldTile(at);
            JsonObject monster = WorldNumber(tile?["resource_type"]) == 9 ? HdConfig("world_encounter", "id", null, WorldNumber(tile["resource_id"])) : null;
            if (monster == null)
            {
                WorldTurnHome(march, reply);
                return;
            }
            JsonObject troops = march["troops"] as JsonObject ?? new JsonObject();
            long health = WorldNumber(tile["resource_amt"]);
            health -= Math.Min(health, (long)Math.Ceiling(100 * WorldTroopSum(troops, "power") / Math.Max(1, CityReal(monster["recommended_power"]))));
            tile["resource_amt"] = health;
            if (health > 0)
            {
                WorldSetRow(reply, "kingdom_map", tile);
            }
            else
            {
                ((JsonArray)_state.Section("world")["tiles"]).Remove(tile);
                WorldDelRow(reply, "kingdom_map", WorldReportPlace(at));
            }
            JsonObject data = WorldReportPlace(at);
            data["is_attacker"] = true;
            data["winner_uid"] = (health > 0 ? 0 : uid).ToString();
            data["attacker"] = WorldReportLeader(uid, march["start_location"]);
            JsonObject prey = WorldReportPlace(at);
            prey["uid"] = WorldNumber(tile["resource_id"]).ToString();
            prey["name"] = "monster";
            data["defender"] = prey;
            JsonObject[] fight = WorldFight(troops, new JsonObject());
            data["attacker_troop_detail"] = new JsonArray(WorldReportTroops(uid, fight[0]));
            data["defender_troop_detail"] = new JsonArray();
            Mail(uid, 1, 401, health > 0 ? "mail_subject_monster_attack" : "mail_subject_monster_slain", null, data);
            WorldTurnHome(march, reply);
        }

        /// <summary>
        /// The tile_statistics row of a resource tile (food, wood, ore and silver tiles, and the
        /// abyss's mines of dragon fossils), by the tile's resource id; null for other tiles.
        /// </summary>
        private static JsonObject WorldResourceTile(JsonObject tile)
        {
            long type = WorldNumber(tile?["resource_type"]);
            return (type >= 3 && type <= 6) || type == 14 ? HdConfig("tile_statistics", "id", null, WorldNumber(tile["resource_id"])) : null;
        }

        /// <summary>
        /// Seconds the gatherers take to fill their load (unit_statistics "load" times count) from the
        /// tile's store at its gather rate (tile_statistics, per second); an hour on other tiles.
        /// </summary>
        private static long WorldGatherSeconds(JsonObject march, JsonObject tile)
        {
            double rate = CityReal(WorldResourceTile(tile)?["gather_rate"]);
            if (rate <= 0)
            {
                return 3600;
            }
            double load = Math.Min(WorldTroopSum(march["troops"] as JsonObject ?? new JsonObject(), "load"), WorldNumber(tile["resource_amt"]));
            return Math.Max(1, (long)Math.Ceiling(load / rate));
        }

        /// <summary>
        /// Gatherers on a resource tile take what they gathered since they came (its gather rate a
        /// second, up to their load and the tile's store): it leaves the tile's store for their
        /// march's "resources" (by tile_statistics' resource_type), and the gathering report (a mail
        /// of type 403) tells it. Diggers whose dig time is up dig their site (WorldDig).
        /// </summary>
        private void WorldGather(JsonObject march, Reply reply)
        {
            JsonObject tile = WorldTile(march["target_location"]);
            JsonObject config = WorldResourceTile(tile);
            if (WorldNumber(tile?["march_id"]) != WorldNumber(march["march_id"]))
            {
                return;
            }
            JsonObject site = WorldDigSite(tile);
            if (site != null && DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= WorldNumber(march["end_time"]))
            {
                WorldDig(march, site, reply);
            }
            if (config == null)
            {
                return;
            }
            string resource = Text(config["resource_type"]);
            long seconds = Math.Min(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), WorldNumber(march["end_time"])) - WorldNumber(march["start_time"]);
            double load = WorldTroopSum(march["troops"] as JsonObject ?? new JsonObject(), "load");
            long gathered = (long)Math.Min(Math.Min(load, WorldNumber(tile["resource_amt"])), seconds * CityReal(config["gather_rate"]));
            tile["resource_amt"] = WorldNumber(tile["resource_amt"]) - gathered;
            march["resources"] = new JsonObject { [resource] = gathered };
            JsonObject data = WorldReportPlace(march["target_location"]);
            data["resource_id"] = WorldNumber(tile["resource_id"]).ToString();
            data["resource"] = new JsonObject { [resource] = gathered.ToString() };
            Mail(WorldNumber(march["owner_uid"]), 4, 403, "mail_subject_gather_report", null, data);
        }

        /// <summary>
        /// A dig site is dug: its treasure map's drop (drop_main's group of treasure_map's drop_id) goes
        /// into the bag and the dig report (a mail of type 404: the place and the "rewards", item id to
        /// count) tells it; the site and its map are used up.
        /// </summary>
        private void WorldDig(JsonObject march, JsonObject site, Reply reply)
        {
            long id = WorldNumber(site["dig_site_id"]);
            JsonObject drop = WorldDrop(CityNum(HdConfig("treasure_map", "id", null, WorldNumber(site["config_id"]))["drop_id"]));
            JsonObject data = WorldReportPlace(site["location"]);
            data["rewards"] = new JsonObject();
            foreach (var item in drop)
            {
                LordGiveItem(long.Parse(item.Key), WorldNumber(item.Value), reply);
                data["rewards"][item.Key] = WorldNumber(item.Value).ToString();
            }
            Mail(WorldNumber(march["owner_uid"]), 4, 404, "mail_subject_dig_treasure_complete", null, data);
            WorldDigSiteGone(id, reply);
            JsonObject map = LordRow(_state.Table("treasure_map"), "map_id", id);
            if (map != null)
            {
                LordUseUpMap(LordNum(map["item_id"]), id, reply);
            }
        }

        /// <summary>
        /// The festival's visitors reach its NPC (festival_visit, by the tile's resource id): the
        /// visit's drop (drop_main's group of its drop_id) waits in the visit's report (a mail of type
        /// 412) to be collected.
        /// </summary>
        private void WorldVisit(JsonObject march)
        {
            JsonObject tile = WorldTile(march["target_location"]);
            JsonObject visit = WorldNumber(tile?["resource_type"]) == 25 ? HdConfig("festival_visit", "id", null, WorldNumber(tile["resource_id"])) : null;
            if (visit == null)
            {
                return;
            }
            JsonObject data = WorldReportPlace(march["target_location"]);
            Mail(WorldNumber(march["owner_uid"]), 4, 412, "mail_subject_festival_visit", null, data, WorldDrop(CityNum(visit["drop_id"])));
        }

        /// <summary>
        /// A drop of the group (drop_main's rows of that drop_group_id): each row gives its item, from
        /// min_value to max_value of it, at its chance out of chance_magnitude. Item id to count.
        /// </summary>
        private static JsonObject WorldDrop(long group)
        {
            JsonObject items = new JsonObject();
            foreach (JsonObject row in EvConfigRows("drop_main").Select(r => r.Row).Where(r => CityNum(r["drop_group_id"]) == group))
            {
                if (WorldDice.Next((int)Math.Max(1, CityNum(row["chance_magnitude"]))) < CityNum(row["chance"]))
                {
                    string item = CityNum(row["item_id"]).ToString();
                    items[item] = WorldNumber(items[item]) + WorldDice.Next((int)CityNum(row["min_value"]), (int)CityNum(row["max_value"]) + 1);
                }
            }
            return items;
        }
    }
}
