/*
 * Adds only the base controller's touch circle buttons, with no behaviour of its own.
 */
using System.Collections.Generic;
using DB;
using Elements;
using M;
using I2.Loc;

public class BuildingControllerMilitaryTent : BuildingControllerNew
{
    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        base.AddActionButton(ref ftl);
    }
}
