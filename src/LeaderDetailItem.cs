/*
 * One row of the detail leaderboard, bound by SetData to a RankData and redrawn in UpdateUI.
 * Alliance rows show the alliance symbol and other rows the player icon. Dragon and lord entries
 * show their level. Ranks 1 to 3 get a crown texture and their own background, and lower ranks
 * show the number on a background that alternates by parity. Clear releases the textures the row
 * built. A click opens the alliance dialog after fetching its details, or the player info popup
 * for other entries.
 */
using UnityEngine;
using System.Collections;
using UI;

public class LeaderDetailItem : MonoBehaviour
{
    private const string ICON_FOLDER_PATH = "Texture/LeaderboardIcons/";
    private const string FIRST_CROWN_PATH = "icon_no1";
    private const string SECOND_CROWN_PATH = "icon_no2";
    private const string THIRD_CROWN_PATH = "icon_no3";

    public UITexture IconTexture;
    public UILabel Name;
    public UILabel Fighting;
    public UILabel rank;
    public UILabel Level;
    public UITexture texture;
    public UILabel kingdom;
    
    private long itemOrder;
    private long playerID;
    public AllianceSymbol symbol;
    public GameObject playerIcon;

    public UISprite[] bgs;

    private RankData _data;

	private bool _showKingdomName = false;

    /// <summary>
    /// Whether the kingdom column shows the kingdom id; SetData sets it to the inverse of
    /// hideKingdom.
    /// </summary>
    private bool _showKingdom = true;

    public void Clear()
    {
        BuilderFactory.Instance.Release(IconTexture);
        BuilderFactory.Instance.Release(texture);
    }

    public void SetData(RankData data, bool showKingdomInName = false, bool hideKingdom =false)
    {
        _showKingdomName = showKingdomInName;
        _showKingdom = !hideKingdom;
        _data = data;
        UpdateUI();
    }

    void UpdateUI()
    {
        if (_data == null)
        {
            return;
        }

        // The level is cleared first so a pooled row reused for a non-level entry shows no stale
        // level.
        Level.text = string.Empty;
       
        string icon = string.Empty;

        long loadTitleId = 0;

            if (_data is AllianceRankData)
            {
                // The symbol and player icon are swapped only when a player icon object is
                // assigned.
                if (playerIcon != null)
                {
                    NGUITools.SetActive(symbol.gameObject, true);
                    NGUITools.SetActive(playerIcon, false);
                }
            }
            else if (_data is DragonLevelRankData)
            {
                DragonLevelRankData dragonLevelRankData = _data as DragonLevelRankData;
                Level.text = dragonLevelRankData.DragonLevel.ToString();
            }
            else if(_data is LordLevelRankData)
            {
                LordLevelRankData lordLevelRankData = _data as LordLevelRankData;
                Level.text = lordLevelRankData.LordLevel.ToString();
            }
            // Every row but an alliance's shows the player icon, so a reused row drops the symbol.
            if (!(_data is AllianceRankData) && symbol != null)
            {
                NGUITools.SetActive(symbol.gameObject, false);
                NGUITools.SetActive(playerIcon, true);
            }

        // Background index: 0 to 2 for ranks 1 to 3, 3 for odd lower ranks and 4 for even ones.
        // Rank 7 gives 3 and rank 8 gives 4.
        int bgIndex = 3;

		NGUITools.SetActive(rank.gameObject, false);
		NGUITools.SetActive(texture.gameObject, true);
        // All backgrounds are hidden so that only the chosen one stays visible on a reused row.
        for (int i = 0; i < bgs.Length; i++)
        {
            NGUITools.SetActive(bgs[i].gameObject, false);
        }

        symbol.SetSymbols(_data.Symbol);

        if (_data.Rank == 1)
        {
            BuilderFactory.Instance.HandyBuild(texture, ICON_FOLDER_PATH + FIRST_CROWN_PATH, null, true, false, string.Empty);
            bgIndex = 0;
        }
        else 
            if (_data.Rank == 2)
        {
            BuilderFactory.Instance.HandyBuild(texture, ICON_FOLDER_PATH + SECOND_CROWN_PATH, null, true, false, string.Empty);
            bgIndex = 1;
        }
        else
            if (_data.Rank == 3)
        {
            BuilderFactory.Instance.HandyBuild(texture, ICON_FOLDER_PATH + THIRD_CROWN_PATH, null, true, false, string.Empty);
            bgIndex = 2;
        }
        else
        {
            // Below the top three the crown texture is hidden and the plain rank number shows
            // instead.
            NGUITools.SetActive(texture.gameObject, false);
            NGUITools.SetActive(rank.gameObject, true);
            rank.text = _data.Rank.ToString();
            bgIndex = 3;
            if (_data.Rank % 2 == 0)
            {
                bgIndex = 4;
            }
        }

        // A non-empty bgs array needs at least five entries, since bgIndex can reach 4.
        if (bgs.Length > 0)
        {
            NGUITools.SetActive(bgs[bgIndex].gameObject, true);
        }

        if (_data is PlayerRankData)
        {
            PlayerRankData pdata = _data as PlayerRankData;
            icon = pdata.CustomIconUrl;
            loadTitleId = pdata.LordTitleId;
        }

        // Only player entries supply a custom icon URL and lord title; other entries pass an empty
        // URL and title 0.
        CustomIconLoader.Instance.requestCustomIcon(IconTexture, _data.Image, icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(IconTexture, loadTitleId, 2);


        if (!_showKingdomName)
        {
            Name.text = _data.Name;
        }
		else
		{
			Name.text = _data.FullName;
		}

        // Score is formatted with thousands grouping by Utils.FormatThousands.
        Fighting.text = Utils.FormatThousands(_data.Score.ToString());

        // The kingdom label is optional on the prefab; this Unity object check skips it when
        // unassigned.
        if (kingdom)
        {
            if (_showKingdom)
            {
                kingdom.text = _data.KingdomId.ToString();
            }
            else
            {
                kingdom.text = string.Empty;
            }
        }
    }

    public void OnItemClicked()
    {
        if (_data is AllianceRankData)
        {
            AllianceRankData adata = _data as AllianceRankData;
            Hashtable postData = new Hashtable();
            postData["alliance_id"] = adata.AllianceId;
            MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(postData, delegate (bool ret, object data)
            {
                if (ret)
                {
                    AllianceJoinAndApplyDialog.Parameter parameter = new AllianceJoinAndApplyDialog.Parameter();
                    parameter.allianceData = DB.DBManager.inst.DB_Alliance.Get(adata.AllianceId);
                    // A player already in an alliance (allianceId above 0) may only view the
                    // alliance, not join or apply.
                    if (PlayerData.inst.allianceId > 0)
                    {
                        parameter.justView = true;
                    }
                    else
                    {
                        parameter.justView = false;
                    }
                    UIManager.inst.OpenDlg("Alliance/AllianceJoinAndApplyDialog", parameter, true, true, true);
                }
            }, true);
        }
        else
        {
            LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter param = new LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter();
            param.playerID = playerID;
            param.data = _data;
            param.showKingdom = _showKingdom;
            UIManager.inst.OpenPopup("LeaderBoard/LeaderBoardPlayerInfo", param);
        }
    }
}
