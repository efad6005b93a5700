/*
 * Shared base for popups that sell part of an item stack. OnShow reads the item and bag from the
 * parameter and Init fills the panel. The progress bar picks a count from 1 to the number owned.
 * Subclasses override UpdateUI and OnProgressValueChanged to show a price, and the sell button is
 * enabled only while the chosen count is above zero.
 */
using UnityEngine;
using UI;
using ArabicSupport;

public class SellItemBasePopup : Popup
{
    public class Parameter : PopupParameter
    {
        public ItemStaticInfo itemInfo;
        public BagType bagType;
    }

    public StandardProgressBar progress;
    public UILabel ownLabel;
    public UITexture image;
    public UILabel itemNameLabel;
    public UIButton sellBtn;

    public ItemStaticInfo itemInfo;
    public BagType bagType;

    void Init()
    {
        long itemCount = ItemBag.Instance.GetItemCount(itemInfo.internalId);
        // Only the "/owned" part is written here, for example "/12".
        ownLabel.text = "/"+itemCount.ToString();
        progress.Init(1, itemCount);

        BuilderFactory.Instance.Build(image, itemInfo.ImagePath);

        Utils.SetItemName(itemNameLabel, itemInfo.internalId);

        // Init subscribes on every show, and subclasses recompute their price from this event.
        progress.onValueChanged += OnProgressValueChanged;

        UpdateUI();

        sellBtn.isEnabled = progress.CurrentCount > 0;
    }

    public virtual void UpdateUI()
    {

    }

    public virtual void OnProgressValueChanged(long count)
    {
        sellBtn.isEnabled = progress.CurrentCount > 0;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        itemInfo = (orgParam as SellItemBasePopup.Parameter).itemInfo;
        bagType = (orgParam as SellItemBasePopup.Parameter).bagType;
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        BuilderFactory.Instance.Release(image);
        base.OnHide(orgParam);
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
