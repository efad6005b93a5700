/*
 * Renders one leaderboard row from a MerlinTrialsPayload.RankData. SetData stores the record, and
 * UpdateUI writes the portrait, name, power, count and rank into the serialized widgets. Ranks 1
 * to 3 replace the numeric rank label with a medal texture and tint the background frame; other
 * ranks show the number. A portrait click converts the record into a PlayerRankData and opens the
 * player info popup with it.
 */
using UnityEngine;
using UI;

public class Anniversary2YearFinalRoundLeaderbroadItem : MonoBehaviour
{
    private const string PREFIX_RANK_ICON = "icon_no";

    [SerializeField]
    private UITexture _playerIcon = null;

    [SerializeField]
    private UILabel _labelPlayerName = null;

    [SerializeField]
    private UILabel _labelCompleteNumber = null;

    [SerializeField]
    private UILabel _labelLostNumber = null;

    [SerializeField]
    private UISprite _spriteBkgFrame = null;

    [SerializeField]
    private UILabel _labelRank = null;

    [SerializeField]
    private UITexture _textureRank = null;

    /// <summary>
    /// Kept so the click handler can build popup data after SetData.
    /// </summary>
    private MerlinTrialsPayload.RankData _rankData = null;

    /// <summary>
    /// Frame tints for the top three ranks, made from 0–255 channel values divided by 255.
    /// </summary>
    private Color RANK_FIRST_COLOR = new Color(64 / 255f, 54 / 255f, 22 / 255f);
    private Color RANK_SECOND_COLOR = new Color(68 / 255f, 68 / 255f, 68 / 255f);
    private Color RANK_THIRD_COLOR = new Color(64 / 255f, 59 / 255f, 51 / 255f);

    public void SetData(MerlinTrialsPayload.RankData rankData)
    {
        _rankData = rankData;

        UpdateUI();
    }

    private void UpdateUI()
    {
        // Calling SetData with null leaves the row showing whatever it displayed before.
        if (_rankData == null)
        {
            return;
        }

        CustomIconLoader.Instance.requestCustomIcon(_playerIcon,
            "Texture/Hero/Portrait_Icon/player_portrait_icon_" + _rankData.portrait, _rankData.icon, false);
		// Applied after the portrait request, on the same texture.
		LordTitlePayload.Instance.ApplyUserAvator (_playerIcon, _rankData.lordTitleId, 2);
        // With tag ABC, name Bob and world 12 this gives "(ABC)Bob.K12"; with no tag it gives
        // "Bob.K12".
        if (string.IsNullOrEmpty(_rankData.allianceTag))
        {
            _labelPlayerName.text = string.Format("{0}.K{1}", _rankData.name, _rankData.worldId);
        }
        else
        {
            _labelPlayerName.text = string.Format("({0}){1}.K{2}", _rankData.allianceTag, _rankData.name, _rankData.worldId);
        }

        // As the last write to the label, FullName is the text the row shows.
        _labelPlayerName.text = _rankData.FullName;
        // Power and number go through their string form so they can be formatted with thousands
        // separators.
        _labelCompleteNumber.text = Utils.FormatThousands(_rankData.power.ToString());
        _labelLostNumber.text = Utils.FormatThousands(_rankData.number.ToString());
        _labelRank.text = _rankData.rank.ToString();

        // The frame colour is only assigned inside this branch, so ranks outside 1 to 3 keep the
        // frame's existing colour.
        if (_rankData.rank >= 1 && _rankData.rank <= 3)
        {
            NGUITools.SetActive(_textureRank.gameObject, true);
            NGUITools.SetActive(_labelRank.gameObject, false);

            switch (_rankData.rank)
            {
                case 1:
                    _spriteBkgFrame.color = RANK_FIRST_COLOR;
                    break;
                case 2:
                    _spriteBkgFrame.color = RANK_SECOND_COLOR;
                    break;
                case 3:
                    _spriteBkgFrame.color = RANK_THIRD_COLOR;
                    break;
            }

            // Rank 2, for example, loads Texture/LeaderboardIcons/icon_no2.
            BuilderFactory.Instance.HandyBuild(_textureRank, "Texture/LeaderboardIcons/" + PREFIX_RANK_ICON + _rankData.rank, null, true, true, string.Empty);
        }
        else
        {
            NGUITools.SetActive(_textureRank.gameObject, false);
            NGUITools.SetActive(_labelRank.gameObject, true);
        }
    }

    public void OnPlayerIconClick()
    {
        LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter p = new LeaderBoardPlayerInfo.LeaderBoardPlayerInfoParameter();
        RankData data = ConstructRankData(_rankData);

        p.data = data;
        p.playerID = _rankData.uid;
        p.showKingdom = true;

        UIManager.inst.OpenPopup("LeaderBoard/LeaderBoardPlayerInfo", p);
    }

    /// <summary>
    /// Maps the row record onto the PlayerRankData shape the player info popup takes; worldId is
    /// narrowed to int, and lostedNumber becomes Score.
    /// </summary>
    private RankData ConstructRankData(MerlinTrialsPayload.RankData merlinRankData)
    {
        PlayerRankData rankData = new PlayerRankData();
        rankData.AllianceName = merlinRankData.allianceName;
        rankData.FullName = merlinRankData.FullName;
        rankData.KingdomId = (int)merlinRankData.worldId;
        rankData.Name = merlinRankData.Name;
        rankData.OrginName = merlinRankData.OriginName;
        rankData.Rank = merlinRankData.rank;
        rankData.Score = merlinRankData.lostedNumber;

        int symbol;
        // Symbol is set only when the alliance symbol code parses as an integer; otherwise it
        // keeps its default.
        if (int.TryParse(merlinRankData.allianceSymbolCode, out symbol))
        {
            rankData.Symbol = symbol;
        }

        rankData.Tag = merlinRankData.allianceTag;
        rankData.UID = merlinRankData.uid.ToString();
        rankData.Image = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + merlinRankData.portrait;
        rankData.CustomIconUrl = merlinRankData.icon;
		rankData.LordTitleId = merlinRankData.lordTitleId;
        rankData.Power = merlinRankData.power;
        return rankData;
    }
}
