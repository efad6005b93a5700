/*
 * Shows one equipment item in a list. It displays the localized name with any enhancement suffix
 * and the level requirement, in red when the hero or dragon knight level is too low. It also shows
 * equipped and freeze markers taken from the owned item, plus the icon and a quality background.
 * EquipmentComponentData resolves the equipment, item and property config rows for a bag type, and
 * EquipmentComponent.Init reads them back. Dispose releases both textures that Init built.
 */
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class EquipmentComponent: ComponentRenderBase {
    public UITexture icon;
    public UITexture background;
    public UILabel equipmentScrollName;
    public UILabel levelRequireLabel;
    public GameObject selected;
    public EquipmentComponentData componentData;
    public GameObject isEquiped;
    public UILabel isFreeze;
    
    public EquipmentComponent() {
    }

    public override void Init () {
        componentData = data as EquipmentComponentData;
        // Example: an item at enhanceLevel 3 shows its name followed by "+3"; at 0 no suffix is
        // added.
        equipmentScrollName.text = componentData.itemInfo.LocName + (componentData.enhanceLevel > 0 ? "+" + componentData.enhanceLevel : string.Empty);
        Utils.SetItemNormalName (equipmentScrollName, componentData.itemInfo.Quality);

        string hexColor = string.Empty;
        string levelText = string.Empty;
        if (componentData.bagType == BagType.Hero) {
            // "[FF0000]" is an inline color tag put in front of the label text, so the requirement
            // turns red only when heroLevelMin exceeds the hero's level.
            hexColor = componentData.equipmentInfo.heroLevelMin <= PlayerData.inst.heroData.level ? string.Empty : "[FF0000]";
            levelText = Utils.XLAT ("forge_equip_requirement");
        } else if (componentData.bagType == BagType.DragonKnight) {
            // A missing dragon knight record counts as meeting the requirement, so the label stays
            // uncolored.
            hexColor = (PlayerData.inst.dragonKnightData == null || componentData.equipmentInfo.heroLevelMin <= PlayerData.inst.dragonKnightData.Level) ? string.Empty : "[FF0000]";
            levelText = Utils.XLAT ("dragon_knight_equip_level_requirement");
        }
        // For bag types other than Hero and DragonKnight, both parts stay empty and the label ends
        // up empty.
        levelRequireLabel.text = hexColor + string.Format (levelText, componentData.equipmentInfo.heroLevelMin);

        // itemId defaults to 0; the equipped and freeze markers are only updated when the
        // inventory returns an owned item for it.
        InventoryItemData myItem = DBManager.inst.GetInventory(componentData.bagType).GetMyItemByItemID(componentData.itemId);
        if (myItem != null)
        {
            if (isEquiped != null)
            {
                isEquiped.SetActive(myItem.isEquipped);
            }
            if (isFreeze != null)
            {
                isFreeze.text = myItem.FreezeHint;
                isFreeze.gameObject.SetActive(myItem.IsFreeze);
            }
        }

        EquipmentManager.Instance.ConfigQualityLabelWithColor (equipmentScrollName, componentData.equipmentInfo.quality);
        BuilderFactory.Instance.Build(icon, componentData.itemInfo.ImagePath, null, true, true, true, string.Empty);
        BuilderFactory.Instance.Build(background, componentData.equipmentInfo.QualityImagePath, null, true, true, true, string.Empty);
    }

    public override void Dispose () {
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
    }

    /// <summary>
    /// Write-only; toggles the selection highlight when one is assigned.
    /// </summary>
    public bool Select {
        set {
            if (selected != null) {
                selected.SetActive (value);
            }
        }
    }
}

public class EquipmentComponentData : IComponentData {
    public ConfigEquipmentMainInfo equipmentInfo;
    public ItemStaticInfo itemInfo;
    public long enhanceLevel;
    public ConfigEquipmentPropertyInfo equipmentPropertyInfo;
    public BagType bagType;
    public long itemId;
    /// <summary>
    /// Config rows are looked up per bag type: the main info by equipmentID, the item by the main
    /// info's itemID, and the property row by equipmentID together with enhanceLevel. itemId only
    /// identifies the owned copy for the inventory lookup in Init.
    /// </summary>
    public EquipmentComponentData(long equipmentID, long enhanceLevel, BagType type, long itemId = 0) {
        this.bagType = type;
        this.equipmentInfo = ConfigManager.inst.GetEquipmentMain(type).GetData(equipmentID);
        this.itemInfo = ConfigManager.inst.DB_Items.GetItem(this.equipmentInfo.itemID);
        this.itemId = itemId;
        this.enhanceLevel = enhanceLevel;
        this.equipmentPropertyInfo = ConfigManager.inst.GetEquipmentProperty(type).GetDataByEquipIDAndEnhanceLevel(equipmentID, enhanceLevel);
    }
}
