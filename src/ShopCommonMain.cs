/*
 * Describes one item offered by a common shop together with its optional unlock rule. The formula
 * column is split by UpdateCondition into a key and a value. MeetCondition compares the value with
 * the player's Dragon Knight progress or Merlin tower progress. LocCondition turns the rule into
 * localized restriction text.
 */
using System;
using System.Collections.Generic;

public class ShopCommonMain
{
	public long internalId;

	[ConfigAttribute(Name = "id")]
	public string id;

	[ConfigAttribute(Name = "group_id")]
	public long group_id;

	[ConfigAttribute(Name = "item_id")]
	public long item_id;

	[ConfigAttribute(Name = "item_value")]
	public int item_value;
	
	[ConfigAttribute(Name = "category_id")]
	public long category_id;

	[ConfigAttribute(Name = "priority")]
	public int priority;

	[ConfigAttribute(Name = "cost_coin")]
	public string cost_coin;
	
	[ConfigAttribute(Name = "cost_item_id")]
	public long req_item_id;

	[ConfigAttribute(Name = "cost_value")]
	public int req_value;

	[ConfigAttribute(Name = "formula")]
    public string formula;

	[ConfigAttribute(Name = "refresh_time")]
	public int refresh_time;

	[ConfigAttribute(Name = "refresh_num")]
	public int refresh_num;

    /// <summary>
    /// Both stay null until UpdateCondition runs. A null key lands in the default case of both
    /// switches, so MeetCondition then returns true and LocCondition returns an empty string.
    /// </summary>
    public string conditionKey;
    public string conditionValue;

    public void UpdateCondition()
    {
        if (!string.IsNullOrEmpty(this.formula))
        {
            // Splits on '=' and trims both sides, so "dk_level = 10" gives key "dk_level" and
            // value "10". A non-empty formula must contain '=', because index 1 throws otherwise.
            var strs_condition = formula.Split('=');
            conditionKey = strs_condition[0].Trim();
            conditionValue = strs_condition[1].Trim();
        }
        else
        {
            conditionKey = string.Empty;
            conditionValue = string.Empty;
        }
    }

    public bool MeetCondition
    {
        get 
        {
            switch (conditionKey)
            {
                case "dk_dungeon_layer":
                    int dkLayer;
                    // A value that fails to parse leaves the target at 0, so any dungeon level of
                    // 0 or more passes.
                    int.TryParse(conditionValue, out dkLayer);
                    if (DragonKnightUtils.MaxDungeonLevel >= dkLayer)
                    {
                        return true;
                    }
                    break;

                case "dk_level":
                    //  等级限制
                    int dkLevel;
                    int.TryParse(conditionValue, out dkLevel);
                    // For example, with the rule dk_level = 10, a Dragon Knight level of 12 passes
                    // and a level of 9 falls through to false.
                    if (DragonKnightUtils.GetLevel() >= dkLevel)
                    {
                        return true;
                    }
                    break;

                case "magic_tower_layer":
                    int magic_level;
                    int.TryParse(conditionValue, out magic_level);
                    if (ShopCommonPayload.Instance.MaxMerlinTowerLevel >= magic_level)
                    {
                        return true;
                    }
                    break;
                default:
                break;
            }
            // Only an empty key passes without a check. A non-empty key that matches no case
            // always fails.
            if (string.IsNullOrEmpty(conditionKey)) return true;
            return false;
        }
    }

    public string LocCondition
    {
        get
        {
            switch (conditionKey)
            {
                case "dk_dungeon_layer":
                    // The raw condition value fills placeholder "0" of each restriction message.
                    return I2.Loc.ScriptLocalization.GetWithPara("dragon_knight_store_item_restriction_status",new Dictionary<string,string>(){{"0",conditionValue}},true);
                case "dk_level":
                    return I2.Loc.ScriptLocalization.GetWithPara("dragon_knight_store_item_restriction_dk_level",new Dictionary<string,string>(){{"0",conditionValue}},true);
                case "magic_tower_layer":
                    return I2.Loc.ScriptLocalization.GetWithPara("tower_shop_floors_cleared_status", new Dictionary<string, string>() { { "0", conditionValue } }, true);
                default:
                    return string.Empty;
            }
        }
    }
}
