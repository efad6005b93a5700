using System.Collections.Generic;

/// <summary>
/// Dragon display constants. DragonPostfixDict maps the dragon's character (the DragonData.Tendency
/// value) to the postfix of its model path "Prefab/Dragon/dragon/lv{age}/dragon_lv{age}_{postfix}";
/// the normal dragon is the green one DragonUtils falls back to.
/// </summary>
public static class DragonConstants
{
    public static readonly Dictionary<int, string> DragonPostfixDict = new Dictionary<int, string>
    {
        { (int)DB.DragonData.Tendency.normal, "green" },
        { (int)DB.DragonData.Tendency.pure, "pure" },
        { (int)DB.DragonData.Tendency.shine, "shine" },
        { (int)DB.DragonData.Tendency.swift, "swift" },
        { (int)DB.DragonData.Tendency.ferocious, "ferocious" },
    };
}
