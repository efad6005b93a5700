/*
 * Draws an item icon either from an item id or from raw texture paths. The id path asks
 * AuctionHelper for the item's kind and loads the item image from the item table. For hero and
 * dragon-knight equipment and scrolls, it also adds a quality frame from the equipment tables and
 * shrinks the texture for scrolls. Each SetData call first hides the equipment frames, and the id
 * version also restores the first recorded texture scale, so a reused icon keeps no frame or scale
 * from its last item. Press, release and click pass the stored id to the item-tip helpers.
 */
using UnityEngine;

public class ItemIconRenderer : MonoBehaviour
{
    public UITexture itemTexture;
    public UISprite normalItemFrame;     //Normal Item Frame
    public UISprite equipmentScrollItemFrame;
    public UITexture equipmentItemFrame;      //Equipment Item Frame which has the quality flag on it.
    public UILabel labelCount;

    private long _itemId;
    private AuctionHelper.AuctionItemType _itemType;
    private bool _useWidgetSetting;
    private string _frameImagePrefix;
    /// <summary>
    /// Nullable so the first id-based SetData records the prefab's scale before any scroll shrink
    /// changes it.
    /// </summary>
    private Vector3? _defaultTextureScale;
    public long ItemId { 
        get { return _itemId; } 
        // The setter calls SetData with default arguments. This clears the frame prefix and widget
        // setting, and hides the count label, because count 0 hides it.
        set { SetData(_itemId = value); } 
    }

    public void SetData(long itemId, string frameImagePrefix = "", bool useWidgetSetting = false, int count = 0)
    {
        HideItemFrames();
        // The texture scale returns to its original value, since an equipment scroll shrinks it.
        if (_defaultTextureScale == null)
            _defaultTextureScale = itemTexture.transform.localScale;
        else
            itemTexture.transform.localScale = _defaultTextureScale.Value;
        _frameImagePrefix = frameImagePrefix;
        _useWidgetSetting = useWidgetSetting;
        ItemStaticInfo itemStaticInfo = null;
        // Only the five listed kinds get item table data. Any other kind skips the image and frame
        // work, and reaches only the frame-prefix and count steps.
        _itemType = AuctionHelper.Instance.GetAuctionItemType(itemId);
        _itemId = itemId;
        switch (_itemType)
        {
            case AuctionHelper.AuctionItemType.PROPS:
            case AuctionHelper.AuctionItemType.EQUIPMENT:
            case AuctionHelper.AuctionItemType.EQUIPMENT_SCROLL:
            case AuctionHelper.AuctionItemType.DK_EQUIPMENT:
            case AuctionHelper.AuctionItemType.DK_EQUIPMENT_SCROLL:
                itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
                break;
            default:
                break;
        }
        if (null != itemStaticInfo)
        {
            // Skips rebuilding when the texture already shows an image with the same name.
            if (itemTexture.mainTexture == null || itemTexture.mainTexture.name != itemStaticInfo.Image)
                BuilderFactory.Instance.HandyBuild(itemTexture, itemStaticInfo.ImagePath, null, true, _useWidgetSetting);

            // The bag type picks the hero or dragon-knight equipment tables. PROPS keep the
            // default but never read it.
            BagType bagType = BagType.Hero;
            switch (_itemType)
            {
                case AuctionHelper.AuctionItemType.PROPS:
                    break;
                case AuctionHelper.AuctionItemType.EQUIPMENT:
                    bagType = BagType.Hero;
                    break;
                case AuctionHelper.AuctionItemType.EQUIPMENT_SCROLL:
                    bagType = BagType.Hero;
                    break;
                case AuctionHelper.AuctionItemType.DK_EQUIPMENT:
                    bagType = BagType.DragonKnight;
                    break;
                case AuctionHelper.AuctionItemType.DK_EQUIPMENT_SCROLL:
                    bagType = BagType.DragonKnight;
                    break;
            }

            if (_itemType == AuctionHelper.AuctionItemType.EQUIPMENT ||
                _itemType == AuctionHelper.AuctionItemType.DK_EQUIPMENT)
            {
                // Looks up the equipment property row keyed by the item id followed by _0.
                FeedEquipmentData(itemStaticInfo.ID + "_0", bagType);
            }
            else if (_itemType == AuctionHelper.AuctionItemType.EQUIPMENT_SCROLL ||
                 _itemType == AuctionHelper.AuctionItemType.DK_EQUIPMENT_SCROLL)
            {
                // Get equipment scroll data.
                ConfigEquipmentScrollInfo scrollInfo =
                    ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(itemStaticInfo.internalId);
                // The chain runs from scroll to main equipment to property. If any lookup fails,
                // the icon keeps the plain item image without a scroll frame or shrink.
                if (scrollInfo != null)
                {
                    ConfigEquipmentMainInfo equipmentMain =
                        ConfigManager.inst.GetEquipmentMain(bagType).GetData(scrollInfo.equipmenID);
                    if (equipmentMain != null)
                    {
                        // Set the equipment item background.
                        FeedEquipmentData(equipmentMain.ID + "_0", bagType);
                        
                        // Set the equipment scroll item frame.
                        NGUITools.SetActive(equipmentScrollItemFrame.gameObject, true);

                        // Set equipment texture.
                        BuilderFactory.Instance.HandyBuild(itemTexture, scrollInfo.ImagePath(bagType), null, true, _useWidgetSetting);
                        // Reset the equipment ItemTexture scale, because equipment top view is not square
                        itemTexture.transform.localScale = new Vector3(0.72f, 0.72f, 1.0f);
                    }
                }
            }
        }
        
        // With the default empty prefix, the equipment frame is made visible and also passed to
        // Utils.SetItemBackground. With a prefix, it shows only if FeedEquipmentData found the
        // data.
        if (string.IsNullOrEmpty(_frameImagePrefix))
        {
            NGUITools.SetActive(normalItemFrame.gameObject, false);
            NGUITools.SetActive(equipmentItemFrame.gameObject, true);
            Utils.SetItemBackground(equipmentItemFrame, _itemId);
        }
        
        // The count label is optional, and it is shown only for counts above zero.
        if (labelCount != null)
        {
            var isActive = count > 0;
            labelCount.gameObject.SetActive(isActive);
            if (isActive)
            {
                labelCount.text = count.ToString();
            }
        }
    }
    
