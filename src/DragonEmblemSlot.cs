/*
 * Draws one emblem slot. SetData looks up the emblem in the slot and the slot's emblem type, wires
 * the frame click, and hides the whole object when the slot is locked. A filled slot shows the
 * level, switches each benefit marker against its empty marker by unlock state, tints the frame by
 * item quality, and loads the icon only when its path has changed. An empty slot shows every empty
 * marker and hides the icon and tint. A click hands the emblem type and info to the callback.
 */
using UnityEngine;
using System;

public class DragonEmblemSlot : MonoBehaviour
{
    public Action<long, DragonEmblemInfo> CallbackClick;

    public UILabel LabelEnhanceLevel;
    public Transform TransBenefitSpotRoot;
    public Transform TransEmptySpotRoot;
    public UITexture TexIcon;
    public UISprite SpriteFrame;
    public UISprite SpriteFrameColor;

    private long emblemType;
    private DragonEmblemInfo info;
    private string imagePath;


    public void SetData(bool isLocked, int slotIndex, long skillID, Action<long, DragonEmblemInfo> callback)
    {
        info = DragonEmblemManager.Instance.GetEmblemInfoBySlot(slotIndex);
        emblemType = ConfigManager.inst.DB_DragonEmblemSlot.GetEmblemTypeBySlotID(slotIndex);
        CallbackClick = callback;
        // The click is wired before the lock check, although a locked slot is then deactivated.
        UIEventListener.Get(SpriteFrame.gameObject).onClick = OnClick;
        gameObject.SetActive(!isLocked);
        if (isLocked) return;
        // For example, emblem type 3 gives the sprite "emblem_slot_3".
        SpriteFrame.spriteName = "emblem_slot_" + emblemType.ToString();
        if (info != null)
        {
            LabelEnhanceLevel.text = "+" + info.level.ToString();
            // Each benefit marker pairs with the empty marker at the same index, so the empty root
            // needs at least as many children.
            for (int i = 0; i < TransBenefitSpotRoot.childCount; ++i)
            {
                bool isUnlocked = DragonEmblemManager.Instance.IsBenefitUnlocked(info.internalId, skillID, i);
                Utils.SetActive(TransBenefitSpotRoot.GetChild(i).gameObject, isUnlocked);
                Utils.SetActive(TransEmptySpotRoot.GetChild(i).gameObject, !isUnlocked);
            }
            SpriteFrameColor.gameObject.SetActive(true);
            SpriteFrameColor.color = GetColor();
            TexIcon.gameObject.SetActive(true);
            // Caching the path skips rebuilding the texture when SetData is called again for the
            // same emblem.
            if (imagePath != info.ImagePath)
            {
                imagePath = info.ImagePath;
                BuilderFactory.Instance.HandyBuild(TexIcon, info.ImagePath, null);
            }
        }
        else
        {
            LabelEnhanceLevel.text = string.Empty;
            for (int i = 0; i < TransBenefitSpotRoot.childCount; ++i)
            {
                Utils.SetActive(TransBenefitSpotRoot.GetChild(i).gameObject, false);
                Utils.SetActive(TransEmptySpotRoot.GetChild(i).gameObject, true);
            }
            SpriteFrameColor.gameObject.SetActive(false);
            TexIcon.gameObject.SetActive(false);
        }

    }

    private void OnClick(GameObject go)
    {
        if (CallbackClick != null)
        {
            // info is null for an empty slot.
            CallbackClick(emblemType, info);
        }
    }

    private Color GetColor()
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(info.itemID);
        // Qualities 1 to 5 each map to a tint, and any other quality gives white.
        switch (item.Quality)
        {
            case 1:
                return Utils.GetColorFromHexAlpha(0x60B50096);
            case 2:
                return Utils.GetColorFromHexAlpha(0x0081CE96);
            case 3:
                return Utils.GetColorFromHexAlpha(0x9D00D596);
            case 4:
                return Utils.GetColorFromHexAlpha(0xFF830096);
            case 5:
                return Utils.GetColorFromHexAlpha(0xFAD20096);
        }
        return Color.white;
    }
}
