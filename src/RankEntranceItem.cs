/*
 * One category row on the leaderboard entrance board. InitItem fixes the category id, fills the
 * title from a shared label table and shows either the alliance symbol or the player portrait.
 * SetInfo takes the whole summary reply, picks the alliance or user part and, within it, the entry
 * for the category name, then draws that top entry's name, icon and kingdom. A click opens the
 * detail dialog with the row's request method and category, switching method and dialog for world
 * scope. The two static tables are built once and shared by every row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using UI;
using I2.Loc;

public class RankEntranceItem : MonoBehaviour {

    /// <summary>
    /// Maps each category id to the localization key for the row title.
    /// </summary>
    private static Dictionary<int, string> labelKeys;
    /// <summary>
    /// Maps each category id to the name used both as the key into the summary reply and as the
    /// category request parameter. Alliance and player power both map to power, and both kill
    /// boards to troops_killed; SetInfo keeps them apart by looking in different parts of the
    /// reply.
    /// </summary>
    private static Dictionary<int, string> categoryMap;


    #region Static variables
    private const string ICON_FOLDER_PATH = "Texture/LeaderboardIcons/";
    private const string USER = "user";
    private const string ALLIANCE = "alliance";

    #endregion

    #region Local variables
    public GameObject player;
    public UITexture playerIcon;
    public AllianceSymbol allianceIcon;
    public UILabel titleText;
    public UILabel nameText;
    public UILabel kingdomText;

	/// <summary>
	/// True for ids 0, 1 and 2; every other id, including 4, is handled as a player row.
	/// </summary>
	public bool isAllianceItem
	{
		get
		{
			return (optItemID==OptionItem.CATEGORY_ALLIANCE_POWER || 
				optItemID==OptionItem.CATEGORY_ALLIANCE_TROOPS_KILLED ||
				optItemID==OptionItem.CATEGORY_ALLIANCE_PRESTIGE);
		}
	}
	private RankBoardDlg.LeaderBoardType _LeaderBoardType;

    int optItemID;
	Hashtable rankFirstInformation;
    string title;

    #endregion

    /// <summary>
    /// Only hides the row; it keeps its id and texts until it is set up again.
    /// </summary>
    public void Clear()
    {
        NGUITools.SetActive(this.gameObject, false);
    }
    /// <summary>
    /// Static, so the first row to run InitItem builds the tables and every row then shares them.
    /// </summary>
    private static bool isInit = false;
    public void shareDataInit() {

        // Each call makes fresh dictionaries, and Add throws on a repeated key, so each category
        // id may appear only once per table.
        labelKeys = new Dictionary<int, string>();
        
        labelKeys.Add(OptionItem.CATEGORY_ALLIANCE_POWER, "leaderboards_uppercase_alliance_power");
        labelKeys.Add(OptionItem.CATEGORY_ALLIANCE_TROOPS_KILLED, "leaderboards_uppercase_alliance_kills");
        labelKeys.Add(OptionItem.CATEGORY_ALLIANCE_PRESTIGE, "leaderboards_uppercase_alliance_prestige");
        labelKeys.Add(OptionItem.CATEGORY_PLAYER_SACRIFICE_SCORE, "leaderboards_uppercase_alliance_sacrifice_score");

        labelKeys.Add(OptionItem.CATEGORY_PLAYER_POWER, "leaderboards_uppercase_individual_power");
        labelKeys.Add(OptionItem.CATEGORY_DRAGON_LEVEL, "leaderboards_uppercase_dragon_level");
        labelKeys.Add(OptionItem.CATEGORY_LORD_LEVEL, "leaderboards_uppercase_lord_level");
        labelKeys.Add(OptionItem.CATEGORY_PLAYER_TROOPS_KILLED, "leaderboards_uppercase_individual_kills");
        labelKeys.Add(OptionItem.CATEGORY_STRONGHOLD, "leaderboards_uppercase_stronghold");
        
        categoryMap = new Dictionary<int, string>();
        categoryMap.Add(OptionItem.CATEGORY_ALLIANCE_POWER, "power");
        categoryMap.Add(OptionItem.CATEGORY_ALLIANCE_TROOPS_KILLED, "troops_killed");
        categoryMap.Add(OptionItem.CATEGORY_ALLIANCE_PRESTIGE, "prestige");
        categoryMap.Add(OptionItem.CATEGORY_PLAYER_SACRIFICE_SCORE, "sacrifice_score");

        categoryMap.Add(OptionItem.CATEGORY_PLAYER_POWER, "power");
        categoryMap.Add(OptionItem.CATEGORY_DRAGON_LEVEL, "dragon");
        categoryMap.Add(OptionItem.CATEGORY_LORD_LEVEL, "lord_level");
        categoryMap.Add(OptionItem.CATEGORY_PLAYER_TROOPS_KILLED, "troops_killed");
        categoryMap.Add(OptionItem.CATEGORY_STRONGHOLD, "stronghold_level");
    }

    /// <summary>
    /// id must be a key of labelKeys, 0 to 8, or the title lookup throws.
    /// </summary>
    public void InitItem(int id)
    {
        if (!isInit) {
            shareDataInit();
            isInit = true;
        }

        optItemID = id;

        titleText.text = ScriptLocalization.Get(labelKeys[optItemID], true);

        if (isAllianceItem)
        {
            player.SetActive(false);
            allianceIcon.gameObject.SetActive(true);
        }
        else {
            allianceIcon.gameObject.SetActive(false);
            player.SetActive(true);
        }
    }

	public void SetInfo(Hashtable data,RankBoardDlg.LeaderBoardType leaderBoardType)
    {
		_LeaderBoardType=leaderBoardType;
        Hashtable dataSource = null;
        if (data != null) {
            // An alliance power row reads the power entry of the alliance part; a dragon row reads
            // the dragon entry of the user part.
            dataSource = isAllianceItem ? data[ALLIANCE] as Hashtable : data[USER] as Hashtable;
        }
        // With no data, or no part or entry for this category, rankFirstInformation is null. The
        // init methods below then return at once, leaving the name and kingdom labels as they
        // were.
        rankFirstInformation = dataSource != null ? dataSource[categoryMap[optItemID]] as Hashtable : null;

        if (isAllianceItem)
        {
            initAllianceItem();
        }
        else {
            initPlayerItem();
        }
    }

    public void OnOptionItemClicked()
    {
        OpenRankDetailDlg();
    }
    
    void initAllianceItem() {
        if (rankFirstInformation == null) {
            return;
        }
        // An entry that Parse does not turn into an AllianceRankData, that is one without
        // alliance_id, leaves the row unchanged.
        var item = RankData.Parse(rankFirstInformation) as AllianceRankData;
        if (item != null) {
            this.allianceIcon.SetSymbols(item.Symbol);
            // The name carries the tag prefix from RankData.Name. KingdomId is 0 when the entry
            // has no usable world_id, which shows K0.
            nameText.text = item.Name;

            // kingdomText is optional; when the label is not assigned, the kingdom text is
            // skipped.
            if (kingdomText)
            {
                kingdomText.text = "K" + item.KingdomId;
            }
        }

    }

    void initPlayerItem() {
        if (rankFirstInformation == null) {
            return;
        }
        // Any entry that Parse does not turn into a PlayerRankData leaves the row unchanged.
        var item = RankData.Parse(rankFirstInformation) as PlayerRankData;
        if (item != null) {
            // The portrait path comes from the Portrait id, and the custom icon URL is passed
            // alongside it.
            CustomIconLoader.Instance.requestCustomIcon(playerIcon, item.Image, item.CustomIconUrl);            
            nameText.text = item.Name;

            if (kingdomText)
            {
                kingdomText.text = "K" + item.KingdomId;
            }
        }
    }

	void OpenRankDetailDlg()
    {
        var method = "Player:loadUserLeaderboard";
        Hashtable param = new Hashtable();
        string cat = string.Empty;

        // Alliance ids 0 to 2 use the alliance method with the player's alliance id; all other ids
        // use the user method.
        if (optItemID == OptionItem.CATEGORY_ALLIANCE_POWER || optItemID == OptionItem.CATEGORY_ALLIANCE_TROOPS_KILLED || optItemID == OptionItem.CATEGORY_ALLIANCE_PRESTIGE)
        {
            method = "Alliance:loadAllianceLeaderboard";
            param.Add("alliance_id", PlayerData.inst.allianceId);
        }
        else
        {
            method = "Player:loadUserLeaderboard";
        }

        // Every id 0 to 8 has a categoryMap entry, so unlike OptionItem each row sends a non-empty
        // category.
        cat = categoryMap[optItemID];

        param.Add("category", cat);

        var data = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
        data.method = method;
		// World scope appends ForGlobal, e.g. Alliance:loadAllianceLeaderboardForGlobal, and below
		// also selects the world detail dialog.
		if (_LeaderBoardType==RankBoardDlg.LeaderBoardType.World) {
			data.method+="ForGlobal";
		}
        data.param = param;
        data.optItemID = optItemID;
		data.title = titleText.text;

		var dlgKey=_LeaderBoardType==RankBoardDlg.LeaderBoardType.Kingdom?"LeaderBoard/LeaderBoardDetailDlg":"LeaderBoard/WorldLeaderBoardDetailDlg";
		UIManager.inst.OpenDlg(dlgKey, data, true, true, true);
    }

    void ResultHandler(bool success, object result) 
    {
        if (success) 
        {
            var data = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
            data.optItemID = optItemID;
            data.datas = ParseData(result as Hashtable);
            data.current = GetCurrentRankData(result as Hashtable, data.datas);
            data.title = titleText.text;
            
            UIManager.inst.OpenDlg("LeaderBoard/LeaderBoardDetailDlg", data, true, true, true);
        }
    }

    RankData GetCurrentRankData(Hashtable sources, List<RankData> allRankData)
    {
        if (!sources.ContainsKey("mine"))
        {
            return null;
        }

        return CreateRankData(sources["mine"] as Hashtable);
    }

    /// <summary>
    /// Makes one RankData per ranks element, in order; a reply with no ranks key gives an empty
    /// list.
    /// </summary>
    List<RankData> ParseData(Hashtable sources)
    {
        List<RankData> rankDatas = new List<RankData>();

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
    /// Same mapping as in OptionItem: alliance_id gives an AllianceRankData, anything else a
    /// PlayerRankData with its portrait. Name, score and rank are always read; uid, and tag with
    /// its symbol, only when present.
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
			ranking=new PlayerRankData(){
				Portrait=Utils.TryParseLong(source, "portrait")
			};
		}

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
