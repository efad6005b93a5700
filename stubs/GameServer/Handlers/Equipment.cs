// Stand-in for the game server's equipment and gem actions: the lord's gear ("user_inventory" rows: item_id,
// equipment_id of hero_equipment_main.json, enhanced, equipped) and what the hero wears (user_hero
// "equipments": slot type to item id), and the dragon knight's the same way ("dragon_knight_inventory" rows
// of the dragon_knight_equipment_* tables, the dragon_knight row's "equipments"); answers the changed rows
// in the sections DBManager routes.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>A bag of gear: its table, its config tables' prefix and the table of the row that wears it.</summary>
        private static (string items, string config, string wearer) GearBag(bool knight)
        {
            return knight ? ("dragon_knight_inventory", "dragon_knight_equipment", "dragon_knight") : ("user_inventory", "hero_equipment", "user_hero");
        }

        [ServerAction("Hero:equip")]
        private void HeroEquip(JsonObject args, Reply reply) => Equip(args, reply, GearBag(false));

        [ServerAction("dragonKnight:equip")]
        private void KnightEquip(JsonObject args, Reply reply) => Equip(args, reply, GearBag(true));

        /// <summary>Puts a piece of gear on the hero (or the knight), into the empty slot of its type.</summary>
        private void Equip(JsonObject args, Reply reply, (string items, string config, string wearer) bag)
        {
            JsonObject hero = LordRow(_state.Table(bag.wearer), "uid", _state.Uid);
            JsonObject item = GearRow(LordNum(args["item_id"]), bag.items);
            JsonObject slots = hero?["equipments"] as JsonObject ?? new JsonObject();
            string type = item == null ? null : LordNum(LordConfigRow(bag.config + "_main", LordNum(item["equipment_id"]))?[2]).ToString();
            if (hero == null || item == null || type == "0" || item["equipped"]?.GetValue<bool>() == true || LordNum(slots[type]) > 0)
            {
                LordFail(reply, 1901, "the gear cannot be equipped");
                return;
            }
            slots[type] = LordNum(item["item_id"]);
            hero["equipments"] = slots;
            item["equipped"] = true;
            LordRows(reply.Set, bag.items).Add(item.DeepClone());
            LordRows(reply.Set, bag.wearer).Add(hero.DeepClone());
        }

        [ServerAction("Hero:unequip")]
        private void HeroUnequip(JsonObject args, Reply reply) => Unequip(args, reply, GearBag(false));

        [ServerAction("dragonKnight:unequip")]
        private void KnightUnequip(JsonObject args, Reply reply) => Unequip(args, reply, GearBag(true));

        /// <summary>Takes a worn piece of gear off: its slot is empty again.</summary>
        private void Unequip(JsonObject args, Reply reply, (string items, string config, string wearer) bag)
        {
            JsonObject hero = LordRow(_state.Table(bag.wearer), "uid", _state.Uid);
            JsonObject item = GearRow(LordNum(args["item_id"]), bag.items);
            JsonObject slots = hero?["equipments"] as JsonObject;
            string type = slots?.FirstOrDefault(s => item != null && LordNum(s.Value) == LordNum(item["item_id"])).Key;
            if (item == null || type == null)
            {
                LordFail(reply, 1902, "the gear is not worn");
                return;
            }
            slots.Remove(type);
            item["equipped"] = false;
            LordRows(reply.Set, bag.items).Add(item.DeepClone());
            LordRows(reply.Set, bag.wearer).Add(hero.DeepClone());
        }

        [ServerAction("Hero:replaceEquipment")]
        private void HeroReplace(JsonObject args, Reply reply) => Replace(args, reply, GearBag(false));

        [ServerAction("dragonKnight:replaceEquipment")]
        private void KnightReplace(JsonObject args, Reply reply) => Replace(args, reply, GearBag(true));

        /// <summary>Takes the worn "old_item_id" off and puts "new_item_id", of the same slot type, on in its place.</summary>
        private void Replace(JsonObject args, Reply reply, (string items, string config, string wearer) bag)
        {
            JsonObject slots = LordRow(_state.Table(bag.wearer), "uid", _state.Uid)?["equipments"] as JsonObject;
            JsonObject old = GearRow(LordNum(args["old_item_id"]), bag.items), item = GearRow(LordNum(args["new_item_id"]), bag.items);
            string type = old == null ? null : LordNum(LordConfigRow(bag.config + "_main", LordNum(old["equipment_id"]))?[2]).ToString();
            if (item == null || type == null || LordNum(slots?[type]) != LordNum(old["item_id"])
                || LordNum(LordConfigRow(bag.config + "_main", LordNum(item["equipment_id"]))?[2]).ToString() != type)
            {
                LordFail(reply, 1901, "the gear cannot be equipped");
                return;
            }
            Unequip(new JsonObject { ["item_id"] = LordNum(old["item_id"]) }, reply, bag);
            Equip(new JsonObject { ["item_id"] = LordNum(item["item_id"]) }, reply, bag);
        }

        /// <summary>
        /// Sets a gem of the gem bag ("user_gem" row) into a slot of the lord's gear (inventory_type 1):
        /// the gear's gem_slot_param (gem type#enhance level per slot) must open the slot to the gem's
        /// type, and the slot must be empty; the gear's "gems" list holds the gem id at the slot's place.
        /// </summary>
        [ServerAction("UserGem:inlayGem")]
        private void InlayGem(JsonObject args, Reply reply)
        {
            JsonObject gem = LordRow(_state.Table("user_gem"), "gem_id", LordNum(args["gem_id"]));
            JsonArray gemInfo = gem == null ? null : LordConfigRow("equipment_gem", LordNum(gem["config_id"]));
            JsonObject item = LordNum(args["inventory_type"]) == 1 ? GearRow(LordNum(args["inventory_id"]), "user_inventory") : null;
            string[] slots = item == null ? new string[0] : (Text(LordConfigRow("hero_equipment_main", LordNum(item["equipment_id"]))?[9]) ?? string.Empty).Split('|');
            int slot = (int)LordNum(args["slot_id"]);
            string[] condition = slot >= 0 && slot < slots.Length ? slots[slot].Split('#') : new string[0];
            JsonArray gems = item?["gems"] as JsonArray ?? new JsonArray();
            if (gem == null || gemInfo == null || LordNum(gem["uid"]) != _state.Uid || gem["inlaid"]?.GetValue<bool>() == true
                || LordNum(gemInfo[3]) != 1 || condition.Length != 2 || LordNum(condition[0]) != LordNum(gemInfo[5])
                || LordNum(item["enhanced"]) < LordNum(condition[1]) || (slot < gems.Count && LordNum(gems[slot]) > 0))
            {
                LordFail(reply, 2001, "the gem cannot be set there");
                return;
            }
            while (gems.Count <= slot)
            {
                gems.Add(0);
            }
            gems[slot] = LordNum(gem["gem_id"]);
            item["gems"] = gems;
            gem["inlaid"] = true;
            LordRows(reply.Set, "user_gem").Add(gem.DeepClone());
            LordRows(reply.Set, "user_inventory").Add(item.DeepClone());
        }

        [ServerAction("Blacksmith:disassemble")]
        private void HeroDisassemble(JsonObject args, Reply reply) => Disassemble(args, reply, GearBag(false));

        [ServerAction("dragonKnight:disassambleEquip")]
        private void KnightDisassemble(JsonObject args, Reply reply) => Disassemble(args, reply, GearBag(true));

        /// <summary>
        /// Dismantles a piece of gear: it leaves the bag (and the hero's or knight's slot when worn); the
        /// steel and materials of its enhance levels 0..enhanced (*_equipment_property) and its
        /// scroll's materials (*_equipment_scroll) come back, and each set gem as one gem item.
        /// </summary>
        private void Disassemble(JsonObject args, Reply reply, (string items, string config, string wearer) bag)
        {
            JsonObject item = GearRow(LordNum(args["item_id"]), bag.items);
            if (item == null)
            {
                LordFail(reply, 1903, "no such gear");
                return;
            }
            long equipmentId = LordNum(item["equipment_id"]);
            long steel = 0;
            var back = new System.Collections.Generic.Dictionary<long, long>();
            foreach (JsonArray level in EquipTable(bag.config + "_property").Where(r => LordNum(r[1]) == equipmentId && LordNum(r[2]) <= LordNum(item["enhanced"])))
            {
                steel += LordNum(level[5]);
                EquipAdd(back, level[7] as JsonObject);
            }
            EquipAdd(back, EquipTable(bag.config + "_scroll").FirstOrDefault(r => LordNum(r[2]) == equipmentId)?[8] as JsonObject);
            foreach (long gemId in (item["gems"] as JsonArray ?? new JsonArray()).Select(LordNum).Where(g => g > 0))
            {
                JsonObject gem = LordRow(_state.Table("user_gem"), "gem_id", gemId);
                if (gem != null)
                {
                    EquipAdd(back, new JsonObject { [LordNum(LordConfigRow("equipment_gem", LordNum(gem["config_id"]))?[1]).ToString()] = 1 });
                    _state.Table("user_gem").Remove(gem);
                    LordRows(reply.Del, "user_gem").Add(gem);
                }
            }
            JsonObject hero = LordRow(_state.Table(bag.wearer), "uid", _state.Uid);
            JsonObject slots = hero?["equipments"] as JsonObject;
            string worn = slots?.FirstOrDefault(s => LordNum(s.Value) == LordNum(item["item_id"])).Key;
            if (worn != null)
            {
                slots.Remove(worn);
                LordRows(reply.Set, bag.wearer).Add(hero.DeepClone());
            }
            _state.Table(bag.items).Remove(item);
            LordRows(reply.Del, bag.items).Add(item);
            foreach (var material in back)
            {
                LordGiveItem(material.Key, material.Value, reply);
            }
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            LordSetUser(reply, "steel", LordNum(user["steel"]) + steel);
        }

        [ServerAction("Blacksmith:enhance")]
        private void HeroEnhance(JsonObject args, Reply reply) => Enhance(args, reply, GearBag(false));

        [ServerAction("dragonKnight:enhanceEquip")]
        private void KnightEnhance(JsonObject args, Reply reply) => Enhance(args, reply, GearBag(true));

        /// <summary>
        /// Enhances a piece of gear one level: the next level's row of *_equipment_property
        /// (equip_id, enhance_level) costs its steel_value, scroll_value of its scroll item and its
        /// materials; answers the gear's equipment id as "equip_id". The "gold" sent (the client's price
        /// of what is lacking) buys the lack: what there is of each is taken, the gold for the rest.
        /// </summary>
        private void Enhance(JsonObject args, Reply reply, (string items, string config, string wearer) bag)
        {
            JsonObject item = GearRow(LordNum(args["item_id"]), bag.items);
            JsonArray next = item == null ? null : EquipTable(bag.config + "_property").FirstOrDefault(r => LordNum(r[1]) == LordNum(item["equipment_id"]) && LordNum(r[2]) == LordNum(item["enhanced"]) + 1);
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            var cost = new System.Collections.Generic.Dictionary<long, long>();
            if (next != null && LordNum(next[4]) > 0)
            {
                cost[LordNum(next[4])] = LordNum(next[6]);
            }
            EquipAdd(cost, next?[7] as JsonObject);
            long gold = LordNum(args["gold"]);
            bool lacking = next != null && (LordNum(user["steel"]) < LordNum(next[5]) || cost.Any(c => LordCount(c.Key) < c.Value));
            if (next == null || (lacking && gold <= 0) || (gold > 0 && !LordGold(-gold, reply)))
            {
                LordFail(reply, 1904, "the gear cannot be enhanced");
                return;
            }
            foreach (var c in cost.Where(c => System.Math.Min(c.Value, LordCount(c.Key)) > 0))
            {
                LordTakeItem(c.Key, System.Math.Min(c.Value, LordCount(c.Key)), reply);
            }
            LordSetUser(reply, "steel", System.Math.Max(0, LordNum(user["steel"]) - LordNum(next[5])));
            item["enhanced"] = LordNum(item["enhanced"]) + 1;
            LordRows(reply.Set, bag.items).Add(item.DeepClone());
            reply.Payload = new JsonObject { ["equip_id"] = LordNum(item["equipment_id"]) };
        }

        /// <summary>Destroys the gem set in a slot of the lord's gear: the gem is gone, the slot empty.</summary>
        [ServerAction("UserGem:destroyGem")]
        private void DestroyGem(JsonObject args, Reply reply)
        {
            JsonObject item = LordNum(args["inventory_type"]) == 1 ? GearRow(LordNum(args["inventory_id"]), "user_inventory") : null;
            JsonArray gems = item?["gems"] as JsonArray;
            int slot = (int)LordNum(args["slot_id"]);
            JsonObject gem = gems != null && slot >= 0 && slot < gems.Count ? LordRow(_state.Table("user_gem"), "gem_id", LordNum(gems[slot])) : null;
            if (gem == null || LordNum(gems[slot]) <= 0)
            {
                LordFail(reply, 2002, "no gem is set there");
                return;
            }
            gems[slot] = 0;
            _state.Table("user_gem").Remove(gem);
            LordRows(reply.Del, "user_gem").Add(gem);
            LordRows(reply.Set, "user_inventory").Add(item.DeepClone());
        }

        /// <summary>
        /// Refines a gem of the gem bag with others ("ate_ids": gem id to count, free gems of the player's
        /// other than the main one): each eaten gem gives its exp_contain (equipment_gem), plus the
        /// exp it had gathered, and leaves the bag (or its stack shrinks); the main gem climbs through
        /// next_level_id while its exp reaches exp_req_to_next.
        /// </summary>
        [ServerAction("UserGem:upgradeMainGem")]
        private void UpgradeMainGem(JsonObject args, Reply reply)
        {
            JsonArray gems = _state.Table("user_gem");
            JsonObject main = LordRow(gems, "gem_id", LordNum(args["id"]));
            var eaten = (args["ate_ids"] as JsonObject ?? new JsonObject()).Select(a => (gem: LordRow(gems, "gem_id", LordNum(JsonValue.Create(a.Key))), count: LordNum(a.Value))).ToList();
            if (main == null || LordNum(main["uid"]) != _state.Uid || eaten.Count == 0 || eaten.Any(e => e.gem == null || e.gem == main
                || LordNum(e.gem["uid"]) != _state.Uid || e.gem["inlaid"]?.GetValue<bool>() == true || e.count <= 0 || e.count > LordNum(e.gem["quantity"])))
            {
                LordFail(reply, 2003, "the gems cannot be refined");
                return;
            }
            long exp = LordNum(main["exp"]);
            foreach (var e in eaten)
            {
                exp += (LordNum(LordConfigRow("equipment_gem", LordNum(e.gem["config_id"]))?[9]) + LordNum(e.gem["exp"])) * e.count;
                e.gem["quantity"] = LordNum(e.gem["quantity"]) - e.count;
                if (LordNum(e.gem["quantity"]) == 0)
                {
                    gems.Remove(e.gem);
                    LordRows(reply.Del, "user_gem").Add(e.gem);
                }
                else
                {
                    LordRows(reply.Set, "user_gem").Add(e.gem.DeepClone());
                }
            }
            JsonArray info = LordConfigRow("equipment_gem", LordNum(main["config_id"]));
            while (info != null && LordNum(info[8]) > 0 && LordNum(info[7]) > 0 && exp >= LordNum(info[7]))
            {
                exp -= LordNum(info[7]);
                main["config_id"] = LordNum(info[8]);
                info = LordConfigRow("equipment_gem", LordNum(info[8]));
                main["level"] = LordNum(info?[4]);
            }
            main["exp"] = exp;
            LordRows(reply.Set, "user_gem").Add(main.DeepClone());
        }

        /// <summary>
        /// Sells scrolls or scroll chips ("item_id": the scroll's or chip's config id of the lord's or the
        /// knight's tables, "amount"): they leave the bag for their sell_wood each.
        /// </summary>
        [ServerAction("Blacksmith:sellItem")]
        private void SellScroll(JsonObject args, Reply reply)
        {
            long id = LordNum(args["item_id"]), amount = LordNum(args["amount"]);
            JsonArray row = new[] { "hero_equipment_scroll", "hero_equipment_scroll_chip", "dragon_knight_equipment_scroll", "dragon_knight_equipment_scroll_chip" }
                .Select(t => (table: t, row: LordConfigRow(t, id))).Where(r => r.row != null)
                .Select(r => r.row[EquipHeaders(r.table).IndexOf("sell_wood")] is JsonNode wood ? new JsonArray(LordNum(r.row[1]), LordNum(wood)) : null).FirstOrDefault(r => r != null);
            if (row == null || amount <= 0 || !LordTakeItem(LordNum(row[0]), amount, reply))
            {
                LordFail(reply, 1908, "the scrolls cannot be sold");
                return;
            }
            LordResources(new[] { 0, LordNum(row[1]) * amount, 0, 0 }, reply);
        }

        /// <summary>The column names of a config table.</summary>
        private static System.Collections.Generic.List<string> EquipHeaders(string table)
        {
            return (LordConfigTable(table)?["headers"] as JsonArray ?? new JsonArray()).Select(h => Text(h)).ToList();
        }

        /// <summary>
        /// Switches the lord's gear set ("outfit_index", user_hero equip_switch_index): what it wears
        /// is kept as the old set's ("outfits": index to slot type to item id), and the new set's gear
        /// is worn (none the first time). The first set is free; the others are what the lord's
        /// prop_equipment_save_base_value and prop_equipment_save_value benefits open.
        /// </summary>
        [ServerAction("Hero:changeOutfit")]
        private void ChangeOutfit(JsonObject args, Reply reply)
        {
            JsonObject hero = LordRow(_state.Table("user_hero"), "uid", _state.Uid);
            JsonObject benefits = LordRow(_state.Table("user_benefit"), "uid", _state.Uid);
            long extra = (long)new[] { "prop_equipment_save_base_value", "prop_equipment_save_value" }.Sum(p => (benefits?[p] as JsonObject)?.Sum(s => LordReal(s.Value)) ?? 0);
            long index = LordNum(args["outfit_index"]), current = System.Math.Max(1, LordNum(hero?["equip_switch_index"]));
            if (hero == null || index < 1 || index > 1 + extra)
            {
                LordFail(reply, 1909, "the gear set is locked");
                return;
            }
            JsonObject outfits = hero["outfits"] as JsonObject ?? new JsonObject();
            outfits[current.ToString()] = (hero["equipments"] as JsonObject ?? new JsonObject()).DeepClone();
            JsonObject wear = outfits[index.ToString()] as JsonObject ?? new JsonObject();
            foreach (JsonObject item in _state.Table("user_inventory").OfType<JsonObject>().Where(i => LordNum(i["uid"]) == _state.Uid))
            {
                bool worn = wear.Any(w => LordNum(w.Value) == LordNum(item["item_id"]));
                if ((item["equipped"]?.GetValue<bool>() == true) != worn)
                {
                    item["equipped"] = worn;
                    LordRows(reply.Set, "user_inventory").Add(item.DeepClone());
                }
            }
            hero["equipments"] = new JsonObject(wear.Where(w => GearRow(LordNum(w.Value), "user_inventory") != null).Select(w => new System.Collections.Generic.KeyValuePair<string, JsonNode>(w.Key, w.Value.DeepClone())));
            hero["outfits"] = outfits;
            hero["equip_switch_index"] = index;
            LordRows(reply.Set, "user_hero").Add(hero.DeepClone());
        }

        /// <summary>
        /// Combines the lord's scroll chips ("chip_id" of hero_equipment_scroll_chip) into scrolls: each of
        /// "amount" combines takes the chip's combine_req_value of its item and gives the item of a scroll
        /// the chip combines into (hero_equipment_scroll_combine; one by lot where there are several);
        /// answers the last scroll as "item_property_id".
        /// </summary>
        [ServerAction("Blacksmith:combineScroll")]
        private void CombineScroll(JsonObject args, Reply reply)
        {
            CombineScroll(args, reply, "hero_equipment");
        }

        /// <summary>The dragon knight's chips, the same by its dragon_knight_equipment_* tables.</summary>
        [ServerAction("dragonKnight:combineScroll")]
        private void DKCombineScroll(JsonObject args, Reply reply)
        {
            CombineScroll(args, reply, "dragon_knight_equipment");
        }

        private void CombineScroll(JsonObject args, Reply reply, string tables)
        {
            long chipId = LordNum(args["chip_id"]), amount = LordNum(args["amount"]);
            JsonArray chip = LordConfigRow(tables + "_scroll_chip", chipId);
            long[] targets = EquipTable(tables + "_scroll_combine").Where(r => LordNum(r[2]) == chipId).Select(r => LordNum(r[1])).ToArray();
            if (chip == null || targets.Length == 0 || targets.Any(t => LordConfigRow(tables + "_scroll", t) == null) || amount <= 0
                || !LordTakeItem(LordNum(chip[1]), LordNum(chip[4]) * amount, reply))
            {
                LordFail(reply, 1907, "the chips cannot be combined");
                return;
            }
            long scrollId = 0;
            for (long i = 0; i < amount; i++)
            {
                scrollId = targets[CasinoDice.Next(targets.Length)];
                LordGiveItem(LordNum(LordConfigRow(tables + "_scroll", scrollId)[1]), 1, reply);
            }
            reply.Payload = new JsonObject { ["item_property_id"] = scrollId };
        }

        /// <summary>
        /// Starts forging the gear of a scroll (hero_equipment_scroll) in the city's forge: the scroll item,
        /// the steel of the gear's level 0 (hero_equipment_property) and the scroll's materials are
        /// taken, and a forge job (event 7) of the scroll's forge_duration runs on the building, its
        /// trace naming the gear ("item_property_id"). An instant forge also takes the gold of the forge's
        /// time ("time_per_gold", as the client prices it) and gives the gear into the bag at once.
        /// </summary>
        [ServerAction("Blacksmith:forge")]
        private void Forge(JsonObject args, Reply reply)
        {
            JsonObject forge = _state.Table("city_map").OfType<JsonObject>().FirstOrDefault(b => LordNum(b["building_id"]) == LordNum(args["building_id"]) && Text(b["type"]) == "forge");
            Forge(args, reply, GearBag(false), forge, "job_id", "city_map", 7);
        }

        /// <summary>The dragon knight forges the same way, its forge job (event 8) held by its row's "forge_job_id".</summary>
        [ServerAction("dragonKnight:forge")]
        private void KnightForge(JsonObject args, Reply reply)
        {
            Forge(args, reply, GearBag(true), LordRow(_state.Table("dragon_knight"), "uid", _state.Uid), "forge_job_id", "dragon_knight", 8);
        }

        private void Forge(JsonObject args, Reply reply, (string items, string config, string wearer) bag, JsonObject forge, string jobField, string forgeTable, int eventType)
        {
            JsonArray scroll = LordConfigRow(bag.config + "_scroll", LordNum(args["scroll_id"]));
            JsonArray level0 = scroll == null ? null : EquipTable(bag.config + "_property").FirstOrDefault(r => LordNum(r[1]) == LordNum(scroll[2]) && LordNum(r[2]) == 0);
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            var cost = new System.Collections.Generic.Dictionary<long, long>();
            if (scroll != null)
            {
                cost[LordNum(scroll[1])] = 1;
            }
            EquipAdd(cost, scroll?[8] as JsonObject);
            bool instant = args["instant"]?.ToString() == "true";
            if (scroll == null || level0 == null || forge == null || LordNum(forge[jobField]) != 0
                || LordNum(user["steel"]) < LordNum(level0[5]) || cost.Any(c => LordCount(c.Key) < c.Value)
                || (instant && !LordGold(-GoldFor(LordNum(scroll[7]), "time_per_gold"), reply)))
            {
                LordFail(reply, 1905, "the scroll cannot be forged");
                return;
            }
            foreach (var c in cost)
            {
                LordTakeItem(c.Key, c.Value, reply);
            }
            LordSetUser(reply, "steel", LordNum(user["steel"]) - LordNum(level0[5]));
            if (instant)
            {
                GiveGear(reply, bag, LordNum(scroll[2]));
                return;
            }
            JsonObject trace = new JsonObject { ["scroll_id"] = LordNum(args["scroll_id"]), ["item_property_id"] = LordNum(scroll[2]).ToString() };
            if (forge["building_id"] != null)
            {
                trace["building_id"] = LordNum(forge["building_id"]);
            }
            forge[jobField] = LordNum(StartJob(reply, eventType, LordNum(scroll[7]), trace)["job_id"]);
            LordRows(reply.Set, forgeTable).Add(forge.DeepClone());
        }

        /// <summary>The knight's forge job over: its gear waits among the knight's uncollected ones, told by a "job_complete" push.</summary>
        private void FinishKnightForge(Reply reply, JsonObject job)
        {
            JsonObject knight = LordRow(_state.Table("dragon_knight"), "uid", LordNum(job["uid"]));
            if (knight == null || LordNum(knight["forge_job_id"]) != LordNum(job["job_id"]))
            {
                return;
            }
            knight["forge_job_id"] = 0;
            JsonArray waiting = knight["uncollected_equipments"] as JsonArray ?? new JsonArray();
            waiting.Add(LordNum((job["trace"] as JsonObject)?["item_property_id"]));
            knight["uncollected_equipments"] = waiting;
            LordRows(reply.Set, "dragon_knight").Add(knight.DeepClone());
            reply.Push.Add(new JsonObject { ["cmd"] = "job_complete", ["payload"] = new JsonObject { ["job_id"] = LordNum(job["job_id"]), ["event_type"] = 8 } });
        }

        /// <summary>
        /// Collects the gear waiting in the forge (its forge job over): the forge is emptied, and the gear
        /// comes into the bag.
        /// </summary>
        [ServerAction("Blacksmith:collect")]
        private void CollectForged(JsonObject args, Reply reply)
        {
            JsonObject forge = _state.Table("city_map").OfType<JsonObject>().FirstOrDefault(b => LordNum(b["building_id"]) == LordNum(args["building_id"]) && Text(b["type"]) == "forge");
            JsonObject held = (forge?["in_building"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(h => Text(h["type"]) == "equipment");
            if (held == null)
            {
                LordFail(reply, 1906, "nothing forged to collect");
                return;
            }
            forge["in_building"] = new JsonArray();
            LordRows(reply.Set, "city_map").Add(forge.DeepClone());
            GiveGear(reply, GearBag(false), LordNum(held["value"]));
        }

        /// <summary>Collects the first piece of gear the knight's forge made.</summary>
        [ServerAction("dragonKnight:collectEquip")]
        private void KnightCollect(JsonObject args, Reply reply)
        {
            JsonObject knight = LordRow(_state.Table("dragon_knight"), "uid", _state.Uid);
            JsonArray waiting = knight?["uncollected_equipments"] as JsonArray;
            if (waiting == null || waiting.Count == 0)
            {
                LordFail(reply, 1906, "nothing forged to collect");
                return;
            }
            long equipmentId = LordNum(waiting[0]);
            waiting.RemoveAt(0);
            LordRows(reply.Set, "dragon_knight").Add(knight.DeepClone());
            GiveGear(reply, GearBag(true), equipmentId);
        }

        /// <summary>A new piece of gear in the bag (a new row); answers its "equip_id" and "item_id".</summary>
        private void GiveGear(Reply reply, (string items, string config, string wearer) bag, long equipmentId)
        {
            JsonArray items = _state.Table(bag.items);
            long itemId = items.OfType<JsonObject>().Select(r => LordNum(r["item_id"])).DefaultIfEmpty(0).Max() + 1;
            JsonObject item = new JsonObject
            {
                ["uid"] = _state.Uid, ["item_id"] = itemId, ["equipment_id"] = equipmentId, ["enhanced"] = 0, ["equipped"] = false, ["gems"] = new JsonArray(),
            };
            items.Add(item);
            LordRows(reply.Set, bag.items).Add(item.DeepClone());
            reply.Payload = new JsonObject { ["equip_id"] = equipmentId, ["item_id"] = itemId };
        }

        /// <summary>The rows of a config table (as LordConfigRow finds it).</summary>
        private static System.Collections.Generic.IEnumerable<JsonArray> EquipTable(string table)
        {
            return (LordConfigTable(table) ?? new JsonObject()).Select(r => r.Value as JsonArray).Where(r => r != null).ToList();
        }

        /// <summary>Adds a Materials cell ({item id: amount}) to the sums.</summary>
        private static void EquipAdd(System.Collections.Generic.Dictionary<long, long> sums, JsonObject materials)
        {
            foreach (var m in materials ?? new JsonObject())
            {
                long id = LordNum(JsonValue.Create(m.Key));
                sums[id] = (sums.TryGetValue(id, out long n) ? n : 0) + LordNum(m.Value);
            }
        }

        /// <summary>The player's own piece of gear of the bag's table by its item id, or null.</summary>
        private JsonObject GearRow(long itemId, string items)
        {
            JsonObject item = LordRow(_state.Table(items), "item_id", itemId);
            return item != null && LordNum(item["uid"]) == _state.Uid ? item : null;
        }
    }
}
