/*
 * Renders one emblem cell in a selectable list. Init reads the fed DragonEmblemComponentData to
 * show the enhance level, the equipped and new markers, and the icon and quality background, then
 * wires click and press on the root object. A static field remembers the last selected cell, so
 * Select can hide that cell's highlight before lighting its own. A click selects the cell and then
 * passes it to OnSelectedHandler, while press and release start and stop a delayed item tip.
 */
using System;
using UnityEngine;

using DragonEmblemType = Benefits.BenefitValuePair;
public class DragonEmblemComponent : ComponentRenderBase
{
    /// <summary>
    /// Shared by every instance, so only one cell keeps its highlight at a time.
    /// </summary>
    private static DragonEmblemComponent current;

    public Action<DragonEmblemComponent> OnSelectedHandler;
    public UITexture icon;
    public UITexture background;
    public UILabel labelEnhanceLevel;
    public GameObject selected;
    public GameObject isEquiped;
    public GameObject newFlag;

    public DragonEmblemComponentData componentData;


    public override void Init()
    {
        componentData = this.data as DragonEmblemComponentData;

        // level
        bool showEnhance = componentData.emblemInfo.level >= 1;
        // Level 0 hides the label, and level 3 shows "+3".
        this.labelEnhanceLevel.gameObject.SetActive(showEnhance);
        if (showEnhance)
            this.labelEnhanceLevel.text = "+" + componentData.emblemInfo.level.ToString();

        Utils.SetActive(this.selected, false);
        if (isEquiped != null)
        {
            // A slotIndex of -1 means the emblem sits in no slot, so the equipped marker stays
            // hidden.
            isEquiped.SetActive(componentData.slotIndex != -1);
        }
        if (newFlag != null)
        {
            newFlag.SetActive(componentData.isNew);
        }
        BuilderFactory.Instance.Build(icon, componentData.itemInfo.ImagePath, null, true, true, true, string.Empty);
        BuilderFactory.Instance.Build(background, componentData.emblemInfo.QualityImagePath, null, true, true, true, string.Empty);

        UIEventListener.Get(gameObject).onClick = OnItemClick;
        UIEventListener.Get(gameObject).onPress = OnItemPress;

    }

    public override void Dispose()
    {
        UIEventListener.Get(gameObject).onClick = null;
        UIEventListener.Get(gameObject).onPress = null;
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
        // Clears the shared selection whichever cell was current, so the next Select has no old
        // highlight to hide.
        current = null;
    }

    public void Select()
    {
        // unselect last
        if (current != null && current != this)
        {
            // Only the previous cell's highlight is hidden; its new flag is left as it is.
            Utils.SetActive(current.selected, false);
        }
        current = this;

        // clear new flag
        Utils.SetActive(this.newFlag, false);
        Utils.SetActive(this.selected, true);
    }

    public void OnItemClick(GameObject go)
    {

        // Select runs first so the handler sees this cell already highlighted and stored as
        // current.
        Select();
        if (OnSelectedHandler != null)
        {
            OnSelectedHandler(this);
        }
    }

    public void OnItemPress(GameObject go, bool state)
    {
        if (state)
        {
            // Pressing starts a delayed tip for the item ID, and releasing stops it.
            Utils.DelayShowTip(componentData.ItemID, transform, 0L, 0L);
        }
        else
        {
            Utils.StopShowItemTip();
        }
    }


}
