/*
 * Builds a panel for one equipment suit group. It lists each suit piece, coloured by whether the
 * given owner has it equipped, adds one benefit row per benefit of each suit tier, and shows the
 * current and next enhancement resonance levels. SetData drives the whole panel: it counts how
 * many equipped pieces belong to the group, then tells UpdateEquipmentSuitEnhancementInfo whether
 * any tier's requirement is met. An optional inventoryItemData is treated as equipped in place of
 * the equipped item of the same equipment type, so the counts and levels preview that piece. Rows
 * are cloned from hidden templates, and each table is repositioned only after its children are
 * added.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class EquipmentSuitItem : MonoBehaviour
{
    /// <summary>
    /// Holds the benefit rows and the enhancement block. SetData repositions it last so that
    /// everything added before is laid out.
    /// </summary>
    [SerializeField]
    private UITable _contentContainer;

    [SerializeField]
    private UILabel _labelEquipmentSuitName;

    [SerializeField]
    private UIGrid _equipmentNameContainer;

    /// <summary>
    /// Hidden template that CreateEquipmentNameLabel clones once for each suit piece.
    /// </summary>
    [SerializeField]
    private UILabel _labelEquipmentNameTemplate;

    [SerializeField]
    private EquipmentSuitBenefitItem _equipmentSuitBenefitItemTemplate;

    /// <summary>
    /// Colour for pieces the owner has equipped. _EquipmentOffColor is used for the rest.
    /// </summary>
    [SerializeField]
    private Color _EquipmentOnColor;

    [SerializeField]
    private Color _EquipmentOffColor;

    /// <summary>
    /// Enhancement block. It is moved to the last sibling so the table places it after the benefit
    /// rows.
    /// </summary>
    [SerializeField]
    private GameObject _rootSuitEnhancement;

    [SerializeField]
    private UILabel _labelCurrentLevel;

    [SerializeField]
    private UILabel _labelNextLevel;

    [SerializeField]
    private UITable _tableSuitEnhancement;

    /// <summary>
    /// uid chooses whose equipped items are read, and bagType chooses both the equipment config and
    /// the inventory. When inventoryItemData is given, it counts as equipped in place of the piece
    /// of the same type.
    /// </summary>
    public void SetData(long uid, BagType bagType, long equipmentSuitGroupId, DB.InventoryItemData inventoryItemData = null)
    {
        // The templates stay inactive so that only their clones show in the containers.
        _equipmentSuitBenefitItemTemplate.gameObject.SetActive(false);
        _labelEquipmentNameTemplate.gameObject.SetActive(false);

        ConfigEquipmentSuitGroupInfo info = ConfigManager.inst.DB_EquipmentSuitGroup.GetData(equipmentSuitGroupId);
        // With an unknown group id nothing is built and the templates stay hidden.
        if (info == null)
        {
            D.error(string.Format("cannot find equipment suit group info: {0}", equipmentSuitGroupId));
            return;
        }

        List<ConfigEquipmentMainInfo> equipments = ConfigManager.inst.GetEquipmentMain(bagType).GetAllInEquipmentSuit(equipmentSuitGroupId);
        foreach (var result in equipments)
        {
            // IsEquipmentEquiped checks only the real equipped list by internalId. A previewed
            // inventoryItemData therefore does not give its name the on colour.
            bool isEquiped = IsEquipmentEquiped(uid, bagType, result.internalId);
            UILabel label = CreateEquipmentNameLabel();
            label.text = result.LocName;
            label.color = isEquiped ? _EquipmentOnColor : _EquipmentOffColor;
        }
        // The grid is repositioned after all name labels exist, so it lays them out in one pass.
        _equipmentNameContainer.repositionNow = true;
        _equipmentNameContainer.Reposition();

        // This count includes the previewed item, so previewing a suit piece in an empty slot
        // raises it by one.
        int currentCount = GetCurrentEquipmentCount(uid, bagType, equipmentSuitGroupId, inventoryItemData);
        _labelEquipmentSuitName.text = info.LocalName;

        List<ConfigEquipmentSuitMainInfo> infos = ConfigManager.inst.DB_EquipmentSuitMain.GetEquipmentSuitEffectMap(equipmentSuitGroupId);
        bool hasSuitBenefits = false;
		// Each tier adds one row per benefit pair, and every row gets that tier's numberRequired
		// and currentCount. hasSuitBenefits turns true once any tier that has at least one benefit
		// is met. Example: with tiers of 2 and 4 and 3 pieces counted, the 2 tier sets it.
		foreach (var suiInfo in infos)
        {
            List<Benefits.BenefitValuePair> benifits = suiInfo.benefits.GetBenefitsPairs(false);
            foreach (var benifit in benifits)
            {
                EquipmentSuitBenefitItem benifitItem = CreateEquipmentSuitBenefitItem();
                if (currentCount >= suiInfo.numberRequired)
                    hasSuitBenefits = true;
                benifitItem.SetData(benifit, suiInfo.numberRequired, currentCount);
            }
        }

        // This runs before the final reposition so that the enhancement block is part of the
        // content layout.
        UpdateEquipmentSuitEnhancementInfo(uid, bagType, inventoryItemData, hasSuitBenefits);

        _contentContainer.repositionNow = true;
        _contentContainer.Reposition();
    }

    /// <summary>
    /// Shows resonance levels based on the lowest enhancement level across the equipped set.
    /// haveSuitBenefit makes the current-level line green; otherwise it is grey.
    /// </summary>
    protected void UpdateEquipmentSuitEnhancementInfo(long uid, BagType bagType, DB.InventoryItemData inventoryItemData, bool haveSuitBenefit)
    {
        // isShow is fixed to true, so the early return is not taken.
        bool isShow = true;
        _rootSuitEnhancement.SetActive(isShow);
        if (!isShow)
            return;

        long minEnhanceLevel = long.MaxValue;
        List<DB.InventoryItemData> allEquipment = GetAllInventoryDataEquiped(uid, bagType);

        // This is the same substitution as in GetCurrentEquipmentCount. The previewed item
        // replaces the equipped item of its equipment type, or is added if that slot is empty, so
        // the level reflects the set with it equipped.
        if (inventoryItemData != null)
        {
            bool finded = false;
            for (int i = 0; i < allEquipment.Count; i++)
            {
                if (allEquipment[i].equipment.type == inventoryItemData.equipment.type)
                {
                    finded = true;
                    allEquipment[i] = inventoryItemData;
                    break;
                }
            }

            if (!finded)
                allEquipment.Add(inventoryItemData);
        }

        // Fewer than six pieces counts as level 0; only a full set uses the minimum.
        if (allEquipment.Count < 6)
        {
            minEnhanceLevel = 0;
        }
        else
        {
            // Starting from long.MaxValue, every real level can replace it. Example: enhanced
            // levels 3, 5, 7, 2, 4, 6 give a minimum of 2.
            for (int i = 0; i < allEquipment.Count; i++)
            {
                minEnhanceLevel = System.Math.Min(allEquipment[i].enhanced, minEnhanceLevel);
			}
		}


        // Both lookups take the minimum level and the bag type. Their enhanceLevelReq and
        // enhanceValue fill the current and next lines.
        ConfigEquipmentSuitEnhanceInfo lessEqualConfig = ConfigManager.inst.DB_EquipmentSuitEnhance.GetLessEqual(minEnhanceLevel,bagType);
        ConfigEquipmentSuitEnhanceInfo greaterConfig = ConfigManager.inst.DB_EquipmentSuitEnhance.GetGreater(minEnhanceLevel, bagType);

        // These are NGUI colour tags: [RRGGBB] starts a colour and [-] ends it.
        string text_current = string.Format("[FD8900]{0}:[-]", ScriptLocalization.Get("forge_enhance_resonance_current_level"));
        // When there is no config for the current level, the line shows a grey dash.
        if (lessEqualConfig == null)
        {
            text_current += "[9B9B9B]-[-]";
        }
        else
        {
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("0", lessEqualConfig.enhanceLevelReq.ToString());
			string desc = ScriptLocalization.GetWithPara("forge_enhance_resonance_effect_description", para);
			// enhanceValue is multiplied by 100 for display, so 0.05 appears as +5%.
			if (haveSuitBenefit)
                text_current += string.Format("[00ff00]{0} {1}+{2}%[-]", 
				                              desc,
				                              ScriptLocalization.Get("forge_enhance_resonance_benefit"), 
				                              lessEqualConfig.enhanceValue * 100);
            else
            {
                // The red boost hint is added only when the viewed equipment belongs to the local
                // player. Other players' panels omit it.
                if (uid == PlayerData.inst.uid)
                    text_current += string.Format("[9B9B9B]{0} {1}+{2}%[-][ff0000]({3})[-]",
                    								desc,
					                              ScriptLocalization.Get("forge_enhance_resonance_benefit"),
					                              lessEqualConfig.enhanceValue * 100,
				                                  ScriptLocalization.Get("forge_enhance_resonance_boost_description"));
                else
                    text_current += string.Format("[9B9B9B]{0} {1}+{2}%[-]",
                                                  desc,
                                                  ScriptLocalization.Get("forge_enhance_resonance_benefit"),
                                                  lessEqualConfig.enhanceValue * 100);
            }

		}


        _labelCurrentLevel.text = text_current;

        string text_next = string.Format("[FD8900]{0}:[-]", ScriptLocalization.Get("forge_enhance_resonance_next_level"));
        // When there is no next config, the line shows a plain dash with no grey tag.
        if (greaterConfig == null)
        {
            text_next += "-";
        }
        else
        {
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("0", greaterConfig.enhanceLevelReq.ToString());
			string desc = ScriptLocalization.GetWithPara("forge_enhance_resonance_effect_description", para);
			text_next += string.Format("[9B9B9B]{0} {1}+{2}%[-]",
                                            desc,
			                              ScriptLocalization.Get("forge_enhance_resonance_benefit"), 
			                              greaterConfig.enhanceValue * 100);
        }

        
        _labelNextLevel.text = text_next; 
        // Moving the block to the end keeps it below the benefit rows created earlier in SetData.
        _rootSuitEnhancement.transform.SetAsLastSibling();
        _tableSuitEnhancement.repositionNow = true;
        _tableSuitEnhancement.Reposition();
    }

    /// <summary>
    /// Clones the benefit template into the content table at unit scale and the origin. The table's
    /// Reposition places it later.
    /// </summary>
    protected EquipmentSuitBenefitItem CreateEquipmentSuitBenefitItem()
    {
        GameObject cell = GameObject.Instantiate(_equipmentSuitBenefitItemTemplate.gameObject);
        cell.transform.SetParent(_contentContainer.transform);
        cell.transform.localScale = Vector3.one;
        cell.transform.localPosition = Vector3.zero;
        cell.SetActive(true);
        EquipmentSuitBenefitItem item = cell.GetComponent<EquipmentSuitBenefitItem>();
        return item;
    }

    /// <summary>
    /// Clones the name template the same way, but under the name grid.
    /// </summary>
    protected UILabel CreateEquipmentNameLabel()
    {
        GameObject labelRoot = GameObject.Instantiate(_labelEquipmentNameTemplate.gameObject);
        labelRoot.transform.SetParent(_equipmentNameContainer.transform);
        labelRoot.transform.localScale = Vector3.one;
        labelRoot.transform.localPosition = Vector3.zero;
        labelRoot.SetActive(true);

        UILabel label = labelRoot.GetComponent<UILabel>();
        return label;
    }

    /// <summary>
    /// Single source of equipped items for the count, the equipped check and the enhancement level.
    /// </summary>
    protected List<DB.InventoryItemData> GetAllInventoryDataEquiped(long uid, BagType bagType)
    {
        List<DB.InventoryItemData> allEquipmentItem = DB.DBManager.inst.GetInventory(bagType).GetEquippedItemsByID(uid);
        return allEquipmentItem;
    }

    /// <summary>
    /// Counts equipped items whose config suitGroup equals the group id. Null entries are skipped,
    /// and items with no config are not counted.
    /// </summary>
    protected int GetCurrentEquipmentCount(long uid, BagType bagType, long equipmentSuitGroupId, DB.InventoryItemData inventoryItemData)
    {
        int count = 0;
        List<DB.InventoryItemData> allEquipmentItem = GetAllInventoryDataEquiped(uid, bagType);
        if (inventoryItemData != null)
        {
            bool finded = false;
            for (int i = 0; i < allEquipmentItem.Count; i++)
            {
                if (allEquipmentItem[i].equipment.type == inventoryItemData.equipment.type)
                { 
                    allEquipmentItem[i] = inventoryItemData; 
                    finded = true;
                    break;
                }
            }

            if (!finded)
                allEquipmentItem.Add(inventoryItemData);
        }

        foreach (var item in allEquipmentItem)
        {
            if (item != null)
            {
                ConfigEquipmentMainInfo info = ConfigManager.inst.GetEquipmentMain(bagType).GetData(item.internalId);
                if (info != null)
                {
                    if (info.suitGroup == equipmentSuitGroupId)
                    { 
                        count++;
                    }
                }
                else
                {
                    D.error(string.Format("can not find equipment info : {0}", item.internalId));
                }
            }
        }
        return count;
    }

	/// <summary>
	/// Returns true for the first non-null equipped item whose internalId equals equipmentId. An
	/// empty list returns false.
	/// </summary>
	protected bool IsEquipmentEquiped(long uid,BagType bagType,long equipmentId)
	{
		List<DB.InventoryItemData> allEquipmentItem = GetAllInventoryDataEquiped(uid, bagType);

		foreach (var item in allEquipmentItem)
		{
			if (item != null )
			{
				if(item.internalId == equipmentId)
				{
					return true;
				}
			}
		}

		return false;
	}


}
