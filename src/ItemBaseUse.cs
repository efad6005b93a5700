/*
 * Base for item use. An instance holds an item or shop id, numeric or string, and lazily resolves
 * ItemStaticInfo and ShopStaticInfo from config. Create picks the subclass by item type. UseItem
 * goes to NormalUse, which asks Check how the item is used. DirectlyUse consumes one. BatchUse
 * opens a quantity popup when more than one is owned and otherwise consumes one. Custom, and every
 * other result, goes to the subclass's CustomUse.
 */
using System;
using UnityEngine;
using UI;

/// <summary>
/// item Use Class
/// </summary>
public class ItemBaseUse
{
    /// <summary>
    /// Check returns NotUse when CanUse is false or the type is not listed. NormalUse still routes
    /// NotUse to CustomUse.
    /// </summary>
    public enum UseType
    {
        NotUse = 0,
        DirectlyUse,
        BatchUse,
        Custom,
    }

    /// <summary>
    /// Each constructor fills only its own pair: the string constructor sets item_id/shop_id and
    /// the numeric one sets item_internal/shop_internal.
    /// </summary>
    protected string item_id;
    protected string shop_id;
    protected long item_internal;
    protected long shop_internal;
    protected ItemStaticInfo _info;
    protected ShopStaticInfo _shopInfo;

    /// <summary>
    /// With isShopItem the id moves to shop_internal and item_internal is zeroed. For example,
    /// (5001, true) gives shop_internal 5001 and item_internal 0.
    /// </summary>
    public ItemBaseUse(long id, bool isShopItem = false)
    {
        item_internal = id;
        if (isShopItem)
        {
            shop_internal = id;
            item_internal = 0;
        }
    }

    /// <summary>
    /// Same as the numeric form: with isShopItem the id becomes shop_id and item_id is emptied.
    /// </summary>
    public ItemBaseUse(string id, bool isShopItem = false)
    {
        item_id = id;
        if (isShopItem)
        {
            shop_id = id;
            item_id = string.Empty;
        }
    }

    /// <summary>
    /// Resolution order is item_internal, then item_id, then the item named by ShopInfo. The result
    /// is cached only once non-null, so a failed lookup is retried on each access.
    /// </summary>
    public ItemStaticInfo Info
    {
        get
        {
            if (_info == null)
            {
                if (item_internal > 0)
                {
                    _info = ConfigManager.inst.DB_Items.GetItem(item_internal);
                }

                if (!string.IsNullOrEmpty(item_id))
                {
                    _info = ConfigManager.inst.DB_Items.GetItem(item_id);
                }

                if (_info == null && ShopInfo != null)
                {
                    _info = ConfigManager.inst.DB_Items.GetItem(ShopInfo.Item_InternalId);
                }
            }
            return _info;
        }
    }

