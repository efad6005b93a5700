/*
 * Data for one bag slot cell: the bag entry, its index and whether it is locked. DungenItemRender
 * treats a null bag entry as an empty slot.
 */
using UnityEngine;

public class DungenItemRenderData : IComponentData
{
    public DB.DragonKnightDungeonData.BagInfo bagInfo;
    public int index;
    public bool locked;

    public DungenItemRenderData(DB.DragonKnightDungeonData.BagInfo bagInfo,int index,bool locked)
    {
        this.bagInfo = bagInfo;
        this.index = index;
        this.locked = locked;
    }
}
