/*
 * Derives the outfit's resonance from its least enhanced piece. With at least FULL_OUTFIT pieces,
 * the minimum enhance level picks the current tier through GetLessEqual, and GetGreater finds the
 * tier after it.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>
/// The resonance of a full equipped outfit: the lowest enhance level among its six pieces decides
/// the resonance tier (its bonus) and the next tier with the level it needs.
/// </summary>
public class EquipmentSuitEnhanceItem : MonoBehaviour
{
    public const int FULL_OUTFIT = 6;

    public UILabel currentLevel;
    public UILabel currentValue;
    public UILabel nextLevel;
    public UILabel nextValue;
    public GameObject nextRoot;

    public void UpdateUI(List<InventoryItemData> equipped, BagType bagType)
    {
        long minLevel = 0;
        // Fewer than six pieces leaves minLevel at 0 and no current tier, so the labels read level
        // 0 and "+0%", while the next tier is still looked up from 0.
        if (equipped != null && equipped.Count >= FULL_OUTFIT)
        {
            minLevel = long.MaxValue;
            for (int i = 0; i < equipped.Count; i++)
                minLevel = System.Math.Min(minLevel, equipped[i].enhanced);
        }
        ConfigEquipmentSuitEnhanceInfo current = equipped != null && equipped.Count >= FULL_OUTFIT
            ? ConfigManager.inst.DB_EquipmentSuitEnhance.GetLessEqual(minLevel, bagType) : null;
        ConfigEquipmentSuitEnhanceInfo next = ConfigManager.inst.DB_EquipmentSuitEnhance.GetGreater(current != null ? current.enhanceLevelReq : minLevel, bagType);

        if (currentLevel != null)
            currentLevel.text = Utils.XLAT("equipment_resonance_level_num", "0", (current != null ? current.enhanceLevelReq : 0).ToString());
        if (currentValue != null)
            currentValue.text = current != null ? string.Format("+{0}%", Mathf.RoundToInt(current.enhanceValue * 100f)) : "+0%";
        if (nextRoot != null)
            nextRoot.SetActive(next != null);
        if (next != null)
        {
            if (nextLevel != null)
                nextLevel.text = Utils.XLAT("equipment_resonance_level_num", "0", next.enhanceLevelReq.ToString());
            if (nextValue != null)
                nextValue.text = string.Format("+{0}%", Mathf.RoundToInt(next.enhanceValue * 100f));
        }
    }
}
