/*
 * Fills one troop row from a Unit. Setup reads the unit's definition and writes the picture, name,
 * tier and count into whichever of the four widgets are assigned. OnDestroy hands the picture back
 * to BuilderFactory. Setup can run again on the same row, since each call overwrites every
 * assigned widget.
 */
using UnityEngine;

/// <summary>
/// One troop row of a march's details: the unit's picture, name and tier, and how many march.
/// </summary>
public class RallySlotBarDetail : MonoBehaviour
{
    public UITexture icon;
    public UILabel unitName;
    public UILabel tier;
    public UILabel count;

    public void Setup(Unit unit)
    {
        // A missing unit or definition leaves the row as it was; nothing is cleared.
        if (unit == null || unit.Definition == null)
        {
            return;
        }
        Unit_StatisticsInfo info = unit.Definition;
        if (icon != null)
        {
            BuilderFactory.Instance.HandyBuild(icon, info.Troop_ICON, null, true, false, string.Empty);
        }
        if (unitName != null)
        {
            unitName.text = Utils.XLAT(info.Troop_Name_LOC_ID);
        }
        if (tier != null)
        {
            tier.text = Utils.GetRomaNumeralsBelowTen(info.Troop_Tier);
        }
        if (count != null)
        {
            count.text = Utils.FormatThousands(unit.Count.ToString());
        }
    }

    private void OnDestroy()
    {
        // The Instance check skips the release when BuilderFactory has no instance.
        if (icon != null && BuilderFactory.Instance != null)
        {
            BuilderFactory.Instance.Release(icon);
        }
    }
}
