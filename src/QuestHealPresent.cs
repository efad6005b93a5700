/*
 * Shows troops-healed progress. Alliance achievements read the alliance stat keyed by the formula,
 * where a missing stat counts as 0. Other types read the player's "troops_healed" profile value.
 * Both are clamped to Count.
 */
using DB;

public class QuestHealPresent : BasePresent
{
	public override void Refresh()
	{
		string formula = Formula;
		long formulaCount = Count;
		long value = 0L;
		if (Data.Type == PresentData.DataType.AllianceAchievement)
		{
			AllianceInfoStatsData statsData = DB.DBManager.inst.DB_AllianceStats.Get(PlayerData.inst.allianceId, formula);
			if (statsData != null)
			{
				value = statsData.value;
			}
		}
		else
		{
			value = DB.DBManager.inst.DB_UserProfileDB.Get("troops_healed");
		}
		if (value > formulaCount)
		{
			value = formulaCount;
		}
		base.ProgressValue = value / (float)formulaCount;
		base.ProgressContent = value + "/" + formulaCount;
	}
}
