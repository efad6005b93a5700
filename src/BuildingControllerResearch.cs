/*
 * Research building: while not under construction it offers the "research" circle button, and it
 * counts as idle only when the base check passes and no research is running.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingControllerResearch : BuildingControllerNew
{
    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        base.AddActionButton(ref ftl);
        if (!IsBuilding())
        {
            ftl.Add(CCBPair["research"]);
        }
    }

    public override bool IsIdleState()
    {
        return base.IsIdleState() && null == ResearchManager.inst.CurrentResearch;
    }
}
