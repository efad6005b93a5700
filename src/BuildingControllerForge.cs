/*
 * Adds the forge action buttons and shows a floating forge prompt above the building while a hero
 * scroll chip can be synthesized and no hero equipment is waiting to be collected. InitBuilding
 * loads the prompt template, evaluates once, and then re-evaluates on every item change or removal
 * until Dispose unsubscribes.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

public class BuildingControllerForge : BuildingControllerNew
{
    private const string WISH_WELL_PATH = "Prefab/City/CollectionForgeUI";
    GameObject m_ForgeButton;
    GameObject m_Template;
    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        base.AddActionButton(ref ftl);
        ftl.Add(CCBPair["forge"]);
        ftl.Add(CCBPair["enhance"]);
        ftl.Add(CCBPair["armory"]);
        ConfigEquipmentScrollChipInfo chipInfo = EquipmentManager.Instance.GetSynAbleScrollChip(BagType.Hero);
        if (chipInfo != null)
        {
            // The armory button gets its effect whenever a synthesizable hero scroll chip exists.
            CCBPair["armory"].needEffect = true;
        }
    }
    public override void InitBuilding()
    {
        base.InitBuilding();

        m_Template = AssetManager.Instance.HandyLoad(WISH_WELL_PATH) as GameObject;

        // The argument is ignored; passing 0 just triggers the first check.
        OnItemDataChanged(0);

        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataChanged;
    }

    public override void Dispose()
    {
        base.Dispose();
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChanged;
    }

    private void OnItemDataChanged(long itemID)
    {
        ConfigEquipmentScrollChipInfo chipInfo = EquipmentManager.Instance.GetSynAbleScrollChip(BagType.Hero);
        // The prompt also requires a loaded template; when any condition fails, an existing prompt
        // is removed.
        if (chipInfo != null && !EquipmentManager.Instance.HasUnCollectedEquipment(BagType.Hero) && m_Template != null)
        {
            if (!m_ForgeButton)
            {
                m_ForgeButton = GameObject.Instantiate(m_Template);
                m_ForgeButton.SetActive(true);
                m_ForgeButton.transform.parent = this.transform;
                // Placed 50 units above the building origin, at 1.6 times scale.
                m_ForgeButton.transform.localPosition = new Vector3(0, 50, 0);
                m_ForgeButton.transform.localScale = new Vector3(1.6f, 1.6f, 1.6f);
            }
        }
        else
        {
            if (m_ForgeButton)
            {
                m_ForgeButton.SetActive(false);
                // Detached before Destroy so it leaves the hierarchy within this frame.
                m_ForgeButton.transform.parent = null;
                GameObject.Destroy(m_ForgeButton);
                m_ForgeButton = null;
            }
        }
    }
}
