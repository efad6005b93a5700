// Stand-in for the game server's city actions: building, upgrading, moving and demolishing buildings,
// their build jobs and the speed-ups that finish them, kept in the player's state ("city_map", "job",
// "user_city", "user_info" tables). A job runs until a speed-up finishes it or its end time has passed
// (then the next action, or the login, finishes it the same way); a job's row goes to the client in
// "job" ({job_id, uid, event_type, time_start, time_end, trace}), its removal as {job_id, uid} texts,
// as the client's job list reads them.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>Job kinds the client's JobEvent names.</summary>
        private const int JobBuild = 1;
        private const int JobDemolish = 2;
        private const int JobTrain = 3;
        private const int JobUpgradeTroops = 4;
        private const int JobHeal = 5;
        private const int JobResearch = 6;
        private const int JobForge = 7;
        private const int JobDkForge = 8;
        private const int JobVip = 10;
        private const int JobKingdomHeal = 14;
        private const int JobDungeonRaid = 15;
        /// <summary>The resource boosts' jobs (JobEvent JOB_BOOST_FOOD to JOB_BOOST_SILVER), by resource.</summary>
        private const int JobBoostFood = 55;

        /// <summary>The kinds of job the server finishes when their time has run out (FinishJob's).</summary>
        private static readonly long[] CityJobKinds = { JobBuild, JobDemolish, JobTrain, JobUpgradeTroops, JobHeal, JobResearch, JobForge, JobDkForge, JobVip, JobKingdomHeal,
            JobDungeonRaid, JobBoostFood, JobBoostFood + 1, JobBoostFood + 2, JobBoostFood + 3 };

        #region city state helpers

        private static long CityNum(JsonNode node)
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

        private static long CityNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static void CityFail(Reply reply, int errno, string errmsg)
        {
            reply.Ok = 0;
            reply.Payload = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg };
        }

        private JsonObject CityRow()
        {
            return _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(r => CityNum(r["uid"]) == _state.Uid);
        }

        private JsonObject BuildingRow(long buildingId)
        {
            return _state.Table("city_map").OfType<JsonObject>().FirstOrDefault(r => CityNum(r["building_id"]) == buildingId);
        }

        private JsonObject JobRow(long jobId)
        {
            return _state.Table("job").OfType<JsonObject>().FirstOrDefault(r => CityNum(r["job_id"]) == jobId);
        }

        private static void SetRow(Reply reply, string table, JsonObject row)
        {
            JsonArray rows = reply.Set[table] as JsonArray;
            if (rows == null)
            {
                rows = new JsonArray();
                reply.Set[table] = rows;
            }
            rows.Add(row.DeepClone());
        }

        private static void DelRow(Reply reply, string table, JsonObject key)
        {
            JsonArray rows = reply.Del[table] as JsonArray;
            if (rows == null)
            {
                rows = new JsonArray();
                reply.Del[table] = rows;
            }
            rows.Add(key);
        }

        /// <summary>A new job of the player (or of uid), running seconds from now, in the state and the reply.</summary>
        private JsonObject StartJob(Reply reply, int eventType, long seconds, JsonObject trace, long uid = 0)
        {
            JsonObject counter = _state.Section("city_jobs");
            long jobId = Math.Max(CityNum(counter["next"]), 5001);
            counter["next"] = jobId + 1;
            long now = CityNow();
            JsonObject job = new JsonObject
            {
                ["job_id"] = jobId,
                ["uid"] = uid != 0 ? uid : _state.Uid,
                ["event_type"] = eventType,
                ["time_start"] = now,
                ["time_end"] = now + Math.Max(1, seconds),
                ["trace"] = trace,
            };
            _state.Table("job").Add(job);
            SetRow(reply, "job", job);
            return job;
        }

        /// <summary>Removes the job (the client reads the removal's ids as texts) and the alliance's help request for it.</summary>
        private void EndJob(Reply reply, JsonObject job)
        {
            _state.Table("job").Remove(job);
            DelRow(reply, "job", new JsonObject { ["job_id"] = CityNum(job["job_id"]).ToString(), ["uid"] = CityNum(job["uid"]).ToString() });
            foreach (JsonObject help in _state.Table("alliance_help").OfType<JsonObject>().Where(h => CityNum(h["job_id"]) == CityNum(job["job_id"]) && CityNum(h["uid"]) == CityNum(job["uid"])).ToList())
            {
                _state.Table("alliance_help").Remove(help);
                DelRow(reply, "alliance_help", new JsonObject { ["alliance_id"] = help["alliance_id"]?.DeepClone(), ["uid"] = help["uid"]?.DeepClone(), ["job_id"] = help["job_id"]?.DeepClone() });
            }
        }

        /// <summary>Finishes a job now: a build job raises (or removes) its building.</summary>
        private void FinishJob(Reply reply, JsonObject job)
        {
            EndJob(reply, job);
            JsonObject trace = job["trace"] as JsonObject ?? new JsonObject();
            int eventType = (int)CityNum(job["event_type"]);
            if (eventType == JobKingdomHeal || trace["alliance_hospital"] != null)
            {
                FinishWardHealing(reply, trace);
                return;
            }
            if (eventType == JobDkForge)
            {
                FinishKnightForge(reply, job);
                return;
            }
            if (trace["alliance_research_id"] != null)
            {
                FinishAllianceResearch(reply, trace);
                return;
            }
            if (eventType == JobResearch)
            {
                FinishResearch(reply, job);
                return;
            }
            if (eventType == JobDungeonRaid)
            {
                FinishDungeonRaid(reply, job);
                return;
            }
            if (eventType == JobVip)
            {
                // VIP runs out: the lord's VIP job is gone, and with it the VIP level's benefits.
                LordSetUser(reply, "vip_job_id", 0);
                LordVipBenefits(reply);
                return;
            }
            JsonObject building = BuildingRow(CityNum(trace["building_id"]));
            if (building == null || CityNum(building["job_id"]) != CityNum(job["job_id"]))
            {
                return;
            }
            building["job_id"] = 0;
            if (eventType == JobDemolish)
            {
                RemoveBuilding(reply, building);
                return;
            }
            if (eventType == JobBuild)
            {
                BuildingBenefits(reply, building["type"]?.ToString(), CityNum(building["level"]), CityNum(trace["level"]));
                building["level"] = CityNum(trace["level"]);
            }
            if (eventType == JobTrain || eventType == JobUpgradeTroops)
            {
                // The troops wait in the building until collected.
                building["in_building"] = new JsonArray(new JsonObject { ["type"] = trace["troop_class"]?.ToString(), ["value"] = CityNum(trace["troop_count"]).ToString() });
            }
            if (eventType == JobHeal)
            {
                HealNow(reply, trace["troops"] as JsonObject, true);
            }
            if (eventType == JobForge)
            {
                // The gear waits in the forge until collected.
                building["in_building"] = new JsonArray(new JsonObject { ["type"] = "equipment", ["value"] = trace["item_property_id"]?.ToString() });
            }
            if (eventType >= JobBoostFood && eventType < JobBoostFood + 4)
            {
                // The boost ends: what it added since the last collection stays in the building (its
                // collection time moved back by as much), which then makes its own rate again.
                JsonArray held = building["in_building"] as JsonArray ?? new JsonArray();
                JsonObject since = held.OfType<JsonObject>().FirstOrDefault(e => e["type"]?.ToString() == "update_time");
                JsonObject boost = held.OfType<JsonObject>().FirstOrDefault(e => e["type"]?.ToString() == "gen_boost");
                if (since != null && boost != null)
                {
                    since["value"] = (CityNum(since["value"]) - (long)(BoostedSeconds(job, CityNum(since["value"]), CityNow()) * CityReal(boost["value"]))).ToString();
                }
                held.Remove(boost);
            }
            SetRow(reply, "city_map", building);
        }

        /// <summary>Takes seconds off a running job, which finishes when they reach its end.</summary>
        private void SpeedUpJob(Reply reply, JsonObject job, long seconds)
        {
            if (CityNum(job["time_end"]) - seconds <= CityNow())
            {
                FinishJob(reply, job);
                return;
            }
            job["time_end"] = CityNum(job["time_end"]) - seconds;
            SetRow(reply, "job", job);
        }

        /// <summary>Finishes the city jobs (build to heal, research, forge, the knight's forge, VIP, the kingdom and alliance hospitals' healing, the knight's timed auto-clear, the resource boosts) and the alliance's research whose end time has passed, as a speed-up does.</summary>
        private void FinishDueJobs(Reply reply)
        {
            long now = CityNow();
            // A VIP job is the lord's own: another player's runs out when they play.
            foreach (JsonObject job in _state.Table("job").OfType<JsonObject>().Where(j => (CityJobKinds.Contains(CityNum(j["event_type"])) && (CityNum(j["event_type"]) != JobVip || CityNum(j["uid"]) == _state.Uid)
                || (j["trace"] as JsonObject)?["alliance_hospital"] != null || (j["trace"] as JsonObject)?["alliance_research_id"] != null) && CityNum(j["time_end"]) <= now).ToList())
            {
                FinishJob(reply, job);
            }
            MagicTowerGathersDue(reply);
        }

        private void RemoveBuilding(Reply reply, JsonObject building)
        {
            _state.Table("city_map").Remove(building);
            BuildingBenefits(reply, building["type"]?.ToString(), CityNum(building["level"]), 0);
            DelRow(reply, "city_map", new JsonObject
            {
                ["uid"] = building["uid"]?.DeepClone(),
                ["city_id"] = building["city_id"]?.DeepClone(),
                ["building_id"] = building["building_id"]?.DeepClone(),
            });
        }

        /// <summary>
        /// A building going from one level to another (0: none) moves the base values its levels'
        /// config rows give (building's benefit_id_N, a "_base_value" property's internal id, and
        /// benefit_value_N: the walls' defense, the hospital's capacity...) in the player's "building"
        /// shares of user_benefit, whose changed row goes back. The other benefits of a row (a
        /// resource building's output, the market's load) the client reads from the config itself.
        /// </summary>
        private void BuildingBenefits(Reply reply, string type, long from, long to)
        {
            JsonObject row = _state.Table("user_benefit").OfType<JsonObject>().FirstOrDefault(r => CityNum(r["uid"]) == _state.Uid);
            bool changed = false;
            JsonObject properties = LordConfigTable("properties");
            foreach (long level in new[] { from, to }.Where(l => l > 0 && from != to))
            {
                JsonObject config = CityConfig("building", type + "_" + level);
                for (int i = 1; config != null && i <= 4; i++)
                {
                    string property = (properties?[CityNum(config["benefit_id_" + i]).ToString()] as JsonArray)?[0]?.ToString();
                    if (property == null || !property.EndsWith("_base_value"))
                    {
                        continue;
                    }
                    if (row == null)
                    {
                        row = new JsonObject { ["uid"] = _state.Uid };
                        _state.Table("user_benefit").Add(row);
                    }
                    JsonObject shares = row[property] as JsonObject ?? new JsonObject();
                    shares["building"] = CityNum(shares["building"]) + (level == to ? 1 : -1) * CityNum(config["benefit_value_" + i]);
                    row[property] = shares;
                    changed = true;
                }
            }
            if (changed)
            {
                SetRow(reply, "user_benefit", row);
            }
        }

        /// <summary>Takes gold from the player; false (and an error) when there is too little.</summary>
        private bool PayGold(Reply reply, long gold)
        {
            if (gold <= 0)
            {
                return true;
            }
            JsonObject user = _state.Table("user_info").OfType<JsonObject>().FirstOrDefault(r => CityNum(r["uid"]) == _state.Uid);
            if (user == null || CityNum(user["gold"]) < gold)
            {
                CityFail(reply, 3, "not enough gold");
                return false;
            }
            user["gold"] = CityNum(user["gold"]) - gold;
            SetRow(reply, "user_info", user);
            return true;
        }

        /// <summary>
        /// Takes a cost as the client reckons it (ItemBag.CalculateCost): the city's resources as far
        /// as they go (food, wood, ore, silver), gold for what they lack (a started "_per_gold" unit of
        /// game_config counting whole) and, done at once, for the seconds ("time_per_gold"); false
        /// (and an error) when the gold falls short.
        /// </summary>
        private bool PayCost(Reply reply, double[] cost, long seconds)
        {
            JsonObject city = CityRow();
            JsonObject resources = city?["resources"] as JsonObject;
            double gold = 0;
            for (int i = 0; i < CityResources.Length; i++)
            {
                double lack = cost[i] - CityReal(resources?[CityResources[i]]);
                if (cost[i] > 0 && lack > 0)
                {
                    double unit = Math.Max(1, CityReal(CityConfig("game_config", CityResources[i] + "_per_gold")?["value"]));
                    gold += lack / unit + (lack % unit > 0 ? 1 : 0);
                }
            }
            if (seconds > 0)
            {
                gold += GoldFor(seconds, "time_per_gold");
            }
            if (!PayGold(reply, (long)gold))
            {
                return false;
            }
            if (resources != null && cost.Any(c => c > 0))
            {
                for (int i = 0; i < CityResources.Length; i++)
                {
                    resources[CityResources[i]] = Math.Max(0, CityReal(resources[CityResources[i]]) - Math.Max(0, cost[i]));
                }
                SetRow(reply, "user_city", city);
            }
            return true;
        }

        /// <summary>The resources of a config row's columns (food, wood, ore, silver, each with the prefix), times count.</summary>
        private static double[] CityCost(JsonObject config, string prefix, double count)
        {
            return CityResources.Select(r => CityReal(config?[prefix + r]) * count).ToArray();
        }

        private static readonly System.Collections.Generic.Dictionary<string, JsonObject> CityConfigs = new System.Collections.Generic.Dictionary<string, JsonObject>();

        /// <summary>
        /// A row of the game's config table (Assets/StreamingAssets/Config beside the program) whose
        /// first column is the id, as {column: value}; null when the table or row is not there.
        /// </summary>
        private static JsonObject CityConfig(string table, string id)
        {
            JsonObject config;
            lock (CityConfigs)
            {
                if (!CityConfigs.TryGetValue(table, out config))
                {
                    string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets", "Config", table + ".json");
                    config = System.IO.File.Exists(file) ? JsonNode.Parse(System.IO.File.ReadAllText(file)) as JsonObject : null;
                    CityConfigs[table] = config;
                }
            }
            JsonArray headers = config?["headers"] as JsonArray;
            if (headers == null)
            {
                return null;
            }
            foreach (var entry in config)
            {
                JsonArray row = entry.Value as JsonArray;
                if (entry.Key == "headers" || row == null || row.Count == 0 || row[0]?.ToString() != id)
                {
                    continue;
                }
                JsonObject named = new JsonObject();
                for (int i = 0; i < headers.Count && i < row.Count; i++)
                {
                    named[headers[i].ToString()] = row[i]?.DeepClone();
                }
                return named;
            }
            return null;
        }

        /// <summary>Adds count (may be negative) of a troop class to the city's troops, never below 0.</summary>
        private static void AddTroops(JsonObject city, string troopClass, long count)
        {
            JsonObject troops = city["troops"] as JsonObject;
            if (troops == null)
            {
                troops = new JsonObject();
                city["troops"] = troops;
            }
            troops[troopClass] = Math.Max(0, CityNum(troops[troopClass]) + count);
        }

        #endregion

        #region buildings

        /// <summary>A new building of the type on the slot: built at once (instant) or by a build job.</summary>
        [ServerAction("City:addObject")]
        private void CityAddObject(JsonObject args, Reply reply)
        {
            long slot = CityNum(args["slot_id"]);
            string type = args["type"]?.ToString();
            if (string.IsNullOrEmpty(type) || _state.Table("city_map").OfType<JsonObject>().Any(r => CityNum(r["slot_id"]) == slot))
            {
                CityFail(reply, 1, "slot taken");
                return;
            }
            if (!PayBuild(reply, CityConfig("building", type + "_1"), CityNum(args["instant"]) != 0))
            {
                return;
            }
            long id = _state.Table("city_map").OfType<JsonObject>().Select(r => CityNum(r["building_id"])).DefaultIfEmpty(0).Max() + 1;
            JsonObject city = CityRow();
            JsonObject building = new JsonObject
            {
                ["uid"] = _state.Uid,
                ["city_id"] = city != null ? CityNum(city["city_id"]) : 0,
                ["building_id"] = id,
                ["type"] = type,
                ["level"] = CityNum(args["instant"]) != 0 ? 1 : 0,
                ["status"] = 0,
                ["job_id"] = 0,
                ["slot_id"] = slot,
                ["glory_level"] = 0,
            };
            if (ResourceOf(type) != null)
            {
                // A resource building produces from the time it is placed.
                building["in_building"] = new JsonArray(new JsonObject { ["type"] = "update_time", ["value"] = CityNow().ToString() });
            }
            _state.Table("city_map").Add(building);
            BuildingBenefits(reply, type, 0, CityNum(building["level"]));
            if (CityNum(args["instant"]) == 0)
            {
                JsonObject job = StartJob(reply, JobBuild, CityNum(args["time"]), new JsonObject
                {
                    ["building_id"] = id, ["level"] = 1, ["queue"] = args["queue"]?.ToString() ?? "free",
                });
                building["job_id"] = job["job_id"]?.DeepClone();
            }
            SetRow(reply, "city_map", building);
        }

        /// <summary>The building's next level: at once (instant) or by a build job.</summary>
        [ServerAction("City:upgradeObject")]
        private void CityUpgradeObject(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            if (building == null || CityNum(building["job_id"]) != 0)
            {
                CityFail(reply, 1, building == null ? "no such building" : "building busy");
                return;
            }
            long level = CityNum(building["level"]) + 1;
            if (!PayBuild(reply, CityConfig("building", building["type"] + "_" + level), CityNum(args["instant"]) != 0))
            {
                return;
            }
            if (CityNum(args["instant"]) != 0)
            {
                BuildingBenefits(reply, building["type"]?.ToString(), level - 1, level);
                building["level"] = level;
            }
            else
            {
                JsonObject job = StartJob(reply, JobBuild, CityNum(args["time"]), new JsonObject
                {
                    ["building_id"] = CityNum(building["building_id"]), ["level"] = level, ["queue"] = args["queue"]?.ToString() ?? "free",
                });
                building["job_id"] = job["job_id"]?.DeepClone();
            }
            SetRow(reply, "city_map", building);
        }

        /// <summary>What a build costs: the resources of its config row and, built at once, its time past the free minutes.</summary>
        private bool PayBuild(Reply reply, JsonObject config, bool instant)
        {
            long free = CityNum(CityConfig("game_config", "default_free_speedup_time_value")?["value"]);
            return PayCost(reply, CityCost(config, string.Empty, 1), instant ? CityNum(config?["build_time"]) - free : 0);
        }

        /// <summary>Demolishes the building: at once (instant) or by a demolition job.</summary>
        [ServerAction("City:deconstructObject")]
        private void CityDeconstructObject(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            if (building == null || CityNum(building["job_id"]) != 0)
            {
                CityFail(reply, 1, building == null ? "no such building" : "building busy");
                return;
            }
            if (CityNum(args["instant"]) != 0)
            {
                // At once it burns a demolition torch of the bag, or without one the torch's shop price.
                JsonObject torch = CityConfig("shop", "shopitem_building_deconstruct");
                if (CityTakeItem(reply, CityNum(torch?["itemid"]), 1) || PayGold(reply, CityNum(torch?["price"])))
                {
                    RemoveBuilding(reply, building);
                }
                return;
            }
            // Demolition takes half the build time of the building's level.
            JsonObject config = CityConfig("building", building["type"] + "_" + Math.Max(1, CityNum(building["level"])));
            JsonObject job = StartJob(reply, JobDemolish, CityNum(config?["build_time"]) / 2, new JsonObject
            {
                ["building_id"] = CityNum(building["building_id"]), ["queue"] = args["queue"]?.ToString() ?? "free",
            });
            building["job_id"] = job["job_id"]?.DeepClone();
            SetRow(reply, "city_map", building);
        }

        /// <summary>Stops the building's build job; a building that was being built goes away.</summary>
        [ServerAction("City:cancelBuild")]
        private void CityCancelBuild(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            JsonObject job = building == null ? null : JobRow(CityNum(building["job_id"]));
            if (job == null)
            {
                CityFail(reply, 1, "nothing to cancel");
                return;
            }
            EndJob(reply, job);
            building["job_id"] = 0;
            if (CityNum(building["level"]) == 0)
            {
                RemoveBuilding(reply, building);
                return;
            }
            SetRow(reply, "city_map", building);
        }

        /// <summary>Puts the building on the slot; a building standing there takes the building's old slot.</summary>
        [ServerAction("City:moveObject")]
        private void CityMoveObject(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            if (building == null)
            {
                CityFail(reply, 1, "no such building");
                return;
            }
            long slot = CityNum(args["slot_id"]);
            JsonObject other = _state.Table("city_map").OfType<JsonObject>().FirstOrDefault(r => CityNum(r["slot_id"]) == slot && r != building);
            if (other != null)
            {
                other["slot_id"] = CityNum(building["slot_id"]);
                SetRow(reply, "city_map", other);
            }
            building["slot_id"] = slot;
            SetRow(reply, "city_map", building);
        }

        #endregion

        #region speed-ups

        /// <summary>Finishes the job for the gold the client reckoned.</summary>
        [ServerAction("City:speedUpByGold")]
        private void CitySpeedUpByGold(JsonObject args, Reply reply)
        {
            JsonObject job = JobRow(CityNum(args["job_id"]));
            if (job == null)
            {
                CityFail(reply, 1, "no such job");
                return;
            }
            if (PayGold(reply, CityNum(args["gold"])))
            {
                FinishJob(reply, job);
            }
        }

        /// <summary>Finishes a job in its free last minutes.</summary>
        [ServerAction("City:freeSpeedup")]
        private void CityFreeSpeedup(JsonObject args, Reply reply)
        {
            JsonObject job = JobRow(CityNum(args["job_id"]));
            if (job == null)
            {
                CityFail(reply, 1, "no such job");
                return;
            }
            FinishJob(reply, job);
        }

        #endregion

        #region troops

        /// <summary>Trains troops of a class in the building: at once (instant) or by a training job.</summary>
        [ServerAction("City:trainTroop")]
        private void CityTrainTroop(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            string troopClass = args["class"]?.ToString();
            long count = CityNum(args["count"]);
            if (building == null || CityNum(building["job_id"]) != 0 || count <= 0 || string.IsNullOrEmpty(troopClass))
            {
                CityFail(reply, 1, "cannot train");
                return;
            }
            JsonObject unit = CityConfig("unit_statistics", troopClass);
            bool instant = CityNum(args["instant"]) != 0;
            if (!PayCost(reply, CityCost(unit, string.Empty, count), instant ? CityNum(unit?["training_time"]) * count : 0))
            {
                return;
            }
            StartTroopJob(reply, building, JobTrain, troopClass, count, instant);
        }

        /// <summary>Turns troops of a class into the next tier: at once (instant) or by a job in the building.</summary>
        [ServerAction("City:upgradeTroop")]
        private void CityUpgradeTroop(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            JsonObject city = CityRow();
            string troopClass = args["class"]?.ToString() ?? string.Empty;
            long count = CityNum(args["count"]);
            int tier = troopClass.LastIndexOf("_t", StringComparison.Ordinal);
            long level;
            if (building == null || city == null || CityNum(building["job_id"]) != 0 || count <= 0 || tier < 0
                || !long.TryParse(troopClass.Substring(tier + 2), out level) || CityNum((city["troops"] as JsonObject)?[troopClass]) < count)
            {
                CityFail(reply, 1, "cannot upgrade troops");
                return;
            }
            // The next tier's training less the current one's: resources and, done at once, time.
            string target = troopClass.Substring(0, tier) + "_t" + (level + 1);
            JsonObject from = CityConfig("unit_statistics", troopClass), to = CityConfig("unit_statistics", target);
            double[] next = CityCost(to, string.Empty, count), now = CityCost(from, string.Empty, count);
            bool instant = CityNum(args["instant"]) != 0;
            long seconds = instant ? (CityNum(to?["training_time"]) - CityNum(from?["training_time"])) * count : 0;
            if (to == null || !PayCost(reply, next.Select((c, i) => c - now[i]).ToArray(), seconds))
            {
                if (to == null)
                {
                    CityFail(reply, 1, "cannot upgrade troops");
                }
                return;
            }
            AddTroops(city, troopClass, -count);
            SetRow(reply, "user_city", city);
            StartTroopJob(reply, building, JobUpgradeTroops, target, count, instant);
        }

        private void StartTroopJob(Reply reply, JsonObject building, int eventType, string troopClass, long count, bool instant)
        {
            if (instant)
            {
                building["in_building"] = new JsonArray(new JsonObject { ["type"] = troopClass, ["value"] = count.ToString() });
            }
            else
            {
                JsonObject unit = CityConfig("unit_statistics", troopClass);
                JsonObject job = StartJob(reply, eventType, CityNum(unit?["training_time"]) * count, new JsonObject
                {
                    ["building_id"] = CityNum(building["building_id"]), ["troop_class"] = troopClass, ["troop_count"] = count,
                });
                building["job_id"] = job["job_id"]?.DeepClone();
            }
            SetRow(reply, "city_map", building);
        }

        /// <summary>Stops the building's training; troops being upgraded go back to their class.</summary>
        [ServerAction("City:cancelTrain")]
        private void CityCancelTrain(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            JsonObject job = building == null ? null : JobRow(CityNum(building["job_id"]));
            if (job == null)
            {
                CityFail(reply, 1, "nothing to cancel");
                return;
            }
            EndJob(reply, job);
            building["job_id"] = 0;
            string upgraded = job["trace"]?["troop_class"]?.ToString() ?? string.Empty;
            int tier = upgraded.LastIndexOf("_t", StringComparison.Ordinal);
            if (CityNum(job["event_type"]) == JobUpgradeTroops && tier > 0 && CityRow() != null)
            {
                AddTroops(CityRow(), upgraded.Substring(0, tier) + "_t" + (CityNum(upgraded.Substring(tier + 2)) - 1), CityNum(job["trace"]["troop_count"]));
                SetRow(reply, "user_city", CityRow());
            }
            SetRow(reply, "city_map", building);
        }

        /// <summary>The troops waiting in the building join the city's troops.</summary>
        [ServerAction("City:collectTroop")]
        private void CityCollectTroop(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            JsonObject city = CityRow();
            JsonArray waiting = building?["in_building"] as JsonArray;
            if (city == null || waiting == null || waiting.Count == 0)
            {
                CityFail(reply, 1, "nothing to collect");
                return;
            }
            foreach (JsonObject entry in waiting.OfType<JsonObject>())
            {
                if (entry["type"]?.ToString() == "dragon")
                {
                    HatchDragon(reply);
                    continue;
                }
                AddTroops(city, entry["type"]?.ToString(), CityNum(entry["value"]));
            }
            building["in_building"] = new JsonArray();
            SetRow(reply, "user_city", city);
            SetRow(reply, "city_map", building);
        }

        /// <summary>Sends troops of the city away for good ({"troops": {class: count}}).</summary>
        [ServerAction("City:dismissTroops")]
        private void CityDismissTroops(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            JsonObject troops = args["troops"] as JsonObject;
            if (city == null || troops == null)
            {
                CityFail(reply, 1, "nothing to dismiss");
                return;
            }
            foreach (var entry in troops)
            {
                AddTroops(city, entry.Key, -CityNum(entry.Value));
            }
            SetRow(reply, "user_city", city);
        }

        #endregion

        #region hospital and chapel

        /// <summary>Heals wounded troops ({"troops": {class: count}}): at once (instant) or by a healing job in the hospital.</summary>
        [ServerAction("City:healTroops")]
        private void CityHealTroops(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            JsonObject troops = args["troops"] as JsonObject;
            if (building == null || troops == null || troops.All(t => CityNum(t.Value) <= 0) || CityNum(building["job_id"]) != 0)
            {
                CityFail(reply, 1, "nothing to heal");
                return;
            }
            bool instant = CityNum(args["instant"]) != 0;
            long seconds = 0;
            double[] cost = new double[CityResources.Length];
            foreach (var entry in troops)
            {
                JsonObject unit = CityConfig("unit_statistics", entry.Key);
                seconds += CityNum(unit?["healing_time"]) * CityNum(entry.Value);
                cost = CityCost(unit, "healing_", CityNum(entry.Value)).Select((c, i) => c + cost[i]).ToArray();
            }
            if (!HealNow(null, troops, instant, true))
            {
                CityFail(reply, 2, "not so many wounded");
                return;
            }
            if (!PayCost(reply, cost, instant ? seconds : 0))
            {
                return;
            }
            HealNow(reply, troops, instant);
            if (instant)
            {
                return;
            }
            JsonObject job = StartJob(reply, JobHeal, seconds, new JsonObject
            {
                ["building_id"] = CityNum(building["building_id"]), ["troops"] = troops.DeepClone(),
            });
            building["job_id"] = job["job_id"]?.DeepClone();
            SetRow(reply, "city_map", building);
        }

        /// <summary>
        /// Moves wounded troops into healing (done false) or out of the hospital (or the ward given:
        /// the kingdom's, the alliance's) into the city (done true: those being healed, or at once the
        /// wounded when nothing was healing them); only tells whether it can when checkOnly.
        /// </summary>
        private bool HealNow(Reply reply, JsonObject troops, bool done, bool checkOnly = false, JsonObject ward = null)
        {
            JsonObject city = CityRow();
            JsonObject hospital = ward ?? city?["hospital_troops"] as JsonObject;
            if (troops == null || hospital == null)
            {
                return false;
            }
            foreach (var entry in troops)
            {
                JsonObject wounded = hospital[entry.Key] as JsonObject;
                long count = CityNum(entry.Value);
                long free = CityNum(wounded?["total"]) - CityNum(wounded?["healing"]);
                if (count > 0 && (wounded == null || (done ? Math.Max(free, CityNum(wounded["healing"])) : free) < count))
                {
                    return false;
                }
            }
            if (checkOnly)
            {
                return true;
            }
            foreach (var entry in troops)
            {
                JsonObject wounded = hospital[entry.Key] as JsonObject;
                long count = CityNum(entry.Value);
                if (wounded == null || count <= 0)
                {
                    continue;
                }
                if (done)
                {
                    long healing = CityNum(wounded["healing"]);
                    wounded["healing"] = Math.Max(0, healing - count);
                    wounded["total"] = CityNum(wounded["total"]) - count;
                    AddTroops(city, entry.Key, count);
                }
                else
                {
                    wounded["healing"] = CityNum(wounded["healing"]) + count;
                }
            }
            SetRow(reply, "user_city", city);
            return true;
        }

        /// <summary>Stops the hospital's healing; the troops stay wounded.</summary>
        [ServerAction("City:cancelHealing")]
        private void CityCancelHealing(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            JsonObject job = building == null ? null : JobRow(CityNum(building["job_id"]));
            JsonObject hospital = CityRow()?["hospital_troops"] as JsonObject;
            if (job == null || hospital == null)
            {
                CityFail(reply, 1, "nothing to cancel");
                return;
            }
            StopHealing(reply, job, hospital);
            building["job_id"] = 0;
            SetRow(reply, "user_city", CityRow());
            SetRow(reply, "city_map", building);
        }

        /// <summary>Ends a healing job; its troops stay wounded in the ward.</summary>
        private void StopHealing(Reply reply, JsonObject job, JsonObject ward)
        {
            foreach (var entry in (job["trace"]?["troops"] as JsonObject) ?? new JsonObject())
            {
                if (ward[entry.Key] is JsonObject wounded)
                {
                    wounded["healing"] = Math.Max(0, CityNum(wounded["healing"]) - CityNum(entry.Value));
                }
            }
            EndJob(reply, job);
        }

        /// <summary>Seconds to heal the troops ({class: count}) by the units' "healing_time".</summary>
        private static long HealingSeconds(JsonObject troops)
        {
            return troops.Sum(t => CityNum(CityConfig("unit_statistics", t.Key)?["healing_time"]) * CityNum(t.Value));
        }

        /// <summary>Gold for amount at per units a gold, a started unit counting whole.</summary>
        private static long GoldFor(long amount, string perGold)
        {
            long unit = Math.Max(1, CityNum(CityConfig("game_config", perGold)?["value"]));
            return amount / unit + (amount % unit > 0 ? 1 : 0);
        }

        /// <summary>
        /// Heals the city's wounded of the kingdom hospital ("kingdom_troops"): at once for the gold of
        /// the time ("time_per_gold_kingdom_hospital") or by a free job; the time is the units' healing
        /// time at "alliance_warfare_healing_speed_rate".
        /// </summary>
        [ServerAction("city:healKingdomHospitalTroops")]
        private void CityHealKingdomHospitalTroops(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            JsonObject ward = city?["kingdom_troops"] as JsonObject;
            JsonObject troops = args["troops"] as JsonObject;
            bool instant = CityNum(args["instant"]) != 0;
            if (ward == null || troops == null || troops.All(t => CityNum(t.Value) <= 0) || CityNum(city["kingdom_hospital_heal_job"]) != 0
                || !HealNow(null, troops, instant, true, ward))
            {
                CityFail(reply, 1, "nothing to heal");
                return;
            }
            JsonNode rate = CityConfig("game_config", "alliance_warfare_healing_speed_rate")?["value"];
            long seconds = (long)Math.Ceiling(HealingSeconds(troops) * (rate == null ? 1 : CityReal(rate)));
            if (instant && !PayGold(reply, GoldFor(seconds, "time_per_gold_kingdom_hospital")))
            {
                return;
            }
            if (!instant)
            {
                city["kingdom_hospital_heal_job"] = StartJob(reply, JobKingdomHeal, seconds, new JsonObject { ["troops"] = troops.DeepClone() })["job_id"]?.DeepClone();
            }
            HealNow(reply, troops, instant, false, ward);
        }

        /// <summary>Stops the kingdom hospital's healing; the troops stay wounded.</summary>
        [ServerAction("city:cancelHealingKingdomHospitalTroops")]
        private void CityCancelHealingKingdomHospitalTroops(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            JsonObject job = JobRow(CityNum(city?["kingdom_hospital_heal_job"]));
            if (job == null)
            {
                CityFail(reply, 1, "nothing to cancel");
                return;
            }
            StopHealing(reply, job, city["kingdom_troops"] as JsonObject);
            city["kingdom_hospital_heal_job"] = 0;
            SetRow(reply, "user_city", city);
        }

        /// <summary>The hospital of the player's alliance ("alliance_hospital"), null outside an alliance or without one.</summary>
        private JsonObject AllianceHospital()
        {
            long allianceId = AlMyId;
            return allianceId == 0 ? null : AlRows("alliance_hospital").FirstOrDefault(r => AlNum(r["alliance_id"]) == allianceId);
        }

        /// <summary>
        /// Heals the player's wounded in the alliance's hospital (its "healing" of the player): they
        /// cost the units' "alliance_heal_honor" (each class rounded up), the honor the player lacks
        /// paid in gold ("honor_per_gold"); at once the time too ("time_per_gold"), else by a job (of
        /// no kind the client names) the hospital's "jobs" hold for the player.
        /// </summary>
        [ServerAction("Alliance:healTroops")]
        private void AllianceHealTroops(JsonObject args, Reply reply)
        {
            string uid = _state.Uid.ToString();
            JsonObject hospital = AllianceHospital();
            JsonObject ward = hospital?["healing"]?[uid] as JsonObject;
            JsonObject troops = args["troops"] as JsonObject;
            bool instant = CityNum(args["instant"]) != 0;
            if (ward == null || troops == null || troops.All(t => CityNum(t.Value) <= 0) || CityNum(hospital["jobs"]?[uid]) != 0
                || !HealNow(null, troops, instant, true, ward))
            {
                CityFail(reply, 1, "nothing to heal");
                return;
            }
            long seconds = HealingSeconds(troops);
            long honor = troops.Sum(t => (long)Math.Ceiling(CityReal(CityConfig("unit_statistics", t.Key)?["alliance_heal_honor"]) * CityNum(t.Value)));
            JsonObject user = AlUser(_state.Uid);
            long held = CityNum(user["honor"]);
            if (!PayGold(reply, GoldFor(Math.Max(0, honor - held), "honor_per_gold") + (instant ? GoldFor(seconds, "time_per_gold") : 0)))
            {
                return;
            }
            user["honor"] = Math.Max(0, held - honor);
            SetRow(reply, "user_info", user);
            if (!instant)
            {
                hospital["jobs"][uid] = StartJob(reply, 0, seconds, new JsonObject
                {
                    ["alliance_hospital"] = hospital["building_id"]?.DeepClone(), ["troops"] = troops.DeepClone(),
                })["job_id"]?.DeepClone();
            }
            HealNow(reply, troops, instant, false, ward);
            SetRow(reply, "alliance_hospital", hospital);
        }

        /// <summary>Stops the player's healing in the alliance's hospital; the troops stay wounded.</summary>
        [ServerAction("Alliance:cancelHealing")]
        private void AllianceCancelHealing(JsonObject args, Reply reply)
        {
            string uid = _state.Uid.ToString();
            JsonObject hospital = AllianceHospital();
            JsonObject job = JobRow(CityNum(hospital?["jobs"]?[uid]));
            if (job == null)
            {
                CityFail(reply, 1, "nothing to cancel");
                return;
            }
            StopHealing(reply, job, hospital["healing"][uid] as JsonObject);
            hospital["jobs"][uid] = 0;
            SetRow(reply, "alliance_hospital", hospital);
        }

        /// <summary>Sends wounded of the ward away for good ({class: count}); those being healed stay.</summary>
        private static bool DismissWounded(JsonObject troops, JsonObject ward)
        {
            if (troops == null || ward == null || troops.Count == 0
                || troops.Any(t => CityNum(t.Value) <= 0 || CityNum(ward[t.Key]?["total"]) - CityNum(ward[t.Key]?["healing"]) < CityNum(t.Value)))
            {
                return false;
            }
            foreach (var entry in troops)
            {
                ward[entry.Key]["total"] = CityNum(ward[entry.Key]["total"]) - CityNum(entry.Value);
            }
            return true;
        }

        /// <summary>Dismisses wounded of the city's hospital ({"troops": {class: count}}).</summary>
        [ServerAction("City:dismissHospitalTroops")]
        private void CityDismissHospitalTroops(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            if (!DismissWounded(args["troops"] as JsonObject, city?["hospital_troops"] as JsonObject))
            {
                CityFail(reply, 1, "not so many wounded");
                return;
            }
            SetRow(reply, "user_city", city);
        }

        /// <summary>Dismisses the city's wounded of the kingdom hospital ("kingdom_troops").</summary>
        [ServerAction("city:dismissKingdomHospitalTroops")]
        private void CityDismissKingdomHospitalTroops(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            if (!DismissWounded(args["troops"] as JsonObject, city?["kingdom_troops"] as JsonObject))
            {
                CityFail(reply, 1, "not so many wounded");
                return;
            }
            SetRow(reply, "user_city", city);
        }

        /// <summary>Dismisses the player's wounded of the alliance's hospital.</summary>
        [ServerAction("Alliance:dismissHospitalTroops")]
        private void AllianceDismissHospitalTroops(JsonObject args, Reply reply)
        {
            JsonObject hospital = AllianceHospital();
            if (!DismissWounded(args["troops"] as JsonObject, hospital?["healing"]?[_state.Uid.ToString()] as JsonObject))
            {
                CityFail(reply, 1, "not so many wounded");
                return;
            }
            SetRow(reply, "alliance_hospital", hospital);
        }

        /// <summary>Finishes a kingdom or alliance hospital's healing: the troops join the city.</summary>
        private void FinishWardHealing(Reply reply, JsonObject trace)
        {
            JsonObject city = CityRow();
            JsonObject hospital = AlRows("alliance_hospital").FirstOrDefault(r => trace["alliance_hospital"] != null && AlNum(r["building_id"]) == AlNum(trace["alliance_hospital"]));
            if (hospital == null)
            {
                city["kingdom_hospital_heal_job"] = 0;
                HealNow(reply, trace["troops"] as JsonObject, true, false, city["kingdom_troops"] as JsonObject);
                return;
            }
            hospital["jobs"][_state.Uid.ToString()] = 0;
            HealNow(reply, trace["troops"] as JsonObject, true, false, hospital["healing"][_state.Uid.ToString()] as JsonObject);
            SetRow(reply, "alliance_hospital", hospital);
        }

        /// <summary>The wounded of the alliance members' cities in the kingdom hospital (0 outside an alliance).</summary>
        [ServerAction("alliance:getAllianceTotalKingdomHospitalTroopsAmount")]
        private void AllianceKingdomHospitalTroopsAmount(JsonObject args, Reply reply)
        {
            long allianceId = AlMyId;
            reply.Payload = new JsonObject
            {
                ["amount"] = AlRows("user_city").Where(c => allianceId != 0 && AlNum(AlUser(AlNum(c["uid"]))?["alliance_id"]) == allianceId)
                    .Sum(c => (c["kingdom_troops"] as JsonObject ?? new JsonObject()).Sum(t => CityNum(t.Value?["total"]))),
            };
        }

        /// <summary>Revives fallen troops of the chapel ({"troops": {class: count}}) for blessing.</summary>
        [ServerAction("city:chapelReliveSpirit")]
        private void CityChapelRelive(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            JsonObject chapel = city?["chapel_troops"] as JsonObject;
            JsonObject troops = args["troops"] as JsonObject;
            if (chapel == null || troops == null)
            {
                CityFail(reply, 1, "nothing to revive");
                return;
            }
            double cost = 0;
            foreach (var entry in troops)
            {
                long count = CityNum(entry.Value);
                if (count < 0 || CityNum(chapel[entry.Key]) < count)
                {
                    CityFail(reply, 2, "not so many fallen");
                    return;
                }
                cost += count * CityReal(CityConfig("unit_statistics", entry.Key)?["blessing"]);
            }
            if (CityReal(city["blessing"]) < cost)
            {
                CityFail(reply, 3, "not enough blessing");
                return;
            }
            foreach (var entry in troops)
            {
                chapel[entry.Key] = CityNum(chapel[entry.Key]) - CityNum(entry.Value);
                AddTroops(city, entry.Key, CityNum(entry.Value));
            }
            city["blessing"] = CityReal(city["blessing"]) - cost;
            SetRow(reply, "user_city", city);
        }

        /// <summary>Lets fallen troops of the chapel ({"troops": {class: count}}) go: they leave it for good.</summary>
        [ServerAction("city:chapelDismissSpirit")]
        private void CityChapelDismiss(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            JsonObject chapel = city?["chapel_troops"] as JsonObject;
            JsonObject troops = args["troops"] as JsonObject;
            if (chapel == null || troops == null || troops.Any(t => CityNum(t.Value) <= 0 || CityNum(chapel[t.Key]) < CityNum(t.Value)))
            {
                CityFail(reply, 2, "not so many fallen");
                return;
            }
            foreach (var entry in troops)
            {
                chapel[entry.Key] = CityNum(chapel[entry.Key]) - CityNum(entry.Value);
                if (CityNum(chapel[entry.Key]) == 0)
                {
                    chapel.Remove(entry.Key);
                }
            }
            SetRow(reply, "user_city", city);
        }

        private static double CityReal(JsonNode node)
        {
            double value;
            return node != null && double.TryParse(node.ToJsonString().Trim('"'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>The city's blessing now.</summary>
        [ServerAction("city:chapelCurrentBlessing")]
        private void CityChapelBlessing(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["blessing"] = CityReal(CityRow()?["blessing"]) };
        }

        /// <summary>Keeps the default marches ({"troop_marshalling": {slot: {"troops", "is_dragon_in"}}}).</summary>
        [ServerAction("city:setTroopMarshalling")]
        private void CitySetMarshalling(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            if (city == null || !(args["troop_marshalling"] is JsonObject marshalling))
            {
                CityFail(reply, 1, "no marches");
                return;
            }
            city["troop_marshalling"] = marshalling.DeepClone();
            SetRow(reply, "user_city", city);
        }

        #endregion

        #region resources, glory, looks and name

        private static readonly string[] CityResources = { "food", "wood", "ore", "silver" };

        private static string ResourceOf(string buildingType)
        {
            switch (buildingType)
            {
                case "farm": return "food";
                case "lumber_mill": return "wood";
                case "mine": return "ore";
                case "house": return "silver";
                default: return null;
            }
        }

        /// <summary>
        /// Collects what the resource buildings ({"building_ids": [...]}) produced since their last
        /// collection ("update_time" in the building), up to what they store, into the city.
        /// </summary>
        [ServerAction("City:collectResource")]
        private void CityCollectResource(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            JsonObject resources = city?["resources"] as JsonObject;
            if (resources == null || !(args["building_ids"] is JsonArray ids))
            {
                CityFail(reply, 1, "nothing to collect");
                return;
            }
            long now = CityNow();
            foreach (JsonNode id in ids)
            {
                JsonObject building = BuildingRow(CityNum(id));
                string resource = building == null ? null : ResourceOf(building["type"]?.ToString());
                JsonObject config = resource == null ? null : CityConfig("building", building["type"] + "_" + CityNum(building["level"]));
                if (config == null)
                {
                    continue;
                }
                JsonArray held = building["in_building"] as JsonArray ?? new JsonArray();
                JsonObject since = held.OfType<JsonObject>().FirstOrDefault(e => e["type"]?.ToString() == "update_time");
                long elapsed = since == null ? 0 : Math.Max(0, now - CityNum(since["value"]));
                // A running boost (gen_boost, its job the building's) adds its share of the seconds it ran.
                JsonObject boost = held.OfType<JsonObject>().FirstOrDefault(e => e["type"]?.ToString() == "gen_boost");
                JsonObject job = boost == null ? null : JobRow(CityNum(building["job_id"]));
                double boosted = job == null ? 0 : BoostedSeconds(job, now - elapsed, now) * CityReal(boost["value"]);
                double amount = Math.Min(CityNum(config["rural_benefits_2"]), Math.Floor((elapsed + boosted) * CityNum(config["rural_benefits_1"]) / 3600));
                resources[resource] = CityReal(resources[resource]) + amount;
                if (since == null)
                {
                    since = new JsonObject { ["type"] = "update_time" };
                    held.Add(since);
                }
                since["value"] = now.ToString();
                building["in_building"] = held.DeepClone();
                SetRow(reply, "city_map", building);
            }
            SetRow(reply, "user_city", city);
        }

        /// <summary>A day of faster production in a resource building (its gen_boost while the boost's job runs), for the gold its level costs.</summary>
        [ServerAction("City:boostResourceBuilding")]
        private void CityBoostResource(JsonObject args, Reply reply)
        {
            BoostResourceBuilding(args, reply, config => PayGold(reply, CityNum(config?["speedup_gold"])));
        }

        /// <summary>A day of faster production in the resource building sent ("building_id"), once pay has taken its price (given the building's config row).</summary>
        private void BoostResourceBuilding(JsonObject args, Reply reply, Func<JsonObject, bool> pay)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            string resource = building == null ? null : ResourceOf(building["type"]?.ToString());
            if (resource == null || CityNum(building["job_id"]) != 0)
            {
                CityFail(reply, 1, "cannot boost");
                return;
            }
            JsonObject config = CityConfig("building", building["type"] + "_" + CityNum(building["level"]));
            if (!pay(config))
            {
                return;
            }
            // The boost job's kind is the city boost of the resource (JobEvent JOB_BOOST_FOOD and on).
            JsonObject job = StartJob(reply, 55 + Array.IndexOf(new[] { "food", "wood", "ore", "silver" }, resource), 86400, new JsonObject
            {
                ["building_id"] = CityNum(building["building_id"]),
            });
            building["job_id"] = job["job_id"]?.DeepClone();
            JsonArray held = building["in_building"] as JsonArray ?? new JsonArray();
            held.Add(new JsonObject { ["type"] = "gen_boost", ["value"] = ResourceBoost.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            building["in_building"] = held;
            SetRow(reply, "city_map", building);
        }

        /// <summary>What a resource boost adds to its building's output: as much again (gen_boost 1).</summary>
        private const double ResourceBoost = 1;

        /// <summary>The seconds of a boost's job that fall between from and to.</summary>
        private static long BoostedSeconds(JsonObject job, long from, long to)
        {
            return Math.Max(0, Math.Min(to, CityNum(job["time_end"])) - Math.Max(from, CityNum(job["time_start"])));
        }

        /// <summary>The building's next glory level, for the items its config row asks.</summary>
        [ServerAction("City:upgradeGlory")]
        private void CityUpgradeGlory(JsonObject args, Reply reply)
        {
            JsonObject building = BuildingRow(CityNum(args["building_id"]));
            long next = CityNum(building?["glory_level"]) + 1;
            JsonObject config = building == null ? null : CityConfig("building_glory_main", building["type"] + "_glory_" + next);
            if (config == null)
            {
                CityFail(reply, 1, "no next glory level");
                return;
            }
            // The required building is given by its config row's internal id.
            JsonObject required = CityConfigById("building", CityNum(config["req_buildings_id"]));
            if (required != null && CityNum(building["level"]) < CityNum(required["level"]))
            {
                CityFail(reply, 2, "building level too low");
                return;
            }
            if (!CityTakeItem(reply, CityNum(config["req_item_id"]), CityNum(config["req_item_value"])))
            {
                CityFail(reply, 3, "not enough items");
                return;
            }
            building["glory_level"] = next;
            SetRow(reply, "city_map", building);
        }

        private static JsonObject CityConfigById(string table, long internalId)
        {
            CityConfig(table, string.Empty);
            JsonObject config;
            lock (CityConfigs)
            {
                CityConfigs.TryGetValue(table, out config);
            }
            JsonArray row = config?[internalId.ToString()] as JsonArray;
            return row == null ? null : CityConfig(table, row[0]?.ToString());
        }

        /// <summary>Takes items from the bag; false when there are too few.</summary>
        private bool CityTakeItem(Reply reply, long itemId, long amount)
        {
            JsonArray bag = _state.Table("user_consumable");
            JsonObject row = BagRow(itemId);
            if (amount <= 0)
            {
                return true;
            }
            if (row == null || CityNum(row["quantity"]) < amount)
            {
                return false;
            }
            row["quantity"] = CityNum(row["quantity"]) - amount;
            if (CityNum(row["quantity"]) == 0)
            {
                bag.Remove(row);
                DelRow(reply, "user_consumable", (JsonObject)row.DeepClone());
            }
            else
            {
                SetRow(reply, "user_consumable", row);
            }
            return true;
        }

        /// <summary>The castle takes its own look again.</summary>
        [ServerAction("city:restoreDecoration")]
        private void CityRestoreDecoration(JsonObject args, Reply reply)
        {
            JsonObject city = CityRow();
            if (city == null)
            {
                CityFail(reply, 1, "no city");
                return;
            }
            city["decoration"] = string.Empty;
            SetRow(reply, "user_city", city);
        }

        /// <summary>Whether a city name is free: not another city's name.</summary>
        [ServerAction("City:checkCityNameAvailable")]
        private void CityCheckName(JsonObject args, Reply reply)
        {
            string name = args["name"]?.ToString() ?? string.Empty;
            bool taken = _state.Table("user_city").OfType<JsonObject>().Any(c => string.Equals(c["name"]?.ToString(), name, StringComparison.OrdinalIgnoreCase))
                || _state.Section("taken_city_names")["names"] is JsonArray names && names.Any(n => string.Equals(n?.ToString(), name, StringComparison.OrdinalIgnoreCase));
            if (taken)
            {
                CityFail(reply, 1, "toast_city_name_exists");
            }
        }

        #endregion

        #region embassy

        /// <summary>The alliance members' reinforcements in the city, as the "march" rows they are.</summary>
        [ServerAction("City:getEmbassyTroopsInfo")]
        private void CityEmbassyTroops(JsonObject args, Reply reply)
        {
            foreach (JsonObject march in EmbassyMarches())
            {
                SetRow(reply, "march", march);
            }
        }

        /// <summary>Sends one member's reinforcements ({"target_uid"}) home.</summary>
        [ServerAction("City:sendEmbassyTroopsBack")]
        private void CityEmbassySendBack(JsonObject args, Reply reply)
        {
            long owner = CityNum(args["target_uid"]);
            if (!SendReinforcementsHome(reply, m => CityNum(m["owner_uid"]) == owner))
            {
                CityFail(reply, 1, "no such reinforcements");
            }
        }

        /// <summary>Sends every reinforcement in the city home.</summary>
        [ServerAction("City:sendEmbassyAllTroopsBack")]
        private void CityEmbassySendAllBack(JsonObject args, Reply reply)
        {
            if (!SendReinforcementsHome(reply, m => true))
            {
                CityFail(reply, 1, "no reinforcements");
            }
        }

        private System.Collections.Generic.IEnumerable<JsonObject> EmbassyMarches()
        {
            return (_state.Section("embassy")["marches"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(m => m["state"]?.ToString() != "returning");
        }

        /// <summary>The marches turn home: their rows go to the client as returning.</summary>
        private bool SendReinforcementsHome(Reply reply, Func<JsonObject, bool> which)
        {
            bool any = false;
            foreach (JsonObject march in EmbassyMarches().Where(which).ToList())
            {
                march["state"] = "returning";
                SetRow(reply, "march", march);
                any = true;
            }
            return any;
        }

        #endregion

        #region gifts

        /// <summary>The post's timed gift: when the next is ready and what it holds.</summary>
        [ServerAction("Gift:getTimerChestInfo")]
        private void GiftTimerChestInfo(JsonObject args, Reply reply)
        {
            reply.Payload = _state.Section("timer_chest").DeepClone();
        }

        /// <summary>Opens the timed gift when it is ready: its item goes to the bag, the next is due an interval later.</summary>
        [ServerAction("Gift:openTimerChest")]
        private void GiftOpenTimerChest(JsonObject args, Reply reply)
        {
            JsonObject chest = _state.Section("timer_chest");
            long now = CityNow();
            if (CityNum(chest["gift_id"]) == 0 || CityNum(chest["next_time"]) > now)
            {
                CityFail(reply, 1, "the gift is not ready");
                return;
            }
            long itemId = CityNum(chest["gift_id"]);
            long count = Math.Max(1, CityNum(chest["gift_count"]));
            CityGiveItem(reply, itemId, count);
            chest["next_time"] = now + Math.Max(1, CityNum(chest["interval"]));
            reply.Payload = new JsonObject { [itemId.ToString()] = count };
        }

        /// <summary>Opens the big timer chest: its reward (big_timer_chest config of its drop) goes to the bag.</summary>
        [ServerAction("gift:openBigTimerChest")]
        private void GiftOpenBigTimerChest(JsonObject args, Reply reply)
        {
            JsonObject chest = _state.Section("big_timer_chest");
            JsonObject config = chest.Count == 0 ? null : CityConfig("big_timer_chest", chest["drop_id"]?.ToString() ?? string.Empty);
            if (config == null)
            {
                CityFail(reply, 1, "no chest");
                return;
            }
            CityGiveItem(reply, CityNum(config["reward_id"]), CityNum(config["reward_value"]));
            chest.Clear();
            reply.Payload = new JsonObject { [CityNum(config["reward_id"]).ToString()] = CityNum(config["reward_value"]) };
        }

        private void CityGiveItem(Reply reply, long itemId, long count)
        {
            JsonArray bag = _state.Table("user_consumable");
            JsonObject row = BagRow(itemId);
            if (row == null)
            {
                row = new JsonObject { ["uid"] = _state.Uid, ["item_id"] = itemId, ["quantity"] = 0 };
                bag.Add(row);
            }
            row["quantity"] = CityNum(row["quantity"]) + count;
            SetRow(reply, "user_consumable", row);
        }

        #endregion
    }
}
