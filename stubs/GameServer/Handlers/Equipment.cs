// Stand-in for the game server's equipment and gem actions: the lord's gear ("user_inventory" rows: item_id,
// equipment_id of hero_equipment_main.json, enhanced, equipped) and what the hero wears (user_hero
// "equipments": slot type to item id); answers the changed rows in the sections DBManager routes.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>Puts a piece of gear on the hero, into the empty slot of its type.</summary>
        [ServerAction("Hero:equip")]
        private void HeroEquip(JsonObject args, Reply reply)
        {
            JsonObject hero = LordRow(_state.Table("user_hero"), "uid", _state.Uid);
            JsonObject item = GearRow(LordNum(args["item_id"]));
            JsonObject slots = hero?["equipments"] as JsonObject ?? new JsonObject();
            string type = item == null ? null : LordNum(LordConfigRow("hero_equipment_main", LordNum(item["equipment_id"]))?[2]).ToString();
            if (hero == null || item == null || type == "0" || item["equipped"]?.GetValue<bool>() == true || LordNum(slots[type]) > 0)
            {
                LordFail(reply, 1901, "the gear cannot be equipped");
                return;
            }
            slots[type] = LordNum(item["item_id"]);
            hero["equipments"] = slots;
            item["equipped"] = true;
            LordRows(reply.Set, "user_inventory").Add(item.DeepClone());
            LordRows(reply.Set, "user_hero").Add(hero.DeepClone());
        }

        /// <summary>Takes a worn piece of gear off: its slot is empty again.</summary>
        [ServerAction("Hero:unequip")]
        private void HeroUnequip(JsonObject args, Reply reply)
        {
            JsonObject hero = LordRow(_state.Table("user_hero"), "uid", _state.Uid);
            JsonObject item = GearRow(LordNum(args["item_id"]));
            JsonObject slots = hero?["equipments"] as JsonObject;
            string type = slots?.FirstOrDefault(s => item != null && LordNum(s.Value) == LordNum(item["item_id"])).Key;
            if (item == null || type == null)
            {
                LordFail(reply, 1902, "the gear is not worn");
                return;
            }
            slots.Remove(type);
            item["equipped"] = false;
            LordRows(reply.Set, "user_inventory").Add(item.DeepClone());
            LordRows(reply.Set, "user_hero").Add(hero.DeepClone());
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
            JsonObject item = LordNum(args["inventory_type"]) == 1 ? GearRow(LordNum(args["inventory_id"])) : null;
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

        /// <summary>The player's own piece of gear by its item id, or null.</summary>
        private JsonObject GearRow(long itemId)
        {
            JsonObject item = LordRow(_state.Table("user_inventory"), "item_id", itemId);
            return item != null && LordNum(item["uid"]) == _state.Uid ? item : null;
        }
    }
}
