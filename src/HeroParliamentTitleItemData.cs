/*
 * Wraps one ParliamentInfo as component data for a title item's Init to read.
 */
using UnityEngine;

public class HeroParliamentTitleItemData : IComponentData
{
    private ParliamentInfo parliamentInfo;
    
    public HeroParliamentTitleItemData(ParliamentInfo info)
    {
        parliamentInfo = info;
    }

    public ParliamentInfo ParliamentInfo
    {
        get{return parliamentInfo;}
    }
    
}
