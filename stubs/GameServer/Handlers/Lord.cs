// Stand-in for the game server's lord, item, shop and vault actions: they change the player's state
// (GameState tables) and answer the changed rows in the sections the client's DBManager routes.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>Uses items from the bag: the count goes down; resource items add their value to the city.</summary>
        [ServerAction("Item:useConsumableItem")]
        private void UseConsumableItem(JsonObject args, Reply reply)
        {
            long itemId = LordNum(args["item_id"]);
            long amount = System.Math.Max(1, LordNum(args["amount"]));
            if (!LordTakeItem(itemId, amount, reply))
            {
                LordFail(reply, 1001, "not enough items");
                return;
            }
            LordItemEffect(itemId, amount, args, reply);
        }

        /// <summary>Buys items from the gold shop: price (with its discount) times amount in gold; the item row grows by its pack size.</summary>
        [ServerAction("Item:buyConsumableGoods")]
        private void BuyConsumableGoods(JsonObject args, Reply reply)
        {
            LordBuy(args, reply);
        }

        /// <summary>Buys items and uses them at once.</summary>
        [ServerAction("Item:buyAndUseConsumableGoods")]
        private void BuyAndUseConsumableGoods(JsonObject args, Reply reply)
        {
            long itemId = LordBuy(args, reply);
            if (itemId > 0)
            {
                long amount = System.Math.Max(1, LordNum(args["amount"]));
                reply.Set.Remove("user_consumable");
                LordTakeItem(itemId, amount, reply);
                LordItemEffect(itemId, amount, args, reply);
            }
        }

        /// <summary>Takes the gold and gives the items of a shop row; answers the item id, or 0 after an error.</summary>
        private long LordBuy(JsonObject args, Reply reply)
        {
            JsonArray shop = LordConfigRow("shop", LordNum(args["goods_id"]));
            long amount = System.Math.Max(1, LordNum(args["amount"]));
            if (shop == null)
            {
                LordFail(reply, 1003, "no such goods");
                return 0;
            }
            double discount = LordReal(shop[10]);
            long price = (long)System.Math.Ceiling((discount == 0 ? 1 : discount) * LordNum(shop[8])) * amount;
            if (!LordGold(-price, reply))
            {
                LordFail(reply, 1004, "not enough gold");
                return 0;
            }
            long itemId = LordNum(shop[1]);
            LordGiveItem(itemId, System.Math.Max(1, LordNum(shop[5])) * amount, reply);
            return itemId;
        }

        /// <summary>Sets a field of the lord's user_info row and answers the row.</summary>
        private void LordSetUser(Reply reply, string field, JsonNode value)
        {
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            user[field] = value;
            JsonArray rows = LordRows(reply.Set, "user_info");
            rows.Clear();
            rows.Add(user.DeepClone());
        }

        /// <summary>Changes the player's gold by delta (answering the user_info row); false when it would go below zero.</summary>
        private bool LordGold(long delta, Reply reply)
        {
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            long gold = LordNum(user["gold"]) + delta;
            if (gold < 0)
            {
                return false;
            }
            LordSetUser(reply, "gold", gold);
            return true;
        }

        /// <summary>What a used item does: resource items add their value to the city's stock, steel items theirs to the lord's steel, a rename item gives the lord the name sent, a phantom item runs the dragon's phantom, an altar-summon item gives a chosen reward, speed-ups and the builder item change jobs, a resource boost item boosts its building, a castle look the city's decoration.</summary>
        private void LordItemEffect(long itemId, long amount, JsonObject args, Reply reply)
        {
            JsonArray item = LordConfigRow("items", itemId);
            if (item != null && Text(item[1]) == "player_rename" && !string.IsNullOrEmpty(Text(args["name"])))
            {
                LordSetUser(reply, "name", Text(args["name"]));
            }
            string type = item == null ? null : Text(item[1]);
            if (TeleportItemEffect(type, itemId, amount, args, reply) || MigrateItemEffect(type, itemId, amount, args, reply) || WorldMarchSpeedUp(type, item, amount, args, reply) || DragonItemEffect(type, item, amount, args, reply))
            {
                return;
            }
            if (new[] { "foodboost", "woodboost", "oreboost", "silverboost" }.Contains(type))
            {
                // A resource building's boost item boosts the building sent ("building_id") as its gold does.
                BoostResourceBuilding(args, reply, config => true);
                return;
            }
            if (type == "speedup" || type == "buildqueue")
            {
                // A speed-up takes its seconds off the job sent ("job_id"), which finishes when they reach its end;
                // the builder item runs the second builder (a job of event 9) its seconds, or the running one longer.
                JsonObject job = type == "speedup" ? JobRow(LordNum(args["job_id"]))
                    : _state.Table("job").OfType<JsonObject>().FirstOrDefault(j => LordNum(j["event_type"]) == 9);
                long seconds = LordNum(item[3]) * amount * (type == "speedup" ? -1 : 1);
                if (job == null && type == "buildqueue")
                {
                    StartJob(reply, 9, seconds, new JsonObject());
                }
                else if (job != null && type == "speedup")
                {
                    SpeedUpJob(reply, job, -seconds);
                }
                else if (job != null)
                {
                    job["time_end"] = LordNum(job["time_end"]) + seconds;
                    SetRow(reply, "job", job);
                }
                return;
            }
            // The city-rename item gives the city the name sent; the plot key unlocks the plot sent (plots_info[plot_id] = "1").
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => LordNum(c["uid"]) == _state.Uid);
            if (city != null && type == "castle_display")
            {
                // A castle look gives the city the decoration its para1 names.
                city["decoration"] = Text(item[11]);
                LordRows(reply.Set, "user_city").Clear();
                LordRows(reply.Set, "user_city").Add(city.DeepClone());
                return;
            }
            bool cityRename = type == "rename" && !string.IsNullOrEmpty(Text(args["name"]));
            bool plotUnlock = item != null && Text(item[0]) == "item_rural_plot_key" && LordNum(args["plot_id"]) > 0;
            if (city != null && (cityRename || plotUnlock))
            {
                if (cityRename)
                {
                    city["name"] = Text(args["name"]);
                }
                else
                {
                    JsonObject plots = city["plots_info"] as JsonObject ?? new JsonObject();
                    plots[LordNum(args["plot_id"]).ToString()] = "1";
                    city["plots_info"] = plots;
                }
                LordRows(reply.Set, "user_city").Clear();
                LordRows(reply.Set, "user_city").Add(city.DeepClone());
            }
            if (type == "heroprofile" && LordNum(args["portrait"]) > 0)
            {
                LordSetUser(reply, "portrait", LordNum(args["portrait"]));
            }
            if (type == "lordexp")
            {
                LordGainXp(reply, LordNum(item[3]) * amount);
            }
            if (type == "steel")
            {
                LordSetUser(reply, "steel", LordNum(LordRow(_state.Table("user_info"), "uid", _state.Uid)["steel"]) + LordNum(item[3]) * amount);
            }
            if (type == "vippoint")
            {
                LordSetUser(reply, "vip_point", LordNum(LordRow(_state.Table("user_info"), "uid", _state.Uid)["vip_point"]) + LordNum(item[3]) * amount);
                LordVipBenefits(reply);
            }
            if (type == "vip")
            {
                // VIP time: a VIP job (event 10) running the item's seconds, or the running one made longer.
                JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
                JsonObject job = LordRow(_state.Table("job"), "job_id", LordNum(user["vip_job_id"]));
                if (job == null)
                {
                    job = StartJob(reply, 10, LordNum(item[3]) * amount, new JsonObject());
                    LordSetUser(reply, "vip_job_id", LordNum(job["job_id"]));
                }
                else
                {
                    job["time_end"] = LordNum(job["time_end"]) + LordNum(item[3]) * amount;
                    LordRows(reply.Set, "job").Add(job.DeepClone());
                }
                LordVipBenefits(reply);
            }
            if (type == "lord_title")
            {
                // A title item unlocks the lord_title_main row named by its para1, for good (-1); the reply holds the title list.
                long titleId = Enumerable.Range(19601, 100).FirstOrDefault(id => Text(LordConfigRow("lord_title_main", id)?[0]) == Text(item[11]));
                if (titleId > 0)
                {
                    OwnSection("lord_titles")[titleId.ToString()] = -1;
                }
                reply.Payload = LordTitles();
                return;
            }
            JsonObject dragon = LordRow(_state.Table("user_dragon"), "uid", _state.Uid);
            if (type == "dragon_shadow" && dragon != null)
            {
                // A phantom item: the dragon's phantom job (phantom_job_id) runs the item's seconds, or the running one runs longer.
                JsonObject job = LordRow(_state.Table("job"), "job_id", LordNum(dragon["phantom_job_id"]));
                if (job == null)
                {
                    dragon["phantom_job_id"] = LordNum(StartJob(reply, 0, LordNum(item[3]) * amount, new JsonObject { ["item_id"] = itemId })["job_id"]);
                    LordRows(reply.Set, "user_dragon").Add(dragon.DeepClone());
                }
                else
                {
                    job["time_end"] = LordNum(job["time_end"]) + LordNum(item[3]) * amount;
                    LordRows(reply.Set, "job").Add(job.DeepClone());
                }
                return;
            }
            if (type == "altar_summon")
            {
                // Each summon gives one of the rewards chosen ("rewards": as many altar_summon_reward_main ids
                // of the item's para1 group as its para2 names), drawn by weight; the reply lists what each gave.
                JsonArray chosen = args["rewards"] as JsonArray ?? new JsonArray();
                var pool = chosen.Select(id => LordConfigRow("altar_summon_reward_main", LordNum(id))).Where(r => r != null && Text(r[1]) == Text(item[11])).ToList();
                if (pool.Count == 0 || pool.Count != chosen.Count || pool.Count != LordNum(item[12]))
                {
                    LordGiveItem(itemId, amount, reply);
                    reply.Set.Remove("user_consumable");
                    reply.Del.Remove("user_consumable");
                    LordFail(reply, 1005, "the rewards chosen are not the item's");
                    return;
                }
                JsonArray won = new JsonArray();
                for (long n = 0; n < amount; n++)
                {
                    long roll = CasinoDice.NextInt64(System.Math.Max(1, pool.Sum(r => LordNum(r[4]))));
                    JsonArray reward = pool.FirstOrDefault(r => (roll -= LordNum(r[4])) < 0) ?? pool[0];
                    LordGiveItem(LordNum(reward[2]), LordNum(reward[3]), reply);
                    won.Add(new JsonObject { ["type"] = "item", ["item_id"] = LordNum(reward[2]), ["num"] = LordNum(reward[3]) });
                }
                reply.Payload = won;
                return;
            }
            // Boost items (boosts.json names the item's boost type): a boost job (event 50 + the type's
            // place) runs the item's seconds, replacing a running one of the same type.
            string[] boosts = { "peaceshield", "alert", "attack", "defense", "health", "food", "wood", "ore", "silver", "gather", "upkeep" };
            JsonArray boost = Enumerable.Range(18001, 100).Select(id => LordConfigRow("boosts", id)).TakeWhile(r => r != null).FirstOrDefault(r => LordNum(r[1]) == itemId);
            if (boost != null && System.Array.IndexOf(boosts, Text(boost[3])) >= 0)
            {
                long eventType = 50 + System.Array.IndexOf(boosts, Text(boost[3]));
                foreach (JsonObject running in _state.Table("job").OfType<JsonObject>().Where(j => LordNum(j["event_type"]) == eventType).ToList())
                {
                    EndJob(reply, running);
                }
                StartJob(reply, (int)eventType, LordNum(item[3]) * amount, new JsonObject { ["item_id"] = itemId });
                return;
            }
            int kind = System.Array.IndexOf(new[] { "food", "wood", "ore", "silver" }, type);
            if (kind >= 0)
            {
                long[] deltas = new long[4];
                deltas[kind] = LordNum(item[3]) * amount;
                LordResources(deltas, reply);
            }
        }

        /// <summary>The lord's motto.</summary>
        [ServerAction("player:updateSignature")]
        private void UpdateSignature(JsonObject args, Reply reply)
        {
            LordSetUser(reply, "signature", Text(args["signature"]) ?? string.Empty);
        }

        /// <summary>
        /// The lord's vault ("user_bank" row: the slot holding a deposit, its gold and times, and per slot of
        /// treasury.json whether it is locked: slots with unlock_type 1 are).
        /// </summary>
        private JsonObject LordBank()
        {
            JsonArray bank = _state.Table("user_bank");
            JsonObject row = LordRow(bank, "uid", _state.Uid);
            if (row == null)
            {
                row = new JsonObject { ["uid"] = _state.Uid, ["slot_id"] = 0, ["gold"] = 0, ["start_time"] = 0, ["end_time"] = 0, ["slots"] = new JsonObject() };
                for (long id = 16001; LordConfigRow("treasury", id) != null; id++)
                {
                    row["slots"][id.ToString()] = LordNum(LordConfigRow("treasury", id)[5]) == 1;
                }
                bank.Add(row);
            }
            return row;
        }

        [ServerAction("player:loadUserBank")]
        private void LoadLordBank(JsonObject args, Reply reply)
        {
            reply.Payload = LordBank().DeepClone();
        }

        /// <summary>Deposits gold in an unlocked, empty vault slot for the slot's duration (days).</summary>
        [ServerAction("player:saveGold")]
        private void SaveGold(JsonObject args, Reply reply)
        {
            JsonObject bank = LordBank();
            long slot = LordNum(args["slot_id"]), gold = LordNum(args["gold_amount"]);
            JsonArray info = LordConfigRow("treasury", slot);
            if (info == null || LordNum(bank["slot_id"]) != 0 || bank["slots"]?[slot.ToString()]?.GetValue<bool>() != false
                || gold < LordNum(info[2]) || gold > LordNum(info[3]) || !LordGold(-gold, reply))
            {
                LordFail(reply, 1201, "the deposit is not possible");
                return;
            }
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bank["slot_id"] = slot;
            bank["gold"] = gold;
            bank["start_time"] = now;
            bank["end_time"] = now + (long)(LordReal(info[1]) * 86400);
            LordRows(reply.Set, "user_bank").Add(bank.DeepClone());
        }

        /// <summary>Takes the deposit out: with its interest once the time is over, without it before.</summary>
        [ServerAction("player:drawGold")]
        private void DrawGold(JsonObject args, Reply reply)
        {
            JsonObject bank = LordBank();
            JsonArray info = LordConfigRow("treasury", LordNum(bank["slot_id"]));
            if (info == null)
            {
                LordFail(reply, 1202, "nothing deposited");
                return;
            }
            long gold = LordNum(bank["gold"]);
            if (System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= LordNum(bank["end_time"]))
            {
                gold += (long)(gold * LordReal(info[4]));
            }
            LordGold(gold, reply);
            bank["slot_id"] = 0;
            bank["gold"] = 0;
            bank["start_time"] = 0;
            bank["end_time"] = 0;
            LordRows(reply.Set, "user_bank").Add(bank.DeepClone());
        }

        /// <summary>
        /// Opens the next treasure map of a map item ("treasure_map" row: map id, the map's config id
        /// from the item's para1, a place near the city, and the item) whose id joins the item row's
        /// "properties"; its dig site (a "dig_site" row of the map's id and dig time, and its tile) stands at the place.
        /// </summary>
        [ServerAction("TreasureMap:openTreasureMap")]
        private void OpenTreasureMap(JsonObject args, Reply reply)
        {
            long itemId = LordNum(args["item_id"]);
            JsonObject item = BagRow(itemId);
            JsonArray maps = item?["properties"] as JsonArray;
            if (item != null && maps == null)
            {
                item["properties"] = maps = new JsonArray();
            }
            JsonArray info = LordConfigRow("items", itemId);
            long configId = System.Linq.Enumerable.Range(17001, 100).FirstOrDefault(id => Text(LordConfigRow("treasure_map", id)?[0]) == Text(info?[11]));
            if (maps == null || maps.Count >= LordNum(item["quantity"]) || configId == 0)
            {
                LordFail(reply, 1301, "no treasure map to open");
                return;
            }
            JsonObject counter = _state.Section("treasure_maps");
            long mapId = System.Math.Max(LordNum(counter["next"]), 1);
            counter["next"] = mapId + 1;
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => LordNum(c["uid"]) == _state.Uid);
            JsonObject location = (JsonObject)city["location"].DeepClone();
            location["x"] = LordNum(location["x"]) + 4 + 2 * (mapId % 10);
            location["y"] = LordNum(location["y"]) + 2;
            JsonObject map = new JsonObject { ["map_id"] = mapId, ["config_id"] = configId, ["location"] = location, ["item_id"] = itemId };
            _state.Table("treasure_map").Add(map);
            maps.Add(mapId);
            LordRows(reply.Set, "treasure_map").Add(map.DeepClone());
            LordRows(reply.Set, "user_consumable").Add(item.DeepClone());
            JsonObject site = new JsonObject
            {
                ["dig_site_id"] = mapId, ["config_id"] = configId, ["location"] = location.DeepClone(), ["owner_uid"] = _state.Uid,
                ["dig_start_time"] = 0, ["dig_time"] = LordNum(LordConfigRow("treasure_map", configId)[3]),
            };
            JsonObject tile = (JsonObject)location.DeepClone();
            tile["resource_type"] = 13;
            tile["resource_id"] = mapId;
            tile["owner_id"] = 0;
            ((JsonArray)_state.Section("world")["dig_sites"]).Add(site);
            ((JsonArray)_state.Section("world")["tiles"]).Add(tile);
            WorldSetRow(reply, "dig_site", site);
            WorldSetRow(reply, "kingdom_map", tile);
        }

        /// <summary>Throws a treasure map away: its dig site goes, and one map item with it.</summary>
        [ServerAction("TreasureMap:discardTreasureMap")]
        private void DiscardTreasureMap(JsonObject args, Reply reply)
        {
            long mapId = LordNum(args["map_id"]);
            if (!LordUseUpMap(LordNum(args["item_id"]), mapId, reply))
            {
                LordFail(reply, 1302, "no such treasure map");
                return;
            }
            WorldDigSiteGone(mapId, reply);
        }

        /// <summary>A treasure map of the item is used up (thrown away or dug): its row, its id in the item's "properties" and one map item go; false when the player holds no such map.</summary>
        private bool LordUseUpMap(long itemId, long mapId, Reply reply)
        {
            JsonArray maps = BagRow(itemId)?["properties"] as JsonArray;
            JsonNode id = maps?.FirstOrDefault(m => LordNum(m) == mapId);
            JsonObject map = LordRow(_state.Table("treasure_map"), "map_id", mapId);
            if (id == null || map == null)
            {
                return false;
            }
            maps.Remove(id);
            _state.Table("treasure_map").Remove(map);
            LordRows(reply.Del, "treasure_map").Add(new JsonObject { ["map_id"] = mapId });
            return LordTakeItem(itemId, 1, reply);
        }

        /// <summary>Combines items: the compose row's ingredients (ComposeItems of item_compose.json, sent by id) become its result.</summary>
        [ServerAction("Item:compose")]
        private void ComposeItem(JsonObject args, Reply reply)
        {
            long amount = LordNum(args["amount"]);
            JsonArray row = LordConfigRow("item_compose", LordNum(args["compose_id"]));
            JsonObject ingredients = row == null ? null : row[3] as JsonObject;
            if (amount <= 0 || ingredients == null || ingredients.Any(i => LordCount(long.Parse(i.Key)) < LordNum(i.Value) * amount))
            {
                LordFail(reply, 1002, "not enough items to compose");
                return;
            }
            foreach (var ingredient in ingredients)
            {
                LordTakeItem(long.Parse(ingredient.Key), LordNum(ingredient.Value) * amount, reply);
            }
            LordGiveItem(LordNum(row[1]), LordNum(row[2]) * amount, reply);
        }

        /// <summary>
        /// Starts a research level (tech_levels.json: duration, food, wood, ore, silver): paid as a build is
        /// (PayCost: the resources, gold for what they lack and, done at once, for its duration), with a
        /// research job ("job", event 6) running its duration unless instant.
        /// The "research" row keeps the job id while it runs and 0 once done.
        /// </summary>
        [ServerAction("Research:startResearch")]
        private void StartResearch(JsonObject args, Reply reply)
        {
            long researchId = LordNum(args["research_id"]);
            JsonArray level = LordConfigRow("tech_levels", researchId);
            JsonArray research = _state.Table("research");
            if (level == null || research.OfType<JsonObject>().Any(r => LordNum(r["job_id"]) > 0))
            {
                LordFail(reply, 1101, level == null ? "no such research" : "a research is running");
                return;
            }
            bool instant = Text(args["instant"]) == "true" || LordNum(args["instant"]) == 1;
            if (!PayCost(reply, Enumerable.Range(0, 4).Select(i => LordReal(level[5 + i])).ToArray(), instant ? LordNum(level[3]) : 0))
            {
                LordFail(reply, 1102, "not enough gold");
                return;
            }
            JsonObject row = LordRow(research, "research_id", researchId);
            if (row == null)
            {
                row = new JsonObject { ["research_id"] = researchId };
                research.Add(row);
            }
            row["level"] = LordNum(level[2]);
            row["job_id"] = instant ? 0 : LordNum(StartJob(reply, 6, LordNum(level[3]), new JsonObject { ["research_id"] = researchId })["job_id"]);
            LordRows(reply.Set, "research").Add(row.DeepClone());
            if (instant)
            {
                ResearchBenefits(reply);
            }
        }

        /// <summary>A research job ends (its time run out, or sped up): its row's job id goes to 0, and its benefits count.</summary>
        private void FinishResearch(Reply reply, JsonObject job)
        {
            JsonObject row = LordRow(_state.Table("research"), "research_id", LordNum((job["trace"] as JsonObject)?["research_id"]));
            if (row == null || LordNum(row["job_id"]) != LordNum(job["job_id"]))
            {
                return;
            }
            row["job_id"] = 0;
            LordRows(reply.Set, "research").Add(row.DeepClone());
            ResearchBenefits(reply);
        }

        /// <summary>
        /// The "research" share of the lord's user_benefit: for each tech, the benefits of its highest
        /// finished level (tech_levels.json: benefit_id_N, a properties.json id, at benefit_value_N).
        /// </summary>
        private void ResearchBenefits(Reply reply)
        {
            JsonObject table = LordConfigTable("tech_levels");
            var headers = (table["headers"] as JsonArray).Select(h => Text(h)).ToList();
            JsonObject properties = LordConfigTable("properties");
            var values = new System.Collections.Generic.Dictionary<string, double>();
            var levels = table.Where(l => l.Key != "headers").ToDictionary(l => l.Key, l => (JsonArray)l.Value);
            var done = _state.Table("research").OfType<JsonObject>().Where(r => LordNum(r["job_id"]) == 0 && levels.ContainsKey(LordNum(r["research_id"]).ToString()))
                .Select(r => LordNum(r["research_id"]).ToString()).ToList();
            foreach (var (id, level) in levels)
            {
                string best = done.Where(d => LordNum(levels[d][1]) == LordNum(level[1])).OrderBy(d => LordNum(levels[d][2])).LastOrDefault();
                for (int n = 1; headers.Contains("benefit_id_" + n); n++)
                {
                    string property = Text((properties?[LordNum(level[headers.IndexOf("benefit_id_" + n)]).ToString()] as JsonArray)?[0]);
                    if (!string.IsNullOrEmpty(property))
                    {
                        values[property] = (values.TryGetValue(property, out double sum) ? sum : 0) + (best == id ? LordReal(level[headers.IndexOf("benefit_value_" + n)]) : 0);
                    }
                }
            }
            LordBenefitShare(reply, "research", values);
        }

        /// <summary>The lord's user_benefit row (made when missing) takes the values (property: value) as its share of that name; the row is answered.</summary>
        private void LordBenefitShare(Reply reply, string share, System.Collections.Generic.Dictionary<string, double> values)
        {
            JsonObject benefits = LordRow(_state.Table("user_benefit"), "uid", _state.Uid);
            if (benefits == null)
            {
                benefits = new JsonObject { ["uid"] = _state.Uid };
                _state.Table("user_benefit").Add(benefits);
            }
            foreach (var value in values)
            {
                JsonObject shares = benefits[value.Key] as JsonObject ?? new JsonObject();
                shares[share] = value.Value;
                benefits[value.Key] = shares;
            }
            LordRows(reply.Set, "user_benefit").Add(benefits.DeepClone());
        }

        /// <summary>The lord's benefits (the boost list's load): the user_benefit row and the kingdom buffs' counters (user_benefit_param).</summary>
        [ServerAction("player:loadUserBenefits")]
        private void LoadUserBenefits(JsonObject args, Reply reply)
        {
            foreach (string table in new[] { "user_benefit", "user_benefit_param" })
            {
                JsonObject row = LordRow(_state.Table(table), "uid", _state.Uid);
                if (row != null)
                {
                    LordRows(reply.Set, table).Add(row.DeepClone());
                }
            }
        }

        /// <summary>Cancels the running research: its job and row go, half its resources come back.</summary>
        [ServerAction("Research:cancelResearch")]
        private void CancelResearch(JsonObject args, Reply reply)
        {
            long researchId = LordNum(args["research_id"]);
            JsonObject row = LordRow(_state.Table("research"), "research_id", researchId);
            JsonObject job = row == null ? null : LordRow(_state.Table("job"), "job_id", LordNum(row["job_id"]));
            if (job == null)
            {
                LordFail(reply, 1103, "no research running");
                return;
            }
            EndJob(reply, job);
            _state.Table("research").Remove(row);
            LordRows(reply.Del, "research").Add(new JsonObject { ["research_id"] = researchId });
            JsonArray level = LordConfigRow("tech_levels", researchId);
            LordResources(Enumerable.Range(0, 4).Select(i => LordNum(level[5 + i]) / 2).ToArray(), reply);
        }

        /// <summary>
        /// While VIP runs, the lord has the benefits of its VIP level (the last vip_level.json row whose
        /// vip_points its vip_point reaches: benefit_id_N, a properties.json id, at benefit_value_N) as the
        /// "other" share of its user_benefit row; without VIP, none of the VIP levels' benefits.
        /// </summary>
        private void LordVipBenefits(Reply reply)
        {
            JsonArray level = LordVipLevel(out var headers, out var levels);
            JsonObject properties = LordConfigTable("properties");
            var values = new System.Collections.Generic.Dictionary<string, double>();
            foreach (JsonArray row in levels)
            {
                for (int n = 1; headers.Contains("benefit_id_" + n); n++)
                {
                    string property = Text((properties?[LordNum(row[headers.IndexOf("benefit_id_" + n)]).ToString()] as JsonArray)?[0]);
                    if (!string.IsNullOrEmpty(property) && (row == level || !values.ContainsKey(property)))
                    {
                        values[property] = row == level ? LordReal(row[headers.IndexOf("benefit_value_" + n)]) : 0;
                    }
                }
            }
            LordBenefitShare(reply, "other", values);
        }

        /// <summary>
        /// The lord's VIP level while VIP runs (the last vip_level.json row whose vip_points its
        /// vip_point reaches), null without VIP; with the table's headers and its levels, lowest first.
        /// </summary>
        private JsonArray LordVipLevel(out System.Collections.Generic.List<string> headers, out System.Collections.Generic.List<JsonArray> levels)
        {
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            JsonObject job = LordRow(_state.Table("job"), "job_id", LordNum(user["vip_job_id"]));
            JsonObject table = LordConfigTable("vip_level");
            var names = (table["headers"] as JsonArray).Select(h => Text(h)).ToList();
            headers = names;
            levels = table.Where(l => l.Key != "headers").Select(l => (JsonArray)l.Value).OrderBy(r => LordNum(r[names.IndexOf("req_value_1")])).ToList();
            return job == null || LordNum(job["time_end"]) <= CityNow() ? null
                : levels.LastOrDefault(r => LordNum(r[names.IndexOf("req_value_1")]) <= LordNum(user["vip_point"]));
        }

        /// <summary>Changes the city's food, wood, ore and silver by the deltas (answering the user_city row); false when one would go below zero.</summary>
        private bool LordResources(long[] deltas, Reply reply)
        {
            string[] kinds = { "food", "wood", "ore", "silver" };
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => LordNum(c["uid"]) == _state.Uid);
            JsonObject resources = city?["resources"] as JsonObject;
            if (resources == null || kinds.Where((k, i) => LordReal(resources[k]) + deltas[i] < 0).Any())
            {
                return false;
            }
            for (int i = 0; i < kinds.Length; i++)
            {
                resources[kinds[i]] = LordReal(resources[kinds[i]]) + deltas[i];
            }
            LordRows(reply.Set, "user_city").Clear();
            LordRows(reply.Set, "user_city").Add(city.DeepClone());
            return true;
        }

        /// <summary>The lord's achievements (the profile's count of those done): its user_achievement rows.</summary>
        [ServerAction("Player:loadUserAchievement")]
        private void LoadUserAchievement(JsonObject args, Reply reply)
        {
            foreach (JsonObject row in _state.Table("user_achievement").OfType<JsonObject>().Where(r => LordNum(r["uid"]) == _state.Uid))
            {
                LordRows(reply.Set, "user_achievement").Add(row.DeepClone());
            }
        }

        /// <summary>The lord's own uploaded picture goes: the portrait shows again (user_info "icon" empty).</summary>
        [ServerAction("Player:resetIcon")]
        private void ResetIcon(JsonObject args, Reply reply)
        {
            LordSetUser(reply, "icon", string.Empty);
        }

        /// <summary>
        /// Unlocks a locked portrait ("portrait": hero_profile.json's image) for its cost_value of the
        /// cost_id item: user_info's unlocked_portraits gains it.
        /// </summary>
        [ServerAction("Player:unlockPortrait")]
        private void UnlockPortrait(JsonObject args, Reply reply)
        {
            long portrait = LordNum(args["portrait"]);
            JsonObject table = LordConfigTable("hero_profile");
            var headers = (table["headers"] as JsonArray).Select(h => Text(h)).ToList();
            JsonArray profile = table.Where(p => p.Key != "headers").Select(p => (JsonArray)p.Value).FirstOrDefault(p => LordNum(p[headers.IndexOf("image")]) == portrait);
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            JsonArray unlocked = user["unlocked_portraits"] as JsonArray ?? new JsonArray();
            if (profile == null || LordNum(profile[headers.IndexOf("is_locked")]) == 0 || unlocked.Any(u => LordNum(u) == portrait))
            {
                LordFail(reply, 1503, "the portrait is not locked");
                return;
            }
            if (!LordTakeItem(LordNum(profile[headers.IndexOf("cost_id")]), LordNum(profile[headers.IndexOf("cost_value")]), reply))
            {
                LordFail(reply, 1504, "not enough items");
                return;
            }
            unlocked.Add(portrait);
            LordSetUser(reply, "unlocked_portraits", unlocked.DeepClone());
        }

        /// <summary>The lord's unlocked titles (the player's own): title id to its job id, or -1 for a title without end.</summary>
        private JsonObject LordTitles()
        {
            return new JsonObject { ["lord_titles"] = OwnSection("lord_titles").DeepClone() };
        }

        [ServerAction("player:getLordTitles")]
        private void GetLordTitles(JsonObject args, Reply reply)
        {
            reply.Payload = LordTitles();
        }

        /// <summary>Shows an unlocked title with the lord's name (user_info "lord_title"); 0 takes it off.</summary>
        [ServerAction("player:activeLordTitle")]
        private void ActiveLordTitle(JsonObject args, Reply reply)
        {
            long titleId = LordNum(args["lord_title"]);
            if (titleId != 0 && OwnSection("lord_titles")[titleId.ToString()] == null)
            {
                LordFail(reply, 1501, "the title is locked");
                return;
            }
            LordSetUser(reply, "lord_title", titleId);
        }

        /// <summary>
        /// Gives the lord experience: the level climbs while the xp reaches the next hero_point row's
        /// total_experience, each level bringing that row's skill points.
        /// </summary>
        private void LordGainXp(Reply reply, long xp)
        {
            JsonObject hero = LordRow(_state.Table("user_hero"), "uid", _state.Uid);
            hero["xp"] = LordNum(hero["xp"]) + xp;
            for (JsonArray next; (next = Enumerable.Range(14001, 200).Select(id => LordConfigRow("hero_point", id)).TakeWhile(r => r != null)
                .FirstOrDefault(r => Text(r[0]) == (LordNum(hero["level"]) + 1).ToString())) != null && LordNum(hero["xp"]) >= LordNum(next[2]);)
            {
                hero["level"] = LordNum(hero["level"]) + 1;
                hero["skill_points"] = LordNum(hero["skill_points"]) + LordNum(next[1]);
            }
            LordRows(reply.Set, "user_hero").Add(hero.DeepClone());
        }

        /// <summary>The lord level last announced to the player (the "last_notify_level" stat).</summary>
        [ServerAction("Hero:notifyLastLevel")]
        private void NotifyLastLevel(JsonObject args, Reply reply)
        {
            JsonObject stat = _state.Table("user_stats").OfType<JsonObject>().FirstOrDefault(r => Text(r["name"]) == "last_notify_level");
            if (stat == null)
            {
                stat = new JsonObject { ["uid"] = _state.Uid, ["name"] = "last_notify_level" };
                _state.Table("user_stats").Add(stat);
            }
            stat["value"] = LordNum(args["level"]);
            stat["mtime"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            LordRows(reply.Set, "user_stats").Add(stat.DeepClone());
        }

        /// <summary>
        /// Learns talent levels (player_talent.json ids in "skill_list"), one skill point each, each the
        /// next level of its talent_tree.json row: the "hero_skill" row of that talent (talent_id, level, tree number) moves up.
        /// A level of the HUD bar's active talents (hero_talent_active's skill_id) joins the lord's
        /// "skills", ready to play.
        /// </summary>
        [ServerAction("Hero:activeSkill")]
        private void ActiveSkill(JsonObject args, Reply reply)
        {
            JsonObject hero = LordRow(_state.Table("user_hero"), "uid", _state.Uid);
            JsonArray skills = _state.Table("hero_skill");
            JsonArray list = args["skill_list"] as JsonArray ?? new JsonArray();
            if (hero == null || list.Count == 0 || LordNum(hero["skill_points"]) < list.Count)
            {
                LordFail(reply, 1601, "not enough skill points");
                return;
            }
            foreach (JsonNode id in list)
            {
                JsonArray talent = LordConfigRow("player_talent", LordNum(id));
                long tree = talent == null ? 0 : LordNum(talent[1]);
                JsonObject owned = skills.OfType<JsonObject>().FirstOrDefault(s => LordNum(LordConfigRow("player_talent", LordNum(s["talent_id"]))?[1]) == tree);
                if (talent == null || LordNum(talent[2]) != (owned == null ? 0 : LordNum(owned["level"])) + 1)
                {
                    LordFail(reply, 1602, "not the next talent level");
                    return;
                }
                JsonObject active = hero["skills"] as JsonObject ?? new JsonObject();
                if (owned != null)
                {
                    skills.Remove(owned);
                    LordRows(reply.Del, "hero_skill").Add(owned.DeepClone());
                    active.Remove(LordNum(owned["talent_id"]).ToString());
                }
                if (LordConfigTable("hero_talent_active")?.Any(r => r.Key != "headers" && LordNum(r.Value?[1]) == LordNum(id)) == true)
                {
                    active[LordNum(id).ToString()] = new JsonObject { ["job_id"] = 0, ["active_time"] = 0 };
                }
                hero["skills"] = active;
                JsonObject row = new JsonObject { ["uid"] = _state.Uid, ["talent_id"] = LordNum(id), ["level"] = LordNum(talent[2]), ["tree"] = LordNum(LordConfigRow("talent_tree", tree)?[1]), ["groups"] = new JsonArray(LordNum(hero["skill_group_id"])) };
                skills.Add(row);
                LordRows(reply.Set, "hero_skill").Add(row.DeepClone());
                hero["skill_points"] = LordNum(hero["skill_points"]) - 1;
            }
            LordRows(reply.Set, "user_hero").Add(hero.DeepClone());
        }

        /// <summary>
        /// Plays one of the lord's active talents ("skill_id", in its "skills"), in use on the current
        /// talent page, once its cool-down is over: the city gains the resources its player_talent
        /// row's active_value names ("food:5000", comma-separated), answered as "skill_data" for the
        /// collect, and its cool-down (cd_time, seconds) starts, the time it may be played again
        /// being its "active_time".
        /// </summary>
        [ServerAction("Hero:playSkill")]
        private void PlaySkill(JsonObject args, Reply reply)
        {
            JsonObject hero = LordRow(_state.Table("user_hero"), "uid", _state.Uid);
            long skillId = LordNum(args["skill_id"]);
            JsonObject skill = hero?["skills"]?[skillId.ToString()] as JsonObject;
            JsonArray talent = LordConfigRow("player_talent", skillId);
            JsonArray groups = LordRow(_state.Table("hero_skill"), "talent_id", skillId)?["groups"] as JsonArray;
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (skill == null || talent == null || LordNum(skill["active_time"]) > now
                || (groups != null && groups.Count > 0 && !groups.Any(g => LordNum(g) == LordNum(hero["skill_group_id"]))))
            {
                LordFail(reply, 1604, "the skill cannot be played");
                return;
            }
            string[] kinds = { "food", "wood", "ore", "silver" };
            long[] deltas = new long[kinds.Length];
            JsonObject gained = new JsonObject();
            foreach (string part in (Text(talent[9]) ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split(':');
                int kind = System.Array.IndexOf(kinds, pair[0].Trim());
                if (kind >= 0 && pair.Length == 2 && long.TryParse(pair[1].Trim(), out long amount))
                {
                    deltas[kind] += amount;
                    gained[kinds[kind]] = deltas[kind];
                }
            }
            LordResources(deltas, reply);
            skill["active_time"] = now + LordNum(talent[10]);
            LordRows(reply.Set, "user_hero").Add(hero.DeepClone());
            reply.Payload = new JsonObject { ["skill_data"] = gained };
        }

        /// <summary>
        /// Switches the lord's talent page ("group_id"): the first, or one of the extra pages its
        /// prop_talent_extra_scheme_value benefit opens; the user_hero row keeps it as skill_group_id.
        /// </summary>
        [ServerAction("Hero:changeSkillGroup")]
        private void ChangeSkillGroup(JsonObject args, Reply reply)
        {
            JsonObject hero = LordRow(_state.Table("user_hero"), "uid", _state.Uid);
            JsonObject shares = LordRow(_state.Table("user_benefit"), "uid", _state.Uid)?["prop_talent_extra_scheme_value"] as JsonObject;
            long group = LordNum(args["group_id"]), extra = (long)(shares?.Sum(s => LordReal(s.Value)) ?? 0);
            if (hero == null || group < 1 || group > 1 + extra)
            {
                LordFail(reply, 1603, "the talent page is locked");
                return;
            }
            hero["skill_group_id"] = group;
            LordRows(reply.Set, "user_hero").Add(hero.DeepClone());
        }

        /// <summary>What was bought of the common-config stores' goods: shop_common_main id to {"bought", "expires"}.</summary>
        private JsonObject CommonShopStatus()
        {
            return new JsonObject { ["items"] = _state.Section("common_shop").DeepClone() };
        }

        [ServerAction("item:getCommonShopStatus")]
        private void GetCommonShopStatus(JsonObject args, Reply reply)
        {
            reply.Payload = CommonShopStatus();
        }

        /// <summary>
        /// Buys goods of a common-config store (shop_common_main.json): cost_value of the cost item per
        /// piece (or, without one, of the lord's coin its cost_coin names), item_value of the item each;
        /// goods with a refresh_num sell at most that many.
        /// </summary>
        [ServerAction("CommonShop:buy")]
        private void BuyCommonShopGoods(JsonObject args, Reply reply)
        {
            long shopId = LordNum(args["shop_id"]), amount = LordNum(args["amount"]);
            JsonArray goods = LordConfigRow("shop_common_main", shopId);
            JsonObject status = _state.Section("common_shop")[shopId.ToString()] as JsonObject ?? new JsonObject { ["bought"] = 0, ["expires"] = 0 };
            long limit = goods == null ? 0 : LordNum(goods[11]);
            if (goods == null || amount <= 0 || (limit > 0 && LordNum(status["bought"]) + amount > limit)
                || !(LordNum(goods[7]) > 0 ? LordTakeItem(LordNum(goods[7]), LordNum(goods[8]) * amount, reply) : LordTakeCoin(Text(goods[6]), LordNum(goods[8]) * amount, reply)))
            {
                LordFail(reply, 1701, "the goods cannot be bought");
                return;
            }
            LordGiveItem(LordNum(goods[2]), LordNum(goods[3]) * amount, reply);
            status["bought"] = LordNum(status["bought"]) + amount;
            _state.Section("common_shop")[shopId.ToString()] = status;
            reply.Payload = CommonShopStatus();
        }

        /// <summary>
        /// The magic store's slots: {"goods": magic_store.json ids, "buy_times": paid refreshes}; at first
        /// one goods of each refresh group.
        /// </summary>
        private JsonObject MagicStore()
        {
            JsonObject store = _state.Section("magic_store");
            if (!(store["goods"] is JsonArray))
            {
                var rows = Enumerable.Range(54001, 100).Select(id => new { id, row = LordConfigRow("magic_store", id) }).TakeWhile(r => r.row != null);
                store["goods"] = new JsonArray(rows.GroupBy(r => LordNum(r.row[1])).Select(g => (JsonNode)g.First().id).ToArray());
                store["buy_times"] = 0;
            }
            return store;
        }

        [ServerAction("magicStore:loadGoods")]
        private void LoadMagicStoreGoods(JsonObject args, Reply reply)
        {
            reply.Payload = MagicStore().DeepClone();
        }

        /// <summary>Buys the goods of a slot (slot_id from 1) for its cost items; the slot takes the next goods of its refresh group.</summary>
        [ServerAction("magicStore:buyGoods")]
        private void BuyMagicStoreGoods(JsonObject args, Reply reply)
        {
            JsonObject store = MagicStore();
            JsonArray goods = (JsonArray)store["goods"];
            int slot = (int)LordNum(args["slot_id"]) - 1;
            JsonArray row = slot >= 0 && slot < goods.Count ? LordConfigRow("magic_store", LordNum(goods[slot])) : null;
            if (row == null || !LordTakeItem(LordNum(row[4]), LordNum(row[5]), reply))
            {
                LordFail(reply, 1801, "the goods cannot be bought");
                return;
            }
            LordGiveItem(LordNum(row[2]), LordNum(row[3]), reply);
            long id = LordNum(goods[slot]);
            var group = Enumerable.Range(54001, 100).Select(i => new { i, r = LordConfigRow("magic_store", i) }).TakeWhile(x => x.r != null)
                .Where(x => LordNum(x.r[1]) == LordNum(row[1])).Select(x => (long)x.i).ToList();
            goods[slot] = group[(group.IndexOf(id) + 1) % group.Count];
            reply.Payload = store.DeepClone();
        }

        /// <summary>
        /// Smelts items ("goods": item id to count) into what magic_selter.json gives for each
        /// (its rewards_value of its reward_item a piece); refused when one is not smeltable or not owned.
        /// </summary>
        [ServerAction("magicStore:smeltingGoods")]
        private void SmeltMagicStoreGoods(JsonObject args, Reply reply)
        {
            var rules = Enumerable.Range(55001, 100).Select(id => LordConfigRow("magic_selter", id)).TakeWhile(r => r != null).ToList();
            var goods = (args["goods"] as JsonObject ?? new JsonObject()).Select(g => (rule: rules.FirstOrDefault(r => LordNum(r[1]).ToString() == g.Key), count: LordNum(g.Value))).ToList();
            if (goods.Count == 0 || goods.Any(g => g.rule == null || g.count <= 0 || LordCount(LordNum(g.rule[1])) < g.count))
            {
                LordFail(reply, 1802, "the goods cannot be smelted");
                return;
            }
            foreach (var g in goods)
            {
                LordTakeItem(LordNum(g.rule[1]), g.count, reply);
                LordGiveItem(LordNum(g.rule[2]), LordNum(g.rule[3]) * g.count, reply);
            }
        }

        private const int NpcStoreSlots = 4;

        /// <summary>
        /// The NPC store of the day: its stock ("user_npc_store", a row a slot: npc_store.json goods, price,
        /// bought) and the refreshes bought today; a new day starts over with the first goods.
        /// </summary>
        private JsonObject NpcStore(Reply reply)
        {
            JsonObject store = _state.Section("npc_store");
            long day = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400;
            if (LordNum(store["day"]) != day || _state.Table("user_npc_store").Count == 0)
            {
                store["day"] = day;
                store["refresh_times"] = 0;
                NpcStoreStock(0, reply);
            }
            return store;
        }

        /// <summary>Fills the slots, none bought, with the goods that follow those of the stocks before (npc_store.json's order, round); answers the rows.</summary>
        private void NpcStoreStock(long refreshes, Reply reply)
        {
            var goods = Enumerable.Range(56001, 100).TakeWhile(id => LordConfigRow("npc_store", id) != null).ToList();
            JsonArray table = _state.Table("user_npc_store");
            JsonArray rows = LordRows(reply.Set, "user_npc_store");
            table.Clear();
            rows.Clear();
            for (int slot = 1; slot <= NpcStoreSlots; slot++)
            {
                int id = goods[(int)((refreshes * NpcStoreSlots + slot - 1) % goods.Count)];
                table.Add(new JsonObject { ["uid"] = _state.Uid, ["slot_id"] = slot, ["item_id"] = id, ["price"] = LordNum(LordConfigRow("npc_store", id)[6]), ["bought"] = false });
                rows.Add(table[slot - 1].DeepClone());
            }
        }

        [ServerAction("npcstore:loadGoods")]
        private void LoadNpcStoreGoods(JsonObject args, Reply reply)
        {
            JsonObject store = NpcStore(reply);
            JsonArray rows = LordRows(reply.Set, "user_npc_store");
            rows.Clear();
            foreach (JsonNode row in _state.Table("user_npc_store"))
            {
                rows.Add(row.DeepClone());
            }
            reply.Payload = new JsonObject { ["refresh_times"] = LordNum(store["refresh_times"]) };
        }

        /// <summary>Buys the goods of a slot (slot_id from 1) for its price in its cost type (gold or a resource of the city); the slot is sold out.</summary>
        [ServerAction("npcstore:buyGoods")]
        private void BuyNpcStoreGoods(JsonObject args, Reply reply)
        {
            NpcStore(reply);
            JsonObject row = LordRow(_state.Table("user_npc_store"), "slot_id", LordNum(args["slot_id"]));
            JsonArray goods = row == null ? null : LordConfigRow("npc_store", LordNum(row["item_id"]));
            string cost = goods == null ? null : Text(goods[4]).ToLowerInvariant();
            int resource = System.Array.IndexOf(new[] { "food", "wood", "ore", "silver" }, cost);
            long[] resources = new long[4];
            if (resource >= 0)
            {
                resources[resource] = -LordNum(row["price"]);
            }
            if (goods == null || Text(row["bought"]) == "true"
                || !(cost == "gold" ? LordGold(-LordNum(row["price"]), reply) : resource >= 0 && LordResources(resources, reply)))
            {
                LordFail(reply, 1803, "the goods cannot be bought");
                return;
            }
            row["bought"] = true;
            LordRows(reply.Set, "user_npc_store").Add(row.DeepClone());
            LordGiveItem(LordNum(goods[2]), LordNum(goods[3]), reply);
        }

        /// <summary>New goods in every slot for the gold of this refresh of the day (npc_store_refresh_price.json; past its last row, the last price).</summary>
        [ServerAction("npcstore:refreshGoods")]
        private void RefreshNpcStoreGoods(JsonObject args, Reply reply)
        {
            JsonObject store = NpcStore(reply);
            long times = LordNum(store["refresh_times"]);
            var prices = Enumerable.Range(56101, 100).Select(id => LordConfigRow("npc_store_refresh_price", id)).TakeWhile(r => r != null).Select(r => LordNum(r[1])).ToList();
            long price = prices[(int)System.Math.Min(times, prices.Count - 1)];
            if (price > 0 && !LordGold(-price, reply))
            {
                LordFail(reply, 1804, "not enough gold");
                return;
            }
            store["refresh_times"] = times + 1;
            NpcStoreStock(times + 1, reply);
            reply.Payload = new JsonObject { ["refresh_times"] = times + 1 };
        }

        /// <summary>Claims a completed achievement (state 1): it becomes claimed (2) and its reward items (achievement.json) join the bag.</summary>
        [ServerAction("Achievement:collectReward")]
        private void CollectAchievementReward(JsonObject args, Reply reply)
        {
            long id = LordNum(args["achievement_id"]);
            JsonObject row = LordRow(_state.Table("user_achievement"), "achievement_id", id);
            JsonArray info = LordConfigRow("achievement", id);
            if (row == null || info == null || LordNum(row["state"]) != 1)
            {
                LordFail(reply, 1401, "no reward to claim");
                return;
            }
            row["state"] = 2;
            LordRows(reply.Set, "user_achievement").Add(row.DeepClone());
            for (int i = 5; i <= 7; i += 2)
            {
                if (LordNum(info[i]) > 0)
                {
                    LordGiveItem(LordNum(info[i]), LordNum(info[i + 1]), reply);
                }
            }
        }

        /// <summary>Takes amount of the lord's coin (a user_info field, e.g. "merlin_coin"); false when it has too few.</summary>
        private bool LordTakeCoin(string coin, long amount, Reply reply)
        {
            long held = string.IsNullOrEmpty(coin) ? 0 : LordNum(LordRow(_state.Table("user_info"), "uid", _state.Uid)[coin]);
            if (held < amount)
            {
                return false;
            }
            LordSetUser(reply, coin, held - amount);
            return true;
        }

        /// <summary>Takes amount of an item from the bag; the row goes to "set", or to "del" when none is left.</summary>
        private bool LordTakeItem(long itemId, long amount, Reply reply)
        {
            JsonObject row = BagRow(itemId);
            long left = row == null ? -1 : LordNum(row["quantity"]) - amount;
            if (left < 0)
            {
                return false;
            }
            row["quantity"] = left;
            if (left == 0)
            {
                _state.Table("user_consumable").Remove(row);
                LordRows(reply.Del, "user_consumable").Add(row.DeepClone());
            }
            else
            {
                LordRows(reply.Set, "user_consumable").Add(row.DeepClone());
            }
            return true;
        }

        /// <summary>Adds amount of an item to the bag and answers its row.</summary>
        private void LordGiveItem(long itemId, long amount, Reply reply)
        {
            JsonObject row = BagRow(itemId);
            if (row == null)
            {
                row = new JsonObject { ["uid"] = _state.Uid, ["item_id"] = itemId, ["quantity"] = 0 };
                _state.Table("user_consumable").Add(row);
            }
            row["quantity"] = LordNum(row["quantity"]) + amount;
            LordRows(reply.Set, "user_consumable").Add(row.DeepClone());
        }

        private long LordCount(long itemId)
        {
            JsonObject row = BagRow(itemId);
            return row == null ? 0 : LordNum(row["quantity"]);
        }

        private static void LordFail(Reply reply, int errno, string errmsg)
        {
            reply.Ok = 0;
            reply.Payload = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg };
        }

        /// <summary>
        /// A row of the game's config table (Assets/StreamingAssets/Config/name.json, beside the
        /// program or in a folder above it) by its internal id; the server shares the client's data.
        /// </summary>
        private static JsonArray LordConfigRow(string table, long id)
        {
            return LordConfigTable(table)?[id.ToString()] as JsonArray;
        }

        /// <summary>The game's config table (its rows by internal id, and its "headers").</summary>
        private static JsonObject LordConfigTable(string table)
        {
            for (var dir = new System.IO.DirectoryInfo(System.AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = System.IO.Path.Combine(dir.FullName, "Assets", "StreamingAssets", "Config", table + ".json");
                if (System.IO.File.Exists(path))
                {
                    return JsonNode.Parse(System.IO.File.ReadAllText(path)) as JsonObject;
                }
            }
            return null;
        }

        private static JsonObject LordRow(JsonArray table, string key, long value)
        {
            return table.OfType<JsonObject>().FirstOrDefault(r => LordNum(r[key]) == value);
        }

        private static JsonArray LordRows(JsonObject section, string table)
        {
            JsonArray rows = section[table] as JsonArray;
            if (rows == null)
            {
                rows = new JsonArray();
                section[table] = rows;
            }
            return rows;
        }

        private static long LordNum(JsonNode node)
        {
            return (long)LordReal(node);
        }

        private static double LordReal(JsonNode node)
        {
            double value;
            return node != null && double.TryParse(Text(node), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
