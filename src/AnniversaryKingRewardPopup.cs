using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UI;

/// <summary>
/// Rewards of the anniversary king arena ("Anniversary/AnniversaryKingRewardPopup"): one row per
/// champion seat with what its king earns (champion_reward_id) and what worshipping the king gives
/// (the anniversary worship reward while the event runs, the normal one after it).
/// </summary>
public class AnniversaryKingRewardPopup : Popup
{
	public UILabel title;
	public UIScrollView scrollView;
	public UIGrid grid;
	/// <summary>Seat row template: seat name, then the champion and the worship rewards.</summary>
	public UILabel rowTemplate;

	private readonly List<GameObject> _rows = new List<GameObject>();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		rowTemplate.gameObject.SetActive(false);
		title.text = Utils.XLAT("event_1_year_tournament_rewards_title");
		ClearRows();
		bool running = !AnniversaryManager.Instance.IsFinish();
		List<AnniversaryChampionMainInfo> seats = ConfigManager.inst.DB_AnniversaryChampionMain.GetAllData();
		for (int i = 0; i < seats.Count; i++)
		{
			AnniversaryChampionMainInfo seat = seats[i];
			StringBuilder text = new StringBuilder(seat.LocalName);
			text.Append("\n").Append(RewardText(seat.RewardId));
			text.Append("\n").Append(RewardText(running ? seat.AnnvWorshipRewardId : seat.WorshipRewardId));
			GameObject go = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
			go.SetActive(true);
			go.GetComponent<UILabel>().text = text.ToString();
			_rows.Add(go);
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		ClearRows();
	}

	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID, null);
	}

	/// <summary>
	/// The items of a reward entry as "name xN" separated by commas; empty for an unknown entry.
	/// </summary>
	private static string RewardText(long rewardId)
	{
		AnniversaryChampionRewardInfo reward = ConfigManager.inst.DB_AnniversaryChampionRewards.GetItem(rewardId);
		if (reward == null || reward.Rewards == null)
			return string.Empty;
		List<string> parts = new List<string>();
		List<Reward.RewardsValuePair> items = reward.Rewards.GetRewards();
		for (int i = 0; i < items.Count; i++)
		{
			ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(items[i].internalID);
			if (item != null)
				parts.Add(string.Format("{0} x{1}", item.LocName, items[i].value));
		}
		return string.Join(", ", parts.ToArray());
	}

	private void ClearRows()
	{
		for (int i = 0; i < _rows.Count; i++)
		{
			_rows[i].SetActive(false);
			Object.Destroy(_rows[i]);
		}
		_rows.Clear();
	}
}
