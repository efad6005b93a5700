/*
 * Fills one hall-of-fame row from a WonderKingUIData: a portrait with the lord-title avatar, the
 * name, a localized rank and date, and gray colors when the entry is not the current king.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using I2.Loc;

public class WonderKingItem : MonoBehaviour
{
    
    public UITexture texture;
    
    public UILabel rank;
    public UILabel userName;
    public UILabel time;
    public void SetData(WonderKingUIData data)
    {
        CustomIconLoader.Instance.requestCustomIcon(texture, DB.UserData.GetPortraitIconPath(data.Portrait), data.Icon);
        LordTitlePayload.Instance.ApplyUserAvator(texture,data.LordTitleId,2);
        userName.text = data.UserName;
        // Rows that are not the current king get a lighter gray name, and a darker gray for rank
        // and time. A current-king row keeps whatever colors the labels already have.
        Color gray = new Color(0.69411767f, 0.69411767f, 0.69411767f, 1.0f);
        if (!data.IsCurrentKing)
        {
            userName.color = gray;
        }


        // The localized strings fill placeholder "0" with the rank number, and the same dictionary
        // is reused for the date.
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("0", data.Rank.ToString());
        rank.text = ScriptLocalization.GetWithPara("throne_history_king_num", param);
        gray = new Color(0.47843137f, 0.47843137f, 0.47843137f, 1.0f);
        if (!data.IsCurrentKing)
        {
            rank.color = gray;
        }

        param.Clear();
        param.Add("0", Utils.FormatTimeYYYYMMDD(data.Time));
        time.text = ScriptLocalization.GetWithPara("throne_history_king_date", param);
        if (!data.IsCurrentKing)
        {
            time.color = gray;
        }


    }

    /// <summary>
    /// Releases the portrait texture loaded by SetData.
    /// </summary>
    public void Clear()
    {
        BuilderFactory.Instance.Release(texture);
    }
}
