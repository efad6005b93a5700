/*
 * Sells scroll chips for wood. UpdateScrollChipInfo must be called after the popup opens, because
 * the price handler reads the chip config it stores. The price is sellWood times the chosen count,
 * for example 5 × 3 = 15.
 */
using UnityEngine;
using UI;
using DB;

public class SellScrollChipPopup : SellItemBasePopup 
{
    public UITexture background;
    public UILabel woodLabel;

    ConfigEquipmentScrollChipInfo info;
    public override void OnProgressValueChanged(long count)
    {
        base.OnProgressValueChanged(count);
        woodLabel.text = (info.sellWood*count).ToString();
    }

    public void UpdateScrollChipInfo(ConfigEquipmentScrollChipInfo info)
    {
        this.info = info;

        // The background is set from the stack's item quality, which OnShow stored in the base
        // class.
        Utils.SetItemNormalBackground(background, itemInfo.Quality);

        woodLabel.text = (info.sellWood * progress.CurrentCount).ToString();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        BuilderFactory.Instance.Release(background);
        base.OnHide(orgParam);
    }
    /// <summary>
    /// Parses the displayed wood total into a reward entry and queues it on the reward animator
    /// before the sell request. Then it sells the chosen count under the chip's config id. Only on
    /// success does it play the collection and close.
    /// </summary>
    public void OnSellClick()
    {
        ResRewardsInfo.Data woodData = new ResRewardsInfo.Data();
        woodData.rt = ResRewardsInfo.ResType.Wood;
        DatabaseTools.UpdateData(woodLabel.text, ref woodData.count);
        RewardsCollectionAnimator.Instance.Ress.Add(woodData);
        var config = ConfigManager.inst.GetEquipmentScrollChip(bagType).GetDataByItemID(itemInfo.internalId);
        ItemBag.Instance.SellItem(config.internalId, progress.CurrentCount, (ret, data) =>
        {
            if(ret)
            {
                RewardsCollectionAnimator.Instance.CollectResource(false);
                UIManager.inst.ClosePopup(ID);
            }

        });
    }
     
}
