/*
 * One row of a personal ranking list in the alliance war. SetData stores the entry, shows a rank
 * icon for places 1 to 3 or a plain number for later places, sets a background color per case,
 * loads the player portrait and wires a click on the row. The click rebuilds the stored entry as a
 * leaderboard player record and opens the player info popup for it with the kingdom shown.
 */
using UI;
using UnityEngine;

public class AllianceWarPersonalRankDetailItem : MonoBehaviour
{
    public UITexture texRank;                       // 顯示 1~3 名的圖示
    public UILabel labelRank;                       // 顯示 4 名以後的排名
    public UITexture texPlayerIcon;                 // 玩家頭像
    public UILabel labelName;                       // 玩家名稱
    public UILabel labelValue;                      // 數值
    public UISprite spriteBackground;               // 背景色
    public AllianceWarPersonalRankData Data;

    public void SetData(AllianceWarPersonalRankData data)
    {
        Data = data;

        // Places 1, 2 and 3 each get their own icon texture and background and hide the number
        // label. Any other value, including 0 or a negative rank, falls to the numbered branch.
        if (data.rank == 1)
        {
            Utils.SetActive(texRank.gameObject, true);
            Utils.SetActive(labelRank.gameObject, false);
            BuilderFactory.Instance.HandyBuild(texRank, "Texture/LeaderboardIcons/icon_no1", null, true, false, string.Empty);
            spriteBackground.color = Utils.GetColorFromHex(0x403616);
        }
        else if (data.rank == 2)
        {
            Utils.SetActive(texRank.gameObject, true);
            Utils.SetActive(labelRank.gameObject, false);
            BuilderFactory.Instance.HandyBuild(texRank, "Texture/LeaderboardIcons/icon_no2", null, true, false, string.Empty);
            spriteBackground.color = Utils.GetColorFromHex(0x434343);
        }
        else if (data.rank == 3)
        {
            Utils.SetActive(texRank.gameObject, true);
            Utils.SetActive(labelRank.gameObject, false);
            BuilderFactory.Instance.HandyBuild(texRank, "Texture/LeaderboardIcons/icon_no3", null, true, false, string.Empty);
            spriteBackground.color = Utils.GetColorFromHex(0x3F3A33);
        }
        else
        {
            Utils.SetActive(texRank.gameObject, false);
            Utils.SetActive(labelRank.gameObject, true);
            labelRank.text = data.rank.ToString();
            spriteBackground.color = Utils.GetColorFromHex(0x0E0E0D);
        }

        // The portrait id is turned into a built-in icon path, and the loader is also given the
        // player's custom icon URL.
        string customIconPath = DB.UserData.GetPortraitIconPath(data.portrait);
        CustomIconLoader.Instance.requestCustomIcon(texPlayerIcon, customIconPath, data.icon, false);

        labelName.text = data.name;
        labelValue.text = data.value.ToString();
        // Assigning onClick, rather than adding to it, keeps exactly one handler when SetData runs
        // again on a reused row.
        UIEventListener.Get(this.gameObject).onClick = OnPlayerIconClick;
    }

    private void OnPlayerIconClick(GameObject go)
    {
        // The entry is read from the clicked object's own component, which is this row because the
        // handler was registered on its gameObject.
        AllianceWarPersonalRankData data = go.GetComponent<AllianceWarPersonalRankDetailItem>().Data;

        PlayerRankData playerData = new PlayerRankData();
        playerData.UID = data.uid.ToString();
        // The world id is narrowed to int for the leaderboard record.
        playerData.KingdomId = (int)data.worldID;
        playerData.FullName = data.name;
        playerData.Rank = data.rank;
        playerData.Score = data.value;
        playerData.LordTitleId = data.lordTitle;
        playerData.Power = data.power;
        playerData.Portrait = data.portrait;
        playerData.CustomIconUrl = data.icon;
        playerData.AllianceName = data.allianceName;
        playerData.Tag = data.allianceTag;
        playerData.Symbol = data.symbol;

        LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter param = new LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter();
        param.playerID = data.uid;
        param.data = playerData;
        param.showKingdom = true;
        UIManager.inst.OpenPopup("LeaderBoard/LeaderBoardPlayerInfo", param);
    }
}
