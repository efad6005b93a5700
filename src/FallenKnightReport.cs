/*
 * Holds the data model of a fallen-knight battle report, which the report popup fills by
 * deserialising JSON with JsonFx. The content class keeps the coordinates, the attacking knight's
 * troop counts, the defender, and per-defender troop details, scores and kill rates. Its helpers
 * add up a figure across a list of troop details by calling the matching per-detail calculation.
 */
using DB;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
public class FallenKnightReport
{
    /// <summary>
    /// JSON wrapper; the report fields sit under the "data" key.
    /// </summary>
    public FallenKnightReportContent data;

}

public class FallenKnightReportContent
{
	public string k;
	public string x;
	public string y;
	public bool is_attacker;
	public string winner_uid;
	public KnightData attacker;
	public TroopLeader defender;
	public List<TroopDetail> defender_troop_detail;
	public Dictionary<string, long> npc_score;
	public Dictionary<string, string> kill_rate;

	//是否胜利
	public bool IsWinner()
	{
		// The winner id is compared with the defender's id, so true means the defender side won.
		if (winner_uid == defender.uid)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds one breakdown per troop detail and stores it under that detail's name. Dictionary.Add
	/// throws if two details share a name or if the passed dictionary is null.
	/// </summary>
	public void SummarizeAllTroopDetail( List<TroopDetail> tds, ref Dictionary<string, Dictionary<string,List<SoldierInfo.Data>>> allmytroopdetail )
	{
		if (tds == null)
			return;
		foreach (TroopDetail item in tds)
		{
			Dictionary<string, List<SoldierInfo.Data>> equiptroops = new Dictionary<string, List<SoldierInfo.Data>>();
			item.SummarizeTroopDetail(ref equiptroops);
			allmytroopdetail.Add(item.name, equiptroops);
		}
	}

	/// <summary>
	/// This and the Calculate methods below iterate tds without a null check, so they need a
	/// non-null list. An empty list gives 0.
	/// </summary>
	public long CalculateAllTroop( List<TroopDetail> tds)
	{
		long alltroop = 0;
		foreach (TroopDetail item in tds)
		{
			alltroop += item.CalculateTroop();
		}
		return alltroop;
	}

	public long CalculateAllTroopSurvive( List<TroopDetail> tds)
	{
		long alltroop = 0;
		foreach (TroopDetail item in tds)
		{
			alltroop += item.CalculateTroopSurvived();
		}
		return alltroop;
	}

	public long CalculateAllTroopWound( List<TroopDetail> tds )
	{
		long alltroop = 0;
		foreach (TroopDetail item in tds)
		{
			alltroop += item.CalculateTroopWounded();
		}
		return alltroop;
	}

	/// <summary>
	/// Counts both lost and wounded troops. A detail with 10 lost and 5 wounded adds 15.
	/// </summary>
	public long CalculateAllTroopNotGood( List<TroopDetail> tds)
	{
		long alltroop = 0;
		foreach (TroopDetail item in tds)
		{
			alltroop += item.CalculateTroopLost();
			alltroop += item.CalculateTroopWounded();
		}
		return alltroop;
	}

	public long CalculateAllTroopLost( List<TroopDetail> tds)
	{
		long alltroop = 0;
		foreach (TroopDetail item in tds)
		{
			alltroop += item.CalculateTroopLost();
		}
		return alltroop;
	}

	public long CalculateAllTroopKill( List<TroopDetail> tds )
	{
		long alltroop = 0;
		foreach (TroopDetail item in tds)
		{
			alltroop += item.CalculateTroopKill();
		}
		return alltroop;
	}

	public long CalculateAllPowerLost(List<TroopDetail> tds)
	{
		long power = 0;
		foreach (TroopDetail item in tds)
		{
			power += item.CalculatePowerLost();
		}
		return power;
	}
}

/// <summary>
/// The attacking knight: where it stood, its uid, and its troop totals at the start and end of the
/// battle.
/// </summary>
public class KnightData
{
    public string k;
    public string x;
    public string y;
	public long uid;
	public int start_total_troops;
	public int end_total_troops;
}
