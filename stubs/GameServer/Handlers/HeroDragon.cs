// Stand-in for the game server's hero and dragon actions: the hero council's cards ("legend" rows,
// the temple's "legend_temple" row), the dragon ("user_dragon", "dragon_skill") and the dragon knight
// ("dragon_knight", "dragon_knight_dungeon", "dragon_knight_talent", its arena's "user_dk_arena"). The
// seed's "hero_server" section holds what the server itself knows of the heroes (summon pool and costs,
// chip items, star costs), its "dragon_server" the dragon a new player's egg hatches into.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private JsonObject HeroRules
        {
            get { return _state.Section("hero_server"); }
        }

        private static long HdNum(JsonNode node)
        {
            double value;
            return node != null && double.TryParse(Text(node), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? (long)value : 0;
        }

        private static JsonObject HdRow(JsonArray table, string key, long value)
        {
            return table.OfType<JsonObject>().FirstOrDefault(r => HdNum(r[key]) == value);
        }

        /// <summary>The table's row of the player (keyed by "uid").</summary>
        private JsonObject HdMine(string table)
        {
            return HdRow(_state.Table(table), "uid", _state.Uid);
        }

        private static void HdSet(Reply reply, string table, JsonObject row)
        {
            JsonArray rows = reply.Set[table] as JsonArray;
            if (rows == null)
            {
                rows = new JsonArray();
                reply.Set[table] = rows;
            }
            rows.Add(row.DeepClone());
        }

        private static void HdError(Reply reply, int errno, string errmsg)
        {
            reply.Ok = 0;
            reply.Payload = new JsonObject { ["errno"] = errno, ["errmsg"] = errmsg };
        }

        /// <summary>Changes the count of an item in the bag (taking fails when too few); the row is answered.</summary>
        private bool HdItem(long itemId, long delta, Reply reply)
        {
            JsonObject row = BagRow(itemId);
            long count = (row == null ? 0 : HdNum(row["quantity"])) + delta;
            if (count < 0)
            {
                return false;
            }
            if (row == null)
            {
                row = new JsonObject { ["uid"] = _state.Uid, ["item_id"] = itemId };
                _state.Table("user_consumable").Add(row);
            }
            row["quantity"] = count;
            HdSet(reply, "user_consumable", row);
            return true;
        }

        #region hero council

        [ServerAction("Legend:getTempleInfo")]
        private void TempleInfo(JsonObject args, Reply reply)
        {
            reply.Set["legend_temple"] = _state.Table("legend_temple").DeepClone();
        }

        private JsonObject HeroCard(long legendId)
        {
            return _state.Table("legend").OfType<JsonObject>().FirstOrDefault(r => HdNum(r["uid"]) == _state.Uid && HdNum(r["legend_id"]) == legendId);
        }

        private long ChipItem(long legendId)
        {
            return HdNum(HeroRules["chip_items"]?[legendId.ToString()]);
        }

        /// <summary>A new hero card for the player, or its chips when the hero is owned already.</summary>
        private JsonObject GiveHero(long legendId, Reply reply)
        {
            if (HeroCard(legendId) != null)
            {
                long chips = HdNum(HeroRules["disband_chips"]);
                HdItem(ChipItem(legendId), chips, reply);
                return new JsonObject { ["type"] = "hero_to_chip", ["hero_id"] = legendId, ["item_id"] = ChipItem(legendId), ["num"] = chips };
            }
            JsonObject card = new JsonObject
            {
                ["uid"] = _state.Uid, ["legend_id"] = legendId, ["level"] = 1, ["xp"] = 0, ["current_level_xp"] = 0,
                ["star"] = 1, ["score"] = 0, ["position"] = 0,
            };
            _state.Table("legend").Add(card);
            HdSet(reply, "legend", card);
            return new JsonObject { ["type"] = "hero", ["hero_id"] = legendId, ["num"] = 1 };
        }

        /// <summary>
        /// The temple's summon ("type" 1 once, 2 ten times): the summon items are paid, the heroes come
        /// from the pool in turn, and the temple counts the summons.
        /// </summary>
        [ServerAction("Legend:templeSummon")]
        private void TempleSummon(JsonObject args, Reply reply)
        {
            long type = HdNum(args["type"]);
            int times = type == 2 ? 10 : 1;
            long cost = HdNum(HeroRules["summon_cost"]?[type.ToString()]);
            if (!HdItem(HdNum(HeroRules["summon_item"]), -cost, reply))
            {
                HdError(reply, 1201, "not enough summon items");
                return;
            }
            JsonObject temple = HdMine("legend_temple");
            JsonArray pool = HeroRules["pool"] as JsonArray ?? new JsonArray();
            JsonArray rewards = new JsonArray();
            for (int i = 0; i < times && pool.Count > 0; i++)
            {
                long count = HdNum(temple["special_summon_count"]);
                rewards.Add(GiveHero(HdNum(pool[(int)(count % pool.Count)]), reply));
                temple["special_summon_count"] = count + 1;
            }
            HdSet(reply, "legend_temple", temple);
            reply.Payload = new JsonObject { ["rewards"] = rewards };
        }

        /// <summary>Opens a hero card of the bag: the card goes, its hero (the item's "para1") comes, or its chips when owned.</summary>
        [ServerAction("Legend:openHeroCard")]
        private void OpenHeroCard(JsonObject args, Reply reply)
        {
            long itemId = HdNum(args["item_id"]);
            long legendId = HdNum(HdConfig("items", "id", null, itemId)?["para1"]);
            if (legendId <= 0 || !HdItem(itemId, -1, reply))
            {
                HdError(reply, 1205, "no such hero card");
                return;
            }
            reply.Payload = new JsonObject { ["rewards"] = new JsonArray(GiveHero(legendId, reply)) };
        }

        /// <summary>Summons a hero from its chips.</summary>
        [ServerAction("Legend:chipSummon")]
        private void ChipSummon(JsonObject args, Reply reply)
        {
            long legendId = HdNum(args["legend_id"]);
            if (HeroCard(legendId) != null || !HdItem(ChipItem(legendId), -HdNum(HeroRules["summon_chips"]), reply))
            {
                HdError(reply, 1202, "the hero cannot be summoned");
                return;
            }
            GiveHero(legendId, reply);
        }

        /// <summary>One more star for the hero, paid with its chips (the cost of its current star).</summary>
        [ServerAction("Legend:upgradeStar")]
        private void UpgradeStar(JsonObject args, Reply reply)
        {
            long legendId = HdNum(args["legend_id"]);
            JsonObject card = HeroCard(legendId);
            long star = card == null ? 0 : HdNum(card["star"]);
            if (card == null || !HdItem(ChipItem(legendId), -HdNum(HeroRules["star_chips"]?[star.ToString()]), reply))
            {
                HdError(reply, 1203, "not enough chips");
                return;
            }
            card["star"] = star + 1;
            HdSet(reply, "legend", card);
        }

        /// <summary>Seats the hero at its council position; the hero seated there before leaves it.</summary>
        [ServerAction("Legend:appointLegend")]
        private void AppointLegend(JsonObject args, Reply reply)
        {
            long position = HdNum(args["position"]);
            JsonObject card = HeroCard(HdNum(args["legend_id"]));
            if (card == null || position <= 0)
            {
                HdError(reply, 1204, "no such hero");
                return;
            }
            Resign(position, reply);
            card["position"] = position;
            HdSet(reply, "legend", card);
        }

        [ServerAction("Legend:resignLegend")]
        private void ResignLegend(JsonObject args, Reply reply)
        {
            Resign(HdNum(args["position"]), reply);
        }

        private void Resign(long position, Reply reply)
        {
            foreach (JsonObject card in _state.Table("legend").OfType<JsonObject>().Where(r => HdNum(r["uid"]) == _state.Uid && HdNum(r["position"]) == position).ToList())
            {
                card["position"] = 0;
                HdSet(reply, "legend", card);
            }
        }

        #endregion

        #region dragon

        private JsonObject DragonRules
        {
            get { return _state.Section("dragon_server"); }
        }

        /// <summary>
        /// The dragon hatched in the lair: the player's dragon row, as the rules give it, and the first
        /// level of each self-learned skill group (learn_method 0) whose dragon level it has; the
        /// client learns none of these itself (its skill screens open learned groups only).
        /// </summary>
        private void HatchDragon(Reply reply)
        {
            if (HdMine("user_dragon") != null)
            {
                return;
            }
            JsonObject dragon = (JsonObject)DragonRules["hatched"].DeepClone();
            dragon["uid"] = _state.Uid;
            _state.Table("user_dragon").Add(dragon);
            HdSet(reply, "user_dragon", dragon);
            foreach (var main in LordConfigTable("dragon_skill_main").Where(e => e.Key != "headers").Where(e => HdNum(e.Value[2]) == 1
                && HdNum(e.Value[4]) <= HdNum(dragon["level"]) && HdNum(HdConfig("dragon_skill_group", null, null, HdNum(e.Value[1]))?["learn_method"]) == 0))
            {
                JsonObject skill = new JsonObject { ["uid"] = _state.Uid, ["skill_id"] = long.Parse(main.Key) };
                _state.Table("dragon_skill").Add(skill);
                HdSet(reply, "dragon_skill", skill);
            }
        }

        [ServerAction("dragon:rename")]
        private void RenameDragon(JsonObject args, Reply reply)
        {
            JsonObject dragon = HdMine("user_dragon");
            string name = Text(args["name"]);
            if (dragon == null || string.IsNullOrEmpty(name))
            {
                HdError(reply, 1301, "no dragon or no name");
                return;
            }
            dragon["name"] = name;
            HdSet(reply, "user_dragon", dragon);
        }

        /// <summary>
        /// Learns the next level of a skill group (skill ids are group * 100 + level): its light or dark
        /// points are paid (and counted as spent on skills), the level replaces the one before, also on
        /// the skill bars.
        /// </summary>
        [ServerAction("dragon:upgradeSkill")]
        private void UpgradeDragonSkill(JsonObject args, Reply reply)
        {
            long skillId = HdNum(args["skill_id"]);
            JsonObject dragon = HdMine("user_dragon");
            JsonObject cost = DragonRules["skill_costs"]?[skillId.ToString()] as JsonObject;
            long light = HdNum(cost?["light"]);
            long dark = HdNum(cost?["dark"]);
            if (dragon == null || cost == null || HdNum(dragon["light_point"]) < light || HdNum(dragon["dark_point"]) < dark)
            {
                HdError(reply, 1302, "the skill cannot be learned");
                return;
            }
            dragon["light_point"] = HdNum(dragon["light_point"]) - light;
            dragon["dark_point"] = HdNum(dragon["dark_point"]) - dark;
            JsonObject spent = dragon["skill_cost"] as JsonObject ?? new JsonObject();
            spent["total_light_point"] = HdNum(spent["total_light_point"]) + light;
            spent["total_dark_point"] = HdNum(spent["total_dark_point"]) + dark;
            dragon["skill_cost"] = spent;
            JsonArray skills = _state.Table("dragon_skill");
            JsonObject before = skills.OfType<JsonObject>().FirstOrDefault(r => HdNum(r["uid"]) == _state.Uid && HdNum(r["skill_id"]) / 100 == skillId / 100);
            if (before != null)
            {
                skills.Remove(before);
                JsonArray del = reply.Del["dragon_skill"] as JsonArray ?? new JsonArray();
                del.Add(before.DeepClone());
                reply.Del["dragon_skill"] = del;
                foreach (JsonArray bar in (dragon["skills"] as JsonObject ?? new JsonObject()).Select(b => b.Value).OfType<JsonArray>())
                {
                    for (int i = 0; i < bar.Count; i++)
                    {
                        if (HdNum(bar[i]) == HdNum(before["skill_id"]))
                        {
                            bar[i] = skillId;
                        }
                    }
                }
            }
            JsonObject learned = new JsonObject { ["uid"] = _state.Uid, ["skill_id"] = skillId };
            skills.Add(learned);
            HdSet(reply, "dragon_skill", learned);
            HdSet(reply, "user_dragon", dragon);
        }

        /// <summary>One more star for the skill's group, paid with the items dragon_skill_enhance names for that star.</summary>
        [ServerAction("Dragon:upgradeSkillStar")]
        private void UpgradeSkillStar(JsonObject args, Reply reply)
        {
            JsonObject dragon = HdMine("user_dragon");
            string group = (HdNum(args["skill_id"]) / 100).ToString();
            JsonObject stars = dragon?["skill_stars"] as JsonObject ?? new JsonObject();
            JsonObject next = HdConfig("dragon_skill_enhance", "target_enhance_level", HdNum(stars[group]) + 1);
            if (dragon == null || next == null || !HdItem(HdNum(next["item_id"]), -HdNum(next["item_value"]), reply))
            {
                HdError(reply, 1306, "the skill cannot be enhanced");
                return;
            }
            stars[group] = HdNum(next["target_enhance_level"]);
            dragon["skill_stars"] = stars;
            HdSet(reply, "user_dragon", dragon);
        }

        /// <summary>The skills set up for one usage: {"skill_column": {usage: [skill ids, 0 for empty]}}.</summary>
        [ServerAction("dragon:updateSkillColumn")]
        private void UpdateSkillColumn(JsonObject args, Reply reply)
        {
            JsonObject dragon = HdMine("user_dragon");
            JsonObject columns = args["skill_column"] as JsonObject;
            if (dragon == null || columns == null)
            {
                HdError(reply, 1303, "no skill column");
                return;
            }
            JsonObject bars = dragon["skills"] as JsonObject ?? new JsonObject();
            foreach (var column in columns)
            {
                bars[column.Key] = new JsonArray((column.Value as JsonArray ?? new JsonArray()).Select(id => (JsonNode)HdNum(id)).Where(id => (long)id != 0).ToArray());
            }
            dragon["skills"] = bars;
            HdSet(reply, "user_dragon", dragon);
        }

        /// <summary>
        /// Embeds an emblem of the bag into a skill-bar emblem slot ("slot_id"), or empties the slot
        /// when "item_id" is 0. An emblem item's "properties" list the slots its pieces sit in; a piece
        /// must be free, and the emblem in the slot before goes back to the bag.
        /// </summary>
        [ServerAction("dragon:emblemEmbed")]
        private void EmblemEmbed(JsonObject args, Reply reply)
        {
            long itemId = HdNum(args["item_id"]);
            long slot = HdNum(args["slot_id"]);
            JsonArray bag = _state.Table("user_consumable");
            JsonObject emblem = itemId == 0 ? null : BagRow(itemId);
            JsonArray slots = emblem?["properties"] as JsonArray ?? new JsonArray();
            if (itemId != 0 && (emblem == null || HdNum(emblem["quantity"]) <= slots.Count || HdConfig("dragon_emblem", "item_id", itemId) == null))
            {
                HdError(reply, 1305, "no free emblem");
                return;
            }
            foreach (JsonObject row in bag.OfType<JsonObject>().Where(r => HdNum(r["uid"]) == _state.Uid && (r["properties"] as JsonArray)?.Any(s => HdNum(s) == slot) == true).ToList())
            {
                JsonArray held = (JsonArray)row["properties"];
                row["properties"] = new JsonArray(held.Where(s => HdNum(s) != slot).Select(s => (JsonNode)HdNum(s)).ToArray());
                HdSet(reply, "user_consumable", row);
            }
            if (emblem != null)
            {
                slots = emblem["properties"] as JsonArray ?? new JsonArray();
                slots.Add(slot);
                emblem["properties"] = slots;
                HdSet(reply, "user_consumable", emblem);
            }
        }

        /// <summary>The dragon's temperament (the client's tendency number: 0 normal, 1 pure, 2 shine, 3 swift, 4 ferocious).</summary>
        [ServerAction("Dragon:changeTendency")]
        private void ChangeTendency(JsonObject args, Reply reply)
        {
            JsonObject dragon = HdMine("user_dragon");
            string[] names = { "normal", "pure", "shine", "swift", "ferocious" };
            long tendency = HdNum(args["tendency"]);
            if (dragon == null || tendency < 0 || tendency >= names.Length)
            {
                HdError(reply, 1304, "no such tendency");
                return;
            }
            dragon["tendency"] = names[tendency];
            HdSet(reply, "user_dragon", dragon);
        }

        #endregion

        /// <summary>
        /// What a dragon or dragon knight item does when used: a rename item gives the name sent, an
        /// experience item adds its value to the knight's, who reaches each level of dragon_knight_level
        /// whose total experience it passes (with that level's talent points), a dungeon time item takes
        /// its seconds off the knight's dungeon run. False for other items.
        /// </summary>
        private bool DragonItemEffect(string type, JsonArray item, long amount, JsonObject args, Reply reply)
        {
            string table = type == "dragonrename" ? "user_dragon" : type == "dragon_knight_rename" || type == "dragon_knight_xp" || type == "dungeon_cd_speedup" ? "dragon_knight" : null;
            JsonObject row = table == null ? null : HdMine(table);
            if (row == null)
            {
                return false;
            }
            if (type == "dungeon_cd_speedup")
            {
                row["dungeon_end_time"] = HdNum(row["dungeon_end_time"]) - HdNum(item[3]) * amount;
            }
            else if (type == "dragon_knight_xp")
            {
                long xp = HdNum(row["xp"]) + HdNum(item[3]) * amount;
                row["xp"] = xp;
                for (JsonObject next; (next = HdConfig("dragon_knight_level", "dragon_knight_level", HdNum(row["level"]) + 1)) != null && xp >= HdNum(next["total_experience"]);)
                {
                    row["level"] = HdNum(next["dragon_knight_level"]);
                    row["talent_point"] = HdNum(row["talent_point"]) + HdNum(next["skill_points"]);
                }
            }
            else if (!string.IsNullOrEmpty(Text(args["name"])))
            {
                row["name"] = Text(args["name"]);
            }
            HdSet(reply, table, row);
            return true;
        }

        #region tavern legends

        /// <summary>The recruited legends and the slots for them, as the login answers them: {"legends": [rows], "slot_num": n}.</summary>
        private JsonObject LegendTable
        {
            get
            {
                JsonObject table = _state.Tables["user_legend"] as JsonObject;
                if (table == null)
                {
                    table = new JsonObject { ["legends"] = new JsonArray(), ["slot_num"] = 0 };
                    _state.Tables["user_legend"] = table;
                }
                return table;
            }
        }

        private JsonArray Legends
        {
            get { return (JsonArray)LegendTable["legends"]; }
        }

        [ServerAction("Legend:loadLegends")]
        private void LoadLegends(JsonObject args, Reply reply)
        {
            reply.Payload = LegendTable.DeepClone();
        }

        /// <summary>Recruits a legend at the tavern for its silver (the legend table's), while a slot is free.</summary>
        [ServerAction("Legend:recruit")]
        private void RecruitLegend(JsonObject args, Reply reply)
        {
            long legendId = HdNum(args["legend_config_id"]);
            JsonObject config = HdConfig("legend", null, null, legendId);
            long cost = HdNum(config?["Costs"]?["silver"]);
            JsonObject city = HdRow(_state.Table("user_city"), "city_id", HdNum(args["city_id"]));
            JsonObject resources = city?["resources"] as JsonObject;
            if (resources == null || cost <= 0 || HdNum(resources["silver"]) < cost || Legends.Count >= HdNum(LegendTable["slot_num"])
                || Legends.OfType<JsonObject>().Any(l => HdNum(l["legend_id"]) == legendId))
            {
                HdError(reply, 1401, "the legend cannot be recruited");
                return;
            }
            resources["silver"] = HdNum(resources["silver"]) - cost;
            HdSet(reply, "user_city", city);
            JsonObject legend = new JsonObject
            {
                ["legend_id"] = legendId, ["level"] = 1, ["xp"] = 0, ["power"] = HdNum(config["power"]), ["status"] = 0,
                ["skills"] = (config["Skills"] ?? new JsonArray()).DeepClone(),
            };
            Legends.Add(legend);
            HdSet(reply, "user_legend", legend);
        }

        /// <summary>Dismisses an idle legend.</summary>
        [ServerAction("Legend:disband")]
        private void DisbandLegend(JsonObject args, Reply reply)
        {
            JsonObject legend = Legends.OfType<JsonObject>().FirstOrDefault(l => HdNum(l["legend_id"]) == HdNum(args["legend_id"]));
            if (legend == null || HdNum(legend["status"]) != 0)
            {
                HdError(reply, 1402, "the legend cannot be dismissed");
                return;
            }
            Legends.Remove(legend);
            DelRow(reply, "user_legend", new JsonObject { ["legend_id"] = HdNum(legend["legend_id"]) });
        }

        #endregion

        #region dragon knight

        /// <summary>The player's first dragon knight, of the chosen gender (0 male, 1 female), at level 1, with its dungeon row (no run yet).</summary>
        [ServerAction("DragonKnight:summon")]
        private void SummonDragonKnight(JsonObject args, Reply reply)
        {
            long gender = HdNum(args["gender"]);
            if (HdMine("dragon_knight") != null || gender < 0 || gender > 1)
            {
                HdError(reply, 1501, "the dragon knight cannot be summoned");
                return;
            }
            JsonObject knight = new JsonObject
            {
                ["uid"] = _state.Uid, ["name"] = "Knight" + _state.Uid, ["gender"] = gender, ["level"] = 1, ["spirit"] = 0,
                ["talent_point"] = HdNum(HdConfig("dragon_knight_level", "dragon_knight_level", 1)?["skill_points"]),
                ["capacity"] = DungeonBagCapacity, ["bag_amount"] = DungeonBagSlots, ["max_dungeon_level"] = 0,
            };
            JsonObject dungeon = new JsonObject { ["uid"] = _state.Uid, ["level_id"] = 0, ["current_level"] = 0, ["force_quit_job_id"] = 0, ["bag"] = new JsonObject() };
            _state.Table("dragon_knight").Add(knight);
            _state.Table("dragon_knight_dungeon").Add(dungeon);
            HdSet(reply, "dragon_knight", knight);
            HdSet(reply, "dragon_knight_dungeon", dungeon);
        }

        /// <summary>
        /// Learns talent levels ("talent_list": internal ids of dragon_knight_talent rows), one talent
        /// point each: a level follows the one learned before (which it replaces) and needs one of its
        /// required talents (none for a root). A level of the profile's active talents
        /// (dragon_knight_talent_active's skill_id) joins the knight's "active_talents", ready to play.
        /// </summary>
        [ServerAction("DragonKnight:activeTalent")]
        private void ActiveTalent(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            JsonArray list = args["talent_list"] as JsonArray ?? new JsonArray();
            JsonArray table = _state.Table("dragon_knight_talent");
            var learned = table.OfType<JsonObject>().Where(r => HdNum(r["uid"]) == _state.Uid).ToList();
            if (knight == null || list.Count == 0 || HdNum(knight["talent_point"]) < list.Count)
            {
                HdError(reply, 1502, "not enough talent points");
                return;
            }
            foreach (JsonNode id in list)
            {
                JsonObject talent = HdConfig("dragon_knight_talent", "id", null, HdNum(id));
                JsonObject node = talent == null ? null : HdConfig("dragon_knight_talent_tree", "id", null, HdNum(talent["tree_id"]));
                long level = HdNum(talent?["level"]);
                JsonObject before = learned.FirstOrDefault(r => HdNum(r["tree_id"]) == HdNum(talent?["tree_id"]));
                JsonObject requires = talent?["Requirements"] as JsonObject;
                if (node == null || level != (before == null ? 1 : HdNum(before["level"]) + 1)
                    || (requires != null && requires.Count > 0 && !requires.Any(r => learned.Any(t => HdNum(t["talent_id"]) == HdNum(JsonValue.Create(r.Key))))))
                {
                    HdError(reply, 1503, "the talent cannot be learned");
                    return;
                }
                JsonObject active = knight["active_talents"] as JsonObject ?? new JsonObject();
                if (before != null)
                {
                    learned.Remove(before);
                    table.Remove(before);
                    JsonArray del = reply.Del["dragon_knight_talent"] as JsonArray ?? new JsonArray();
                    del.Add(new JsonObject { ["talent_id"] = HdNum(before["talent_id"]) });
                    reply.Del["dragon_knight_talent"] = del;
                    active.Remove(HdNum(before["talent_id"]).ToString());
                }
                if (HdConfig("dragon_knight_talent_active", "skill_id", HdNum(id)) != null)
                {
                    active[HdNum(id).ToString()] = new JsonObject { ["job_id"] = 0, ["active_time"] = 0 };
                }
                knight["active_talents"] = active;
                JsonObject row = new JsonObject { ["uid"] = _state.Uid, ["talent_id"] = HdNum(id), ["tree_id"] = HdNum(talent["tree_id"]), ["level"] = level, ["tree"] = HdNum(node["tree"]) };
                learned.Add(row);
                table.Add(row);
                HdSet(reply, "dragon_knight_talent", row);
                knight["talent_point"] = HdNum(knight["talent_point"]) - 1;
            }
            HdSet(reply, "dragon_knight", knight);
        }

        /// <summary>
        /// Plays one of the knight's active talents ("talent_id", in its "active_talents"), once its
        /// cool-down is over: the talent's cool-down (dragon_knight_talent's cd_time, seconds) starts,
        /// the time it may be played again being its "active_time".
        /// </summary>
        [ServerAction("DragonKnight:playTalent")]
        private void PlayTalent(JsonObject args, Reply reply)
        {
            JsonObject knight = HdMine("dragon_knight");
            long talentId = HdNum(args["talent_id"]);
            JsonObject active = knight?["active_talents"]?[talentId.ToString()] as JsonObject;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (active == null || HdNum(active["active_time"]) > now)
            {
                HdError(reply, 1505, "the talent cannot be played");
                return;
            }
            active["active_time"] = now + HdNum(HdConfig("dragon_knight_talent", null, null, talentId)?["cd_time"]);
            HdSet(reply, "dragon_knight", knight);
        }

        /// <summary>
        /// The knight's battle skills ("skills": {slot: talent id, 0 for an empty slot}), kept on its dungeon
        /// row: each a learned active skill (a talent of type 1), in one of the slots the knight's base
        /// (prop_dragon_knight_skill_equip_base_value) opens, none twice.
        /// </summary>
        [ServerAction("dragonKnight:setSkill")]
        private void SetDragonKnightSkill(JsonObject args, Reply reply)
        {
            JsonObject dungeon = HdMine("dragon_knight_dungeon");
            long slots = HdNum(HdConfig("game_config", "id", "prop_dragon_knight_skill_equip_base_value")?["value"]);
            JsonObject skills = new JsonObject();
            foreach (var pair in args["skills"] as JsonObject ?? new JsonObject())
            {
                long slot = HdNum(JsonValue.Create(pair.Key)), talentId = HdNum(pair.Value);
                if (talentId == 0)
                {
                    continue;
                }
                if (slot < 1 || slot > slots || HdNum(HdConfig("dragon_knight_talent", "id", null, talentId)?["type"]) != 1
                    || !_state.Table("dragon_knight_talent").OfType<JsonObject>().Any(t => HdNum(t["uid"]) == _state.Uid && HdNum(t["talent_id"]) == talentId)
                    || skills.Any(s => HdNum(s.Value) == talentId))
                {
                    dungeon = null;
                    break;
                }
                skills[slot.ToString()] = talentId;
            }
            if (dungeon == null)
            {
                HdError(reply, 1504, "the skills cannot be set");
                return;
            }
            dungeon["skills"] = skills;
            HdSet(reply, "dragon_knight_dungeon", dungeon);
        }

        /// <summary>The score a knight enters the arena with (the client's ranking rows assume it).</summary>
        private const long DkArenaStartScore = 1000;

        /// <summary>The dragon knight arena's season in the event list: running this week.</summary>
        private static JsonObject DkArenaSeason(long now)
        {
            return new JsonObject { ["start_time"] = now - EventDay, ["end_time"] = now + 6 * EventDay };
        }

        /// <summary>
        /// The player's arena standing: its "user_dk_arena" row (made at the starting score on the
        /// knight's first visit), its rank by score and the top ten ({"rank": n, "top_n": {rank: player}}).
        /// </summary>
        [ServerAction("dragonKnight:getDkArenaInfo")]
        private void DkArenaInfo(JsonObject args, Reply reply)
        {
            if (HdMine("dragon_knight") == null)
            {
                HdError(reply, 1601, "no dragon knight");
                return;
            }
            JsonArray table = _state.Table("user_dk_arena");
            JsonObject mine = DkArenaRow(_state.Uid);
            HdSet(reply, "user_dk_arena", mine);
            var ranked = table.OfType<JsonObject>().OrderByDescending(r => HdNum(r["score"])).ToList();
            JsonObject top = new JsonObject();
            for (int i = 0; i < ranked.Count && i < 10; i++)
            {
                JsonObject user = HdRow(_state.Table("user_info"), "uid", HdNum(ranked[i]["uid"]));
                top[(i + 1).ToString()] = new JsonObject
                {
                    ["uid"] = HdNum(ranked[i]["uid"]), ["name"] = user?["name"]?.DeepClone(), ["portrait"] = HdNum(user?["portrait"]), ["score"] = HdNum(ranked[i]["score"]),
                };
            }
            reply.Payload = new JsonObject { ["rank"] = ranked.IndexOf(mine) + 1, ["top_n"] = top };
        }

        /// <summary>
        /// Finds the player an arena opponent: the other knight nearest in arena score. A new try is
        /// counted (and paid, past the free ones of dk_arena_participate_cost); a pending fight is
        /// continued against the same opponent. Answers the opponent's uid and skills, and its rows.
        /// </summary>
        [ServerAction("dragonKnight:match")]
        private void DkArenaMatch(JsonObject args, Reply reply)
        {
            JsonObject mine = HdMine("user_dk_arena");
            if (mine != null && HdNum(mine["opp_uid"]) == 0)
            {
                JsonObject cost = HdConfig("dk_arena_participate_cost", "times", HdNum(mine["today_pvp_times"]) + 1);
                long found = _state.Table("dragon_knight").OfType<JsonObject>().Select(k => HdNum(k["uid"])).Where(uid => uid != _state.Uid)
                    .OrderBy(uid => Math.Abs(HdNum(DkArenaRow(uid)["score"]) - HdNum(mine["score"]))).FirstOrDefault();
                if (cost == null || found == 0)
                {
                    HdError(reply, 1602, "no arena match");
                    return;
                }
                if (!PayGold(reply, HdNum(cost["cost_gold"])))
                {
                    return;
                }
                mine["today_pvp_times"] = HdNum(mine["today_pvp_times"]) + 1;
                mine["opp_uid"] = found;
            }
            long oppUid = HdNum(mine?["opp_uid"]);
            if (oppUid == 0)
            {
                HdError(reply, 1602, "no arena match");
                return;
            }
            HdSet(reply, "user_dk_arena", mine);
            HdSet(reply, "user_dk_arena", DkArenaRow(oppUid));
            HdSet(reply, "dragon_knight", HdRow(_state.Table("dragon_knight"), "uid", oppUid));
            HdSet(reply, "user_info", HdRow(_state.Table("user_info"), "uid", oppUid));
            reply.Payload = new JsonObject { ["opp_uid"] = oppUid, ["opp_skill"] = HdRow(_state.Table("dragon_knight_dungeon"), "uid", oppUid)?["skills"]?.DeepClone() };
        }

        /// <summary>A knight's arena row, made at the starting score when it has none.</summary>
        private JsonObject DkArenaRow(long uid)
        {
            JsonObject row = HdRow(_state.Table("user_dk_arena"), "uid", uid);
            if (row == null)
            {
                row = new JsonObject { ["uid"] = uid, ["score"] = DkArenaStartScore, ["today_pvp_times"] = 0, ["stage_join_times"] = 0, ["stage_win_times"] = 0, ["stage_lose_times"] = 0 };
                _state.Table("user_dk_arena").Add(row);
            }
            return row;
        }

        /// <summary>
        /// The end of the pending arena fight, as the client fought it ("is_win": 0 lost, 1 won, 2 draw):
        /// both scores move by the rating rule (32 times the result less the chance the score gap gave),
        /// the fight counts among the player's tries, wins or losses, and the opponent is released.
        /// </summary>
        [ServerAction("dragonKnight:arenaBattle")]
        private void DkArenaBattle(JsonObject args, Reply reply)
        {
            JsonObject mine = HdMine("user_dk_arena");
            JsonObject opp = HdRow(_state.Table("user_dk_arena"), "uid", HdNum(mine?["opp_uid"]));
            if (opp == null)
            {
                HdError(reply, 1603, "no arena fight pending");
                return;
            }
            long win = HdNum(args["is_win"]);
            double chance = 1 / (1 + Math.Pow(10, (HdNum(opp["score"]) - HdNum(mine["score"])) / 400.0));
            long delta = (long)Math.Round(32 * ((win == 1 ? 1 : win == 2 ? 0.5 : 0) - chance));
            foreach (var (row, change) in new[] { (mine, delta), (opp, -delta) })
            {
                row["old_score"] = HdNum(row["score"]);
                row["score"] = HdNum(row["score"]) + change;
                row["max_score"] = Math.Max(HdNum(row["max_score"]), HdNum(row["score"]));
            }
            mine["opp_uid"] = 0;
            string[] counts = win == 2 ? new[] { "join" } : new[] { "join", win == 1 ? "win" : "lose" };
            foreach (string count in counts)
            {
                mine["stage_" + count + "_times"] = HdNum(mine["stage_" + count + "_times"]) + 1;
                mine["total_" + count + "_times"] = HdNum(mine["total_" + count + "_times"]) + 1;
            }
            HdSet(reply, "user_dk_arena", mine);
            HdSet(reply, "user_dk_arena", opp);
        }

        /// <summary>The arena opponent's talents learned, by tree ({"talent": {tree: count}}), for the fight's result.</summary>
        [ServerAction("dragonKnight:getPvpCompareInfo")]
        private void DkPvpCompareInfo(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["talent"] = DkTalentsByTree(HdNum(args["opp_uid"])) };
        }

        /// <summary>A knight's talents learned, by tree ({tree: count}).</summary>
        private JsonObject DkTalentsByTree(long uid)
        {
            JsonObject talent = new JsonObject();
            foreach (var tree in _state.Table("dragon_knight_talent").OfType<JsonObject>().Where(t => HdNum(t["uid"]) == uid).GroupBy(t => HdNum(t["tree"])))
            {
                talent[tree.Key.ToString()] = tree.Count();
            }
            return talent;
        }

        /// <summary>A knight's player's, knight's and arena rows, answered for a rival shown or fought.</summary>
        private void DkKnightRows(Reply reply, long uid)
        {
            HdSet(reply, "user_info", HdRow(_state.Table("user_info"), "uid", uid));
            HdSet(reply, "dragon_knight", HdRow(_state.Table("dragon_knight"), "uid", uid));
            HdSet(reply, "user_dk_arena", DkArenaRow(uid));
        }

        /// <summary>The arena's skill setting: the player's dungeon row, with the battle skills set.</summary>
        [ServerAction("dragonKnight:getArenaDungeonInfo")]
        private void DkArenaDungeonInfo(JsonObject args, Reply reply)
        {
            JsonObject dungeon = HdMine("dragon_knight_dungeon");
            if (dungeon == null)
            {
                HdError(reply, 1601, "no dragon knight");
                return;
            }
            HdSet(reply, "dragon_knight_dungeon", dungeon);
        }

        /// <summary>
        /// A ranked knight's comparison (the arena ranking's row tapped, "opp_uid"): its player's,
        /// knight's and arena rows, and its talents learned by tree.
        /// </summary>
        [ServerAction("dragonKnight:getDkCompareInfo")]
        private void DkCompareInfo(JsonObject args, Reply reply)
        {
            long uid = HdNum(args["opp_uid"]);
            JsonObject knight = HdRow(_state.Table("dragon_knight"), "uid", uid);
            if (knight == null)
            {
                HdError(reply, 1601, "no dragon knight");
                return;
            }
            DkKnightRows(reply, uid);
            DkPvpCompareInfo(args, reply);
        }

        /// <summary>
        /// An arena title's reward ("step_id": dk_arena_title_reward's id), once the knight's best score
        /// ("max_score") has reached the title's score_min: its items, and the title counted as claimed.
        /// </summary>
        [ServerAction("dragonKnight:receiveTitleRewards")]
        private void DkReceiveTitleRewards(JsonObject args, Reply reply)
        {
            JsonObject mine = HdMine("user_dk_arena");
            JsonObject title = HdConfig("dk_arena_title_reward", "id", Text(args["step_id"]));
            JsonArray claimed = mine?["claimed"] as JsonArray ?? new JsonArray();
            if (title == null || mine == null || HdNum(mine["max_score"]) < HdNum(title["score_min"]) || claimed.Any(c => Text(c) == Text(title["id"])))
            {
                HdError(reply, 1604, "the title reward cannot be claimed");
                return;
            }
            foreach (var item in title["Rewards"] as JsonObject ?? new JsonObject())
            {
                HdItem(long.Parse(item.Key), HdNum(item.Value), reply);
            }
            claimed.Add(Text(title["id"]));
            mine["claimed"] = claimed;
            HdSet(reply, "user_dk_arena", mine);
        }

        /// <summary>
        /// A row of the game's config table (Assets/StreamingAssets/Config/name.json, which the server
        /// shares with the client) as {column: value}: the one of that internal id, or else the first
        /// whose column holds the value.
        /// </summary>
        private static JsonObject HdConfig(string table, string column, object value, long internalId = 0)
        {
            for (var dir = new System.IO.DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = System.IO.Path.Combine(dir.FullName, "Assets", "StreamingAssets", "Config", table + ".json");
                if (!System.IO.File.Exists(path))
                {
                    continue;
                }
                JsonObject config = JsonNode.Parse(System.IO.File.ReadAllText(path)) as JsonObject;
                JsonArray headers = config?["headers"] as JsonArray;
                if (headers == null)
                {
                    return null;
                }
                foreach (var entry in config.Where(e => e.Key != "headers"))
                {
                    JsonArray cells = entry.Value as JsonArray;
                    if (cells == null)
                    {
                        continue;
                    }
                    JsonObject row = new JsonObject();
                    for (int i = 0; i < headers.Count && i < cells.Count; i++)
                    {
                        row[Text(headers[i])] = cells[i]?.DeepClone();
                    }
                    if (internalId != 0 ? entry.Key == internalId.ToString() : Text(row[column]) == value?.ToString())
                    {
                        return row;
                    }
                }
                return null;
            }
            return null;
        }

        #endregion
    }
}