    /// <summary>
    /// Draws from paths alone, always using widget settings. The frame is shown only when a frame
    /// path is given, and _itemId is not changed.
    /// </summary>
    public void SetData(string texturePath, string frameTexturePath = "")
    {
        HideItemFrames();
        BuilderFactory.Instance.HandyBuild(itemTexture, texturePath, null, true, true);
        if (!string.IsNullOrEmpty(frameTexturePath))
        {
            NGUITools.SetActive(normalItemFrame.gameObject, false);
            NGUITools.SetActive(equipmentItemFrame.gameObject, true);
            BuilderFactory.Instance.HandyBuild(equipmentItemFrame, frameTexturePath, null, true, true);
        }
    }
    
    
    private void FeedEquipmentData(string equipmentId, BagType bagType)
    {
        // When no property row exists, the equipment frame stays hidden from the earlier
        // HideItemFrames call.
        ConfigEquipmentPropertyInfo equipmentInfo = ConfigManager.inst.GetEquipmentProperty(bagType).GetData(equipmentId);
        if (equipmentInfo != null)
        {
            EquipmentComponentData equipmentData = new EquipmentComponentData(equipmentInfo.equipID, 0, bagType, 0);
            if (equipmentData != null)
            {
                BuilderFactory.Instance.HandyBuild(equipmentItemFrame, equipmentData.equipmentInfo.GetQualityImagePathByPrefix(_frameImagePrefix));
                NGUITools.SetActive(equipmentItemFrame.gameObject, true);
            }
        }
    }
    
    public void OnPressHandler()
    {
        // Pressing starts a delayed tip, releasing stops it, and clicking shows the tip straight
        // away.
        Utils.DelayShowTip(_itemId, transform);
    }

    public void OnReleaseHandler()
    {
        Utils.StopShowItemTip();
    }

    public void OnClickHandler()
    {
        Utils.ShowItemTip(_itemId, transform);
    }
    
    private void HideItemFrames()
    {
        NGUITools.SetActive(equipmentItemFrame.gameObject, false);
        NGUITools.SetActive(equipmentScrollItemFrame.gameObject, false);
    }
}
