/*
 * Shows monster-kill progress with IconType 1.
 */
using DB;
using System;

public class QuestPVEPresent : BasePresent
{
	public override int IconType
	{
		get
		{
			return 1;
		}
	}

	public override void Refresh()
	{
		string formula = Formula;
		// Formulas containing '@' go to UseStats. Others compare "monsters_killed" with Count,
		// clamped so progress never exceeds 1.
		if (formula.IndexOf('@') > -1)
		{
			UseStats();
			return;
		}
		long formulaCount = Count;
		long wonValue = DB.DBManager.inst.DB_UserProfileDB.Get("monsters_killed");
		if (wonValue > formulaCount)
		{
			wonValue = formulaCount;
		}
		base.ProgressValue = wonValue / (float)formulaCount;
		base.ProgressContent = wonValue + "/" + formulaCount;
	}
}
