/*
 * Client-side state of a reward-shooting round, filled from a server Hashtable by Decode. Decode
 * updates four numeric fields through DatabaseTools and, when a rewards table is present, rebuilds
 * the reward list. The properties look up rows in the lucky-archer, item and player-item tables on
 * every read. They return 0 or an empty string when a row is missing.
 */
using System.Collections;
using System.Collections.Generic;

using DB;

public class MarksmanData
{
	public struct Params
	{
		public const string PROPS_CONFIG_ID = "coin_config_id";
		public const string MARKSMAN_CAN_OPEN = "is_pay";
		public const string ONCE_PLAY_FINISHED = "is_start";
		public const string REWARD_REFRESH_TIMES = "refresh_number";
		public const string REWARDS = "rewards";
	}

	public enum RewardType
	{
		PICK = 0,
		PLAY,
		RECORD
	}

	private long _propsConfigId = 0;
	private long _canMarksmanOpen = 0;
	private long _oncePlayFinished = 0;
	private long _rewardRefreshTimes = 0;

	private List<RewardData> _rewardDataList = new List<RewardData>();

	public long Round
	{
		// Round falls back to 1 when the config id is 0 or negative.
		get { return (_propsConfigId > 0) ? _propsConfigId : 1; }
	}

	public long PropsConfigId
	{
		get { return _propsConfigId; }
	}

	public int PropsId
	{
		get
		{
			LuckyArcherInfo info = ConfigManager.inst.DB_LuckyArcher.Get(_propsConfigId.ToString());
			if (info != null)
				return info.propsId;
			return 0;
		}
	}

	public int PropsValidTime
	{
		get
		{
			// This reads the start time of the next round's row, Round + 1. For example, config id
			// 5 looks up row "6", and a missing row gives 0.
			LuckyArcherInfo info = ConfigManager.inst.DB_LuckyArcher.Get((Round + 1).ToString());
			if (info != null)
				return (int)Utils.DateTime2ServerTime(info.startTime);
			return 0;
		}
	}

	public string PropsName
	{
		get
		{
			var item = ConfigManager.inst.DB_Items.GetItem(PropsId);
			if (item != null)
				return item.LocName;
			return string.Empty;
		}
	}

	public string PropsImagePath
	{
		get
		{
			var item = ConfigManager.inst.DB_Items.GetItem(PropsId);
			if (item != null)
				return item.ImagePath;
			return string.Empty;
		}
	}

	public long PropsCount
	{
		get
		{
			ConsumableItemData itemData = DBManager.inst.DB_Item.Get(PropsId);
			if (itemData != null)
				return itemData.quantity;
			return 0;
		}
	}

	public bool CanMarksmanOpen
	{
		// Any stored value of 1 or more counts as open, and the setter writes only 1 or 0.
		get { return _canMarksmanOpen >= 1; }
		set{ _canMarksmanOpen = value == true ? 1 : 0; }
	}

	public bool OncePlayFinished
	{
		// Returns true when the decoded is_start value is 0.
		get { return _oncePlayFinished == 0; }
	}

	public bool ShootDone
	{
		get
		{
			var list = RewardDataList.FindAll (x => {
				return x.RewardOpenedStep > 0;
			});
			// This needs the is_start value to equal 1 and every reward to have an opened step
			// above 0. An empty list passes the count comparison.
			return _oncePlayFinished == 1 && list != null && list.Count == RewardDataList.Count;
		}
	}

	public long RewardRefreshTimes
	{
		get { return _rewardRefreshTimes; }
	}

	public List<RewardData> RewardDataList
	{
		get
		{
			// Each read sorts the stored list in place by stay index and returns that same list,
			// so callers share it.
			_rewardDataList.Sort ((RewardData a, RewardData b) => a.RewardStayIndex.CompareTo(b.RewardStayIndex));
			return _rewardDataList;
		}
	}

	public void Decode(Hashtable data)
	{
		if (data == null)
			return;

		DatabaseTools.UpdateData(data, Params.PROPS_CONFIG_ID, ref _propsConfigId);
		DatabaseTools.UpdateData(data, Params.MARKSMAN_CAN_OPEN, ref _canMarksmanOpen);
		DatabaseTools.UpdateData(data, Params.ONCE_PLAY_FINISHED, ref _oncePlayFinished);
		DatabaseTools.UpdateData(data, Params.REWARD_REFRESH_TIMES, ref _rewardRefreshTimes);

		// Rewards are replaced only when the key holds a Hashtable; otherwise the previous list
		// stays.
		if (data[Params.REWARDS] != null)
		{
			var rewards = data[Params.REWARDS] as Hashtable;
			if (rewards != null)
			{
				_rewardDataList.Clear();

				foreach (var key in rewards.Keys)
				{
					// Declared in the loop, so a reward missing a field reads 0 rather than the
					// previous reward's value.
					long rewardConfigId = 0L;
					long rewardOpenedStep = 0L;
					var reward = rewards[key.ToString()] as Hashtable;
					int stayIndex = 0;
					// Each key is the reward's slot index, and a key that does not parse as an int
					// gives index 0.
					int.TryParse (key.ToString(), out stayIndex);
					if (reward != null)
					{
						DatabaseTools.UpdateData(reward, "config_id", ref rewardConfigId);
						DatabaseTools.UpdateData(reward, "open_index", ref rewardOpenedStep);
						// Rewards whose config id is 0 or below are dropped.
						if (rewardConfigId > 0L)
							_rewardDataList.Add (new RewardData(rewardConfigId, rewardOpenedStep, stayIndex));
					}
				}
			}
		}
	}

	/// <summary>
	/// A fixed record of one reward slot, which resolves its reward id and count from the rewards
	/// config on each read.
	/// </summary>
	public class RewardData
	{
		private long _rewardConfigId;
		private long _rewardOpenedStep;
		private int _rewardStayIndex;

		public RewardData(long rewardConfigId, long rewardOpenedStep, int rewardStayIndex)
		{
			_rewardConfigId = rewardConfigId;
			_rewardOpenedStep = rewardOpenedStep;
			_rewardStayIndex = rewardStayIndex;
		}

		public long RewardOpenedStep
		{
			get { return _rewardOpenedStep; }
		}

		public long RewardConfigId
		{
			get { return _rewardConfigId; }
		}

		public int RewardStayIndex
		{
			get { return _rewardStayIndex; }
		}

		public long RewardId
		{
			get
			{
				LuckyArcherRewardsInfo info = ConfigManager.inst.DB_LuckyArcherRewards.Get(_rewardConfigId.ToString());
				if (info != null)
					return info.rewardId;
				return 0;
			}
		}

		public int RewardCount
		{
			get
			{
				LuckyArcherRewardsInfo info = ConfigManager.inst.DB_LuckyArcherRewards.Get(_rewardConfigId.ToString());
				if (info != null)
					return info.rewardCount;
				return 0;
			}
		}
	}
}
