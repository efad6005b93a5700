/*
 * Popup for an equipped emblem. OnOpen stores the parameter and builds the view, and OnShow lays
 * out the benefit grid. Each benefit gets a cloned label plus a child "tip" label, reading either
 * activated or the level needed, green when unlocked for the skill and grey otherwise. The enhance
 * button closes the popup and opens the compose dialog for this emblem's slot; it is hidden when
 * the emblem is at max. The remove action asks the manager to embed or remove with 0 for the slot,
 * then closes and plays a sound on success.
 */
using UI;
using UnityEngine;

public class DragonEmblemRemovePopup : Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public DragonEmblemInfo emblemInfo;
        public int slotIndex;
        public long skillID;
    }

    public UITexture EmblemIcon;
    public UILabel EmblemLevel;
    public UILabel EmblemName;
    public UILabel EmblemBenefit;
    public GameObject ButtonEnhance;
    public GameObject ButtonRemove;
    public UIGrid grid;

    private Parameter m_Parameter;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // UpdateUI reads emblemInfo from this parameter directly, so the popup needs a Parameter.
        m_Parameter = orgParam as Parameter;
        UpdateUI();
    }

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        // Lays out again on show, after OnOpen has added the benefit labels.
        grid.Reposition();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnEnhancePressed()
    {
        OnClosePressed();
        // An index of -1 makes the dialog open on its first tab; the slot comes from the emblem's
        // item ID.
        UIManager.inst.OpenDlg("DragonEmblem/DragonEmblemComposeDialog", new DragonEmblemComposeDialog.Parameter()
        {
            index = -1,
            currentSelectInfoID = m_Parameter.emblemInfo.internalId,
            slotIndex = DragonEmblemManager.Instance.GetSlotIndexByEmblemItemID(m_Parameter.emblemInfo.itemID)
        });
    }

    public void OnBuyAndUsePressed()
    {
        // The popup closes only inside the success callback.
        DragonEmblemManager.Instance.RequestEmbedOrRemove(0, m_Parameter.slotIndex, () =>
             {
                 OnClosePressed();
                 AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_reclaim");
             });
    }

    private void UpdateUI()
    {
        DragonEmblemInfo info = m_Parameter.emblemInfo;

        BuilderFactory.Instance.HandyBuild(EmblemIcon, info.ImagePath, null);
        EmblemLevel.text = Utils.XLAT("id_lv") + " " + info.level.ToString();
        EmblemName.text = info.LocName;
        var benefits = info.GetBenefits();
        for (int i = 0; i < benefits.Count; i++)
        {
            var benefit = benefits[i];
            PropertyDefinition def = ConfigManager.inst.DB_Properties[benefit.internalID];
            bool isUnlocked = DragonEmblemManager.Instance.IsBenefitUnlocked(info.internalId, m_Parameter.skillID, i);
            string name = def.Name;
            string val = def.ConvertToDisplayString(benefit.value);
            UILabel label = GetBenefitItem();
            label.text = name + " " + val;
            label.color = isUnlocked ? Color.green : Utils.GetColorFromHex(0x9D9D9D);
            // Relies on the benefit template having a child named "tip".
            UILabel tipLabel = label.transform.FindChild("tip").GetComponent<UILabel>();
            string str1 = Utils.XLAT("dragon_emblem_activated_subtitle");
            long unlocklevel = DragonEmblemManager.Instance.GetBenefitUnlockLevel(info.internalId, i);
            string str2 = Utils.XLAT("dragon_emblem_level_needed_subtitle", "0", unlocklevel.ToString());
            tipLabel.text = isUnlocked ? str1 : str2;
            tipLabel.color = isUnlocked ? Color.green : Utils.GetColorFromHex(0x9D9D9D);
        }

        bool isEnhanceMax = DragonEmblemManager.Instance.IsEnhancedToMax(info.internalId);
        ButtonEnhance.SetActive(!isEnhanceMax);
        if (isEnhanceMax)
        {
            // With the enhance button hidden, the remove button moves to local x 0 and keeps its y
            // and z.
            ButtonRemove.transform.localPosition = new Vector3(0, ButtonRemove.transform.localPosition.y, ButtonRemove.transform.localPosition.z);
        }
    }

    private UILabel GetBenefitItem()
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, EmblemBenefit.gameObject);
        UILabel label = go.GetComponent<UILabel>();
        go.SetActive(true);
        return label;
    }


}
