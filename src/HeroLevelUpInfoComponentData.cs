/*
 * Carries one legend card record as component data for a rendering component to read.
 */
using UnityEngine;

public class HeroLevelUpInfoComponentData : IComponentData
{
    public DB.LegendCardData legendData;

    public HeroLevelUpInfoComponentData(DB.LegendCardData legendData)
    {
        this.legendData = legendData;
    }
}
