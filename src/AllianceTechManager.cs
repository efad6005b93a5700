/*
 * Keeps the alliance-tech cooldown timestamps and a map from research id to donation slots, both
 * refreshed by Decode from server payloads. The popup and slot items read codeDownTime, canDonate
 * and GetDonateData. They call Update after donate or cooldown-clear responses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AllianceTechManager
{
	public struct Param
	{
		public const string COOL_DOWN = "cool_down";

		public const string COOL_DOWN_CD = "cd";

		public const string COOL_DOWN_DONATETIME = "can_donation";

		public const string DONATE = "donate";
	}

	private long _codeDownTime;

	private long _donateTime;

	private Dictionary<long, AllianceTechDonateData> _datas = new Dictionary<long, AllianceTechDonateData>();

	private bool initialized;

	public long codeDownTime
	{
		get
		{
			return _codeDownTime;
		}
	}

	/// <summary>
	/// True while the stored donation timestamp is strictly earlier than server time.
	/// </summary>
	public bool canDonate
	{
		get
		{
			return _donateTime < NetServerTime.inst.ServerTimestamp;
		}
	}

	/// <summary>
	/// Requests research data only on the first call, and only when the player is in an alliance.
	/// The flag is set either way.
	/// </summary>
	public void OnGameModeReady()
	{
		if (!initialized)
		{
			if (PlayerData.inst.allianceId > 0)
			{
				RequestManager.inst.SendLoader("AllianceTech:getResearches", null);
			}
			initialized = true;
		}
	}

	public void LoadData()
	{
	}

	public void ResearchTech()
	{
	}

	public void MarkTech()
	{
	}

	public void ServerPush_MarchChanged()
	{
	}

	public void SeverPush_JobComplete()
	{
	}

	public void Decode(object orgData)
	{
		DB.DatabaseTools.CheckAndParseOrgData(orgData, out Hashtable inData);
		// The cooldown and donate sections are both optional. A missing donate section returns
		// after the cooldowns are applied.
		if (DB.DatabaseTools.CheckAndParseOrgData(inData["cool_down"], out Hashtable inData2))
		{
			DB.DatabaseTools.UpdateData(inData2, "cd", ref _codeDownTime);
			DB.DatabaseTools.UpdateData(inData2, "can_donation", ref _donateTime);
		}
		if (!DB.DatabaseTools.CheckAndParseOrgData(inData["donate"], out Hashtable inData3))
		{
			return;
		}
		IEnumerator enumerator = inData3.Keys.GetEnumerator();
		while (enumerator.MoveNext())
		{
			long result = 0L;
			// Keys are converted to long research ids. Known ids are decoded in place, keeping the
			// same object, and new ids are added.
			DB.DatabaseTools.UpdateData(enumerator.Current.ToString(), ref result);
			if (_datas.ContainsKey(result))
			{
				_datas[result].Decode(result, inData3[enumerator.Current]);
				continue;
			}
			AllianceTechDonateData allianceTechDonateData = new AllianceTechDonateData();
			allianceTechDonateData.Decode(result, inData3[enumerator.Current]);
			_datas.Add(result, allianceTechDonateData);
		}
	}

	public void Update(object orgData)
	{
		Decode(orgData);
	}

	public AllianceTechDonateData GetDonateData(long key)
	{
		if (_datas.ContainsKey(key))
		{
			return _datas[key];
		}
		return null;
	}
}
