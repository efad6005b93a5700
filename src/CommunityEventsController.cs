/*
 * Runs the community-event page. Show fills the texts and binds the community reward table to the
 * reward renderers in order, and Hide deactivates the page and releases their textures. The main
 * button opens a survey page carrying the player's account id, and the second button opens an
 * artwork gallery chosen by language.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommunityEventsController : AnniversaryOtherController
{

    public UILabel checkArtworkLabel;
    public UILabel[] awardTitles;
    public UIButton checkArtworks;
    public UIScrollView scrollView;
    /// <summary>
    /// Filled by index from the reward list, which is sorted by internalId.
    /// </summary>
    public AnniversaryCommunityRewardRenderer[] awardRenderers;

    /// <summary>
    /// Renderers filled by the last UpdateData, kept so that Release can return their textures.
    /// </summary>
    List<AnniversaryCommunityRewardRenderer> itemList = new List<AnniversaryCommunityRewardRenderer>();
    public override void UpdateUI()
    {
        UpdatePageContent();
        UpdateData();
    }

    public override void UpdatePageContent()
    {
        base.UpdatePageContent();
        eventDescription.text = Utils.XLAT("event_1_year_celebration_community_event_description");
        scrollView.ResetPosition();
        buttonLabel.text = Utils.XLAT("event_go_to_button");
        checkArtworkLabel.text = Utils.XLAT("event_see_artworks_button");

        // Needs at least three title labels, in the order participation, merit, grand.
        awardTitles[0].text = Utils.XLAT("id_participation_prize");
        awardTitles[1].text = Utils.XLAT("id_merit_prize");
        awardTitles[2].text = Utils.XLAT("id_grand_prize");

    }

    public void UpdateData()
    {
        var infos = ConfigManager.inst.DB_AnniversaryCommunityReward.GetAnnCommunityRewardList();
        if(infos != null && infos.Count > 0)
        {
            for(int i = 0; i < infos.Count; i++)
            {
                // Rewards beyond the number of renderers are not shown.
                if(awardRenderers != null && awardRenderers.Length > i)
                {
                    AnniversaryCommunityRewardRenderer renderer = awardRenderers[i];
                    if( null != renderer)
                    {
                        renderer.SetData(infos[i]);
                        itemList.Add(renderer);
                    }
                }
            }
        }
    }

    public override void OnBtnClicked()
    {
        var playerID = AccountManager.Instance.IxnelixID;
        string url = "https://survey.example/s/event/?user={0}";
        // The {0} placeholder is replaced with the account id before the browser opens.
        url = url.Replace("{0}", playerID);
        Application.OpenURL(url);
    }

    public void OnCheckArtWorksBtnClicked()
    {
        string url = "";

        // Simplified Chinese and Russian each get their own gallery; every other language uses the
        // default one.
        switch (QuadaNo.Localization.Instance.CurrentLanguage)
        {
            case "zh-CN":
                url = "https://artworks-cn.example/photos";
                break;
            case "ru":
                url = "https://artworks-ru.example/album";
                break;
            default:
                url = "https://artworks.example/photos";
                break;
        }

        Application.OpenURL(url);
    }

    void Release()
    {
        for(int i = 0; i < itemList.Count; i++)
        {
            itemList[i].Release();
        }

        itemList.Clear();
    }

    /// <summary>
    /// Each Show rebuilds the texts and the reward bindings.
    /// </summary>
    public void Show()
    {
        NGUITools.SetActive(this.gameObject, true);
        UpdateUI();
    }

    public void Hide()
    {
        NGUITools.SetActive(this.gameObject, false);
        Release();
    }
}
