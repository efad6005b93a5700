/*
 * Shows the detail of one parliament hero template: its card, career, score, level cap, star row
 * and three benefit lists (base, per star, suit). OnShow stores the Parameter and calls UpdateUI.
 * UpdateUI looks up the hero, quality and parliament config, fills the card and labels, destroys
 * earlier benefit rows and clones new ones from a hidden template into three inner UITables. Every
 * row it creates is tracked in _AllBenefitLabel so the next rebuild can remove it. Layout runs at
 * once and again in the next LateUpdate through the _LayoutDirty flag.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class HeroBookDetailPopup : UI.Popup
{
    [SerializeField] private Transform _RootHeroCard;
    [SerializeField] private UILabel _LabelCareer;
    [SerializeField] private UILabel _LabelScore;
    [SerializeField] private UILabel _LabelLevel;
    [SerializeField] private ParliamentHeroStar _ParliamentHeroStar;

    [SerializeField] private UIScrollView _ScrollView;
    [SerializeField] private UITable _TableDetail;
    [SerializeField] private UITable _TableHeroBaseBenefit;
    [SerializeField] private UITable _TableHeroStarBenefit;
    [SerializeField] private UITable _TableHeroSuitBenefit;
    [SerializeField] private UILabel _LabelSuitName;
    [SerializeField] private GameObject _RootHeroSuitBenefit;
    [SerializeField] private GameObject _RootHeroSuitBenefitBg;

    /// <summary>
    /// Hidden template. Each CreateBenefitItem overload clones it once per row.
    /// </summary>
    [SerializeField] private HeroBookBenefitItem _HeroBookBenefitItemTemplate;

    private ParliamentHeroCard _ParliamentHeroCard;
    private Parameter _parameter;

    /// <summary>
    /// UpdateUI sets this so LateUpdate lays out the tables again one frame later, after the
    /// freshly created rows have existed for a frame.
    /// </summary>
    private bool _LayoutDirty;
    /// <summary>
    /// Every row built by either CreateBenefitItem overload. Owned by this popup and emptied by
    /// DestoryAllBenefitItem before each rebuild.
    /// </summary>
    List<HeroBookBenefitItem> _AllBenefitLabel = new List<HeroBookBenefitItem>();

    /// <summary>
    /// HeroTemplateId is the key into DB_ParliamentHero for both UpdateUI and OnButtonInfoClicked.
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter
    {
        public long UserId;
        public long HeroTemplateId;
    }

    #region UI.Popup implementation
    public override void OnShow(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // Callers must pass a Parameter. The as-cast yields null for any other type, and UpdateUI
        // reads _parameter.HeroTemplateId.
        _parameter = orgParam as Parameter;

        // The template stays inactive so it never shows as an empty row. CreateBenefitItem
        // activates each clone itself.
        _HeroBookBenefitItemTemplate.gameObject.SetActive(false);

        UpdateUI();
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
    }
    #endregion

    #region private & protected methods

    protected void DestoryAllBenefitItem()
    {
        foreach (var v in _AllBenefitLabel)
        {
            // Unity's bool conversion is false for destroyed objects, so a row already destroyed
            // along with its parent is skipped.
            if (v)
            {
                // Destroy is deferred to the end of the frame. Detaching first takes the row out
                // of its table at once, so a Reposition in the same frame ignores rows being
                // removed.
                v.transform.SetParent(null);
                UnityEngine.Object.DestroyObject(v.gameObject);
            }
        }
        _AllBenefitLabel.Clear();
    }

    /// <summary>
    /// Builds a row for a single property. The name and display format come from
    /// DB_Properties[benefitId]. The text is "name value", or "condition name value" when a
    /// condition is given; for example, condition "C", name "N" and formatted value "V" give "C N
    /// V".
    /// </summary>
    protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, long benefitId, float value)
    {
        GameObject go = UnityEngine.Object.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
        go.transform.SetParent(parent);
        // SetParent keeps the world transform by default, so the local scale and position are
        // reset to sit the row at the table's origin at unit scale.
        go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
        go.SetActive(true);
        
        HeroBookBenefitItem uiBenefitItem = go.GetComponent<HeroBookBenefitItem>();
        _AllBenefitLabel.Add(uiBenefitItem);

        PropertyDefinition pd = ConfigManager.inst.DB_Properties[benefitId];
        // If the property lookup yields null, the row falls back to a placeholder name and the
        // float's plain ToString.
        string benefitName = (pd != null) ? pd.Name : "unknow";
        string benefitValue = (pd != null) ? pd.ConvertToDisplayString(value) : value.ToString();
        if (string.IsNullOrEmpty(condition))
        {
            uiBenefitItem.SetData(string.Format("{0} {1}", benefitName, benefitValue));
        }
        else
        {
            uiBenefitItem.SetData(string.Format("{0} {1} {2}", condition, benefitName, benefitValue));
        }
        return uiBenefitItem;
    }

    /// <summary>
    /// Suit overload: Utils formats the whole benefit list as one text. Any condition is prepended
    /// with no separator, unlike the single-property overload's space.
    /// </summary>
    protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string condition, List<Benefits.BenefitValuePair> allBenefits)
    {
        GameObject go = UnityEngine.Object.Instantiate(_HeroBookBenefitItemTemplate.gameObject);
        go.transform.SetParent(parent);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.SetActive(true);

        HeroBookBenefitItem uiBenefitItem = go.GetComponent<HeroBookBenefitItem>();
        _AllBenefitLabel.Add(uiBenefitItem);

        string sText = Utils.GetParliamentSuitGroupBenefitDesc(allBenefits);
        if (string.IsNullOrEmpty(condition))
        {
            uiBenefitItem.SetData(string.Format("{0}", sText));
        }
        else
        {
            uiBenefitItem.SetData(string.Format("{0}{1}", condition, sText));
        }
        return uiBenefitItem;
    }

    /// <summary>
    /// Loads the card prefab by resource path and instantiates it under _RootHeroCard. UpdateUI
    /// keeps the result, so it is created only when no live card exists.
    /// </summary>
    protected ParliamentHeroCard CreateParliamentHeroCard()
    {
        Object obj = AssetManager.Instance.HandyLoad("Prefab/UI/Common/ParliamentHeroCard", null);
        GameObject go = UnityEngine.Object.Instantiate(obj) as GameObject;
        go.transform.SetParent(_RootHeroCard);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
        go.SetActive(true);
        return go.GetComponent<ParliamentHeroCard>();
    }

    protected void UpdateUI()
    {
        // The card is reused across UpdateUI calls and rebuilt only if it was never made or has
        // been destroyed.
        if (!_ParliamentHeroCard)
        {
            _ParliamentHeroCard = CreateParliamentHeroCard();
        }

        LegendCardData legendCardData = null;
        ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_parameter.HeroTemplateId);
        // A missing hero or quality entry logs an error and returns before any label or benefit
        // list is touched, so the earlier content stays on screen.
        if (parliamentHeroInfo == null)
        {
            D.error(string.Format("cannot find parliament hero info: {0}", _parameter.HeroTemplateId));
            return;
        }
        // The quality table is keyed by the numeric quality written as a string.
        ParliamentHeroQualityInfo parliamentHeroQualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());        
        if (parliamentHeroQualityInfo == null)
        {
            D.error(string.Format("cannot find parliament hero quality info: {0}", parliamentHeroInfo.quality));
            return;
        }

        ParliamentInfo parliamentInfo = ConfigManager.inst.DB_Parliament.Get(parliamentHeroInfo.parliamentPosition);
        if (parliamentHeroQualityInfo == null)
        {
            D.error(string.Format("cannot find parliament info: {0}", parliamentHeroInfo.parliamentPosition));
            return;
        }
        
        // The card shows owned-card data when there is some, and otherwise the template's base
        // info.
        if (legendCardData != null)
        {
            _ParliamentHeroCard.SetData(legendCardData);
        }
        else
        {
            _ParliamentHeroCard.SetData(parliamentHeroInfo);
        }
        // Level and stars are shown by this popup's own labels and star row, so the card hides its
        // copies.
        _ParliamentHeroCard.SetLevelVisible(false);
        _ParliamentHeroCard.SetStarVisible(false);

        // When no parliament entry is found, the career label keeps its previous text.
        if (parliamentInfo != null)
        {
            _LabelCareer.text = parliamentInfo.Name;
        }
        Dictionary<string, string> para2 = new Dictionary<string, string>();        
        para2.Add("0", parliamentHeroInfo.InitScore.ToString());        
        _LabelScore.text = I2.Loc.ScriptLocalization.GetWithPara("hero_score_level_num", para2);

        // With no card data the level shown is 1. For example, a quality maxLevel of 50 fills
        // parameter "0" with 1 and "1" with 50.
        long heroLevel = legendCardData == null ? 1 : legendCardData.Level;
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", heroLevel.ToString());
        para.Add("1", parliamentHeroQualityInfo.maxLevel.ToString());
        _LabelLevel.text = I2.Loc.ScriptLocalization.GetWithPara("hero_xp_level_num",para);
        // The final true makes every star highlighted when no card data is given.
        _ParliamentHeroStar.SetData(parliamentHeroInfo, legendCardData,true);

        // Old rows are removed before rebuilding, so repeated UpdateUI calls do not append
        // duplicates.
        DestoryAllBenefitItem();

        UpdateHeroBaseBenefit(legendCardData, parliamentHeroInfo);
        UpdateHeroStarBenefit(legendCardData, parliamentHeroInfo);
        UpdateHeroSuitBenefit(legendCardData, parliamentHeroInfo);

        // The outer table is positioned after the three inner tables were repositioned by their
        // Update methods. ResetPosition then returns the scroll view to its start.
        _TableDetail.Reposition();
        _ScrollView.ResetPosition();
        _LayoutDirty = true;        
    }

    /// <summary>
    /// Produces exactly one row. Its value is GetLevelBenefitByLevel at the shown level (1 without
    /// card data), and it is the only row, so its separator is hidden.
    /// </summary>
    protected void UpdateHeroBaseBenefit(LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
    {
        long heroLevel = legendCardData == null ? 1 : legendCardData.Level;
        HeroBookBenefitItem benefitItem = CreateBenefitItem(
            _TableHeroBaseBenefit.transform, 
            string.Empty, 
            parliamentHeroInfo.levelBenefit, 
            parliamentHeroInfo.GetLevelBenefitByLevel(heroLevel));
        benefitItem.SetLineEnabled(false);
        _TableHeroBaseBenefit.Reposition();
    }

    /// <summary>
    /// One row per star step whose benefit id is nonzero. AllStarRequirement and
    /// AllStarBenefitValue are indexed with the same i, so they must be at least as long as
    /// AllStarBenefit. For example, AllStarBenefit {0, 7, 9} yields rows for i = 1 and i = 2 only.
    /// </summary>
    protected void UpdateHeroStarBenefit(LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
    {
        HeroBookBenefitItem lastItem = null;
        for (int i = 0; i < parliamentHeroInfo.AllStarBenefit.Length; i++)
        {
        
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", parliamentHeroInfo.AllStarRequirement[i].ToString());
            if (parliamentHeroInfo.AllStarBenefit[i] != 0)
            {
                string tip = I2.Loc.ScriptLocalization.GetWithPara("hero_star_level_num", para);
                lastItem = CreateBenefitItem(
                    _TableHeroStarBenefit.transform,
                    tip,
                    parliamentHeroInfo.AllStarBenefit[i], 
                    parliamentHeroInfo.AllStarBenefitValue[i]);
            }
        }
        _TableHeroStarBenefit.Reposition();
        // Only the last row created loses its separator line. If every id was zero, no row exists
        // and nothing changes.
        if (lastItem != null)
        {
            lastItem.SetLineEnabled(false);
        }
    }

    /// <summary>
    /// The suit section shows only when the hero's suit group exists. Each Benefits entry that has
    /// at least one pair becomes a row, with its condition text taken from Utils for index i. Null
    /// or empty entries are skipped but still advance i.
    /// </summary>
    protected void UpdateHeroSuitBenefit(LegendCardData legendCardData, ParliamentHeroInfo parliamentHeroInfo)
    {
        ParliamentSuitGroupInfo parliamentSuitGroupInfo = ConfigManager.inst.DB_ParliamentSuitGroup.Get(parliamentHeroInfo.heroSuitGroup);
        if (parliamentSuitGroupInfo != null)
        {
            _RootHeroSuitBenefit.SetActive(true);
            _RootHeroSuitBenefitBg.SetActive(true);
            _LabelSuitName.text = parliamentSuitGroupInfo.Name;
            HeroBookBenefitItem lastItem = null;
            for (int i=0; i<parliamentSuitGroupInfo.AllSuitBenefit.Length; i++)
            {
                Benefits benefits = parliamentSuitGroupInfo.AllSuitBenefit[i];
                if (benefits != null)
                {
                    List<Benefits.BenefitValuePair> allBenefits = benefits.GetBenefitsPairs();
                    if (allBenefits != null && allBenefits.Count > 0)
                    {
                        string condition = Utils.GetParliamentSuitGroupCondition(parliamentSuitGroupInfo, i);
                        lastItem = CreateBenefitItem(
                            _TableHeroSuitBenefit.transform,
                            condition,
                            allBenefits);
                    }
                }
            }
            _TableHeroSuitBenefit.Reposition();
            if (lastItem != null)
            {
                lastItem.SetLineEnabled(false);
            }
        }
        else
        {
            // With no suit group, both the section and its background are hidden so no empty block
            // appears.
            _RootHeroSuitBenefit.SetActive(false);
            _RootHeroSuitBenefitBg.SetActive(false);
        }
    }
    #endregion

    #region monobehaviour methods

    
    void LateUpdate()
    {
        if (_LayoutDirty)
        {
            // The flag is cleared first, so this extra layout runs once per UpdateUI.
            _LayoutDirty = false;

            // Inner tables go first so their sizes are current when _TableDetail stacks them.
            _TableHeroBaseBenefit.Reposition();
            _TableHeroStarBenefit.Reposition();
            _TableHeroSuitBenefit.Reposition();
            _TableDetail.Reposition();
        }
    }
    #endregion

    #region interface methods
    public void OnButtonCloseClicked()
    {
        UI.UIManager.inst.ClosePopup(this.ID);
    }

    /// <summary>
    /// Opens the suit info popup for this template id, and only if the template exists in config.
    /// </summary>
    public void OnButtonInfoClicked()
    {
        ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_parameter.HeroTemplateId);
        if (parliamentHeroInfo != null)
        {
            UI.UIManager.inst.OpenPopup(
                "HeroCard/HeroCardSuitInfoPopup", 
                new HeroCardSuitInfoPopup.Parameter()
                {
                    legendCardInternalId = _parameter.HeroTemplateId
                });
        }
    }
    #endregion
}
