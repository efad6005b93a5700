/*
 * Holds donation reward rows keyed by string ID and by internal id, and turns the row named
 * "alliance_reward_" plus a rank into display text. GetRewardsContent joins the non-zero food and
 * wood costs, honor, fund and each reward item, each written as an amount plus a localized name,
 * separated by commas. Clear drops both maps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using I2.Loc;

public class ConfigAllianceDonateRewards
{
	private Dictionary<string, AllianceDonateRewardsInfo> datas;

	private Dictionary<long, AllianceDonateRewardsInfo> dicByUniqueId;

	private ConfigParse parse = new ConfigParse();

	public void BuildDB(object res)
	{
		parse.Parse<AllianceDonateRewardsInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}

	public AllianceDonateRewardsInfo GetAllianceDonateRewardsInfo(long internalId)
	{
		// The null check makes this overload return null after Clear.
		if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
		{
			return dicByUniqueId[internalId];
		}
		return null;
	}

	public AllianceDonateRewardsInfo GetAllianceDonateRewardsInfo(string id)
	{
		if (datas.ContainsKey(id))
		{
			return datas[id];
		}
		return null;
	}

	public string GetRewardsContent(int rank)
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Rank 2 selects the row with ID "alliance_reward_2".
		AllianceDonateRewardsInfo allianceDonateRewardsInfo = GetAllianceDonateRewardsInfo("alliance_reward_" + rank);
		if (allianceDonateRewardsInfo.cost.food != 0)
		{
			stringBuilder.Append(allianceDonateRewardsInfo.cost.food + " " + ScriptLocalization.Get("id_food") + ", ");
		}
		if (allianceDonateRewardsInfo.cost.wood != 0)
		{
			stringBuilder.Append(allianceDonateRewardsInfo.cost.wood + " " + ScriptLocalization.Get("id_wood") + ", ");
		}
		if (allianceDonateRewardsInfo.honor != 0)
		{
			stringBuilder.Append(allianceDonateRewardsInfo.honor + " " + ScriptLocalization.Get("id_honor") + ", ");
		}
		if (allianceDonateRewardsInfo.fund != 0)
		{
			stringBuilder.Append(allianceDonateRewardsInfo.fund + " " + ScriptLocalization.Get("id_fund") + ", ");
		}
		if (allianceDonateRewardsInfo.Rewards.rewards.Count > 0)
		{
			foreach (KeyValuePair<string, int> reward in allianceDonateRewardsInfo.Rewards.rewards)
			{
				long Id = 0L;
				// UpdateData fills Id from the reward key before the item lookup.
				DB.DatabaseTools.UpdateData(reward.Key, ref Id);
				int value = reward.Value;
				ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(Id);
				string empty = string.Empty;
				empty = ScriptLocalization.Get(item.Loc_Name_Id);
				stringBuilder.Append(value + " " + empty);
				stringBuilder.Append(", ");
			}
		}
		// Every part ends with ", ", so dropping the last two characters removes the trailing
		// separator; e.g. "100 Food, 5 Fund, " becomes "100 Food, 5 Fund".
		stringBuilder.Remove(stringBuilder.Length - 2, 2);
		return stringBuilder.ToString();
	}

	public void Clear()
	{
		if (datas != null)
		{
			datas.Clear();
			datas = null;
		}
		if (dicByUniqueId != null)
		{
			dicByUniqueId.Clear();
			dicByUniqueId = null;
		}
	}
}
