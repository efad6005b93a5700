using UnityEngine;
using System.Collections;


/// <summary>
/// rewards is keyed by item ID, and param may carry "kingdom_coin" and "blessing"; when param is
/// left at its default of null, both extras are skipped.
/// </summary>
public class GatherItemComponentData : IComponentData
{
    public Hashtable dragon_attr;
    public Hashtable rewards;
    public Hashtable param;
    public GatherItemComponentData(Hashtable dragon_attr, Hashtable rewards, Hashtable param = null)
    {
        this.dragon_attr = dragon_attr;
        this.rewards = rewards;
        this.param = param;
    }
}
