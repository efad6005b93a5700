// Stand-in for the game server's actions on the tavern's legends ("user_legend"): a skill raised a
// level, experience potions drunk (the hero council's experience items too, by a hero card), a
// further tavern slot bought, legends devoured by another, and a summoned hero card shared in the
// kingdom's chat. Loading, recruiting and dismissing stand with the hero actions
// (HeroDragon.cs); the seed's "legend_server" section holds the skill points a lord has and the
// seconds one takes to come back.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private JsonObject LegendRules
        {
            get { return _state.Section("legend_server"); }
        }

        private JsonObject LegendRow(long legendId)
        {
            return Legends.OfType<JsonObject>().FirstOrDefault(l => HdNum(l["legend_id"]) == legendId);
        }

        /// <summary>The legend's level for its experience: the highest of legend_point whose total_xp it has.</summary>
        private static long LegendLevel(long xp)
        {
            JsonObject table = LordConfigTable("legend_point");
            JsonArray headers = (JsonArray)table["headers"];
            int level = headers.Select(Text).ToList().IndexOf("legend_level");
            int total = headers.Select(Text).ToList().IndexOf("total_xp");
            return table.Where(e => e.Key != "headers").Select(e => (JsonArray)e.Value)
                .Where(row => HdNum(row[total]) <= xp).Select(row => HdNum(row[level])).DefaultIfEmpty(1).Max();
        }

        private static void GainLegendXp(JsonObject legend, long xp)
        {
            legend["xp"] = HdNum(legend["xp"]) + xp;
            legend["level"] = LegendLevel(HdNum(legend["xp"]));
        }

        /// <summary>
        /// Raises a legend's skill to the level skill_id names (a row of legend_skill whose id ends in
        /// the level after the one the legend has), for its silver and skill points; the points spent
        /// come back one by one, so the time all are back moves on by their seconds.
        /// </summary>
        [ServerAction("Legend:upgradeSkill")]
        private void UpgradeLegendSkill(JsonObject args, Reply reply)
        {
            JsonObject legend = LegendRow(HdNum(args["legend_id"]));
            long nextId = HdNum(args["skill_id"]);
            JsonObject next = HdConfig("legend_skill", null, null, nextId);
            JsonArray skills = legend?["skills"] as JsonArray;
            string id = Text(next?["id"]);
            string current = id.Substring(0, id.LastIndexOf('_') + 1) + (HdNum(next?["level"]) - 1);
            int index = skills == null ? -1 : skills.Select(s => Text(HdConfig("legend_skill", null, null, HdNum(s))?["id"])).ToList().IndexOf(current);

            JsonObject user = HdMine("user_info");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long seconds = HdNum(LegendRules["skill_point_seconds"]);
            long recover = Math.Max(now, HdNum(user["skill_point_recover_time"]));
            long missing = (recover - now + seconds - 1) / seconds;
            long points = HdNum(next?["skill_points"]);
            if (index < 0 || HdNum(legend["status"]) != 0 || HdNum(legend["level"]) < HdNum(next["general_level"])
                || HdNum(LegendRules["skill_points"]) - missing < points
                || !PayCost(reply, CityResources.Select(r => (double)HdNum(next["Costs"]?[r])).ToArray(), 0))
            {
                HdError(reply, 1403, "the skill cannot be upgraded");
                return;
            }
            skills[index] = nextId;
            user["skill_point_recover_time"] = recover + points * seconds;
            HdSet(reply, "user_info", user);
            HdSet(reply, "user_legend", legend);
        }

        /// <summary>
        /// Gives the experience of the items named in items ({item id: count}), taken from the bag: a
        /// tavern legend's potions (heroxp) to that legend, the hero council's experience items
        /// (parliament_hero_exp) to the hero card of that id.
        /// </summary>
        [ServerAction("Item:useMultiConsumableItem")]
        private void UseExperienceItems(JsonObject args, Reply reply)
        {
            JsonObject items = args["items"] as JsonObject;
            var potions = (items ?? new JsonObject()).Select(i => new { id = HdNum(i.Key), count = HdNum(i.Value) })
                .Select(i => new { i.id, i.count, row = HdConfig("items", null, null, i.id) }).ToList();
            string type = Text(potions.FirstOrDefault()?.row?["type"]);
            JsonObject target = type == "heroxp" ? LegendRow(HdNum(args["legend_id"])) : type == "parliament_hero_exp" ? HeroCard(HdNum(args["legend_id"])) : null;
            if (target == null || potions.Any(p => p.count < 0 || Text(p.row?["type"]) != type
                || HdNum(BagRow(p.id)?["quantity"]) < p.count))
            {
                HdError(reply, 1404, "the potions cannot be used");
                return;
            }
            long xp = 0;
            foreach (var potion in potions)
            {
                HdItem(potion.id, -potion.count, reply);
                xp += HdNum(potion.row["value"]) * potion.count;
            }
            if (type == "heroxp")
            {
                GainLegendXp(target, xp);
                HdSet(reply, "user_legend", target);
                return;
            }
            // A hero card goes up a level while the experience of this level reaches the next level's
            // (parliament_hero_level's, at its quality's rate), up to its quality's last level.
            JsonObject quality = HdConfig("parliament_hero_quality", null, null, HdNum(HdConfig("parliament_hero", null, null, HdNum(target["legend_id"]))?["quality"]));
            double rate = CityReal(quality?["exp_req_rate"]);
            long level = HdNum(target["level"]);
            long current = HdNum(target["current_level_xp"]) + xp;
            for (JsonObject next; level < HdNum(quality?["max_level"]) && (next = HdConfig("parliament_hero_level", "level", level + 1)) != null
                && current >= (long)Math.Ceiling(HdNum(next["exp_req"]) * rate);)
            {
                current -= (long)Math.Ceiling(HdNum(next["exp_req"]) * rate);
                level++;
            }
            target["level"] = level;
            target["xp"] = HdNum(target["xp"]) + xp;
            target["current_level_xp"] = current;
            HdSet(reply, "legend", target);
        }

        /// <summary>
        /// One more tavern slot (the hero chamber's add button): the next slot's row of legend_slots
        /// ("legend_slot_N"), paid with its gold; answers the new slot count. Refused past the last
        /// slot or when the gold falls short.
        /// </summary>
        [ServerAction("Legend:unlockTavernSlot")]
        private void UnlockTavernSlot(JsonObject args, Reply reply)
        {
            long next = HdNum(LegendTable["slot_num"]) + 1;
            JsonObject slot = HdConfig("legend_slots", "id", "legend_slot_" + next);
            if (slot == null)
            {
                HdError(reply, 1406, "no more tavern slots");
                return;
            }
            if (!PayGold(reply, HdNum(slot["gold"])))
            {
                return;
            }
            LegendTable["slot_num"] = next;
            reply.Set["user_legend"] = new JsonObject { ["legends"] = new JsonArray(), ["slot_num"] = next };
        }

        /// <summary>A kingdom's chat channel is this and the kingdom's id (as the client numbers it).</summary>
        private const long KingdomChatChannelBase = 1000000000L;

        /// <summary>
        /// The summon result's share (its announce popup agreed to): the heroes named ("legend_ids"),
        /// hero cards of the player of the announced quality (parliament_hero_summon_announce_quality)
        /// not shared before, are told in the kingdom's chat, the server's notice there (sender 0, so
        /// the sharer's client shows it too) under the lord's name, as the "chat_message" push; the
        /// sharer gets the announce reward (the item parliament_hero_summon_announce_reward_id names, as
        /// many as its _value).
        /// </summary>
        [ServerAction("legend:showoffLegend")]
        private void ShowoffLegend(JsonObject args, Reply reply)
        {
            long quality = HdNum(HdConfig("game_config", "id", "parliament_hero_summon_announce_quality")?["value"]);
            var cards = ((args["legend_ids"] as JsonArray) ?? new JsonArray()).Select(id => HeroCard(HdNum(id))).ToList();
            if (cards.Count == 0 || cards.Any(c => c == null || c["shown_off"] != null
                || HdNum(HdConfig("parliament_hero", null, null, HdNum(c["legend_id"]))?["quality"]) < quality))
            {
                HdError(reply, 1207, "the heroes cannot be shown off");
                return;
            }
            JsonObject user = HdMine("user_info");
            foreach (JsonObject card in cards)
            {
                card["shown_off"] = true;
                QueuePush("chat_message", new JsonObject
                {
                    ["uid"] = 0, ["name"] = (user?["name"] ?? "").DeepClone(), ["icon"] = HdNum(user?["portrait"]),
                    ["to_channel"] = KingdomChatChannelBase + HdNum(user?["world_id"]), ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["loc_key"] = "tavern_lucky_star_hero_broadcast_description",
                    ["loc_param"] = new JsonObject { ["0"] = Text(HdConfig("parliament_hero", null, null, HdNum(card["legend_id"]))?["name"]) },
                });
            }
            string reward = DgConfigKey("items", "id", Text(HdConfig("game_config", "id", "parliament_hero_summon_announce_reward_id")?["value"]));
            HdItem(long.Parse(reward), HdNum(HdConfig("game_config", "id", "parliament_hero_summon_announce_reward_value")?["value"]), reply);
        }

        /// <summary>A legend devours other idle legends of the player (devoured_legends) and takes their experience; they are gone.</summary>
        [ServerAction("Legend:devour")]
        private void DevourLegends(JsonObject args, Reply reply)
        {
            JsonObject legend = LegendRow(HdNum(args["legend_id"]));
            var devoured = ((args["devoured_legends"] as JsonArray) ?? new JsonArray()).Select(id => LegendRow(HdNum(id))).ToList();
            if (legend == null || devoured.Count == 0 || devoured.Any(d => d == null || d == legend || HdNum(d["status"]) != 0)
                || devoured.Distinct().Count() != devoured.Count)
            {
                HdError(reply, 1405, "the legends cannot be devoured");
                return;
            }
            foreach (JsonObject d in devoured)
            {
                GainLegendXp(legend, HdNum(d["xp"]));
                Legends.Remove(d);
                DelRow(reply, "user_legend", new JsonObject { ["legend_id"] = HdNum(d["legend_id"]) });
            }
            HdSet(reply, "user_legend", legend);
        }
    }
}
