/*
 * Draws one leaderboard row from a Merlin RankData: the portrait with its lord-title frame, the
 * full name, the completion and loss counts, and the rank. Ranks 1 to 3 show a medal texture and a
 * tinted background in place of the number text. Clicking the portrait converts the row into the
 * shared RankData type and opens the general leaderboard player-info popup.
 */
using UI;
using UnityEngine;

public class MerlinTrialsRankSlot : MonoBehaviour
{
    /// <summary>
    /// Medal textures load from this prefix plus the rank; rank 2 loads icon_no2 under
    /// LeaderboardIcons.
    /// </summary>
    private const string PREFIX_RANK_ICON = "icon_no";
    [SerializeField]
    private UITexture _playerIcon;
    [SerializeField]
    private UILabel _labelPlayerName;
    [SerializeField]
    private UILabel _labelCompleteNumber;
    [SerializeField]
    private UILabel _labelLostNumber;
    [SerializeField]
    private UISprite _spriteBkgFrame;
    [SerializeField]
    private UILabel _labelRank;
    [SerializeField]
    private UITexture _textureRank;

    private MerlinTrialsPayload.RankData _rankData;

    /// <summary>
    /// Background tints for the top three rows, each channel written as a 0 to 255 value divided by
    /// 255.
    /// </summary>
    private Color RANK_FIRST_COLOR = new Color(64f / 255, 54f / 255, 22f / 255);
    private Color RANK_SECOND_COLOR = new Color(68f / 255, 68f / 255, 68f / 255);
    private Color RANK_THIRD_COLOR = new Color(64f / 255, 59f / 255, 51f / 255);

    public void SetData(MerlinTrialsPayload.RankData rankData)
    {
        _rankData = rankData;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // SetData with null leaves the row's previous content in place.
        if (_rankData == null)
        {
            return;
        }

        // The portrait path is the prefix plus the server's portrait value, and the icon field is
        // passed alongside for custom icons.
        CustomIconLoader.Instance.requestCustomIcon(_playerIcon, "Texture/Hero/Portrait_Icon/player_portrait_icon_" +  _rankData.portrait, _rankData.icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(_playerIcon, _rankData.lordTitleId, 2);

        if (string.IsNullOrEmpty(_rankData.allianceTag))
        {
            _labelPlayerName.text = string.Format("{0}.K{1}", _rankData.name, _rankData.worldId);
        }
        else
        {
            _labelPlayerName.text = string.Format("({0}){1}.K{2}", _rankData.allianceTag, _rankData.name, _rankData.worldId);
        }
        _labelPlayerName.text = _rankData.FullName;

        // FormatThousands applies digit grouping to both counts.
        _labelCompleteNumber.text = Utils.FormatThousands(_rankData.number.ToString());
        _labelLostNumber.text = Utils.FormatThousands(_rankData.lostedNumber.ToString());

        // The number text is set for every rank, even when a medal hides the label.
        _labelRank.text = _rankData.rank.ToString();
        if (_rankData.rank >= 1 && _rankData.rank <= 3)
        {
            NGUITools.SetActive(_textureRank.gameObject, true);
            NGUITools.SetActive(_labelRank.gameObject, false);
            long rank = _rankData.rank;
            if (rank >= 1 && rank <= 3)
            {
                // Subtracting 1 maps ranks 1, 2 and 3 onto cases 0, 1 and 2.
                switch ((int)(rank - 1))
                {
                    case 0:
                        _spriteBkgFrame.color = RANK_FIRST_COLOR;
                        break;
                    case 1:
                        _spriteBkgFrame.color = RANK_SECOND_COLOR;
                        break;
                    case 2:
                        _spriteBkgFrame.color = RANK_THIRD_COLOR;
                        break;
                }
            }
            BuilderFactory.Instance.HandyBuild(_textureRank, "Texture/LeaderboardIcons/" + PREFIX_RANK_ICON +  _rankData.rank, null);
        }
        else
        {
            // All other ranks, including 0, show the plain number label.
            NGUITools.SetActive(_textureRank.gameObject, false);
            NGUITools.SetActive(_labelRank.gameObject, true);
        }
    }

    /// <summary>
    /// Opens the player-info popup with the kingdom shown, passing the converted row and the uid as
    /// the player id.
    /// </summary>
    public void OnPlayerIconClick()
    {
        LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter _param = new LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter();
        RankData data = ConstructRankData(_rankData);
        _param.data = data;
        _param.playerID = _rankData.uid;
        _param.showKingdom = true;
        UIManager.inst.OpenPopup("LeaderBoard/LeaderBoardPlayerInfo", _param);
    }

    /// <summary>
    /// Copies the fields into a PlayerRankData. The kingdom id is narrowed to int. The alliance
    /// symbol is set only when its string parses as an int, so "105" gives 105 and a non-numeric
    /// string leaves Symbol unset.
    /// </summary>
    private RankData ConstructRankData(MerlinTrialsPayload.RankData merlinRankData)
    {
        PlayerRankData data = new PlayerRankData();
        data.AllianceName = merlinRankData.allianceName;
        data.FullName = merlinRankData.FullName;
        data.KingdomId = (int)merlinRankData.worldId;
        data.Name = merlinRankData.Name;
        data.OrginName = merlinRankData.OriginName;
        data.Rank = merlinRankData.rank;
        data.Score = merlinRankData.lostedNumber;

        int allianceSymbolCode;
        if(int.TryParse(merlinRankData.allianceSymbolCode, out allianceSymbolCode))
        {
            data.Symbol = allianceSymbolCode;
        }
        data.Tag = merlinRankData.allianceTag;

        data.UID = merlinRankData.uid.ToString();
        data.Image = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + merlinRankData.portrait;
        data.CustomIconUrl = merlinRankData.icon;
        data.LordTitleId = merlinRankData.lordTitleId;
        data.Power = merlinRankData.power;

        return data;
    }
}
