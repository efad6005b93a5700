using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>Items: frames, names, prices, portraits, item tips and reward presentation.</summary>
public static partial class Utils
{
    /// <summary>Seconds a press is held before its item tip shows.</summary>
    const float TIP_DELAY = 0.5f;

    static Popup _itemTip;
    static Coroutine _pendingTip;

    /// <summary>Folder of the UI textures (reward and skill images name files in it).</summary>
    public static string GetUITextPath()
    {
        return "Texture/GUI_Textures/";
    }

    /// <summary>Frame texture of an item quality.</summary>
    public static string GetQualityImagePath(int quality)
    {
        return "Texture/Equipment/frame_equipment_" + quality;
    }

    /// <summary>Loads the frame of the item's quality into the texture.</summary>
    public static void SetItemBackground(UITexture background, long itemId)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        SetItemNormalBackground(background, info != null ? info.Quality : 0);
    }

    /// <summary>Loads the frame of a quality (0, the plain frame, by default) into the texture.</summary>
    public static void SetItemNormalBackground(UITexture background, int quality = 0)
    {
        if (background != null)
            BuilderFactory.Instance.HandyBuild(background, GetQualityImagePath(quality), null);
    }

    /// <summary>Shows the item's name in its quality colour.</summary>
    public static void SetItemName(UILabel label, long itemId)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (label == null || info == null)
            return;
        label.text = info.LocName;
        SetItemNormalName(label, info.Quality);
    }

    /// <summary>Colours the label in a quality's colour (0, the plain colour, by default).</summary>
    public static void SetItemNormalName(UILabel label, int quality = 0)
    {
        Color color;
        if (label != null)
            label.color = EquipmentConst.QULITY_COLOR_MAP.TryGetValue(quality, out color) ? color : Color.white;
    }

    /// <summary>Loads a portrait (any texture path) into the texture; an empty path clears it.</summary>
    public static void SetPortrait(UITexture texture, string path)
    {
        if (texture == null)
            return;
        if (string.IsNullOrEmpty(path))
            texture.mainTexture = null;
        else
            BuilderFactory.Instance.HandyBuild(texture, path, null);
    }

    /// <summary>Shows a gold price, in red when the player has less gold than that (also label.SetPriceToLabel(price)).</summary>
    public static void SetPriceToLabel(this UILabel label, long price)
    {
        string text = FormatThousands(price.ToString());
        label.text = price > PlayerData.inst.userData.currency.gold ? "[FF0000]" + text + "[-]" : text;
    }

    /// <summary>Opens the item tip for an item beside the focus (equipment and owner ids for equipment).</summary>
    public static void ShowItemTip(long itemId, Transform focus, long equipmentId = 0, long userId = 0, int enhanced = 0)
    {
        OpenItemTip(new ItemTipPopup.Parameter
        {
            itemId = itemId,
            focus = focus,
            equipmentId = equipmentId,
            userId = userId,
            enhanced = enhanced
        });
    }

    /// <summary>The tip of someone's equipment as its inventory type names it.</summary>
    public static void ShowItemTip(long itemId, Transform focus, long equipmentId, long userId, Constant.InventoryType inventoryType)
    {
        ShowItemTip(itemId, focus, equipmentId, userId, 0);
    }

    /// <summary>The tip of an inventory entry (equipment with its enhancement).</summary>
    public static void ShowItemTip(InventoryItemData inventory, Transform focus)
    {
        if (inventory == null)
            return;
        OpenItemTip(new ItemTipPopup.Parameter
        {
            itemId = inventory.equipment.itemID,
            focus = focus,
            equipmentId = inventory.itemId,
            userId = inventory.uid,
            enhanced = (int)inventory.enhanced,
            inventoryItemData = inventory
        });
    }

    /// <summary>Opens a tip with custom text and icon.</summary>
    public static void ShowCustomItemTip(ItemTipCustomInfo.ItemTipData data, Transform focus)
    {
        OpenItemTip(new ItemTipPopup.Parameter { focus = focus, customTip = true, customItemTipData = data });
    }

    /// <summary>The item tip, shown once the press has been held TIP_DELAY seconds (StopShowItemTip cancels).</summary>
    public static void DelayShowTip(long itemId, Transform focus, long equipmentId = 0, long userId = 0, int enhanced = 0)
    {
        DelayTip(() => ShowItemTip(itemId, focus, equipmentId, userId, enhanced));
    }

    public static void DelayShowTip(long itemId, Transform focus, long equipmentId, long userId, Constant.InventoryType inventoryType)
    {
        DelayTip(() => ShowItemTip(itemId, focus, equipmentId, userId, inventoryType));
    }

    public static void DelayShowCustomTip(ItemTipCustomInfo.ItemTipData data, Transform focus)
    {
        DelayTip(() => ShowCustomItemTip(data, focus));
    }

    /// <summary>Cancels a delayed tip and closes the open one (the press is released).</summary>
    public static void StopShowItemTip()
    {
        StopCoroutine(_pendingTip);
        _pendingTip = null;
        if (_itemTip != null)
            UIManager.inst.ClosePopup(_itemTip.ID);
        _itemTip = null;
    }

    static void DelayTip(System.Action show)
    {
        StopShowItemTip();
        _pendingTip = ExecuteInSecs(TIP_DELAY, () =>
        {
            _pendingTip = null;
            show();
        });
    }

    static void OpenItemTip(ItemTipPopup.Parameter param)
    {
        if (_itemTip != null)
            UIManager.inst.ClosePopup(_itemTip.ID);
        _itemTip = UIManager.inst.OpenPopup("ItemTipPopup", param);
    }

    /// <summary>Reward summary of a quest.</summary>
    public static QuestRewardAgent GetRewardAgent(long questId)
    {
        return new QuestRewardAgent(questId);
    }

    /// <summary>Presenter (icon and progress) of a quest or, for another id, of an achievement.</summary>
    public static BasePresent GetBasePresentByID(long id)
    {
        QuestInfo quest = ConfigManager.inst.DB_Quest.GetData(id);
        PresentData.DataType type = quest != null ? PresentData.DataType.Quest : PresentData.DataType.Achievement;
        string category = quest != null ? quest.Category
            : ConfigManager.inst.DB_AchievementMain.GetData(ConfigManager.inst.DB_Achievement.GetData(id).GroupID).Category;
        BasePresent present = BasePresent.Create(category, id, id);
        present.Data = PresentDataFactory.Instance.CreateData(type, id, id);
        return present;
    }

    /// <summary>Plays the common fly-in of collected items.</summary>
    public static void PlayCollectRewardAnimation(List<Reward.RewardsValuePair> rewards)
    {
        RewardsCollectionAnimator.Instance.Clear();
        foreach (Reward.RewardsValuePair pair in rewards)
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(pair.internalID);
            if (info == null)
                continue;
            ItemRewardInfo.Data data = new ItemRewardInfo.Data();
            data.icon = info.ImagePath;
            data.count = pair.value;
            data.itemId = pair.internalID;
            data.quality = info.Quality;
            RewardsCollectionAnimator.Instance.items.Add(data);
        }
        RewardsCollectionAnimator.Instance.CollectItems(false);
    }

    /// <summary>Sprite of a resource under Texture/BuildingConstruction ("food" gives "food_icon").</summary>
    public static string GetResoureSpriteName(string resourceType)
    {
        return resourceType + "_icon";
    }

    /// <summary>Sprite of a bookmark type (location, favourite, camp).</summary>
    public static string GetIconSpriteName(long bookmarkType)
    {
        switch ((BookmarkType)bookmarkType)
        {
            case BookmarkType.fav:
                return "bookmark_fav";
            case BookmarkType.camp:
                return "bookmark_camp";
            default:
                return "bookmark_location";
        }
    }

    /// <summary>Texture of a kingdom flag.</summary>
    public static string GetFlagIconPath(long flagId)
    {
        return "Texture/Kingdom/world_flag_" + flagId;
    }
}
