/*
 * Holds one item's static info as component data for an experience item row's Init to read.
 */
using UnityEngine;

public class HeroUseExpItemComponentData : IComponentData
{
    private ItemStaticInfo itemInfo;

    public HeroUseExpItemComponentData(ItemStaticInfo itemInfo)
    {
        this.itemInfo = itemInfo;
    }

    public ItemStaticInfo ItemInfo
    {
        get{ return itemInfo;}
    }

}
