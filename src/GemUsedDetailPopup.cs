/*
 * Detail popup for a gem item. OnOpen resolves the item config and gem config from the given item
 * id. OnShow then fills the icon, name, count and slot-specific texts. The confirm button opens
 * the lord or dragon knight treasury dialog depending on the gem's slot type, then closes the
 * popup. InitUI depends on OnOpen having set itemInfo and gemConfig. If the parameter is missing,
 * OnOpen logs and returns with both left null.
 */
using UnityEngine;
using UI;

public class GemUsedDetailPopup : Popup
{
    public UITexture _GemIcon;
    public UILabel _GemName;
    public UILabel _GemCount;
    public UILabel _ButtonDesc;
    public UILabel _Tips;
    public UIButton _ConfirmButton;

    private long itemId;
    private long itemCount;
    private ItemStaticInfo itemInfo;
    private ConfigEquipmentGemInfo gemConfig;

    public void OnGoToArmoryClicked()
    {
        // Any slot type other than lord goes to the dragon knight treasury.
        if (gemConfig.slotType == GemConstant.SlotType.lord)
        {
            EquipmentTreasuryDlg.Parameter parameter = new EquipmentTreasuryDlg.Parameter();
            parameter.bagType = BagType.Hero;
            parameter.selectedGemId = 0;
            UIManager.inst.OpenDlg("Equipment/EquipmentTreasuryDlg", parameter, true, true, true); 
        }
        else
        {
            EquipmentTreasuryDlg.Parameter parameter = new EquipmentTreasuryDlg.Parameter();
            parameter.bagType = BagType.DragonKnight;
            parameter.selectedGemId = 0;
            UIManager.inst.OpenDlg("Equipment/DragonKnightEquipmentTreasuryDialog", parameter, true, true, true); 
        }
        // Closed after the dialog is opened, so the popup does not stay over it.
        this.Close();
    }

    public void OnCloseClicked()
    {
        this.Close();
    }

    private void Close()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void InitUI()
    {
        BuilderFactory.Instance.HandyBuild(_GemIcon, gemConfig.IconPath, null);
        _GemName.text = itemInfo.LocName;
        _GemCount.text = itemCount.ToString();
        // The same lord test as OnGoToArmoryClicked, so the texts match the dialog the button
        // opens.
        if (gemConfig.slotType == GemConstant.SlotType.lord)
        {
            _ButtonDesc.text = Utils.XLAT("forge_uppercase_go_to_armory_button");
            _Tips.text = Utils.XLAT("item_gemstone_lord_armory_description");
            
            // The armory button is usable only once a forge building exists in the city.
            _ConfirmButton.isEnabled = CityManager.inst.GetBuildingFromType("forge") != null;
        }
        else
        {
            _ButtonDesc.text = Utils.XLAT("dragon_knight_go_to_armory_button");
            _Tips.text = Utils.XLAT("item_runestone_dk_armory_description");
            
            // For non-lord gems the button needs dragon knight data to exist.
            _ConfirmButton.isEnabled = PlayerData.inst.dragonKnightData!=null;
        }
    }


    public override void OnOpen(UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter param = orgParam as Parameter;
        if(param == null)
        {
            D.error("GemUsedDetailPopup.Parameter is null");
            return;
        }
        itemId = param.itemId;
        itemCount = param.itemCount;
        itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        gemConfig = ConfigManager.inst.DB_EquipmentGem.GetDataByItemId(itemId);
    }

    public override void OnShow(UIParameter orgParam)
    {
        base.OnShow(orgParam);

        InitUI();
    }

    /// <summary>
    /// Only forwards to the base; no state is reset between show and hide.
    /// </summary>
    public override void OnHide(UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public override void OnClose(UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    /// <summary>
    /// itemCount is only displayed; nothing is consumed here.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public long itemId;
        public long itemCount;
    }
}
