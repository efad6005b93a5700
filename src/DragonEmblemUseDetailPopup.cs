using UnityEngine;
using UI;

/// <summary>
/// Shown after a dragon emblem item is used from the bag ("DragonEmblem/DragonEmblemUseDetailPopup"):
/// the emblem's icon, name and the count gained, and a way to the emblem screen with the emblem
/// selected.
/// </summary>
public class DragonEmblemUseDetailPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long itemId;
        public long itemCount;
    }

    public UITexture emblemIcon;
    public UILabel emblemName;
    public UILabel emblemCount;
    public UIButton goButton;

    private long _itemId;
    private long _itemCount;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            _itemId = param.itemId;
            _itemCount = param.itemCount;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(_itemId);
        DragonEmblemInfo emblemInfo = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(_itemId);
        emblemName.text = itemInfo != null ? itemInfo.LocName : string.Empty;
        emblemCount.text = _itemCount.ToString();
        string iconPath = emblemInfo != null ? emblemInfo.ImagePath : (itemInfo != null ? itemInfo.ImagePath : string.Empty);
        if (!string.IsNullOrEmpty(iconPath))
        {
            BuilderFactory.Instance.HandyBuild(emblemIcon, iconPath, null, true, false, string.Empty);
        }
        goButton.isEnabled = emblemInfo != null;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        BuilderFactory.Instance.Release(emblemIcon);
    }

    /// <summary>
    /// Opens the emblem screen on this emblem (no slot, first tab), then closes.
    /// </summary>
    public void OnGoClick()
    {
        DragonEmblemInfo emblemInfo = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(_itemId);
        if (emblemInfo == null)
            return;
        UIManager.inst.OpenDlg("DragonEmblem/DragonEmblemComposeDialog", new DragonEmblemComposeDialog.Parameter
        {
            index = -1,
            currentSelectInfoID = emblemInfo.internalId,
            slotIndex = -1
        }, true, true, true);
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
