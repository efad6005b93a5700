/*
 * Shows every hero in the suit group of one configured hero, with the suit name as the title.
 * OnOpen stores the hero id from the Parameter, and each OnShow rebuilds the list from config.
 * Each row is a template copy whose ParliamentHeroItem, NameLabel and TitleLabel children are
 * filled from the hero's config and its parliament title.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class HeroCardSuitInfoPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long legendCardInternalId;
    }

    // UI components
    [SerializeField]
    private UIGrid _Grid;
    [SerializeField]
    private GameObject _Template;
    [SerializeField]
    private UILabel _Title;

    // data
    protected long legendCardInternalId;

    #region private functions
    private void InitParams(Parameter param)
    {
        // A null or other-typed parameter keeps the previously stored id.
        if (param == null)
        {
            return;
        }

        legendCardInternalId = param.legendCardInternalId;
    }

    private void InitUI()
    {
        var cardData = ConfigManager.inst.DB_ParliamentHero.Get(legendCardInternalId);
        // Any missing config entry, or an empty suit, returns before the grid is cleaned, so rows
        // from an earlier show stay visible.
        if(cardData == null)
        {
            return;
        }

        var suitInfo = ConfigManager.inst.DB_ParliamentSuitGroup.Get(cardData.heroSuitGroup);
        if (suitInfo == null)
        {
            return;
        }

        Dictionary<string, string> temp = new Dictionary<string, string>();
        temp.Add("0", suitInfo.Name);
        _Title.text = suitInfo.Name;

        var suitCards = ConfigManager.inst.DB_ParliamentHero.GetParliamentHerosBySuit(cardData.heroSuitGroup);
        if(suitCards == null || suitCards.Count == 0)
        {
            return;
        }

        // Rows are ordered by ascending hero internalId.
        suitCards.Sort((ParliamentHeroInfo x, ParliamentHeroInfo y) =>
        {
            return x.internalId.CompareTo(y.internalId);
        });

        UIUtils.CleanGrid(_Grid);
        foreach (var suitCard in suitCards)
        {
            var item = NGUITools.AddChild(_Grid.gameObject, _Template);
            NGUITools.SetActive(item, true);
            // The template must contain children with these exact names; Find returns null
            // otherwise, and calling GetComponent on that null would throw.
            var parlimentComponent = item.transform.Find("ParliamentHeroItem").GetComponent<ParliamentHeroItem>();
            parlimentComponent.SetData(suitCard, false);

            var nameLabel = item.transform.Find("NameLabel").GetComponent<UILabel>();
            nameLabel.text = suitCard.Name;
            // The name color follows the hero's quality.
            nameLabel.color = suitCard.QualityColor;
            var titleLabel = item.transform.Find("TitleLabel").GetComponent<UILabel>();
            titleLabel.text = HeroCardUtils.GetHeroTitle(suitCard.internalId);
        }
        _Grid.Reposition();
    }

    #endregion

    private void Dispose()
    {

    }

    #region UI event
    public void OnCloseClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
    #endregion

    #region implement abstract functions
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        InitParams(orgParam as Parameter);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        InitUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        Dispose();
        base.OnClose(orgParam);
    }
    #endregion
}
