/*
 * Carries one benefit row: its index within the emblem's benefits, the emblem config, and the
 * benefit's value at the current and next level, where a null next level means there is no further
 * gain.
 */
using UnityEngine;

using DragonEmblemType = Benefits.BenefitValuePair;

public class DragonEmblemEnhanceBenefitComponentData : IComponentData
{
    public int index;
    public DragonEmblemType currentLevel;
    public DragonEmblemType nextLevel;
    public DragonEmblemInfo emblemInfo;

    public DragonEmblemEnhanceBenefitComponentData(int index, DragonEmblemInfo emblemInfo, DragonEmblemType currentLevel, DragonEmblemType nextLevel)
    {
        this.index = index;
        this.emblemInfo = emblemInfo;
        this.currentLevel = currentLevel;
        this.nextLevel = nextLevel;
    }

}
