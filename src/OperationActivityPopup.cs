/*
 * Community event popup. On open it writes localized texts, loads the NPC picture and builds
 * reward rows for each reward tier from config; on close it destroys every row it created. Tier i
 * fills scrollViews[i] and grids[i], and each renderer is tracked in communityRewardList so
 * ClearData can remove it.
 */
using System;
using System.Collections.Generic;
using UI;

public class OperationActivityPopup : UI.Popup
{
	const string COMMUNITY_ACTIVITY = "event_celebration_community_event_name";
	const string ACTIVITY_TITLE = "event_details_button";
	const string ACTIVITY_DETAIL = "event_2_year_celebration_calendar_detail_description";
	const string REWARD_DES_1 = "event_join_get_rewards_1_description";
	const string REWARD_DES_2 = "event_join_get_rewards_2_description";
	const string REWARD_DES_3 = "event_join_get_rewards_3_description";
	const string UPLOAD_WORKS = "event_go_to_button";
	const string VIEW_WORKS = "event_see_others_product";
	const string NPC_PATH = "Texture/GUI_Textures/npc_store_character";
	public UILabel title;

	public UILabel detailTitle;
	public UILabel detailContent;

	public UILabel joinBtnLabel;
	public UILabel viewBtnLabel;

	public UITexture heroPic;

	public UILabel rewardTitle1;
	public UILabel rewardTitle2;
	public UILabel rewardTitle3;

	public UnityEngine.GameObject itemPrefab;
	public UIScrollView[] scrollViews;
	public UIGrid[] grids;

	/// <summary>
	/// Every reward row created by GenerateRewards, across all tiers.
	/// </summary>
	private List<AnniversaryCommunityRewardRenderer> communityRewardList = new List<AnniversaryCommunityRewardRenderer>();

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);
		UpdateUI ();
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);
		// Removes the rows UpdateUI added, so the next open starts from empty grids.
		ClearData ();
	}

	void UpdateUI()
	{
		title.text = Utils.XLAT (COMMUNITY_ACTIVITY);
		detailTitle.text = Utils.XLAT (ACTIVITY_TITLE);
		detailContent.text = Utils.XLAT (ACTIVITY_DETAIL);

		rewardTitle1.text = Utils.XLAT (REWARD_DES_1);
		rewardTitle2.text = Utils.XLAT (REWARD_DES_2);
		rewardTitle3.text = Utils.XLAT (REWARD_DES_3);

		joinBtnLabel.text = Utils.XLAT (UPLOAD_WORKS);
		viewBtnLabel.text = Utils.XLAT (VIEW_WORKS);

		BuilderFactory.Instance.HandyBuild (heroPic, NPC_PATH);

		List<AnniversaryCommunityRewardInfo> rewardList = ConfigManager.inst.DB_AnniversaryCommunityReward.GetAnnCommunityRewardList ();
		// Tier order from config decides which grid each tier lands in, so there must be at least
		// as many scroll views and grids as tiers.
		for (int i = 0; i < rewardList.Count; i++) {
			GenerateRewards (rewardList[i].Rewards, scrollViews [i], grids [i]);
		}
	}

	void GenerateRewards (Reward reward, UIScrollView scrollView, UIGrid grid)
	{
		List<Reward.RewardsValuePair> rewardList = reward.GetRewards ();
		for (int i = 0; i < rewardList.Count; i ++) {
			// Each row is a new copy of itemPrefab placed under the grid with its local position
			// and scale reset, leaving placement to the grid.
			UnityEngine.GameObject childGO = UnityEngine.Object.Instantiate (itemPrefab);
			childGO.transform.parent = grid.transform;
			childGO.transform.localPosition = UnityEngine.Vector3.zero;
			childGO.transform.localScale = UnityEngine.Vector3.one;

			childGO.gameObject.SetActive (true);

			// Linking the row to its scroll view lets a drag on a reward scroll the list.
			UIDragScrollView dragScrollView = childGO.GetComponent<UIDragScrollView> ();
			dragScrollView.scrollView = scrollView;

			AnniversaryCommunityRewardRenderer renderer = childGO.GetComponent<AnniversaryCommunityRewardRenderer> ();
			renderer.SetData (rewardList [i].internalID, rewardList [i].value);
			communityRewardList.Add (renderer);
		}
		// Layout runs once, after all rows of the tier are added, and then the scroll view returns
		// to its start.
		grid.Reposition ();
		scrollView.ResetPosition ();
	}

	public void ClearData()
	{
		for (int i = 0; i < communityRewardList.Count; i ++) {
			// Rows are detached and hidden before Destroy, because Unity only destroys objects at
			// the end of the frame.
			communityRewardList [i].transform.parent = null;
			communityRewardList [i].gameObject.SetActive (false);
			UnityEngine.Object.Destroy (communityRewardList [i].gameObject);
		}
		communityRewardList.Clear ();
	}

	public void OnUploadBtnClicked()
	{

	}

	public void OnViewBtnClicked()
	{

	}

	public void OnCloseBtnClicked()
	{
		UIManager.inst.ClosePopup (ID);
	}
}
