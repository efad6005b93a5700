/*
 * Plain data holders. MerlinDailyInfo is one day's status decoded by MerlinTrialsHelper, and its
 * rank stays -1 when the response omits it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BenefitTraceData
{
    public List<int> buildings;
    public List<int> equipments;
    public List<int> gems;
    public List<int> skills;
    public List<int> tech;
}

public class MerlinDailyInfo
{
    public long number;
    public long rewardable;
    public long rank = -1;
}
