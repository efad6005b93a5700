/*
 * Popup that shows the gem handbook for one slot type. Lord slots get the gemstone title and the
 * gem content, and dragon knight slots get the runestone title and the rune content. The slot type
 * comes from the Parameter passed to OnShow, and both contents are hidden on hide and before each
 * redraw.
 */
using UI;

public class EquipmentGemHandbookPopup : Popup
{
    public UILabel title;
    public GemHandbookContent gemhandbookContent;
    public RuneHandbookContent runeHandbookContent;

    private GemConstant.SlotType slotType;

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        var rightParam = orgParam as EquipmentGemHandbookPopup.Parameter;
        // With a null or mismatched parameter it logs an error but still redraws. It uses the slot
        // type kept from the previous show, or the enum default on the first show.
        if (null == rightParam)
        {
            D.error("Parameter of EquipmentGemHandbookPopup can not be null !");
        }
        else
        {
            slotType = rightParam.slotType;
        }
        UpdateUI();
    }
        
    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        HideAllContent();
    }

    void UpdateUI()
    {
        HideAllContent();
        // Any other slot type leaves both contents hidden and the title text unchanged.
        switch (slotType)
        {
        case GemConstant.SlotType.lord:
            title.text = Utils.XLAT("forge_armory_gemstone_display_title");
            gemhandbookContent.Show(slotType);
            break;
        case GemConstant.SlotType.dragon_knight:
            title.text = Utils.XLAT("forge_armory_dk_runestone_display_title");
            runeHandbookContent.Show(slotType);
            break;
        }
    }

    private void HideAllContent()
    {
        if (null != gemhandbookContent)
        {
            gemhandbookContent.Hide();
        }
        if (null != runeHandbookContent)
        {
            runeHandbookContent.Hide();
        }
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    /// <summary>
    /// The parameter.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public GemConstant.SlotType slotType;
    }
}
