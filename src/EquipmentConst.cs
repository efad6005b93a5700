/*
 * Holds a fixed display color for each equipment quality 0 to 5. Both maps are keyed by quality;
 * QULITY_HEX_COLOR_MAP gives the same values as hex strings for text tags, so an edit to a color
 * must change both entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipmentConst
{
    public static Color QUALITY_0 = Utils.GetColorFromHex(0x868a84);
    public static Color QUALITY_1 = Utils.GetColorFromHex(0x339025);
    public static Color QUALITY_2 = Utils.GetColorFromHex(0x3974a7);
    public static Color QUALITY_3 = Utils.GetColorFromHex(0x98339e);
    public static Color QUALITY_4 = Utils.GetColorFromHex(0xc96101);
    public static Color QUALITY_5 = Utils.GetColorFromHex(0xffc700);

    public static Dictionary<int, Color> QULITY_COLOR_MAP = new Dictionary<int, Color>() { { 0, QUALITY_0 }, { 1, QUALITY_1 }, { 2, QUALITY_2 }, { 3, QUALITY_3 }, { 4, QUALITY_4 }, { 5, QUALITY_5 } };

    public static Dictionary<int, string> QULITY_HEX_COLOR_MAP = new Dictionary<int, string>() { { 0, "868a84" }, { 1, "339025" }, { 2, "3974a7" }, { 3, "98339e" }, { 4, "c96101" }, { 5, "ffc700" } };
}
