/*
 * Shows combat progress with IconType 1. The source is chosen in this order: the alliance stat
 * keyed by the formula for alliance achievements, "troops_lost" for exactly "killed_troop",
 * UseStats for formulas containing '@', and otherwise a player profile counter chosen by words in
 * the formula. Every value is clamped to Count, so the bar never passes full.
 */
using DB;
using System;

public class QuestPVPPresent : BasePresent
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
		if (Data.Type == PresentData.DataType.AllianceAchievement)
		{
			long formulaCount = Count;
			long value2 = 0L;
			// A missing alliance stat counts as 0.
			AllianceInfoStatsData statsData = DB.DBManager.inst.DB_AllianceStats.Get(PlayerData.inst.allianceId, formula);
			if (statsData != null)
			{
				value2 = statsData.value;
			}
			if (value2 > formulaCount)
			{
				value2 = formulaCount;
			}
			base.ProgressValue = value2 / (float)formulaCount;
			base.ProgressContent = value2 + "/" + formulaCount;
		}
		else if (formula == "killed_troop")
		{
			long formulaCount2 = Count;
			long woundValue = DB.DBManager.inst.DB_UserProfileDB.Get("troops_lost");
			if (woundValue > formulaCount2)
			{
				woundValue = formulaCount2;
			}
			base.ProgressValue = woundValue / (float)formulaCount2;
			base.ProgressContent = woundValue + "/" + formulaCount2;
		}
		else if (formula.IndexOf('@') > -1)
		{
			UseStats();
		}
		else
		{
			long formulaCount3 = Count;
			long killedValue = DB.DBManager.inst.DB_UserProfileDB.Get("troops_killed");
			long totalValue = DB.DBManager.inst.DB_UserProfileDB.Get("attack_won") + DB.DBManager.inst.DB_UserProfileDB.Get("attack_lost");
			long attackValue = DB.DBManager.inst.DB_UserProfileDB.Get("attack_won");
			long value = 0L;
			// A formula containing "kill" uses troops_killed, otherwise one containing "win" uses
			// attack_won, otherwise won plus lost attacks. For example, "a_win" with 3 won, Count
			// 10 shows "3/10".
			value = ((formula.IndexOf("kill") <= -1) ? ((formula.IndexOf("win") <= -1) ? totalValue : attackValue) : killedValue);
			if (value > formulaCount3)
			{
				value = formulaCount3;
			}
			base.ProgressValue = value / (float)formulaCount3;
			base.ProgressContent = value + "/" + formulaCount3;
		}
	}
}
