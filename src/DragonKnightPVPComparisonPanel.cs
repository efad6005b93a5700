/*
 * Fills one side of the PVP comparison. SetData passes the equipped list to every equipment slot
 * and writes the three talent counts. CompareBenefits then adds one row per benefit key to
 * m_Table, comparing this knight's value with the opponent's. When there are no keys, a single "no
 * benefit" row is added instead. Reposition finishes by moving m_Guard last among the table's
 * children and laying the table out.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;

public class DragonKnightPVPComparisonPanel : MonoBehaviour 
{
    public GameObject m_ItemPrefab;
    public GameObject m_ItemPrefabLast;
    public GameObject m_NoBenefit;
    public GameObject m_Guard;
    public DragonKnightEquipmentSlot[] m_EquipmentSlots;
    public UILabel m_Talent1,m_Talent2,m_Talent3;
    public UITable m_Table;

    #region Public Methods

    public void SetData(UserData you, DragonKnightData yourDK, DragonKnightData otherDK, Dictionary<string,string> benefits, List<DB.InventoryItemData> equippedItemList, long talent1, long talent2, long talent3)
    {
        // Each slot filters the shared list by its own type, so the order of the list does not
        // matter here.
        for (int i = 0; i < m_EquipmentSlots.Length; i++)
        {
            m_EquipmentSlots[i].SetData(yourDK, equippedItemList);
        }

        m_Talent1.text = string.Format(Utils.XLAT("dragon_knight_pvp_warrior_num"), talent1);
        m_Talent2.text = string.Format(Utils.XLAT("dragon_knight_pvp_knight_num"), talent2);
        m_Talent3.text = string.Format(Utils.XLAT("dragon_knight_pvp_mage_num"), talent3);
        
        CompareBenefits(yourDK, otherDK, benefits);
    }

    #endregion

    void CompareBenefits(DragonKnightData yourDK, DragonKnightData otherDK, Dictionary<string,string> benefits)
    {
        // An empty dictionary gives one placeholder row and no comparison rows.
        if(benefits.Count == 0)
        {
            var go = GameObject.Instantiate(m_NoBenefit);
            go.SetActive(true);
            go.transform.parent = m_Table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            Reposition();
            return;
        }

        var yourBenefits = yourDK.Benefits;
        var otherBenefits = otherDK.Benefits;

        // The final row uses a different prefab. With 3 benefits, the rows with index 0 and 1 use
        // m_ItemPrefab and index 2 uses m_ItemPrefabLast.
        int last = benefits.Count - 1;
        int index = 0;
        foreach(var pair in benefits)
        {
            GameObject go = null;

            if(index == last)
            {
                go = GameObject.Instantiate(m_ItemPrefabLast);
            }
            else
            {
                go = GameObject.Instantiate(m_ItemPrefab);
            }
            go.SetActive(true);
            go.transform.parent = m_Table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            // Only the keys of benefits are used. The keys are property short keys.
            var property = pair.Key;
            // A benefit that only one knight has counts as 0 for the other.
            var yourValue = yourBenefits.ContainsKey(property) ? yourBenefits[property] : 0;
            var otherValue = otherBenefits.ContainsKey(property) ? otherBenefits[property] : 0;

            // The short key is resolved to a property id, and that id is then used to look up the
            // property definition for the name and format.
            var resID = ConfigManager.inst.DB_Properties.GetIDByShortKey(property);
            PropertyDefinition prop = ConfigManager.inst.DB_Properties[resID];
            DragonKnightPVPBenefitRenderer renderer = go.GetComponent<DragonKnightPVPBenefitRenderer>();

            // This panel's knight is the source and the opponent is the target, so the arrows
            // describe this side compared with the other.
            renderer.SetData(prop, yourValue, otherValue);
            index++;
        }

        Reposition();
    }

    void Reposition()
    {
        // Detaching m_Guard and then re-attaching it places it as the last child of the table
        // before Reposition lays the children out.
        m_Guard.transform.parent = null;
        m_Guard.transform.parent = m_Table.transform;

        m_Table.Reposition();
    }
}
