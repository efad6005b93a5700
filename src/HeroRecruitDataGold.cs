using UI;

/// <summary>
/// The gold (legend) summon: paid with the summon item of the legend summon group; more of it is
/// bought in the item shop.
/// </summary>
public class HeroRecruitDataGold : HeroRecruitData
{
    protected ParliamentHeroSummonGroupInfo GroupInfo
    {
        get { return HeroRecruitUtils.GetSummonGroupInfo((int)SUMMON_TYPE.SUMMON_TYPE_LEGEND); }
    }

    public override long GetCurrency()
    {
        ParliamentHeroSummonGroupInfo info = GroupInfo;
        return info != null ? ItemBag.Instance.GetItemCount(info.reqItemId) : 0;
    }

    public override long GetPrice()
    {
        ParliamentHeroSummonGroupInfo info = GroupInfo;
        return info != null ? info.reqItemCount : 0;
    }

    public override int GetSummonType()
    {
        return (int)SUMMON_TYPE.SUMMON_TYPE_LEGEND;
    }

    public override string GetIcon()
    {
        ParliamentHeroSummonGroupInfo info = GroupInfo;
        ItemStaticInfo item = info != null ? ConfigManager.inst.DB_Items.GetItem(info.reqItemId) : null;
        return item != null ? item.Image : string.Empty;
    }

    /// <summary>
    /// Opens the shop's buy popup for the summon item, with the missing amount; a toast when the
    /// shop does not sell it.
    /// </summary>
    public override void ShowStore(int price)
    {
        ParliamentHeroSummonGroupInfo info = GroupInfo;
        ShopStaticInfo shop = info != null ? ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(info.reqItemId) : null;
        if (shop == null)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_hero_summon_item_not_enough"));
            return;
        }
        ItemUseOrBuyPopup.Parameter parameter = new ItemUseOrBuyPopup.Parameter();
        parameter.type = ItemUseOrBuyPopup.Parameter.Type.BuyItem;
        parameter.item_id = info.reqItemId;
        parameter.shop_id = shop.internalId;
        long missing = price - GetCurrency();
        parameter.maxCount = missing > 0 ? missing : 1;
        UIManager.inst.OpenPopup("ItemUseOrBuyPopup", parameter);
    }
}
