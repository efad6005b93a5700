/*
 * Holds one rank band's rewards: rank bounds, fund and honor amounts, and item-count maps.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceRewardGroupData  {
    public int rankMin;
    public int rankMax;
    public int fund;
    public int honor;
    public Dictionary<ItemStaticInfo,int> allianceRewards;
    public Dictionary<ItemStaticInfo, int> individualRewards;

}
