/*
 * Sells equipment scrolls for wood. UpdateScrollInfo must run after opening: it stores the config
 * the price handler needs and builds the scroll's background and image textures, which OnHide
 * releases. The price is sellWood times the chosen count, for example 8 × 2 = 16.
 */
using UnityEngine;
using UI;
using DB;

public class SellScrollPopup : SellItemBasePopup 
{
    public UITexture background;
    public UILabel woodLabel;

    ConfigEquipmentScrollInfo info;
    public override void OnProgressValueChanged(long count)
    {
        base.OnProgressValueChanged(count);
        woodLabel.text = (info.sellWood*count).ToString();
    }

    public void UpdateScrollInfo(ConfigEquipmentScrollInfo info)
    {
        this.info = info;

        BuilderFactory.Instance.Build(background, info.QualityImagePath);
        // Replaces the base image with the scroll's own image for this bag type.
        BuilderFactory.Instance.Build(image, info.ImagePath(bagType));

        var item = ConfigManager.inst.DB_Items.GetItem(info.itemID);

        Utils.SetItemNormalBackground(background, item.Quality);

        woodLabel.text = (info.sellWood * progress.CurrentCount).ToString();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        BuilderFactory.Instance.Release(background);
        BuilderFactory.Instance.Release(image);
        base.OnHide(orgParam);
    }
    /// <summary>
    /// The reward entry takes its count from the wood label, so it matches the price last shown.
    /// The sell request uses the scroll config id found through the item id, and the popup closes
    /// only on success.
    /// </summary>
    public void OnSellClick()
    {
        ResRewardsInfo.Data _data = new ResRewardsInfo.Data();
        _data.rt = ResRewardsInfo.ResType.Wood;
        DatabaseTools.UpdateData(woodLabel.text, ref _data.count);
        RewardsCollectionAnimator.Instance.Ress.Add(_data);

        var scrollInfo = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(itemInfo.internalId);
        ItemBag.Instance.SellItem(scrollInfo.internalId, progress.CurrentCount, (ret, data) =>
        {
            if(ret)
            {
                RewardsCollectionAnimator.Instance.CollectResource(false);
                UIManager.inst.ClosePopup(ID);
            }

        });

        
    }
     
}
