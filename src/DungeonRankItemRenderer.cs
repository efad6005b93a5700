/*
 * Row for one player in the dungeon ranking. SetData stores the player's name, acronym, portrait,
 * icon, title id, explored floor count and 1-based rank. It then draws the rank icon, avatar,
 * name, floor text, rank frame and divider.
 */
using UnityEngine;

public class DungeonRankItemRenderer : MonoBehaviour
{
    public UITexture rankTexture;
    public UITexture playerTexture;
    public UILabel playerName;
    public UILabel playerDungeonLevel;
    public UISprite[] rankFrames;
    public UISprite dividingLine;

    private string _name;
    private string _acronym;
    private string _portrait;
    private string _icon;
    private long _level;
    private int _ranking;
    private long _lordTitleId;

    public void SetData(string name, string acronym, string portrait, string icon, long lordTitleId, long level, int ranking)
    {
        _name = name;
        _acronym = acronym;
        _portrait = portrait;
        _icon = icon;
        _level = level;
        _ranking = ranking;
        _lordTitleId = lordTitleId;

        UpdateUI();
    }

    private void UpdateUI()
    {
        BuilderFactory.Instance.HandyBuild(rankTexture, "Texture/LeaderboardIcons/icon_no" + _ranking, null);

        // An empty portrait id falls back to portrait 0.
        string portrait = string.IsNullOrEmpty(_portrait) ? "0" : _portrait;
        string path = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + portrait;
        CustomIconLoader.Instance.requestCustomIcon(playerTexture, path, _icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(playerTexture, _lordTitleId, 2);

        // With an acronym the name reads "(ABC)Name"; without one it is just the name.
        playerName.text = string.Format(string.IsNullOrEmpty(_acronym) ? "{0}{1}" : "({0}){1}", _acronym, _name);
        playerDungeonLevel.text = Utils.XLAT("dragon_knight_floors_explored") + Utils.FormatThousands(_level.ToString());

        // Rank is 1-based, so rank 1 shows rankFrames[0]. The divider is hidden on the last rank,
        // e.g. rank 3 with three frames.
        NGUITools.SetActive(rankFrames[_ranking - 1].gameObject, true);
        NGUITools.SetActive(dividingLine.gameObject, (_ranking != rankFrames.Length));
    }
}
