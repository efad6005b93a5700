/*
 * Player leaderboard entry whose Image is the portrait icon path built from its Portrait id.
 */
using DB;

public class PlayerRankData : RankData 
{
	public long Portrait { get; set; }

	public long LordTitleId { get; set; }

	public string CustomIconUrl { get; set; }

	public long Power { get; set; }

	public override string Image 
	{
		get
		{
			return UserData.GetPortraitIconPath(Portrait);   
		}
	}
}
