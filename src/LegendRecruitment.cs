/*
 * Builds the scrolling summon list of legend cards. Init reads the dragon_lair level and filters
 * the configured legends into `legends`, keyed by display order. It then either shows a no-hero
 * hint or sets the UIWrapContent range and creates up to five card objects, which the wrap content
 * refills through InitItem. Legends already under recruitment are left out, and ones above the
 * lair level appear as grey previews or a single locked card. A recruit on any card rebuilds
 * everything with Reset and Init, then scrolls by the recruited index.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using DB;
using UI;


public class LegendRecruitment : UI.Dialog
{
    /// <summary>
    /// Texture path shown instead of the legend art on the locked placeholder card.
    /// </summary>
    public const string markPic = "Texture/Legend/Image/card_hero_locked";
    public class Parameter : UI.Dialog.DialogParameter
    {
    }

    public UIScrollView sv;
    public UIWrapContent wc;
    public LegendCard lcTemplate;
    public UILabel title;
    public UILabel curLvl;
    public GameObject content;
    public GameObject noherohint;

    private int pivot;
    private int greyLevel = -1;
    private int nplevel = -1;
    bool greyPreview;
    bool noPreview;
    private int specialcardnum;
    /// <summary>
    /// Display position, counting from 0 with no gaps, mapped to card data; keys come from the
    /// running index in FilterLegend.
    /// </summary>
    private Dictionary<int, LegendCard.Data> legends = new Dictionary<int, LegendCard.Data>();
    /// <summary>
    /// Card objects created by GenerateCard; Reset destroys them and empties the list.
    /// </summary>
    private List<GameObject> lcPool = new List<GameObject>();
    public static int fakeMark = 100;

    public void OnCloseBtnPressed()
    {
        UIManager.inst.CloseDlg();
    }

    public void OnBackBtnPressed()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OpenHeroList()
    {
        if (uiManagerPanel.BT_Back.gameObject.activeSelf)
        {
            UIManager.inst.BackToPreDlg();
        }
        else UIManager.inst.OpenDlg("Legend/LegendListDlg",
            null, true, true, true);
    }
    void Init()
    {
        title.text = ScriptLocalization.Get("hero_altar_uppercase_summon_hero", true);
        long currentLevel = 0;
        var dragonBuilding = CitadelSystem.inst.GetBuildingByType("dragon_lair");
        if (null != dragonBuilding)
        {
            currentLevel = dragonBuilding.mBuildingItem.mLevel;
        }
        curLvl.text = ScriptLocalization.Get("hero_altar_name", true) + " " + ScriptLocalization.Get("id_lv", true) + " " + currentLevel;
        List<LegendInfo> alllegends = ConfigManager.inst.DB_Legend.Legends;
        FilterLegend(alllegends);
        if (legends.Count == 0)
        {
            content.SetActive(false);
            noherohint.SetActive(true);
            return;
        }
        else
        {
            content.SetActive(true);
            noherohint.SetActive(false);
        }
        // Shifts the wrap content left by one card width and sets its index range to cover every
        // filtered legend, e.g. 7 legends give indices 0 to 6.
        Vector3 vv = wc.transform.localPosition;
        vv.x = -(lcTemplate.GetComponent<UIWidget>().width);
        wc.minIndex = 0;
        wc.maxIndex = legends.Count - 1;
        wc.transform.localPosition = vv;
        // Once the cards exist, sorting, resetting the scroll view and wrapping let UIWrapContent
        // place and fill the items for the current scroll position.
        GenerateCard();
        wc.SortBasedOnScrollMovement();
        sv.ResetPosition();
        wc.WrapContent();
    }

    /// <summary>
    /// Called by UIWrapContent and by GenerateCard with a card object; realIndex selects which
    /// legend it shows.
    /// </summary>
    void InitItem(GameObject go, int wrapIndex, int realIndex)
    {
        int tarIndex = MappingToLegendIndex(realIndex);
        LegendCard lc = go.GetComponent<LegendCard>();
        LegendCard.Data info;
        if (legends.TryGetValue(tarIndex, out info))
        {
            lc.SeedData(info);
            lc.wrapIndex = wrapIndex;
            lc.realIndex = realIndex;
            // Cards at the grey preview level are greyed. All others, including the locked card
            // and a reused card that was grey before, are set back to normal.
            if (greyPreview && info.reqLvl == greyLevel)
            {
                GreyUtility.Grey(lc.card.gameObject);
            }
            else
            {
                GreyUtility.Normal(lc.card.gameObject);
            }
        }
        else
        {
            Debug.LogWarning("wrong index " + tarIndex);
        }
    }

    /// <summary>
    /// Returns realIndex unchanged, so a display position equals its dictionary key.
    /// </summary>
    private int MappingToLegendIndex(int realIndex)
    {
        int pivot = 0;
        pivot = realIndex;
        return pivot;
    }

    /// <summary>
    /// Walks the config list in order. Example with lair level 3 and requirements 1, 5, 5, 8, 9,
    /// none under recruitment: 1 is added normally; the first 5 sets greyLevel, so both 5s are grey
    /// previews; 8 becomes the one locked card with markPic; and 9 is dropped.
    /// </summary>
    private void FilterLegend(List<LegendInfo> alllegends)
    {
        legends.Clear();
        greyPreview = false;
        noPreview = false;
        // Ids of legends under recruitment, collected so those legends are left out of the list.
        var underLegend = DBManager.inst.DB_Legend.GetTotalUnderRecruitLegends();
        List<long> underRecruitLegendItem = new List<long>();
        foreach (var legend in underLegend)
        {
            underRecruitLegendItem.Add(legend.LegendID);
        }

        long dragonLairLevel = 0;
        var dragonBuilding = CitadelSystem.inst.GetBuildingByType("dragon_lair");
        if (null != dragonBuilding)
        {
            dragonLairLevel = dragonBuilding.mBuildingItem.mLevel;
        }
        var index = 0;
        for (int i = 0; i < alllegends.Count; i++)
        {
            var internalId = alllegends[i].internalId;
            var requireLevel = GetRequirementBuildingLevel(alllegends[i]);
            if (!underRecruitLegendItem.Contains(internalId))
            {
                LegendCard.Data data;
                if (dragonLairLevel >= requireLevel)
                {
                    data = new LegendCard.Data();
                    data.configId = alllegends[i].internalId;
                    data.image = alllegends[i].Image;
                    data.name = alllegends[i].Loc_Name;
                    data.reqLvl = requireLevel;
                    data.reqCoin = alllegends[i].cost.silver;
                    legends.Add(index, data);
                    index++;
                }
                else
                {
                    if (!greyPreview)
                    {
                        greyPreview = true;
                        greyLevel = requireLevel;
                    }

                    if (greyLevel == requireLevel)
                    {
                        data = new LegendCard.Data();
                        data.configId = alllegends[i].internalId;
                        data.image = alllegends[i].Image;
                        data.name = alllegends[i].Loc_Name;
                        data.reqLvl = requireLevel;
                        data.reqCoin = alllegends[i].cost.silver;
                        legends.Add(index, data);
                        index++;
                        // Counts grey and locked cards; Reset sets it back to 0.
                        specialcardnum++;
                    }
                    else if (!noPreview)
                    {
                       
                        noPreview = true;
                        data = new LegendCard.Data();
                        data.configId = alllegends[i].internalId;
                        data.image = markPic;
                        data.name = alllegends[i].Loc_Name;
                        data.reqLvl = requireLevel;
                        data.reqCoin = alllegends[i].cost.silver;
                        legends.Add(index, data);
                        index++;
                        specialcardnum++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates one card per legend, up to five, placed one widget width apart; for longer lists the
    /// wrap content reuses these. Each card reports recruit success to OnRecruiteSuccess.
    /// </summary>
    private void GenerateCard()
    {
        int size = 0;
        foreach (KeyValuePair<int, LegendCard.Data> VARIABLE in legends)
        {
            if (size == 5)
            {
                break;
            }
            GameObject nl = Utils.DuplicateGOB(lcTemplate.gameObject, wc.transform);
            nl.SetActive(true);
            Vector3 vv = nl.transform.localPosition;
            vv.x = nl.GetComponent<UIWidget>().width * (size );
            nl.transform.localPosition = vv;
            // The first fill uses wrapIndex 0 and the card's position as realIndex.
            InitItem(nl, 0, size);
            nl.GetComponent<LegendCard>().recruiteSuccess += OnRecruiteSuccess;
            lcPool.Add(nl);
            size++;
        }
    }

    /// <summary>
    /// The recruited legend is now under recruitment, so the list is rebuilt without it. The scroll
    /// view is then moved by realindex item widths and clamped inside its bounds.
    /// </summary>
    private void OnRecruiteSuccess(GameObject go, int wrapindex, int realindex)
    {
        AudioManager.Instance.PlaySound("sfx_hero_summoned", false);
        Reset();
        Init();
        Vector3 vv = new Vector3(-realindex * wc.itemSize,0);
        sv.MoveRelative(vv);
        sv.InvalidateBounds();
        sv.RestrictWithinBounds(false);
    }

    /// <summary>
    /// Same lookup as in the recruit dialog: the level of the first dragon_lair requirement, or 0.
    /// </summary>
    private int GetRequirementBuildingLevel(LegendInfo legendInfo)
    {
        List<Requirements.RequireValuePair> requireBuilings = legendInfo.require.RequireBuildings();
        int requireLevel = 0;
        foreach (Requirements.RequireValuePair pair in requireBuilings)
        {
            BuildingInfo building = ConfigManager.inst.DB_Building.GetData(pair.internalID);
            if (building == null)
            {
                continue;
            }

            if ("dragon_lair" != building.Type)
            {
                continue;
            }

            return building.Building_Lvl;
           
        }
        return requireLevel;
    }
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Added here and removed in OnClose, so the handler is registered once per open and close.
        wc.onInitializeItem += InitItem;
    }
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Init();
    }
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Reset();
    }
    /// <summary>
    /// Clears the data, resets each card under the wrap content, and detaches pooled cards before
    /// Destroy. Destroy takes effect at frame end, so detaching keeps later child lookups in the
    /// same frame from finding them.
    /// </summary>
    private void Reset()
    {
        legends.Clear();
        var child = wc.GetComponentsInChildren<LegendCard>();
        foreach (LegendCard t in child)
        {
            t.Reset();
        }
        foreach (GameObject t in lcPool)
        {
            if (null != t)
            {
                t.transform.parent = null;
                Destroy(t);
            }
        }
        lcPool.Clear();
        // Restores the filter state so the next FilterLegend starts clean.
        greyLevel = -1;
        nplevel = -1;
        specialcardnum = 0;
    }
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        wc.onInitializeItem -= InitItem;
        var child = wc.GetComponentsInChildren<LegendCard>();
        foreach (LegendCard t in child)
        {
            t.Clear();
        }
    }
}
