/*
 * Shows one emblem choice with a toggle. SetData stores the emblem, skill ID and callback, then
 * builds the UI, listing each benefit as a label cloned under the grid. A label is green when that
 * benefit is unlocked for the skill and grey otherwise. The toggle reports to the callback only
 * when it turns on. Tapping the icon shows the item tip at once, while holding starts a delayed
 * tip that stops on release.
 */
using System;
using UnityEngine;


public class DragonEmblemItemSlot : MonoBehaviour
{
    public UITexture m_GemIcon;
    public UILabel m_GemLevel;
    public UITexture m_Frame;
    public UILabel m_GemBenefit;
    public UIToggle m_Toggle;
    public UIGrid grid;

    private DragonEmblemInfo info;
    private long skillID;
    private Action<DragonEmblemItemSlot> m_Callback;




    /// <summary>
    /// The callback must be set before the toggle can turn on, since OnToggleChanged calls it
    /// without a check.
    /// </summary>
    public void SetData(DragonEmblemInfo emblemInfo, long skillID, Action<DragonEmblemItemSlot> callback)
    {
        info = emblemInfo;
        this.skillID = skillID;
        m_Callback = callback;
        UpdateUI();
    }

    public DragonEmblemInfo EmblemInfo
    {
        get
        {
            return info;
        }
    }

    public bool Selected
    {
        get
        {
            return m_Toggle.value;
        }
    }

    public void OnToggleChanged()
    {
        // Turning the toggle off does not call the callback.
        if (m_Toggle.value)
        {
            m_Callback(this);
        }
    }

    private UILabel GetBenefitItem()
    {
        // Clones the m_GemBenefit label under the grid and activates the copy.
        GameObject go = NGUITools.AddChild(grid.gameObject, m_GemBenefit.gameObject);
        go.SetActive(true);
        return go.GetComponent<UILabel>();
    }

    private void UpdateUI()
    {
        BuilderFactory.Instance.HandyBuild(m_GemIcon, info.ImagePath, null);
        m_GemLevel.text = Utils.XLAT("id_lv") + " " + info.level.ToString();
        Utils.SetItemBackground(m_Frame, info.itemID);
        var benefits = info.GetBenefits();
        for (int i = 0; i < benefits.Count; i++)
        {
            var benefit = benefits[i];
            // Looks up the property config by the benefit's property ID.
            PropertyDefinition def = ConfigManager.inst.DB_Properties[benefit.internalID];
            // Unlock state is checked by benefit position i for this emblem and skill.
            bool isUnlocked = DragonEmblemManager.Instance.IsBenefitUnlocked(info.internalId, skillID, i);
            string name = def.Name;
            string val = def.ConvertToDisplayString(benefit.value);
            UILabel label = GetBenefitItem();
            label.text = name + " " + val;
            label.color = isUnlocked ? Color.green : Utils.GetColorFromHex(0x9D9D9D);
        }
        // Re-lays out the grid after all labels have been added.
        this.grid.Reposition();
        UIEventListener.Get(this.m_GemIcon.gameObject).onClick = OnItemClick;
        UIEventListener.Get(this.m_GemIcon.gameObject).onPress = OnItemPress;

    }
    public void OnItemClick(GameObject go)
    {
	    Utils.ShowItemTip(info.itemID, this.m_GemIcon.transform, 0L, 0L);
    }

    public void OnItemPress(GameObject go, bool state)
    {
        if (state)
        {
            Utils.DelayShowTip(info.itemID, this.m_GemIcon.transform, 0L, 0L);
        }
        else
        {
            Utils.StopShowItemTip();
        }
    }
}
