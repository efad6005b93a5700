/*
 * Holds the alliance celebration tiers: one row per tier, with six numbered reward steps and
 * separate alliance and individual score thresholds for each step. The typed collection views
 * (display rewards, step rewards and step scores) are built lazily from the flat numbered fields
 * on first read and cached. Later changes to those fields therefore do not show in collections
 * that were already built. ConfigValhallaAllianceCelebrationMain parses the rows and indexes them
 * by string id and by internalId. BuildDB must run before any lookup, and Clear nulls both maps
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ValhallaAllianceCelebrationMainInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "icon")]
	public string icon;

	[Config(Name = "name")]
	public string name;

	[Config(Name = "prestige")]
	public long prestige;

	[Config(Name = "box_closed_icon")]
	public string boxClosedIcon;

	[Config(Name = "box_opened_icon")]
	public string boxOpenedIcon;

	[Config(Name = "display_reward_1_id")]
	public long display_reward_1;

	[Config(Name = "display_reward_1_value")]
	public int display_reward_1_value;

	[Config(Name = "display_reward_2_id")]
	public long display_reward_2;

	[Config(Name = "display_reward_2_value")]
	public int display_reward_2_value;

	[Config(Name = "celebration_reward_id_1")]
	public long reward_id_1;

	[Config(Name = "celebration_reward_id_2")]
	public long reward_id_2;

	[Config(Name = "celebration_reward_id_3")]
	public long reward_id_3;

	[Config(Name = "celebration_reward_id_4")]
	public long reward_id_4;

	[Config(Name = "celebration_reward_id_5")]
	public long reward_id_5;

	[Config(Name = "celebration_reward_id_6")]
	public long reward_id_6;

	[Config(Name = "score_req_1")]
	public int score_req_1;

	[Config(Name = "score_req_2")]
	public int score_req_2;
	
	[Config(Name = "score_req_3")]
	public int score_req_3;

	[Config(Name = "score_req_4")]
	public int score_req_4;

	[Config(Name = "score_req_5")]
	public int score_req_5;

	[Config(Name = "score_req_6")]
	public int score_req_6;

	[Config(Name = "individual_score_req_1")]
	public int individual_score_req_1;

	[Config(Name = "individual_score_req_2")]
	public int individual_score_req_2;

	[Config(Name = "individual_score_req_3")]
	public int individual_score_req_3;
	
	[Config(Name = "individual_score_req_4")]
	public int individual_score_req_4;
	
	[Config(Name = "individual_score_req_5")]
	public int individual_score_req_5;
	
	[Config(Name = "individual_score_req_6")]
	public int individual_score_req_6;

	/// <summary>
	/// Filled on the first read of DisplayRewardList and reused afterwards.
	/// </summary>
	private List<CelebrationDisplayReward> displayRewardList = new List<CelebrationDisplayReward>();

	/// <summary>
	/// Maps step number 1 to 6 to a reward id. It is filled from stepRewardList rather than
	/// straight from the fields.
	/// </summary>
	private Dictionary<int, long> stepRewardDict = new Dictionary<int, long>();

	private List<long> stepRewardList = new List<long>();

	private Dictionary<int, int> stepScoreDict = new Dictionary<int, int>();

	private Dictionary<int, int> individualStepScoreDict = new Dictionary<int, int>();

	public string ImagePath
	{
		get
		{
			// The icon name is appended to a fixed texture folder, so an empty icon yields just
			// the folder path.
			return "Texture/Valhalla/" + icon;
		}
	}

	public string LocName
	{
		get
		{
			return Utils.XLAT(name);
		}
	}

	public List<CelebrationDisplayReward> DisplayRewardList
	{
		get
		{
			// A non-zero Count marks the cache as built. This works because the fill below always
			// adds exactly two entries, even when both reward ids are 0.
			if (displayRewardList.Count > 0)
			{
				return displayRewardList;
			}
			displayRewardList.Add(new CelebrationDisplayReward()
			{
				rewardId = display_reward_1,
				rewardValue = display_reward_1_value
			});
			displayRewardList.Add(new CelebrationDisplayReward()
			{
				rewardId = display_reward_2,
				rewardValue = display_reward_2_value
			});
			return displayRewardList;
		}
	}

	public Dictionary<int, long> StepRewardDict
	{
		get
		{
			if (stepRewardDict.Count > 0)
			{
				return stepRewardDict;
			}
			// Reading StepRewardList fills that list first, and its index i becomes step key i +
			// 1. For example, reward_id_3 sits at index 2 and is stored under key 3.
			for (int i = 0; i < StepRewardList.Count; i++)
			{
				stepRewardDict.Add(i + 1, StepRewardList[i]);
			}
			return stepRewardDict;
		}
	}

	public List<long> StepRewardList
	{
		get
		{
			if (stepRewardList.Count > 0)
			{
				return stepRewardList;
			}
			// Insertion order defines the step order: index 0 is step 1. Zero ids are kept, so the
			// list always has six entries.
			stepRewardList.Add(reward_id_1);
			stepRewardList.Add(reward_id_2);
			stepRewardList.Add(reward_id_3);
			stepRewardList.Add(reward_id_4);
			stepRewardList.Add(reward_id_5);
			stepRewardList.Add(reward_id_6);
			return stepRewardList;
		}
	}

	public Dictionary<int, int> StepScoreDict
	{
		get
		{
			if (stepScoreDict.Count > 0)
			{
				return stepScoreDict;
			}
			// These keys match the StepRewardDict keys, so step 4's score threshold and step 4's
			// reward share key 4.
			stepScoreDict.Add(1, score_req_1);
			stepScoreDict.Add(2, score_req_2);
			stepScoreDict.Add(3, score_req_3);
			stepScoreDict.Add(4, score_req_4);
			stepScoreDict.Add(5, score_req_5);
			stepScoreDict.Add(6, score_req_6);
			return stepScoreDict;
		}
	}

	public Dictionary<int, int> IndividualStepScoreDict
	{
		get
		{
			if (individualStepScoreDict.Count > 0)
			{
				return individualStepScoreDict;
			}
			// Same 1 to 6 keys as StepScoreDict, but the thresholds come from the individual score
			// fields.
			individualStepScoreDict.Add(1, individual_score_req_1);
			individualStepScoreDict.Add(2, individual_score_req_2);
			individualStepScoreDict.Add(3, individual_score_req_3);
			individualStepScoreDict.Add(4, individual_score_req_4);
			individualStepScoreDict.Add(5, individual_score_req_5);
			individualStepScoreDict.Add(6, individual_score_req_6);
			return individualStepScoreDict;
		}
	}
}

public class ConfigValhallaAllianceCelebrationMain
{
	private Dictionary<string, ValhallaAllianceCelebrationMainInfo> m_DataByID;

	private Dictionary<long, ValhallaAllianceCelebrationMainInfo> m_DataByInternalID;

	public void BuildDB(object result)
	{
		ConfigParse configParse = new ConfigParse();
		configParse.Parse(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
	}

	public ValhallaAllianceCelebrationMainInfo Get(string id)
	{
		ValhallaAllianceCelebrationMainInfo value = null;
		m_DataByID.TryGetValue(id, out value);
		return value;
	}

	public ValhallaAllianceCelebrationMainInfo Get(long internalId)
	{
		ValhallaAllianceCelebrationMainInfo value = null;
		m_DataByInternalID.TryGetValue(internalId, out value);
		return value;
	}

	/// <summary>
	/// Enumerates the internalId map into a new list, whose order is unspecified.
	/// </summary>
	public List<ValhallaAllianceCelebrationMainInfo> GetDatas()
	{
		List<ValhallaAllianceCelebrationMainInfo> list = new List<ValhallaAllianceCelebrationMainInfo>();
		var enumerator = m_DataByInternalID.GetEnumerator();
		while (enumerator.MoveNext())
		{
			list.Add(enumerator.Current.Value);
		}
		return list;
	}

	/// <summary>
	/// After this call both maps are null, and Get throws until BuildDB runs again.
	/// </summary>
	public void Clear()
	{
		if (m_DataByID != null)
		{
			m_DataByID.Clear();
			m_DataByID = null;
		}
		if (m_DataByInternalID != null)
		{
			m_DataByInternalID.Clear();
			m_DataByInternalID = null;
		}
	}
}
