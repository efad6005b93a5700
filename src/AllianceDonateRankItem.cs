/*
 * Fills one row of an alliance donation ranking from an AllianceDonateRankItemData. It sets the
 * portrait with its lord-title frame, the name, and the thousands-formatted donation, honor and
 * alliance experience, then shows at most one background sprite. Clear releases the loaded
 * portrait texture.
 */
using UnityEngine;

public class AllianceDonateRankItem : MonoBehaviour {

    public UITexture playerIcon;
    public UISprite normalBg_1;
    public UISprite normalBg_2;
    public UISprite firstBg;
    public UISprite secondBg;
    public UISprite thirthBg;
    public UILabel rank;
    public UILabel playerName;
    public UILabel donation;
    public UILabel contruction;
    public UILabel honor;

    public void SetData(AllianceDonateRankItemData data,int index)
    {
        CustomIconLoader.Instance.requestCustomIcon(playerIcon, "Texture/Hero/Portrait_Icon/player_portrait_icon_" + data.Portrait, data.Icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(playerIcon, data.LordTitle, 1);
        playerName.text = data.Name;
        donation.text =Utils.FormatThousands(data.Donation.ToString());
        honor.text = Utils.FormatThousands(data.Honor.ToString());
        contruction.text = Utils.FormatThousands(data.Alliance_EXP.ToString());
        rank.text = data.Rank.ToString();

        // All five backgrounds are hidden first, so calling SetData again with a different rank
        // does not leave the previous background visible.
        HideBg();
        // Ranks 1 to 3 get their own background. Other rows alternate by list index: index 0 and 2
        // show normalBg_1, index 1 and 3 show normalBg_2. A rank of 0 or below matches no branch
        // and leaves every background hidden.
        if (data.Rank > 3)
        {
            NGUITools.SetActive(normalBg_1.gameObject, index % 2 == 0);
            NGUITools.SetActive(normalBg_2.gameObject, index % 2 > 0);
        }
        else if(data.Rank == 1)
        {
            NGUITools.SetActive(firstBg.gameObject, true);
        }
        else if (data.Rank == 2)
        {
            NGUITools.SetActive(secondBg.gameObject, true);
        }
        else if (data.Rank == 3)
        {
            NGUITools.SetActive(thirthBg.gameObject, true);
        }
    }

    private void HideBg()
    {
        NGUITools.SetActive(normalBg_1.gameObject, false);
        NGUITools.SetActive(normalBg_2.gameObject, false);
        NGUITools.SetActive(firstBg.gameObject, false);
        NGUITools.SetActive(secondBg.gameObject, false);
        NGUITools.SetActive(thirthBg.gameObject, false);
    }

    public void Clear()
    {
        BuilderFactory.Instance.Release(playerIcon);
    }
}
