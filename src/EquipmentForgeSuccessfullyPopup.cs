/*
 * Shown after an equipment item is forged or enhanced, for a hero or dragon knight bag. OnOpen
 * reads the inventory item id and bag type. Init looks up the owned item and shows its benefits at
 * its enhance level, its component, and one effect chosen by whether it is enhanced. Init also
 * decides what the single action button does: it is disabled when the level requirement is unmet,
 * closes when this item is already equipped, replaces when another item fills its slot type, and
 * equips otherwise. Replace and equip compute the benefit changes first and show them only after
 * the request's callback reports success.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;

public class EquipmentForgeSuccessfullyPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long equipmenItemID;
        public BagType bagType;
    }

    public EquipmentBenefits benefitContent;
    public EquipmentComponent equipComponent;
    public UIButton euipBtn;
	public UILabel equipBtnLabel;
	public GameObject fxForge;
	public GameObject fxEnhance;
    /// <summary>
    /// Main config of the forged item. Init sets it, and the replace handler reads its slot type.
    /// </summary>
    private ConfigEquipmentMainInfo mainInfo;
    private long equipmenItemID;

    private BagType bagType;
    void Init()
    {
		// Looked up by the inventory item id, not the equipment config id.
		InventoryItemData inventoryData = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(equipmenItemID);
        Benefits benefits = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(inventoryData.internalId, inventoryData.enhanced).benefits;
        benefitContent.Init(benefits);
		equipComponent.FeedData(new EquipmentComponentData(inventoryData.internalId, inventoryData.enhanced, bagType, inventoryData.itemId));
        mainInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(inventoryData.internalId);

		// The dragon knight check is skipped when its data is null, so the button then follows the
		// equip branches.
		if ((bagType == BagType.Hero && mainInfo.heroLevelMin > PlayerData.inst.heroData.level)
			|| (bagType == BagType.DragonKnight && PlayerData.inst.dragonKnightData != null && mainInfo.heroLevelMin > PlayerData.inst.dragonKnightData.Level))
		{
			string levelRequirement = bagType == BagType.Hero ? Utils.XLAT("forge_equip_requirement") : Utils.XLAT("dragon_knight_equip_level_requirement");
			euipBtn.isEnabled = false;
			// The requirement text is formatted with the minimum level and appended after the
			// equip label inside an NGUI colour tag.
			equipBtnLabel.text = Utils.XLAT("forge_uppercase_equip_button") + " [FF0000](" + string.Format(levelRequirement, mainInfo.heroLevelMin) + ")";
		}
		else if (EquipmentManager.Instance.GetEquippedItemID(bagType, mainInfo.type) > 0)
        {
            euipBtn.isEnabled = true;
			// Any item equipped in this slot type leads here. If that item is this one, the button
			// only closes the popup.
			if (inventoryData.isEquipped)
            {
				equipBtnLabel.text = Utils.XLAT("id_uppercase_okay");
                euipBtn.onClick.Add(new EventDelegate(OnOKBtnClick));
            }
            else
            {
				equipBtnLabel.text = Utils.XLAT("forge_uppercase_replace_button");
                euipBtn.onClick.Add(new EventDelegate(OnReplaceBtnClick));
            }
        }
        else
        {
            euipBtn.isEnabled = true;
			equipBtnLabel.text = Utils.XLAT("forge_uppercase_equip_button");
            euipBtn.onClick.Add(new EventDelegate(OnEquipBtnClick));
        }

		// Exactly one effect is shown: forge for enhance level 0, enhance for any higher level.
		fxForge.SetActive(inventoryData.enhanced == 0);
		fxEnhance.SetActive(inventoryData.enhanced > 0);

    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Replaces whatever is equipped in this item's slot type. Both inventory records are fetched
    /// for the local player, and nothing happens if either is missing.
    /// </summary>
    public void OnReplaceBtnClick()
    {
        List<Benefits.BenefitValuePair> allAddedBenifit;
        List<Benefits.BenefitValuePair> allRemovedBenefit;
        ConfigEquipmentSuitEnhanceInfo addEquipmentSuitEnhance;
        ConfigEquipmentSuitEnhanceInfo delEquipmentSuitEnhance;
        long itemEquipped = EquipmentManager.Instance.GetEquippedItemID(bagType, mainInfo.type);
        InventoryItemData equippedInventoryItemData = DBManager.inst.GetInventory(bagType).GetByItemID(PlayerData.inst.uid, itemEquipped);
		InventoryItemData inventoryData = DBManager.inst.GetInventory(bagType).GetByItemID(PlayerData.inst.uid, equipmenItemID);
        if (equippedInventoryItemData == null || inventoryData == null)
            return;
        // The benefit diff is computed before the request, comparing the new item with the one
        // being replaced.
        Utils.GetEquipmentBenefitChangedInfo(bagType, inventoryData, equippedInventoryItemData, out allRemovedBenefit, out allAddedBenifit, out addEquipmentSuitEnhance, out delEquipmentSuitEnhance);
		EquipmentManager.Instance.ReplaceEquipment(bagType, itemEquipped, equipmenItemID, (ret, data) =>
            {
                if (ret)
                {
                    // On success the popup closes and the profile dialog for the bag opens. The
                    // change tip follows only when some benefit or suit bonus changed.
                    OnCloseBtnClick();
                    if (bagType == BagType.Hero)
                    {
                        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlg");
                    }
                    else
                    {
                        UIManager.inst.OpenDlg("DragonKnight/DragonKnightProfileDlg");
                    }
                    if (allAddedBenifit.Count > 0 || allRemovedBenefit.Count > 0 || addEquipmentSuitEnhance != null || delEquipmentSuitEnhance != null)
                        UIManager.inst.ShowEquipmentSuitBenefitChangeTip(allAddedBenifit, allRemovedBenefit, addEquipmentSuitEnhance, delEquipmentSuitEnhance);
                }
            }
        );
    }

    public void OnOKBtnClick()
    {
        OnCloseBtnClick();
    }

    public void OnEquipBtnClick()
    {
        List<Benefits.BenefitValuePair> allAddedBenifit;
        List<Benefits.BenefitValuePair> allRemovedBenefit;
        ConfigEquipmentSuitEnhanceInfo addEquipmentSuitEnhance;
        ConfigEquipmentSuitEnhanceInfo delEquipmentSuitEnhance;
        InventoryItemData inventoryData = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(equipmenItemID);
        // The diff is taken against no equipped item, because Init wires this handler only when
        // nothing fills the slot type.
        Utils.GetEquipmentBenefitChangedInfo(bagType, inventoryData, null, out allRemovedBenefit, out allAddedBenifit, out addEquipmentSuitEnhance, out delEquipmentSuitEnhance);
        EquipmentManager.Instance.Equip(bagType, equipmenItemID,
            (ret, data) =>
            {
                if (ret)
                {
                    // On success the popup closes, and the tip appears only if some benefit or
                    // suit bonus changed.
                    UIManager.inst.ClosePopup(ID);
                    if (allAddedBenifit.Count > 0 || allRemovedBenefit.Count > 0 || addEquipmentSuitEnhance != null || delEquipmentSuitEnhance != null)
                        UIManager.inst.ShowEquipmentSuitBenefitChangeTip(allAddedBenifit, allRemovedBenefit, addEquipmentSuitEnhance, delEquipmentSuitEnhance);
                }
            }
        );
    }

    /// <summary>
    /// Releases the benefit list when the popup closes.
    /// </summary>
    void Dispose()
    {
        benefitContent.Dispose();
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        equipmenItemID = (orgParam as Parameter).equipmenItemID;
        bagType = (orgParam as Parameter).bagType;
        Init();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        Dispose();
        base.OnClose(orgParam);
    }
}
