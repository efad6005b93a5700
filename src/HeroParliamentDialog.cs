/*
 * Shows the hero council, with one title slot for each configured position and a table of the
 * benefits that are currently active. OnOpen subscribes to legend card changes and runs Init,
 * which builds the title items once in priority order. OnShow, and any frame of Update that finds
 * the dirty flag set, rebuild the benefit table and refill the slots. The rebuild maps each
 * assigned card by its position, so every title item can look up its occupant. UpdateUI depends on
 * SetupUI having filled parliamentItemList first.
 */
using UnityEngine;
using System.Collections.Generic;
using static Benefits;
using PopupMenu;


// parliament ui of hero council  
public class HeroParliamentDialog : UI.Dialog
{
    [SerializeField]
    private UITable _BenefitsTable;
    [SerializeField]
    private GameObject _BenefitTitleTemplate;
    [SerializeField]
    private GameObject _BenefitItemTemplate;
    [SerializeField]
    private UITable _TitleItemTable;
    [SerializeField]
    private HeroParliamentTitleItem _TitleItemTemplate;

    /// <summary>
    /// Set by the change handler and cleared in Update, so several card changes before the next
    /// frame cause only one rebuild.
    /// </summary>
    protected bool isDirty = false;
    
    /// <summary>
    /// Position configs, sorted by ascending priority before the title items are created from them.
    /// </summary>
    protected List<ParliamentInfo> parliamentInfoList;
    /// <summary>
    /// The title widgets created in SetupUI, which every refresh walks again.
    /// </summary>
    protected List<HeroParliamentTitleItem> parliamentItemList;
    
    
    void Init()
    {
        SetupUI();
    }

    void RegisterEvents()
    {
        // Must be removed in UnregisterEvents on close, or the card database keeps calling into a
        // closed dialog.
        DB.DBManager.inst.DB_LegendCard.onDataChanged += OnLegendDataChanged;

    }

    void UnregisterEvents()
    {
        DB.DBManager.inst.DB_LegendCard.onDataChanged -= OnLegendDataChanged;

    }

    /// <summary>
    /// Only marks the dialog dirty and defers the rebuild to Update; the changed card itself is not
    /// used.
    /// </summary>
    public void OnLegendDataChanged(DB.LegendCardData lengendData)
    {
        isDirty = true;
    }
    
    private void SetupUI()
    {
        // The list is sorted first so that title items are added as children in priority order.
        InitParliamentInfoList();
        parliamentItemList = new List<HeroParliamentTitleItem>();
        foreach(var parliamentInfo in parliamentInfoList)
        {
            // AddChild clones the template under the table, and the clone is activated explicitly
            // so it shows even if the template is kept inactive.
            var titleItem = NGUITools.AddChild(_TitleItemTable.gameObject, _TitleItemTemplate.gameObject);
            NGUITools.SetActive(titleItem, true);
            
            var titleItemComponent = titleItem.GetComponent<HeroParliamentTitleItem>();
            titleItemComponent.FeedData(new HeroParliamentTitleItemData(parliamentInfo));
            
            parliamentItemList.Add(titleItemComponent);
        }
        // Lays out all the new title children in a single pass after they have been added.
        _TitleItemTable.Reposition();
        
    }

    private void UpdateUI()
    {
        // Builds a map from position to card for the player's cards that have a position; cards
        // without one are skipped, and on a duplicate position the first card is kept and an error
        // is logged.
        var lengendDataList = DB.DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
        var heroDic = new Dictionary<long, DB.LegendCardData>();
        foreach(var legendData in lengendDataList)
        {
            if(!legendData.PositionAssigned){
                continue;
            }
            if(heroDic.ContainsKey(legendData.Position))
            {
                D.error("Exists the same position_{0} hero card", legendData.Position);  // there will be only one same position hero, so need show warning
                continue;
            }
            heroDic.Add(legendData.Position, legendData);
        }
        
        // Both benefit builders only append rows, so the table is cleared first; without this,
        // every refresh would stack duplicate rows.
        UIUtils.ClearTable(_BenefitsTable);

        // Hero benefit rows are added before the suit group rows, which sets the order they appear
        // in the table.
        UpdateTitleItems(heroDic);
        UpdateHeroBenefits(heroDic);
        UpdateSuitBenefits();
        
        _BenefitsTable.Reposition();
    }

    private void UpdateTitleItems(Dictionary<long,DB.LegendCardData> heroDic)
    {
        foreach(var item in parliamentItemList)
        {
            DB.LegendCardData cardData = null;
            // A position with no card passes null, which makes the item show its empty slot.
            if(heroDic.ContainsKey(item.GetTitlePosition()))
            {
                cardData = heroDic[item.GetTitlePosition()];
            }
            item.UpdateAssignedData(cardData);
        }
    }

