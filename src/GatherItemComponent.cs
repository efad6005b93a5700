using UnityEngine;
using System.Collections;

/// <summary>
/// Builds the icon list for a gather report in a fixed order: dragon XP and light power, item
/// rewards, kingdom coin, then blessing. It feeds the list to icons and repositions the table.
/// </summary>
public class GatherItemComponent : ComponentRenderBase
{
    public IconListComponent icons;
    public UITable table;


    public override void Init()
    {
        base.Init();

        // data must be a GatherItemComponentData, because _data is used without a null check.
        GatherItemComponentData _data = data as GatherItemComponentData;

        var _iconElementList = new System.Collections.Generic.List<IconData>();
        // dragon_attr must hold both "dragon_exp" and "light" entries.
        if (null != _data.dragon_attr)
        {
            var _exp = new IconData("Texture/ItemIcons/item_dragon_exp", new string[] { I2.Loc.ScriptLocalization.Get("id_dragon_xp",true), _data.dragon_attr["dragon_exp"].ToString() });
            _iconElementList.Add(_exp);

            var _light = new IconData("Texture/Dragon/icon_dragon_power_light", new string[] { I2.Loc.ScriptLocalization.Get("id_dragon_light_power",true), _data.dragon_attr["light"].ToString() });
            _iconElementList.Add(_light);
        }

        if (null != _data.rewards)
        {
            // Keys are item IDs and values are amounts. Unknown items are skipped, and an amount
            // of 5 shows as "X5".
            foreach (DictionaryEntry _de in _data.rewards)
            {
                long _tmpItemKey = 0;
                DB.DatabaseTools.UpdateData(_de.Key.ToString(),ref _tmpItemKey);
                var _item = ConfigManager.inst.DB_Items.GetItem(_tmpItemKey);

                if (null != _item)
                {
                    var _icon = new IconData(_item.ImagePath, new string[] { _item.LocName, "X" + _de.Value.ToString() });
                    // The item's internal ID is attached to the icon through Data.
                    _icon.Data = _item.internalId;
                    _iconElementList.Add(_icon);
                }
            }
        }
        if(_data.param != null && _data.param.ContainsKey("kingdom_coin"))
        {
            int _num = 0;
            DB.DatabaseTools.UpdateData(_data.param["kingdom_coin"].ToString(), ref _num);
            // The coin count is parsed to an int and prefixed with "X"; the blessing below is
            // parsed to a long and shown without a prefix.
            var _item = new IconData("Texture/Alliance/kingdom_coin", new string[] { Utils.XLAT("throne_treasury_currency_name"), "X" + _num });
            _iconElementList.Add(_item);
        }
        
        if (_data.param != null && _data.param.ContainsKey("blessing"))
        {
            long _num = 0;
            DB.DatabaseTools.UpdateData(_data.param["blessing"].ToString(), ref _num);
            var _item = new IconData("Texture/ItemIcons/item_sanctuary_blessing", new string[] { Utils.XLAT("sanctum_blessing_value_name"), _num.ToString()});
            _iconElementList.Add(_item);
        }

        icons.FeedData(new IconListComponentData(_iconElementList));

        // Runs after the icons are fed, so the table lays out the new content.
        table.Reposition();
    }
}
