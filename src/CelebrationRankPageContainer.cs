/*
 * Shows one celebration leaderboard page. Show activates the page, sets the localized column
 * headers and requests rank data for the given type. The callback reads the shared list from
 * ValhallaPayload and builds one row per entry by cloning rankSlot under the table. The rows are
 * kept in renderList so that Hide can destroy them. UpdateUI adds rows without removing existing
 * ones, so each Show is expected to be paired with a Hide.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class CelebrationRankPageContainer : MonoBehaviour {
	const string RANK = "leaderboards_uppercase_rank";
	const string NAME = "leaderboards_uppercase_name";
	const string POINTS = "alliance_hero_hall_points_name";
	const string NORANK = "leaderboards_no_rank_notice";

	public UITable table;
	public UIScrollView scrollView;
	public GameObject rankSlot;

	public UILabel rankTitle;
	public UILabel nameTitle;
	public UILabel pointTitle;
	public UILabel noRank;

	private RankType type;

	private List<CelebrationRankData> dataList;
	private List<CelebrationRankItemRender> renderList = new List<CelebrationRankItemRender>();
	
	public void Show(RankType type) {
		gameObject.SetActive(true);
		this.type = type;

		rankTitle.text = ScriptLocalization.Get (RANK, true);
		nameTitle.text = ScriptLocalization.Get (NAME, true);
		pointTitle.text = ScriptLocalization.Get (POINTS, true);

		// The data is handed back through the callback, and rows appear only once
		// OnGetCelebrationRankCallback runs.
		ValhallaPayload.Instance.SendGetCelebrationRankRequest(OnGetCelebrationRankCallback, (int)type);
	}

	private void UpdateUI() {
		// An empty list shows the localized no-rank notice instead of any rows.
		if (dataList.Count == 0) {
			noRank.gameObject.SetActive(true);
			noRank.text = ScriptLocalization.Get(NORANK, true);
		}
		else {
			noRank.gameObject.SetActive(false);
			for(int i=0; i<dataList.Count; ++i) {
				GameObject gameObject = UnityEngine.Object.Instantiate(rankSlot);
				gameObject.transform.parent = table.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				gameObject.SetActive(true);
				CelebrationRankItemRender itemRender = gameObject.GetComponent<CelebrationRankItemRender>();
				// The list index is 0-based and the rank is 1-based, so element 0 is shown as rank
				// 1.
				int rank = i + 1;
				itemRender.FeedData(dataList[i], rank, type);
				renderList.Add(itemRender);
			}
			// Layout runs once, after all rows are added, and the scroll view is then moved back
			// to its start.
			table.Reposition();
			scrollView.ResetPosition();
		}
	}

	private void OnGetCelebrationRankCallback(bool ret, object data) {
		// The ret and data arguments are not read; the list is always taken from the payload
		// singleton.
		dataList = ValhallaPayload.Instance.CelebrationDataList;
		UpdateUI();
	}

	private void ClearData() {
		for(int i=0; i<renderList.Count; ++i) {
			// Each row is detached from the table before Destroy, because Unity defers the
			// destruction to the end of the frame.
			renderList[i].transform.parent = null;
			renderList[i].gameObject.SetActive(false);
			UnityEngine.Object.Destroy(renderList[i].gameObject);
		}
		renderList.Clear();
	}
	
	public void Hide() {
		ClearData();
		gameObject.SetActive(false);
	}
}