    /// <summary>
    /// Looks up the shop entry from shop_id or shop_internal. If neither finds one, it searches for
    /// the shop entry selling the item. Like Info, a null result is not cached.
    /// </summary>
    public ShopStaticInfo ShopInfo
    {
        get
        {
            if (_shopInfo == null)
            {
                if (!string.IsNullOrEmpty(shop_id))
                {
                    _shopInfo = ConfigManager.inst.DB_Shop.GetShopData(shop_id);
                }

                if (shop_internal > 0)
                {
                    _shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shop_internal);
                }

                if (_shopInfo == null)
                {
                    if (item_internal > 0)
                    {
                        _shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(item_internal);
                    }
                    if (!string.IsNullOrEmpty(item_id))
                    {
                        ItemStaticInfo item_info = ConfigManager.inst.DB_Items.GetItem(item_id);
                        _shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(item_info.internalId);
                    }
                }
            }
            return _shopInfo;
        }
    }

    /// <summary>
    /// Use item, it is the entry to Use item. You can override "CustomUse" method to impl your special use logic
    /// </summary>
    public virtual void UseItem(System.Action<bool, object> resultHandler = null)
    {
        NormalUse(resultHandler);
    }

    protected void NormalUse(System.Action<bool, object> resultHandler = null)
    {
        // The plan comes from config by item type, not from the subclass; subclasses take part
        // only through CustomUse or by overriding UseItem.
        UseType used = Check(Info.internalId);
        switch (used)
        {
            case UseType.DirectlyUse:
                DirectlyUse(resultHandler);
                break;
            case UseType.BatchUse:
                // Count is re-read from ItemBag. With 3 owned the quantity popup opens; with 1
                // owned one item is used without it.
                if (Count > 1)
                {
                    ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
                    param.item_id = Info.internalId;
                    UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
                }
                else
                {
                    ItemBag.Instance.UseItem(Info.internalId, 1, null, resultHandler);
                }
                break;
            // NotUse lands in default as well, so an item Check rejects still reaches CustomUse.
            case UseType.Custom:
            default:
                CustomUse(resultHandler);
                break;
        }
    }

    protected void DirectlyUse(System.Action<bool, object> resultHandler = null)
    {
        ItemBag.Instance.UseItem(Info.internalId, 1, null, resultHandler);
    }

    /// <summary>
    /// Live count from ItemBag on every read, not cached.
    /// </summary>
    protected long Count
    {
        get { return ItemBag.Instance.GetItemCount(Info.internalId); }
    }

    /// <summary>
    /// Empty here, so types routed to Custom without an override do nothing when used.
    /// </summary>
    protected virtual void CustomUse(System.Action<bool, object> resultHandler = null)
    { }

    /// <summary>
    /// With isShopItem the id is read as a shop internal id and the type comes from the item that
    /// shop entry sells. The returned instance is always built from that item's internal id with
    /// isShopItem false, so it carries no shop context.
    /// </summary>
    public static ItemBaseUse Create(long id, bool isShopItem = false)
    {
        ItemStaticInfo d = ConfigManager.inst.DB_Items.GetItem(id);
        if (isShopItem)
        {
            ShopStaticInfo s = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(id);
            d = ConfigManager.inst.DB_Items.GetItem(s.Item_InternalId);
        }
        ItemBaseUse item = null;
        switch (d.Type)
        {
            case ItemBag.ItemType.peaceshield:
            case ItemBag.ItemType.antiscout:
            case ItemBag.ItemType.alert:
            case ItemBag.ItemType.gatherspeed:
            case ItemBag.ItemType.marchsize:
            case ItemBag.ItemType.attack:
            case ItemBag.ItemType.defense:
            case ItemBag.ItemType.upkeepreduction:
                // All eight buff types share CityBuffUse, which applies the PVP march and replace
                // checks.
                item = new CityBuffUse(d.internalId, false);
                break;
            case ItemBag.ItemType.randomteleport:
                item = new RandomTeleportUse(d.internalId, false);
                break;
            case ItemBag.ItemType.player_rename:
                item = new PlayerRenameUse(d.internalId, false);
                break;
            case ItemBag.ItemType.alliance_rename:
                item = new AllianceRenameUse(d.internalId, false);
                break;
            case ItemBag.ItemType.dragonrename:
                item = new DragonRenameUse(d.internalId, false);
                break;
            case ItemBag.ItemType.allianceteleport:
                item = new AllianceTeleportUse(d.internalId, false);
                break;
            case ItemBag.ItemType.fortress_teleport:
                item = new FortressTeleportUse(d.internalId, false);
                break;
            case ItemBag.ItemType.dragon_knight_rename:
                item = new DragonKnightRenameUse(d.internalId, false);
                break;
            case ItemBag.ItemType.castle_display:
                item = new CityDecorationUse(d.internalId, false);
                break;
            case ItemBag.ItemType.wish_well_gem:
                item = new WishWellGemUse(d.internalId, false);
                break;
            case ItemBag.ItemType.megaphone:
                item = new MegaphoneUse(d.internalId, false);
                break;
            case ItemBag.ItemType.boss_summoner:
                item = new WorldBossUse(d.internalId, false);
                break;
            case ItemBag.ItemType.treasure_map:
                item = new TreasureMapUse(d.internalId, false);
                break;
            case ItemBag.ItemType.item_postman:
                item = new ItemPostManUse(d.internalId, false);
                break;
            case ItemBag.ItemType.equipment_gem:
                item = new ItemGemUse(d.internalId, false);
                break;
            case ItemBag.ItemType.parliament_hero_card:
                item = new HeroCardUse(d.internalId, false);
                break;
            case ItemBag.ItemType.altar_summon:
                item = new ItemAltarSummonUse(d.internalId, false);
                break;
            case ItemBag.ItemType.lord_title:
                item = new ItemLordTitleUse(d.internalId, false);
                break;
            case ItemBag.ItemType.kingdom_relocate:
                item = new KingdomRelocateUse(d.internalId, false);
                break;
            // Types without a dedicated handler get a plain ItemBaseUse.
            default:
                item = new ItemBaseUse(d.internalId, false);
                break;
        }
        return item;
    }

    public static ItemBaseUse.UseType Check(long item_id)
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(item_id);
        UseType used = UseType.NotUse;
        // CanUse false short-circuits before the type is examined.
        if (!item.CanUse)
        {
            return used;
        }
        // Types not listed here, such as alert, fall to default and return NotUse.
        switch (item.Type)
        {
            case ItemBag.ItemType.upkeepreduction:
            case ItemBag.ItemType.peaceshield:
            case ItemBag.ItemType.antiscout:
            case ItemBag.ItemType.gatherspeed:
            case ItemBag.ItemType.player_rename:
            case ItemBag.ItemType.alliance_rename:
            case ItemBag.ItemType.dragonrename:
            case ItemBag.ItemType.wish_well_gem:
            case ItemBag.ItemType.allianceteleport:
            case ItemBag.ItemType.megaphone:
            case ItemBag.ItemType.boss_summoner:
            case ItemBag.ItemType.castle_display:
            case ItemBag.ItemType.treasure_map:
            case ItemBag.ItemType.dragon_knight_rename:
            case ItemBag.ItemType.item_postman:
            case ItemBag.ItemType.fortress_teleport:
            case ItemBag.ItemType.parliament_hero_card:
            case ItemBag.ItemType.altar_summon:
            case ItemBag.ItemType.lord_title:
            case ItemBag.ItemType.kingdom_relocate:
            case ItemBag.ItemType.marchsize:
            case ItemBag.ItemType.attack:
            case ItemBag.ItemType.defense:
            case ItemBag.ItemType.randomteleport:
                // These types need their own flow, so their handler's CustomUse runs.
                used = UseType.Custom;
                break;
            case ItemBag.ItemType.vip:
                // vip is always used one at a time, whatever its CDGroup.
                used = UseType.DirectlyUse;
                break;
            case ItemBag.ItemType.energy:
            case ItemBag.ItemType.vippoint:
            case ItemBag.ItemType.lordexp:
            case ItemBag.ItemType.dragonexp:
            case ItemBag.ItemType.dragondark:
            case ItemBag.ItemType.dragonlight:
            case ItemBag.ItemType.gold:
            case ItemBag.ItemType.buildqueue:
            case ItemBag.ItemType.steel:
            case ItemBag.ItemType.casino1:
            case ItemBag.ItemType.casino2:
            case ItemBag.ItemType.alliance_boss_energy:
            case ItemBag.ItemType.dragon_knight_xp:
            case ItemBag.ItemType.buytroop:
            case ItemBag.ItemType.equipment_gem:
            case ItemBag.ItemType.dragon_shadow:
            case ItemBag.ItemType.food:
            case ItemBag.ItemType.wood:
            case ItemBag.ItemType.ore:
            case ItemBag.ItemType.silver:
            case ItemBag.ItemType.chest:
            case ItemBag.ItemType.casino:
                // A non-empty CDGroup forces one-at-a-time use. Otherwise quantity selection is
                // allowed: a gold item with no CDGroup and 4 owned opens the quantity popup.
                if (!string.IsNullOrEmpty(item.CDGroup))
                    used = UseType.DirectlyUse;
                else
                    used = UseType.BatchUse;
                break;
            default:
                break;
        }
        return used;
    }
}
