/*
 * Alliance achievements compare the alliance stat keyed by the formula, for the player's alliance,
 * with Count. The value is clamped so progress never exceeds 1. Every other type uses the base
 * UseStats.
 */
using System;
using DB;

public class UseStatsPresent : BasePresent
{
	public override void Refresh()
	{
		if (Data.Type == PresentData.DataType.AllianceAchievement)
		{
			string formula = Formula;
			long formulaCount = Count;
			long value = 0L;
			// A missing stat counts as 0 and shows "0/Count".
			AllianceInfoStatsData statsData = DB.DBManager.inst.DB_AllianceStats.Get(PlayerData.inst.allianceId, formula);
			if (statsData != null)
			{
				value = statsData.value;
			}
			if (value > formulaCount)
			{
				value = formulaCount;
			}
			base.ProgressValue = value / (float)formulaCount;
			base.ProgressContent = value + "/" + formulaCount;
		}
		else
		{
			UseStats();
		}
	}
}
