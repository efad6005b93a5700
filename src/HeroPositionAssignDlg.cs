/*
 * Dialog for one council position: it lists the player's heroes whose OriginPosition equals the
 * position given in the Parameter, lets the user pick one, and appoints or dismisses that hero
 * through HeroCardUtils. OnShow stores the position, then fills the name label, the hero list, the
 * left-hand benefit panel and the button state in that order, since the panel and buttons read the
 * hero the list selects. _legendCardData is the shared selection: the first list entry, slot
 * presses and the server callbacks all drive it, and each change is followed by
 * UpdateAssignButtonStatus and UpdateLeftUI. Hero slots and benefit rows are taken from the same
 * GameObjectPool and released on hide.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class HeroPositionAssignDlg : Dialog
{
    /// <summary>
    /// Carries the council position to show; OnShow copies heroPosition into _heroPosition.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        public int heroPosition;
    }

    [SerializeField]
    private UIScrollView _heroScrollView; 
    [SerializeField]
    private UITable _heroTable;
    [SerializeField]
    private GameObject _heroItemPrefab;
    [SerializeField]
    private GameObject _heroItemRoot;

    [SerializeField]
    private GameObject _noHeroHintNode;

    [SerializeField]
    private UILabel _heroPositionName;

    [SerializeField]
    private UIButton _assignButton;    
    [SerializeField]
    private UIButton _removeButton;
    [SerializeField]
    private UILabel _assignButtonText;
    
    [SerializeField]
    private HeroBookBenefitItem _benefitItemPrefab;
    [SerializeField]
    private UITable _heroBaseBenefitTable;
    [SerializeField]
    private UITable _heroStarBenefitTable;
    [SerializeField]
    private UITable _heroSuitBenefitTable;
    [SerializeField]
    private UITable _heroContentTable;
    [SerializeField]
    private UIScrollView _heroContentScrollView;
    [SerializeField]
    private UILabel _heroSuitName;

    [SerializeField]
    private GameObject _heroSuitNode;
    [SerializeField]
    private GameObject _heroSuitFrameNode;
    [SerializeField]
    private GameObject _heroBaseNode;
    [SerializeField]
    private GameObject _heroBaseFrame;
    [SerializeField]
    private GameObject _heroStarNode;
    [SerializeField]
    private GameObject _heroStarFrame;

    /// <summary>
    /// Rows made by any CreateBenefitItem overload; ClearBenefitData releases them before the panel
    /// is rebuilt.
    /// </summary>
    private List<HeroBookBenefitItem> _itemBenefitList = new List<HeroBookBenefitItem>();

    private int _heroPosition;
    /// <summary>
    /// Currently selected hero, or null when the position has no heroes; the left panel, the
    /// buttons, the info popup and both server requests read it.
    /// </summary>
    private LegendCardData _legendCardData;
    /// <summary>
    /// Slots keyed by their index in the filtered hero list, so key 0 is the first hero and the
    /// default selection.
    /// </summary>
    private Dictionary<int, HeroPositionAssignSlot> _itemDict = new Dictionary<int, HeroPositionAssignSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();
    /// <summary>
    /// Green used for benefits the hero already has; benefits not yet reached are drawn grey.
    /// </summary>
    private Color _benefitActiveColor = new Color(0.21f, 0.67f, 0.12f);

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // A missing or mistyped parameter leaves _heroPosition unchanged, so the dialog shows the
        // previous position again.
        var param = orgParam as Parameter;
        if (param != null)
        {
            _heroPosition = param.heroPosition;
        }

        // UpdateUI has to run before UpdateLeftUI and UpdateAssignButtonStatus because it picks
        // the first matching hero as the selection they display.
        UpdatePanelInfo();
        UpdateUI();

        UpdateLeftUI();
        UpdateAssignButtonStatus();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        // Releases slots and benefit rows and drops the selection, so the next OnShow starts from
        // an empty list.
        ClearData();
        ClearBenefitData();
    }

    public void OnAssignButtonClicked()
    {
        if (_legendCardData != null)
        {
            // Sends the selected hero's own OriginPosition. The result callback runs later, so it
            // uses the hero that was selected when the request was sent.
            LegendCardData appointedCard = _legendCardData;
            HeroCardUtils.AppointPosition(PlayerData.inst.uid, appointedCard.LegendId, appointedCard.OriginPosition, (ret, data) => 
            {
                if(ret)
                {
                    // Clears the per-hero "new" marker by writing 0 under a key built from the
                    // LegendId, e.g. "hero_card_is_new_1001".
                    PlayerPrefsEx.SetInt("hero_card_is_new_" + appointedCard.LegendId.ToString(), 0);
                    AudioManager.Instance.StopAndPlaySound("sfx_city_hero_appoint");                    
                    // Existing slots are refreshed in place from the card database rather than
                    // rebuilt, so the selection and highlight stay on the same hero.
                    UpdateHeroInfo();
                    UpdateAssignButtonStatus();
                    UpdateLeftUI();
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para.Add("0", appointedCard.HeroName);
                    UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_hero_appoint_success", para, true), null, 3f, true);
                }
            });
        }
    }

    public void OnDismissButtonClicked()
    {
        if(_legendCardData != null)
        {
            // Only the position is sent; when the reply arrives the refresh shows whichever hero
            // is selected at that moment.
            HeroCardUtils.ResignPosition(PlayerData.inst.uid, _legendCardData.OriginPosition, (ret, data) => {
                if (ret)
                {
                    AudioManager.Instance.StopAndPlaySound("sfx_city_hero_dismiss");
                    UpdateHeroInfo();
                    UpdateAssignButtonStatus();
                    UpdateLeftUI();
                }
            });
        }
    }

    private void UpdateHeroInfo()
    {
        // Each slot is matched to the fresh database entry by LegendId; a slot whose hero is no
        // longer in the list keeps its old data.
        var legendCardData = DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
        if (legendCardData != null)
        {
            foreach (var kvp in _itemDict)
            {
                var item = legendCardData.Find(x => x.LegendId == kvp.Value.LegendId);
                if (item != null)
                {
                    kvp.Value.SetData(item);
                }
            }
        }
    }

    private void UpdateUI()
    {   
        // Starts from an empty list and no selection, so heroes of a previously shown position do
        // not remain.
        ClearData();
        var legendCardData = DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
        if (legendCardData != null && legendCardData.Count > 0)
        {
            // Keeps only heroes whose home position is the one this dialog shows; e.g. with
            // position 3, a hero with OriginPosition 5 is left out.
            var filterLegendCardData = legendCardData.FindAll(x => x.OriginPosition == _heroPosition);
            if (filterLegendCardData != null && filterLegendCardData.Count > 0)
            {
                for (int i = 0; i < filterLegendCardData.Count; i++)
                {
                    HeroPositionAssignSlot heroPositionAssignSlot = CreateItemRenderer(filterLegendCardData[i]);
                    _itemDict.Add(i, heroPositionAssignSlot);
                }

                // Selects the first hero by default, highlights its slot and enables the assign
                // button.
                if (filterLegendCardData.Count > 0 && _itemDict.ContainsKey(0))
                {
                    _legendCardData = filterLegendCardData[0];
                    _itemDict[0].RefreshUI(_legendCardData);
                    _assignButton.isEnabled = true;
                }
            }
            else
            {
                // With no hero for this position the hint is shown and appointing is disabled;
                // _legendCardData stays null from ClearData, so the left panel is hidden too.
                NGUITools.SetActive(_noHeroHintNode, true);
                _assignButton.isEnabled = false;
            }
        }
        else
        {
            NGUITools.SetActive(_noHeroHintNode, true);
            _assignButton.isEnabled = false;
        }

        Reposition();
    }

    private void UpdatePanelInfo()
    {
        var parliamentInfo = ConfigManager.inst.DB_Parliament.Get(_heroPosition.ToString());
        if (parliamentInfo != null)
        {
            _heroPositionName.text = parliamentInfo.Name;
        }
    }

    private void ClearData()
    {
        foreach (var kvp in _itemDict)
        {
            kvp.Value.OnHeroFramePressed -= OnHeroFramePressed;
            GameObject go = kvp.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }

        _itemDict.Clear();
        _itemPool.Clear();
        _legendCardData = null;
    }

    private void Reposition()
    {
        // Setting repositionNow and calling Reposition lays out the new slots this frame;
        // ResetPosition then scrolls back to the start.
        _heroTable.repositionNow = true;
        _heroTable.Reposition();
        _heroScrollView.ResetPosition();

        // Deactivating and reactivating the scroll view runs OnDisable and OnEnable on it and its
        // children, so their components set themselves up again for the new content.
        _heroScrollView.gameObject.SetActive(false);
        _heroScrollView.gameObject.SetActive(true);
    }

    private HeroPositionAssignSlot CreateItemRenderer(LegendCardData legendCardData)
    {
        // The pool is pointed at the slot prefab and root before every take, because benefit rows
        // are drawn from the same pool with a different prefab and parent.
        _itemPool.Initialize(_heroItemPrefab, _heroItemRoot);
        GameObject go = _itemPool.AddChild(_heroTable.gameObject);
        // Slots are shown at 76% of the prefab's size.
        go.transform.localScale = Vector3.one * 0.76f;
        go.SetActive(true);

        var heroPositionAssignSlot = go.GetComponent<HeroPositionAssignSlot>();
        heroPositionAssignSlot.SetData(legendCardData);
        // ClearData removes this handler before releasing the slot, so a reused slot does not call
        // the dialog twice.
        heroPositionAssignSlot.OnHeroFramePressed += OnHeroFramePressed;
        return heroPositionAssignSlot;
    }

    private void OnHeroFramePressed(LegendCardData legendCardData)
    {
        // Each slot compares the pressed hero's LegendId with its own, so only the slot holding
        // that hero shows its highlight.
        foreach (var kvp in _itemDict)
        {
            kvp.Value.RefreshUI(legendCardData);
        }

        _legendCardData = legendCardData;
        UpdateAssignButtonStatus();
        UpdateLeftUI();
    }

    private void UpdateLeftUI()
    {
        // The six nodes are visible only while a hero is selected; with none, the method returns
        // before building any benefit rows.
        NGUITools.SetActive(_heroBaseNode, _legendCardData != null);
        NGUITools.SetActive(_heroBaseFrame, _legendCardData != null);
        NGUITools.SetActive(_heroStarNode, _legendCardData != null);
        NGUITools.SetActive(_heroStarFrame, _legendCardData != null);
        NGUITools.SetActive(_heroSuitNode, _legendCardData != null);
        NGUITools.SetActive(_heroSuitFrameNode, _legendCardData != null);

        if (_legendCardData == null)
        {
            return;
        }
        
        // Old rows are released first so each rebuild lists only the selected hero's benefits.
        ClearBenefitData();
        UpdateHeroBaseBenefit();
        UpdateHeroStarBenefit();
        UpdateHeroSuitBenefit();

        // The outer table is laid out after the three inner tables have repositioned, so it sees
        // their final sizes.
        _heroContentTable.Reposition();
        _heroContentScrollView.ResetPosition();
    }

    private void UpdateHeroBaseBenefit()
    {
        // A hero missing from the config produces no rows, leaving the base table empty.
        ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_legendCardData.LegendId);

        HeroBookBenefitItem heroBookBenefitItem = null;
        if (parliamentHeroInfo != null)
        {
            // Shows the bonus at the current level in green and, unless the hero is at max level,
            // the bonus at level + 1 in grey; e.g. level 4 lists the level 4 and level 5 bonuses.
            heroBookBenefitItem = CreateBenefitItem(_heroBaseBenefitTable.transform, Utils.XLAT("hero_group_benefit_current_level"), parliamentHeroInfo.levelBenefit, parliamentHeroInfo.GetLevelBenefitByLevel(_legendCardData.Level));
            heroBookBenefitItem.SetTextColor(_benefitActiveColor);
            if (!_legendCardData.IsMaxLevel)
            {
                heroBookBenefitItem = CreateBenefitItem(_heroBaseBenefitTable.transform, Utils.XLAT("hero_group_benefit_next_level"), parliamentHeroInfo.levelBenefit, parliamentHeroInfo.GetLevelBenefitByLevel(_legendCardData.Level + 1));
                heroBookBenefitItem.SetTextColor(Color.grey);
            }
        }

        // The last row created hides its separator line so the list ends without a trailing
        // divider.
        if (heroBookBenefitItem != null)
        {
            heroBookBenefitItem.SetLineEnabled(false);
        }

        _heroBaseBenefitTable.Reposition();
    }

    private void UpdateHeroStarBenefit()
    {
        HeroBookBenefitItem heroBookBenefitItem = null;
        ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_legendCardData.LegendId);
        Dictionary<string, string> para = new Dictionary<string, string>();
        // Stars held by this hero, compared with each tier's requirement to choose the row colour.
        long currentStars = HeroCardUtils.GetCurrentStars(_legendCardData.LegendId);
        // AllStarBenefit, AllStarRequirement and AllStarBenefitValue are parallel arrays read with
        // the same index.
        for (int i = 0; i < parliamentHeroInfo.AllStarBenefit.Length; i++)
        {
                // Remove then Add replaces the placeholder on each pass; Add alone would throw on
                // the key left from the previous tier.
                para.Remove("0");
                para.Add("0", parliamentHeroInfo.AllStarRequirement[i].ToString());

            // Tiers whose benefit id is 0 get no row, while later tiers still appear.
            if (parliamentHeroInfo.AllStarBenefit[i] != 0)
            {
                string heroStarInfo = ScriptLocalization.GetWithPara("hero_star_level_num", para, true);
                heroBookBenefitItem = CreateBenefitItem(_heroStarBenefitTable.transform, heroStarInfo, parliamentHeroInfo.AllStarBenefit[i], parliamentHeroInfo.AllStarBenefitValue[i]);
                // A tier is active once currentStars reaches its requirement: with 4 stars, tiers
                // needing 1 and 4 are green and one needing 5 is grey.
                if (currentStars >= parliamentHeroInfo.AllStarRequirement[i])
                {
                    heroBookBenefitItem.SetTextColor(_benefitActiveColor);
                }
                else
                {
                    heroBookBenefitItem.SetTextColor(Color.grey);
                }
            }
        }

        // As in the base list, the final row drops its separator.
        if (heroBookBenefitItem != null)
        {
            heroBookBenefitItem.SetLineEnabled(false);
        }

        _heroStarBenefitTable.Reposition();
    }

    private void UpdateHeroSuitBenefit()
    {
        ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(_legendCardData.LegendId);
        if (parliamentHeroInfo != null)
        {
            // Without a suit group for the hero, the suit node and its frame are hidden instead.
            var parliamentSuitGroupInfo = ConfigManager.inst.DB_ParliamentSuitGroup.Get(parliamentHeroInfo.heroSuitGroup);
            if (parliamentSuitGroupInfo != null)
            {
                HeroBookBenefitItem heroBookBenefitItem = null;
                // The raw active count is adjusted by GetStartSuitCount against the requirement
                // table, then capped at the largest requirement so it cannot exceed the last tier.
                int heroSuitCount = HeroCardUtils.GetCurrentHeroSuitActiveCount(_legendCardData.LegendId);
                heroSuitCount = HeroCardUtils.GetStartSuitCount(heroSuitCount, parliamentSuitGroupInfo.AllSuitRequirement);
                heroSuitCount = Mathf.Min(heroSuitCount, Mathf.Max(parliamentSuitGroupInfo.AllSuitRequirement));
                // Label keys chosen by nextIndex in the order rows are emitted: current, next,
                // max.
                string[] conditionArray = {"hero_group_benefit_current_level", "hero_group_benefit_next_level", "hero_group_benefit_max_level"};
                int nextIndex = 0;
                // With maxLength 1 the loop below breaks after emitting one tier row, so only the
                // first label is used.
                int maxLength = 1;
                int currentIndex = 0;

                System.Text.StringBuilder currentInfo = new System.Text.StringBuilder();
                // The first row lists every hero of the suit, one per line, green when that hero
                // is appointed and grey otherwise.
                var heroList = ConfigManager.inst.DB_ParliamentHero.GetParliamentHerosBySuit((int)parliamentSuitGroupInfo.internalId);
                foreach (ParliamentHeroInfo temp in heroList)
                {
                    if (currentInfo.Length > 0)
                    {
                        currentInfo.Append("\r\n");
                    }
                    var legendCardData = DBManager.inst.DB_LegendCard.Get(PlayerData.inst.uid, temp.internalId);
                    Dictionary<string, string> para = new Dictionary<string, string>() {
                        { "0", temp.Name }
                    };
                    if (legendCardData != null && legendCardData.PositionAssigned)
                    {
                        currentInfo.Append(ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("parliament_hero_appointed", para, true), ColorConstant.Green));
                    }
                    else
                    {
                        currentInfo.Append(ColorConstant.FormatWithColor(ScriptLocalization.GetWithPara("parliament_hero_not_appointed", para, true), ColorConstant.Grey));
                    }
                }

                heroBookBenefitItem = CreateBenefitItem(_heroSuitBenefitTable.transform, currentInfo.ToString());
                heroBookBenefitItem.SetLineEnabled(false);

                for (int i = 0; i < parliamentSuitGroupInfo.AllSuitRequirement.Length; i++)
                {
                    // Tiers with a requirement of 0 or less are skipped.
                    if (parliamentSuitGroupInfo.AllSuitRequirement[i] > 0)
                    {
                        // Picks the first tier whose requirement is at least the adjusted count;
                        // e.g. with requirements {2, 4, 6}, a count of 2 picks the tier needing 2
                        // and colours it green because the count equals it, while a count of 3
                        // picks the tier needing 4 in the default colour.
                        if (heroSuitCount <= parliamentSuitGroupInfo.AllSuitRequirement[i])
                        {
                            Dictionary<string, string> para = new Dictionary<string, string>() {
                                { "0", parliamentSuitGroupInfo.AllSuitRequirement[i].ToString() },
                                { "1", parliamentSuitGroupInfo.Name }
                            };

                            currentIndex = i;
                            string suitInfo = Utils.XLAT(conditionArray[nextIndex++]) + Utils.GetParliamentSuitGroupCondition(parliamentSuitGroupInfo, i);
                            heroBookBenefitItem = CreateBenefitItem(_heroSuitBenefitTable.transform, suitInfo, parliamentSuitGroupInfo.AllSuitBenefit[i].GetBenefitsPairs(false));
                            if (heroSuitCount == parliamentSuitGroupInfo.AllSuitRequirement[i] && nextIndex == 1)
                            {
                                heroBookBenefitItem.SetTextColor(_benefitActiveColor);
                            }
                        }

                        if (maxLength == nextIndex)
                        {
                            break;
                        }
                    }
                }
                    
                if (heroBookBenefitItem != null)
                {
                    heroBookBenefitItem.SetLineEnabled(false);
                }


                Dictionary<string, string> paraSuitName = new Dictionary<string, string>();
                paraSuitName.Add("0", parliamentSuitGroupInfo.Name);
                _heroSuitName.text = parliamentSuitGroupInfo.Name;

                _heroSuitBenefitTable.Reposition();
            }
            else
            {
                NGUITools.SetActive(_heroSuitNode, false);
                NGUITools.SetActive(_heroSuitFrameNode, false);
            }
        }
    }

    private void ClearBenefitData()
    {
        for (int i = 0; i < _itemBenefitList.Count; ++i)
        {
            GameObject go = _itemBenefitList[i].gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }

        _itemBenefitList.Clear();
        _itemPool.Clear();
    }
    
    private void UpdateAssignButtonStatus()
    {
        // The text is reset to "appoint" first, so with no selection the label does not keep
        // "replace" from an earlier hero.
        _assignButtonText.text = Utils.XLAT("hero_council_position_appoint");
        if (_legendCardData == null)
        {
            return;
        }

        // One of the two buttons is visible: assign for an unappointed hero, remove for an
        // appointed one. With no selection their visibility is left as it was.
        NGUITools.SetActive(_assignButton.gameObject, !_legendCardData.PositionAssigned);
        NGUITools.SetActive(_removeButton.gameObject, _legendCardData.PositionAssigned);

        if (!_legendCardData.PositionAssigned)
        {
            // The label reads "replace" when some hero already holds this hero's position.
            _assignButtonText.text = HasPositionAssigned(_legendCardData.OriginPosition) ? Utils.XLAT("hero_council_position_replace") : Utils.XLAT("hero_council_position_appoint");
        }
    }

    private bool HasPositionAssigned(int position)
    {
        var legendCardData = DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
        if (legendCardData != null)
        {
            // True when any of the player's heroes with this OriginPosition is assigned; a null
            // card list counts as none.
            return legendCardData.Find(x => x.OriginPosition == position && x.PositionAssigned != false) != null;
        }

        return false;
    }

    /// <summary>
    /// The row text is "prefix name value", or "name value" for an empty prefix; an unknown benefit
    /// id shows "unknow" and the raw number.
    /// </summary>
    private HeroBookBenefitItem CreateBenefitItem(Transform parent, string prefix, long benefitId, float value)
    {
        _itemPool.Initialize(_benefitItemPrefab.gameObject, parent.gameObject);
        GameObject go = _itemPool.AddChild(parent.gameObject);
        go.SetActive(true);
        HeroBookBenefitItem heroBookBenefitItem = go.GetComponent<HeroBookBenefitItem>();
        _itemBenefitList.Add(heroBookBenefitItem);
        PropertyDefinition pd = ConfigManager.inst.DB_Properties[benefitId];
        var benefitName = pd != null ? pd.Name : "unknow";
        var displayStr = pd != null ? pd.ConvertToDisplayString(value, false, true) : value.ToString();
        if (string.IsNullOrEmpty(prefix))
        {
            heroBookBenefitItem.SetData(string.Format("{0} {1}", benefitName, displayStr));

        }
        else
        {
            heroBookBenefitItem.SetData(string.Format("{0} {1} {2}", prefix, benefitName, displayStr));
        }

        return heroBookBenefitItem;
    }

    /// <summary>
    /// Adds a row with preformatted text, such as the multi-line suit roster.
    /// </summary>
    protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string content)
    {
        _itemPool.Initialize(_benefitItemPrefab.gameObject, parent.gameObject);
        GameObject go = _itemPool.AddChild(parent.gameObject);
        go.SetActive(true);
        HeroBookBenefitItem heroBookBenefitItem = go.GetComponent<HeroBookBenefitItem>();
        _itemBenefitList.Add(heroBookBenefitItem);
        heroBookBenefitItem.SetData(content);

        return heroBookBenefitItem;
    }

    /// <summary>
    /// Suit tier row: the prefix is joined directly to the benefit description with no space,
    /// unlike the first overload.
    /// </summary>
    protected HeroBookBenefitItem CreateBenefitItem(Transform parent, string prefix, List<Benefits.BenefitValuePair> allBenefits)
    {
        _itemPool.Initialize(_benefitItemPrefab.gameObject, parent.gameObject);
        GameObject go = _itemPool.AddChild(parent.gameObject);
        go.SetActive(true);
        HeroBookBenefitItem heroBookBenefitItem = go.GetComponent<HeroBookBenefitItem>();
        _itemBenefitList.Add(heroBookBenefitItem);
        var strBenefits = Utils.GetParliamentSuitGroupBenefitDesc(allBenefits);
        if (string.IsNullOrEmpty(prefix))
        {
            heroBookBenefitItem.SetData(string.Format("{0}", strBenefits));

        }
        else
        {
            heroBookBenefitItem.SetData(string.Format("{0}{1}", prefix, strBenefits));
        }

        return heroBookBenefitItem;
    }

    public void OnButtonInfoClicked()
    {
        // Opens the suit info popup for the selected hero; with no selection nothing opens.
        if (_legendCardData != null)
        {
            UIManager.inst.OpenPopup("HeroCard/HeroCardSuitInfoPopup", new HeroCardSuitInfoPopup.Parameter() { legendCardInternalId = _legendCardData.LegendId });
        }
    }
}
