/*
 * Holds the donation slots for one alliance research, decoded from server data. The outer Decode
 * parses an array and fills exactly three reusable slot objects. Each slot reads its own table
 * holding a resource type, an amount and reward values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class AllianceTechDonateData
{
	public class AllianceTechDonateStruct
	{
		public struct Param
		{
			public const string TYPE = "type";

			public const string VALUE = "value";

			public const string reward_donation = "reward_donation";

			public const string reward_alliance_exp = "reward_alliance_exp";

			public const string reward_honor = "reward_honor";

			public const string reward_fund = "reward_fund";
		}

		public string type;

		public long count;

		public long rewardDonation;

		public long rewardHonor;

		public long rewardFund;

		public long rewardXp;

		/// <summary>
		/// Resets only type and count, so reward fields keep their old values. An empty type is
		/// what makes the item view show the slot as closed.
		/// </summary>
		public void Clear()
		{
			type = string.Empty;
			count = 0L;
		}

		public void Decode(object orgData)
		{
			DB.DatabaseTools.CheckAndParseOrgData(orgData, out Hashtable inData);
			DB.DatabaseTools.UpdateData(inData, "type", ref type);
			DB.DatabaseTools.UpdateData(inData, "value", ref count);
			DB.DatabaseTools.UpdateData(inData, "reward_donation", ref rewardDonation);
			DB.DatabaseTools.UpdateData(inData, "reward_alliance_exp", ref rewardXp);
			DB.DatabaseTools.UpdateData(inData, "reward_honor", ref rewardHonor);
			DB.DatabaseTools.UpdateData(inData, "reward_fund", ref rewardFund);
		}
	}

	public const int MAX_DONATE_COL = 3;

	public long allianceTechId;

	public List<AllianceTechDonateStruct> datas;

	public void Decode(long inAllianceTechId, object orgData)
	{
		allianceTechId = inAllianceTechId;
		DB.DatabaseTools.CheckAndParseOrgData(orgData, out ArrayList inData);
		// The list is built once. Later decodes refill the same slot objects in place.
		if (datas == null)
		{
			datas = new List<AllianceTechDonateStruct>(3);
			for (int i = 0; i < 3; i++)
			{
				datas.Add(new AllianceTechDonateStruct());
			}
		}
		// Entries past the array's end, or entries that are not tables, clear their slot. For
		// example, a two-element array leaves slot 2 cleared.
		for (int j = 0; j < 3; j++)
		{
			if (j < inData.Count && inData[j] is Hashtable)
			{
				datas[j].Decode(inData[j]);
			}
			else
			{
				datas[j].Clear();
			}
		}
	}
}
