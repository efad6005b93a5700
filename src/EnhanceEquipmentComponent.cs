/*
 * Fills one equipment card for the enhance view. Init reads the item's inventory record for its
 * enhance level and equipped flag, and reads the equipment config for the level requirement and
 * quality. It then sets the labels and builds the icon and quality background, which Dispose
 * releases.
 */
using UnityEngine;
public class EnhanceEquipmentComponent : EquipmentComponent
{
    public UILabel currentLevelLabel;
    public UILabel nextLevelLabel;
    public GameObject nextLevelGameObject;

    public override void Init()
    {
        componentData = data as EquipmentComponentData;

        DB.InventoryItemData myEquipItemData = DB.DBManager.inst.GetInventory(componentData.bagType).GetMyItemByItemID(componentData.itemId);

        long currentLevel = myEquipItemData.enhanced;
        // The next-level display is hidden once the item is at its maximum enhance level.
        nextLevelGameObject.SetActive(!EquipmentManager.Instance.IsEnhancedToMax(componentData.bagType, componentData.itemId));
        currentLevelLabel.text = currentLevel.ToString();
        nextLevelLabel.text = (currentLevel + 1).ToString();

        // The name gets a "+N" suffix only when enhanced; e.g. enhanced 3 gives "Name+3", and 0
        // gives the plain name.
        string extraString = myEquipItemData.enhanced > 0 ? "+" + myEquipItemData.enhanced : string.Empty;
        equipmentScrollName.text = componentData.itemInfo.LocName + extraString;

        long heroLevel = PlayerData.inst.heroData.level;
        if (componentData.bagType == BagType.Hero)
        {
            // A color tag is put before the requirement text only when the hero's level is below
            // heroLevelMin.
            string tip = componentData.equipmentInfo.heroLevelMin <= heroLevel ? string.Empty : "[FF0000]";
            levelRequireLabel.text = tip + string.Format(Utils.XLAT("forge_equip_requirement"), componentData.equipmentInfo.heroLevelMin);
        }
        else
        {
            // Any bag type other than Hero is checked against the dragon knight level and uses its
            // own requirement text.
            string tip = componentData.equipmentInfo.heroLevelMin <= DragonKnightUtils.GetLevel() ? string.Empty : "[FF0000]";
            levelRequireLabel.text = tip + string.Format(Utils.XLAT("dragon_knight_equip_level_requirement"), componentData.equipmentInfo.heroLevelMin);
        }

        // isEquiped is optional and is skipped when not assigned.
        if (isEquiped != null)
        {
            isEquiped.SetActive(myEquipItemData.isEquipped);
        }

        EquipmentManager.Instance.ConfigQualityLabelWithColor(equipmentScrollName, componentData.equipmentInfo.quality);
        BuilderFactory.Instance.Build(icon, componentData.itemInfo.ImagePath);
        BuilderFactory.Instance.Build(background, componentData.equipmentInfo.QualityImagePath);
    }

    public override void Dispose()
    {
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
    }
}
