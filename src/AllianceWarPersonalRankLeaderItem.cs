/*
 * Item showing one ranking leader: the ranking's type caption, the player's name and the portrait.
 * An unrecognized type leaves the caption text untouched, so a reused item keeps its previous
 * caption.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 領導人項目
/// </summary>
public class AllianceWarPersonalRankLeaderItem : MonoBehaviour
{
    public UILabel labelType;           // 類型
    public UILabel labelName;           // 玩家名稱
    public UITexture texPlayerIcon;     // 玩家頭像

    public AllianceWarPersonalRankData Data;

    private static Dictionary<string, int> bff;

    private string image;
    private string icon;

    public void SetData(AllianceWarPersonalRankData data)
    {
        Data = data;

        labelName.text = data.name;

        switch (data.type)
        {
            case AllianceWarPersonalRankManager.TYPE_KILL: labelType.text = Utils.XLAT("label_kingdom_conquest_final_rank_killed_troops"); break;
            case AllianceWarPersonalRankManager.TYPE_SINGLE_KILL: labelType.text = Utils.XLAT("label_kingdom_conquest_final_rank_killed_troops_once"); break;
            case AllianceWarPersonalRankManager.TYPE_SCORE: labelType.text = Utils.XLAT("label_kingdom_conquest_final_rank_personal_score"); break;
            case AllianceWarPersonalRankManager.TYPE_REVIVED: labelType.text = Utils.XLAT("label_kingdom_conquest_final_rank_troops_revived"); break;
        }

        string customIconPath = DB.UserData.GetPortraitIconPath(data.portrait);
        // The portrait is requested only when the built-in path or the custom icon URL differs
        // from the stored image and icon values.
        if (customIconPath != image || data.icon != icon)
        {
            CustomIconLoader.Instance.requestCustomIcon(texPlayerIcon, customIconPath, data.icon, false);
        }
    }
}
