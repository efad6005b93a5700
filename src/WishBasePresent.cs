/*
 * Presenter with IconType 1. Alliance achievements compare the alliance stat keyed by the formula
 * with Count, clamped to at most Count. All other types use UseStats.
 */
using DB;

public class WishBasePresent : BasePresent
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
		if (Data.Type == PresentData.DataType.AllianceAchievement)
		{
			string formula = Formula;
			long formulaCount = Count;
			long value = 0L;
			// A missing stat leaves the value at 0.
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