    private void UpdateSuitBenefits()
    {
        List<ParliamentSuitGroupInfo> suitGroupList = ConfigManager.inst.DB_ParliamentSuitGroup.GetParliamentSuitGroupInfoList();
        if(suitGroupList.Count > 0)
        {
            foreach(var item in suitGroupList)
            {
                // The group title is created before it is known whether any tier applies, and its
                // visibility is settled after the loop.
                var go = NGUITools.AddChild(_BenefitsTable.gameObject, _BenefitTitleTemplate);
                go.transform.Find("Label").GetComponent<UILabel>().text = item.Name;
                
                // Counts how many tiers of this group were shown.
                var j = 0;
                int suitPieceActiveCount = HeroCardUtils.GetSuitActiveCount(item.internalId);
                for(int i = 0, imax = item.AllSuitRequirement.Length; i < imax; ++i)
                {
                    int pieceCount = item.AllSuitRequirement[i];

                    // A tier is active once the active piece count reaches its requirement, and
                    // requirements of zero or less never activate. For example, requirements
                    // {2,4,6} with 4 active pieces add two rows.
                    if (suitPieceActiveCount >= pieceCount && pieceCount > 0)
                    {
                        List<BenefitValuePair> benefitPairs = item.AllSuitBenefit[i].GetBenefitsPairs();
                        string desc = Utils.GetParliamentSuitGroupBenefitDesc(benefitPairs);
                        var itemGo = NGUITools.AddChild(_BenefitsTable.gameObject, _BenefitItemTemplate);
                        NGUITools.SetActive(itemGo, true);
                        itemGo.transform.Find("Label").GetComponent<UILabel>().text = desc;
                        j++;
                    }
                }
                // go is the group title; it is shown only when at least one tier is active.
                NGUITools.SetActive(go, j>0);
            }
        }
    }
    
    private void UpdateHeroBenefits(Dictionary<long,DB.LegendCardData> heroDic)
    {
        var benefitList = GetHeroBenefits(heroDic);
        if(benefitList.Count > 0)
        {
            var titleGo = NGUITools.AddChild(_BenefitsTable.gameObject, _BenefitTitleTemplate);
            NGUITools.SetActive(titleGo, true);
            titleGo.transform.Find("Label").GetComponent<UILabel>().text = Utils.XLAT("id_benefits");
            
            foreach(var item in benefitList)
            {
                // Benefit ids with no property config are skipped, so no row is added for them;
                // the section title is still shown.
                var property = ConfigManager.inst.DB_Properties[item.Key];
                if(property == null)
                {
                    continue;
                }
                var go = NGUITools.AddChild(_BenefitsTable.gameObject, _BenefitItemTemplate);
                NGUITools.SetActive(go, true);
                // The row text is the property name followed by the value as formatted by that
                // property.
                go.transform.Find("Label").GetComponent<UILabel>().text = string.Format("{0} {1}",property.Name, property.ConvertToDisplayStringValue(item.Value));
            }
        }
    }

    private List<KeyValuePair<long,float>> GetHeroBenefits(Dictionary<long,DB.LegendCardData> heroDic)
    {
        // Totals are summed per benefit id across all assigned heroes.
        var benefits = new Dictionary<long, float>();
        var outList = new List<KeyValuePair<long,float>>();
        foreach(var item in heroDic)
        {
            var cardData = item.Value;
            // The config is looked up by the card's LegendId, and cards with no council config add
            // nothing.
            ParliamentHeroInfo info = ConfigManager.inst.DB_ParliamentHero.Get(cardData.LegendId);
            if(info == null){
                continue;
            }
            // Each hero adds its level value under its levelBenefit id, and heroes that share an
            // id are summed. For example, values 0.05 and 0.03 under the same id give 0.08.
            var addValue = info.GetLevelBenefitByLevel(cardData.Level);
            if(benefits.ContainsKey(info.levelBenefit))
            {
                benefits[info.levelBenefit] += addValue;
            }
            else
            {
                benefits.Add(info.levelBenefit, addValue);
            }
            
            // Index i applies when the card's star count is at least AllStarRequirement[i] and
            // that requirement is above zero; then AllStarBenefitValue[i] is added under
            // AllStarBenefit[i], so the three arrays are read in parallel. For example,
            // requirements {1,3,5} at star 3 apply tiers 0 and 1.
            for(int i = 0, imax = info.AllStarRequirement.Length; i < imax; ++i)
            {
                int starRequire = info.AllStarRequirement[i];
                if(cardData.Star >= starRequire && starRequire > 0)
                {
                    var benefitId = info.AllStarBenefit[i];
                    var value = info.AllStarBenefitValue[i];
                    if(benefits.ContainsKey(benefitId))
                    {
                        benefits[benefitId] += value;
                    }
                    else
                    {
                        benefits.Add(benefitId, value);
                    }
                }
            }       
        }

        foreach(var item in benefits)
        {
            outList.Add(new KeyValuePair<long, float>(item.Key, item.Value));
        }
        
        // Sorting by ascending benefit id gives a fixed row order whatever order the dictionary
        // enumerates in.
        outList.Sort((x, y)=>{return x.Key.CompareTo(y.Key);});
        return outList;
    }


    private void InitParliamentInfoList()
    {
        parliamentInfoList = ConfigManager.inst.DB_Parliament.GetParliamentInfoList();
        parliamentInfoList.Sort((x, y) =>
        {
            return x.priority.CompareTo(y.priority);
        });
    }
    
    public void Update()
    {
        if(isDirty)
        {
            // The flag is cleared before the rebuild, so a change raised during UpdateUI marks
            // another rebuild on the next frame.
            isDirty = false;
            UpdateUI();
        }
    }

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The dialog refreshes on every show, whatever the state of the dirty flag.
        UpdateUI();
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }
    
    public override void OnOpen(UI.UIControler.UIParameter orgParam) {
        base.OnOpen(orgParam);
        // Events are registered before Init builds the items; OnClose removes them before base
        // closing.
        RegisterEvents();
        Init();
    }
    
    public override void OnClose(UI.UIControler.UIParameter orgParam) {
        UnregisterEvents();
        base.OnClose(orgParam);
    }
}
