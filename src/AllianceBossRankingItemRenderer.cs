using DB;
using UnityEngine;

/// <summary>
/// One row of the alliance boss damage ranking: rank, member name and portrait, damage score and
/// the day of the boss fight.
/// </summary>
public class AllianceBossRankingItemRenderer : MonoBehaviour
{
    public UILabel rankLabel;
    public UILabel nameLabel;
    public UILabel scoreLabel;
    public UILabel timeLabel;
    public UITexture portrait;
    public GameObject myFlag;

    private long _uid;

    public long Uid
    {
        get { return _uid; }
    }

    public void SetData(int rank, long uid, long score, int rankTime)
    {
        _uid = uid;
        if (rankLabel != null)
            rankLabel.text = rank.ToString();
        UserData user = DBManager.inst.DB_User.Get(uid);
        if (nameLabel != null)
            nameLabel.text = user != null ? user.userName : uid.ToString();
        if (portrait != null && user != null)
            Utils.SetPortrait(portrait, "Texture/Hero/player_portrait_" + user.portrait);
        if (scoreLabel != null)
            scoreLabel.text = Utils.FormatThousands(score.ToString());
        if (timeLabel != null)
            timeLabel.text = rankTime > 0 ? Utils.FormatTimeYYYYMMDD(rankTime, "/") : string.Empty;
        if (myFlag != null)
            myFlag.SetActive(uid == PlayerData.inst.uid);
    }
}
