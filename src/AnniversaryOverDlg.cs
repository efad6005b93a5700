using UnityEngine;
using UI;

/// <summary>
/// The anniversary king arena after the event has ended ("Anniversary/AnniversaryOverDlg"): the
/// final kings of every seat in the arena view (AnniversaryKingArena), where they may still be
/// worshipped, with the leaderboards and the rewards.
/// </summary>
public class AnniversaryOverDlg : Dialog
{
	public UILabel title;
	public AnniversaryKingArena arena;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		title.text = Utils.XLAT("event_1_year_tournament_over_title");
		arena.Show();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		arena.Hide();
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
		arena.Dispose();
	}

	public void OnOpenRewards()
	{
		UIManager.inst.OpenPopup("Anniversary/AnniversaryKingRewardPopup", null);
	}
}
