/*
 * Renders one row of the celebration leaderboard. FeedData stores the entry, its 1-based rank and
 * the rank type, then UpdateUI refreshes the rank display, the background, the portrait and name,
 * and the points, in that order. Ranks up to 3 show an icon whose path is built from the rank,
 * plus the matching podium background. Higher ranks show the number as text with no background.
 * The points come from the weekly or the history total, depending on the type.
 */
using UnityEngine;

public class CelebrationRankItemRender : MonoBehaviour {
	private const string RANK_ICON_PATH = "Texture/LeaderboardIcons/icon_no";
	private const string PLAYER_PORTRAIT_PATH = "Texture/Hero/Portrait_Icon/player_portrait_icon_";
	
	public GameObject firstBg;
	public GameObject secondBg;
	public GameObject thirdBg;
	public UITexture rankIcon;
	public UITexture playerIcon;
	public UILabel playerName;
	public UILabel playerRank;
	public UILabel playerPoints;

	private CelebrationRankData data = null;
	private RankType type;
	private int rank;
	
	/// <summary>
	/// A null entry is ignored, so the row keeps whatever it showed before.
	/// </summary>
	public void FeedData (CelebrationRankData data, int rank, RankType type) {
		if (data == null) {
			return;
		}
		this.data = data;
		this.rank = rank;
		this.type = type;
		UpdateUI();
	}
	
	private void UpdateUI() {
		UpdateItemRank();
		UpdateItemBg();
		UpdatePlayerIcon();
		UpdatePoint();
	}

	private void UpdateItemBg() {
		if (rank == 1) {
			firstBg.SetActive(true);
			secondBg.SetActive(false);
			thirdBg.SetActive(false);
		}
		else if (rank == 2) {
			firstBg.SetActive(false);
			secondBg.SetActive(true);
			thirdBg.SetActive(false);
		}
		else if (rank == 3) {
			firstBg.SetActive(false);
			secondBg.SetActive(false);
			thirdBg.SetActive(true);
		}
		else {
			firstBg.SetActive(false);
			secondBg.SetActive(false);
			thirdBg.SetActive(false);
		}
	}
	
	private void UpdateItemRank() {
		if (rank <= 3) {
			rankIcon.gameObject.SetActive(true);
			playerRank.gameObject.SetActive(false);
			// The rank number is appended to the base path, so rank 2 loads
			// "Texture/LeaderboardIcons/icon_no2".
			string path = RANK_ICON_PATH + rank.ToString();
			BuilderFactory.Instance.HandyBuild(rankIcon, path, null, true, false, string.Empty); 
		}
		else {
			rankIcon.gameObject.SetActive(false);
			playerRank.gameObject.SetActive(true);
			playerRank.text = rank.ToString();
		}
	}
	
	private void UpdatePlayerIcon() {
		// The portrait value from the entry is appended to the portrait path prefix.
		string path = PLAYER_PORTRAIT_PATH + data.portrait;
		BuilderFactory.Instance.HandyBuild(playerIcon, path, null, true, false, string.Empty);
		playerName.text = data.name;
	}

	private void UpdatePoint() {
		// Any type other than WEEK shows the history total.
		if (type == RankType.WEEK) {
			playerPoints.text = data.weekCelebrate.ToString();
		}
		else {
			playerPoints.text = data.historyCelebrate.ToString();
		}
	}
}
