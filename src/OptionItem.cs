/*
 * Leaderboard menu entry for one category id. SetInfo loads the category's icon and localized
 * title. A click builds the request method and category for that id and opens the detail dialog
 * with them, using the label text as the dialog title. The category constants are the shared id
 * space that RankBoardDlg and RankEntranceItem also key on. Helpers at the end turn a reply
 * hashtable with ranks and mine entries into RankData objects.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;
using UI;
using I2.Loc;

public class OptionItem : MonoBehaviour {

    #region Static variables
    private const string ICON_FOLDER_PATH = "Texture/LeaderboardIcons/";

    /// <summary>
    /// SendRequest treats ids below CATEGORY_ALLIANCE_PRESTIGE as alliance boards, while
    /// RankEntranceItem treats 0, 1 and 2 as alliance ids.
    /// </summary>
    public const int CATEGORY_ALLIANCE_POWER = 0;
    public const int CATEGORY_ALLIANCE_TROOPS_KILLED = 1;
    public const int CATEGORY_ALLIANCE_PRESTIGE = 2;
    public const int CATEGORY_PLAYER_POWER = 3;
    public const int CATEGORY_PLAYER_SACRIFICE_SCORE = 4;
    public const int CATEGORY_DRAGON_LEVEL = 5;
    public const int CATEGORY_LORD_LEVEL = 6;
    public const int CATEGORY_PLAYER_TROOPS_KILLED = 7;
	public const int CATEGORY_STRONGHOLD = 8;

    /// <summary>
    /// Count of category ids (0 to 8); RankBoardDlg creates this many rows, one per id.
    /// </summary>
    public const int CATEGORY_MAX = 9;
    
    #endregion

    #region Local variables
    public UITexture optIconTexture;
    public UILabel optText;

    int optItemID;
    RankBoardDlg.LeaderBoardType _LeadBoardType;
    string title;

    #endregion

    /// <summary>
    /// Hands the icon texture back to BuilderFactory, the same factory SetInfo builds it with, then
    /// hides the entry.
    /// </summary>
    public void Clear()  
    {
        BuilderFactory.Instance.Release(optIconTexture);
        NGUITools.SetActive(this.gameObject, false);
    }

    public void SetInfo(int id, RankBoardDlg.LeaderBoardType leadboardType = RankBoardDlg.LeaderBoardType.Kingdom)
    {
        _LeadBoardType = leadboardType;
        optItemID = id;

        // Ids 2 (alliance prestige) and 4 (player sacrifice score) have no case, so for them the
        // icon and label keep whatever they showed before.
        switch (optItemID)
        {
            case CATEGORY_ALLIANCE_POWER:
                BuilderFactory.Instance.HandyBuild(optIconTexture, ICON_FOLDER_PATH + "icon_alliance_power");
                optText.text = ScriptLocalization.Get("leaderboards_uppercase_alliance_power", true);
                break;
            case CATEGORY_ALLIANCE_TROOPS_KILLED:
                BuilderFactory.Instance.HandyBuild(optIconTexture, ICON_FOLDER_PATH + "icon_alliance_troops_killed");
                optText.text = ScriptLocalization.Get("leaderboards_uppercase_alliance_kills", true);
                break;
            case CATEGORY_PLAYER_POWER:
                BuilderFactory.Instance.HandyBuild(optIconTexture, ICON_FOLDER_PATH + "icon_individual_power");
                optText.text = ScriptLocalization.Get("leaderboards_uppercase_individual_power", true);
                break;
            case CATEGORY_PLAYER_TROOPS_KILLED:
                BuilderFactory.Instance.HandyBuild(optIconTexture, ICON_FOLDER_PATH + "icon_individual_troops_killed");
                optText.text = ScriptLocalization.Get("leaderboards_uppercase_individual_kills", true);
                break;
			case CATEGORY_STRONGHOLD:
				BuilderFactory.Instance.HandyBuild (optIconTexture, ICON_FOLDER_PATH +"icon_stronghold_level");
				optText.text = ScriptLocalization.Get ("leaderboards_uppercase_stronghold", true);
				break;
            case CATEGORY_DRAGON_LEVEL:
                BuilderFactory.Instance.HandyBuild(optIconTexture, ICON_FOLDER_PATH + "icon_individual_dragon_Lv");
                optText.text = ScriptLocalization.Get("leaderboards_uppercase_dragon_level", true);
                break;
            case CATEGORY_LORD_LEVEL:
                BuilderFactory.Instance.HandyBuild(optIconTexture, ICON_FOLDER_PATH + "icon_individual_lord_lv");
                optText.text = ScriptLocalization.Get("leaderboards_uppercase_lord_level", true);
                break;
            default:
                break;
        }
    }

    public void OnOptionItemClicked() 
    {
        SendRequest();
    }

    void SendRequest() 
    {
        string method = "Player:loadUserLeaderboard";
        Hashtable param = new Hashtable();
        string cat = string.Empty;

        // Only ids 0 and 1 pass this test, switching to the alliance method and adding the
        // player's alliance id; id 2 and up stay on the user method.
        if (optItemID < CATEGORY_ALLIANCE_PRESTIGE) 
        {
            method = "Alliance:loadAllianceLeaderboard";
            param.Add("alliance_id", PlayerData.inst.allianceId);
        }

        switch (optItemID)
        {
            case CATEGORY_ALLIANCE_POWER:
                cat = "power";
                break;
            case CATEGORY_ALLIANCE_TROOPS_KILLED:
                cat = "troops_killed";
                break;
            case CATEGORY_PLAYER_POWER:
                cat = "power";
                break;
            case CATEGORY_PLAYER_TROOPS_KILLED:
                cat = "troops_killed";
                break;
            case CATEGORY_DRAGON_LEVEL:
                cat = "dragon";
                break;
			case CATEGORY_STRONGHOLD:
				cat = "stronghold_level";
				break;
            case CATEGORY_LORD_LEVEL:
                cat = "lord_level";
                break;
        }

        // Ids without a case above, 2 and 4, send an empty category string.
        param.Add("category", cat);

        // No request is sent here: the method and parameters go to the detail dialog, and the
        // title reuses the label text set by SetInfo.
        var data = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
        data.method = method;
        data.param = param;
        data.optItemID = optItemID;
        data.title = optText.text;

        UIManager.inst.OpenDlg("LeaderBoard/LeaderBoardDetailDlg", data, true, true, true);
    }

    void ResultHandler(bool success, object result) 
    {
        if (success) 
        {
            var data = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
            data.optItemID = optItemID;
            data.datas = ParseData(result as Hashtable);
            data.current = GetCurrentRankData(result as Hashtable, data.datas);
            data.title = optText.text;
            
            UIManager.inst.OpenDlg("LeaderBoard/LeaderBoardDetailDlg", data, true, true, true);
        }
    }

    /// <summary>
    /// Returns null when the reply has no mine entry; otherwise builds the entry the same way as
    /// each ranks element.
    /// </summary>
    RankData GetCurrentRankData(Hashtable sources, System.Collections.Generic.List<RankData> allRankData)
    {
        if (!sources.ContainsKey("mine"))
        {
            return null;
        }

        return CreateRankData(sources["mine"] as Hashtable);
    }

    /// <summary>
    /// Builds one RankData per element of the ranks array, in array order; a reply without ranks
    /// yields an empty list.
    /// </summary>
    System.Collections.Generic.List<RankData> ParseData(Hashtable sources)
    {
        System.Collections.Generic.List<RankData> rankDatas = new System.Collections.Generic.List<RankData>();

        if (sources.ContainsKey("ranks"))
        {
            ArrayList ranks = sources["ranks"] as ArrayList;

            for (int i = 0; i < ranks.Count; i++)
            {
                RankData ranking = CreateRankData(ranks[i] as Hashtable);
                rankDatas.Add(ranking);
            }
        }

        return rankDatas;
    }

    /// <summary>
    /// An alliance_id key makes an AllianceRankData with id, language and member count; anything
    /// else becomes a PlayerRankData with only its portrait. Name, score and rank are always
    /// filled; uid, and tag with its symbol code, only when present.
    /// </summary>
    RankData CreateRankData(Hashtable source)
    {
        RankData ranking = null;
		if (source.ContainsKey ("alliance_id")) {
			ranking = new AllianceRankData {
				AllianceId = Utils.TryParseLong(source, "alliance_id"),
				Lang = source ["lang"].ToString (),
				Member = Utils.TryParseLong (source, "member"),
			};
		} else {
			ranking = new PlayerRankData () {
				Portrait = Utils.TryParseLong(source, "portrait")
			};
		}

        // Assigning Name stores the raw name; the Name getter later adds the tag, so tag ABC and
        // name Bob read back as [ABC]Bob.
        ranking.Name = source["name"].ToString();
        ranking.Score = Utils.TryParseLong(source, "score");
        ranking.Rank = Utils.TryParseLong(source, "rank");
        if (source.ContainsKey("uid"))
        {
            ranking.UID = source["uid"].ToString();
        }
        if (source.ContainsKey("tag"))
        {
            ranking.Tag = source["tag"].ToString();
            ranking.Symbol = Utils.TryParseLong(source, "symbol_code");
        }

        return ranking;
    }
}
