/*
 * Shows one battle report mail as a scrolling popup. OnShow turns the popup's hashtable parameter
 * into a typed WarReport through a JSON round trip, stores its data in wrc, and calls Init. Init
 * fills the reward icons and status banners, and maps the attacking and defending sides to "my"
 * and "other" from the viewer's role. It then fills the two side overviews, the boost comparison
 * columns and the layout. The per-side breakdowns it builds stay in fields so OnLoadTroopDetail
 * can pass them to the detail popup. Boost rows spawned by Init are kept in a pool, and OnHide
 * calls Reset to destroy them and undo the layout shift.
 */
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Report popup whose fields are scene references. Init lays the parts out top to bottom by
/// carrying a running y offset from one banner to the next.
/// </summary>
public class WarReportPopup : BaseReportPopup
{
    /// <summary>
    /// Distance the non-abyss content root is moved down: once for anniversary reports, and twice
    /// for Merlin tower defense or attack reports.
    /// </summary>
    private const int Y_OFFSET = 100;
    /// <summary>
    /// Report data, assigned in OnShow just before Init. Init, the share handler and
    /// OnLoadTroopDetail all read it, so they depend on OnShow having run first.
    /// </summary>
    private WarReportContent wrc;
    public UIScrollView sv;

    public UILabel winLbl;
    public UILabel lossLbl;
    public IconListComponent ilc;
    public GameObject disastrous;
    public GameObject infogroup;

    public GameObject artifactgroup;
    public Icon artifactIcon;

    public WarOverview mywaroverview;
    public WarOverview otherwaroverview;

    public TroopOverview mytroopoverview;
    public TroopOverview othertroopoverview;

    public GameObject boostdetailGroup;
    public BoostInfo myboostinfo;
    public BoostInfo otherboostinfo;
    public UISprite myboostbg;
    public UISprite otherboostbg;

    public GameObject rootAbyss;
    public Transform contentTransform;
    public Transform contentRootForNotAbyss;
    /// <summary>
    /// Set when Init moves contentRootForNotAbyss down by 350, so Reset moves it back up exactly
    /// once. Without this flag the shift would pile up each time the popup is reopened.
    /// </summary>
    private bool shiftedDown = false;
    public Transform contentRootForAbyss;

    public GameObject btnGroup;

    public UILabel casultyDes;
    public GameObject casultObj;


    public UILabel labelMerlinTowerDefense;
    public GameObject rootMerlinTowerDefense;
    public GameObject rootMerlinTowerDefenseReward;
    public GameObject rootResouces;
    public MerlinTowerWarReportItem merlinTowerWarReportItem;

    public GameObject objAllianceWarNode;
    public GameObject superRallyObj;
    public UILabel superRallyLabel;
    public GameObject superDefendObj;
    public UILabel superDefendLabel;

    public GameObject superCommon;
    public UILabel superCommonLabel;
    public GameObject commonObj;
    public UILabel commonLabel;

    public UILabel ann2AllianceWarTip;

    /// <summary>
    /// The viewer's side and the opposing side, picked in Init from IsAttacker. GotoMycity and
    /// GotoEnemycity read their coordinates.
    /// </summary>
    protected TroopLeader mytd;
    protected TroopLeader othertd;
    /// <summary>
    /// Read by Init to choose how the opposing name and icon are built, and which heal ratio is
    /// shown for tower battles.
    /// </summary>
    protected bool _isMerlinTrials;
    protected bool _isMerlinTowerFightMonster;
    /// <summary>
    /// Every boost row spawned in Init is added here so Reset can detach and destroy it when the
    /// popup hides.
    /// </summary>
    private List<GameObject> pool = new List<GameObject>();
    public float gapX = 100f;
    /// <summary>
    /// Per-side breakdowns are filled by Init and handed to the detail popup; they are
    /// cleared at the start of each fill, so each open shows only its own report.
    /// </summary>
    private Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> allmytroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
    private Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> allothertroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
    private Dictionary<string, Hashtable> allmydragondetail = new Dictionary<string, Hashtable>();
    private Dictionary<string, Hashtable> allotherdragondetail = new Dictionary<string, Hashtable>();
    private Dictionary<string, List<Hashtable>> allmylegenddetail = new Dictionary<string, List<Hashtable>>();
    private Dictionary<string, List<Hashtable>> allotherlegenddetail = new Dictionary<string, List<Hashtable>>();
    /// <summary>
    /// Passed unchanged to the detail popup in OnLoadTroopDetail.
    /// </summary>
    protected bool _showLegend = true;

    /// <summary>
    /// Fills the whole report in order: reward icons, then freeze and super-rally banners, then the
    /// artifact. A disastrous report stops there. Otherwise it continues with side mapping, names,
    /// totals, boost comparison, overview widgets and abyss or tower placement, and ends with the
    /// final layout and scroll reset.
    /// </summary>
    void Init()
    {
        List<IconData> ilcdataList = new List<IconData>();

        // Resource rewards go in first, so dragon icons added below come after them in the icon
        // list.
        wrc.SummarizeResourceReward(ref ilcdataList);

        bool isWinner = wrc.IsWinner();
		
        List<TroopDetail> mysidedetail = null;
        List<TroopDetail> othersidedetail = null;

        if (commonObj != null)
        {
            NGUITools.SetActive(commonObj, false);
        }

        long freezeTime = 0;
        if (wrc.attacker != null)
        {
            freezeTime = wrc.attacker.incr_peace_shield_cd_time;
        }
        // Integer division, so 150 seconds shows as 2 minutes; the -1 marker gives 0.
        long freezeMins = freezeTime / 60;
        string freezeTemplate = "mail_subject_target_opened_attackfreeze";
        // This reads the value guarded just above, so a report with no attacker counts as no
        // freeze here.
        if (freezeTime == -1)
        {
            freezeTemplate = "mail_subject_target_opened_attackfreeze_get_upper_limit";
        }
        // Checked after the -1 case, so the defending side always gets the opened template, even
        // when the value is -1.
        if (!wrc.IsAttacker())
        {
            freezeTemplate = "mail_subject_attackfreeze_opened";
        }
        if (commonLabel != null)
        {
            // The banner appears for the -1 marker or any positive time. Zero leaves it hidden, as
            // set at the top of Init.
            if (freezeTime == -1
            || freezeTime > 0)
            {
                NGUITools.SetActive(commonObj, true);
                commonLabel.text = Utils.XLAT(freezeTemplate, "0", freezeMins);
            }
        }

        if (wrc.dragon_attr != null)
        {
            string expStr = "+" + wrc.dragon_attr.dragon_exp;
            IconData dragonExpIcon = new IconData("Texture/ItemIcons/item_dragon_exp", new string[] { expStr, ScriptLocalization.Get("id_dragon_xp", true) });
            ilcdataList.Add(dragonExpIcon);

            string powerStr = null;
            // Dark power is shown when the report is disastrous or the viewer attacked; light
            // power is shown otherwise.
            if (wrc.disastrous || wrc.IsAttacker())
            {
                powerStr = "+" + wrc.dragon_attr.dark;
                IconData dragonLPIcon = new IconData("Texture/Dragon/icon_dragon_power_dark", new string[] { powerStr, ScriptLocalization.Get("id_dragon_dark_power", true) });
                ilcdataList.Add(dragonLPIcon);
            }
            else
            {
                powerStr = "+" + wrc.dragon_attr.light;
                IconData dragonLPIcon = new IconData("Texture/Dragon/icon_dragon_power_light", new string[] { powerStr, ScriptLocalization.Get("id_dragon_light_power", true) });
                ilcdataList.Add(dragonLPIcon);
            }

        }

        if (ilc != null)
        {
            IconListComponentData componentData = new IconListComponentData(ilcdataList);
            ilc.FeedData(componentData);
        }

        // Running y position for stacking the banners downward. It starts at the freeze banner's
        // own position when that banner exists.
        Vector3 offset = Vector3.zero;
        if (commonObj != null)
        {
            offset = commonObj.transform.localPosition;
        }

        //超级集结新逻辑
        if (wrc.super_rally && wrc.super_defend)
        {
            NGUITools.SetActive(superRallyObj, true);
            superRallyLabel.text = Utils.XLAT("mail_subject_mega_rally_defeat");
            NGUITools.SetActive(superDefendObj, true);
            superDefendLabel.text = Utils.XLAT("mail_subject_mega_rally_defeat_defense");
            offset = superDefendObj.transform.localPosition;
            var strd = NGUIMath.CalculateRelativeWidgetBounds(superDefendObj.transform);
            offset.y -= strd.size.y;
            NGUITools.SetActive(superCommon, false);
        }
        else if (wrc.super_rally && !wrc.super_defend)
        {
            NGUITools.SetActive(superCommon, true);
            NGUITools.SetActive(superRallyObj, false);
            NGUITools.SetActive(superDefendObj, false);
            offset = superCommon.transform.localPosition;
            var strd = NGUIMath.CalculateRelativeWidgetBounds(superCommon.transform);
            offset.y -= strd.size.y;
            superCommonLabel.text = Utils.XLAT("mail_subject_mega_rally_defeat");
        }
        else if (!wrc.super_rally && wrc.super_defend)
        {
            NGUITools.SetActive(superCommon, true);
            NGUITools.SetActive(superRallyObj, false);
            NGUITools.SetActive(superDefendObj, false);
            offset = superCommon.transform.localPosition;
            var strd = NGUIMath.CalculateRelativeWidgetBounds(superCommon.transform);
            offset.y -= strd.size.y;
            superCommonLabel.text = Utils.XLAT("mail_subject_mega_rally_defeat_defense");
        }
        else
        {
            NGUITools.SetActive(superCommon, false);
            NGUITools.SetActive(superRallyObj, false);
            NGUITools.SetActive(superDefendObj, false);
        }
        NGUITools.SetActive(infogroup, !wrc.disastrous);
        NGUITools.SetActive(disastrous, wrc.disastrous);
        NGUITools.SetActive(artifactgroup, !wrc.disastrous);

        // Moves the freeze banner to the offset, so it sits under whichever super-rally banner is
        // showing.
        if (commonObj != null)
        {
            commonObj.transform.localPosition = offset;
        }

        // A disastrous report shows only the loser header and the banners above. Side overviews,
        // boosts and the final layout are skipped.
        if (wrc.disastrous)
        {
            BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_loser", null);
            return;
        }
        //超级集结新逻辑 over

        if (commonObj != null && commonObj.activeSelf)
        {
            var strd = NGUIMath.CalculateRelativeWidgetBounds(commonObj.transform);
            offset.y -= strd.size.y;
        }

        // The alliance-war node is shown only for alliance-war mail. It is placed 45 below the
        // offset, and the offset then moves below its bounds.
        if (objAllianceWarNode != null)
        {
            NGUITools.SetActive(objAllianceWarNode, maildata.IsInAllianceWar());
            if (objAllianceWarNode.activeInHierarchy)
            {
                Utils.SetLPY(objAllianceWarNode, offset.y - 45);
                var strd = NGUIMath.CalculateRelativeWidgetBounds(objAllianceWarNode.transform);
                offset.y -= strd.size.y;
            }
        }

        if (ann2AllianceWarTip != null)
        {
            ann2AllianceWarTip.text = maildata.GetAnn2AllianceWarOreDescription();
            // The tip's parent row is shown only when the description is non-empty, and then it is
            // stacked like the node above.
            NGUITools.SetActive(ann2AllianceWarTip.transform.parent.gameObject, !string.IsNullOrEmpty(maildata.GetAnn2AllianceWarOreDescription()));
            if (ann2AllianceWarTip.transform.parent.gameObject.activeInHierarchy)
            {
                Utils.SetLPY(ann2AllianceWarTip.transform.parent.gameObject, offset.y - 45);
                var strd = NGUIMath.CalculateRelativeWidgetBounds(ann2AllianceWarTip.transform.parent.transform);
                offset.y -= strd.size.y;
            }
        }

        // The artifact group moves to the offset, and infogroup moves by the same amount to keep
        // their spacing. For example, an artifact group at -200 with offset -260 gives deltay 60,
        // so both move down 60.
        float deltay = 0;
        if (artifactgroup != null)
        {
            deltay = artifactgroup.transform.localPosition.y - offset.y;

            Vector3 tempoffset = artifactgroup.transform.localPosition;
            tempoffset.y = offset.y;
            artifactgroup.transform.localPosition = tempoffset;

            Utils.SetLPY(infogroup, infogroup.transform.localPosition.y - deltay);
        }
        if (wrc.artifact != 0)
        {
            ArtifactInfo ai = ConfigManager.inst.DB_Artifact.Get(wrc.artifact);

            if (artifactIcon != null)
            {
                artifactIcon.SetData(ai.ImagePath, new string[] { ai.Name });
            }
        }
        else
        {
            if (artifactgroup != null)
            {
                var strd = NGUIMath.CalculateRelativeWidgetBounds(artifactgroup.transform);
                var sizey = strd.size.y;

                Utils.SetLPY(infogroup, infogroup.transform.localPosition.y + sizey);
            }
        }
        // An artifact id of 0 means none, and the group is hidden.
        NGUITools.SetActive(artifactgroup, !(0 == wrc.artifact));


        // Maps the report's attacking and defending records onto "my" and "other" by the viewer's
        // role. Both leaders and both detail lists get the report's legend list.
        if (wrc.IsAttacker())
        {
            mytd = wrc.attacker;
            mytd.SetLegend(wrc.legend);
            othertd = wrc.defender;
            othertd.SetLegend(wrc.legend);
            mysidedetail = wrc.attacker_troop_detail;
            othersidedetail = wrc.defender_troop_detail;
        }
        else
        {
            mytd = wrc.defender;
            mytd.SetLegend(wrc.legend);
            othertd = wrc.attacker;
            othertd.SetLegend(wrc.legend);
            mysidedetail = wrc.defender_troop_detail;
            othersidedetail = wrc.attacker_troop_detail;
        }
        SetLegends(mysidedetail, wrc.legend);
        SetLegends(othersidedetail, wrc.legend);
        // The alliance acronym is wrapped in parentheses. A null acronym stays null, which adds
        // nothing when concatenated.
        string acronym1 = mytd.acronym != null ? ("(" + mytd.acronym + ")") : null;
        string acronym2 = othertd.acronym != null ? ("(" + othertd.acronym + ")") : null;
        string mymycityname = string.Empty;
        string othercityname = string.Empty;
        long tempOtherUid = 0;
        DB.DatabaseTools.UpdateData(othertd.uid, out tempOtherUid);
        // Anniversary reports, and Merlin tower attack, revenge or gather battles against players,
        // use localized names with a ".K" plus world id suffix. All other reports use the raw
        // names.
        if (maildata.type == MailType.MAIL_TYPE_ANNI_BATTLE_REPORT
        || ((maildata.IsInMerlinTowerAttack()
        || maildata.IsInMerlinTowerRevenge()
        || maildata.IsInMerlinTowerGather())
        && !_isMerlinTowerFightMonster))
        {
            mymycityname = acronym1 + Utils.XLAT(mytd.name) + ".K" + mytd.world_id;
            // An opposing uid above 6000000000 gets the localized name without the world suffix.
            if (tempOtherUid > 6000000000)
            {
                othercityname = acronym2 + Utils.XLAT(othertd.name);
            }
            else
            {
                othercityname = acronym2 + Utils.XLAT(othertd.name) + ".K" + othertd.world_id;
            }
        }
        else
        {
            mymycityname = acronym1 + mytd.name;
            othercityname = acronym2 + othertd.name;
            // For Merlin trials, the opposing name is a localization key, so it goes through XLAT.
            if (_isMerlinTrials)
            {
                othercityname = acronym2 + Utils.XLAT(othertd.name);
            }
        }
        

        // Each total is computed separately per side from that side's detail list. The overviews
        // below show these totals.
        long mypowerlost = wrc.CalculateAllPowerLost(mysidedetail);
        long otherpowerlost = wrc.CalculateAllPowerLost(othersidedetail);
        long mykill = wrc.CalculateAllTroopKill(mysidedetail);
        long otherkill = wrc.CalculateAllTroopKill(othersidedetail);
        long mytroopnotgood = wrc.CalculateAllTroopNotGood(mysidedetail);
        long othertroopnotgood = wrc.CalculateAllTroopNotGood(othersidedetail);
        var mytrooplost = wrc.CalculateAllTroopLost(mysidedetail);
        var othertrooplost = wrc.CalculateAllTroopLost(othersidedetail);
        var mytroopwound = wrc.CalculateAllTroopWound(mysidedetail);
        var othertroopwound = wrc.CalculateAllTroopWound(othersidedetail);
        var mytroopsurvive = wrc.CalculateAllTroopSurvive(mysidedetail);
        var othertroopsurvive = wrc.CalculateAllTroopSurvive(othersidedetail);
        allmytroopdetail.Clear();
        allothertroopdetail.Clear();
        allmydragondetail.Clear();
        allotherdragondetail.Clear();
        allmylegenddetail.Clear();
        allotherlegenddetail.Clear();
        wrc.SummarizeAllTroopDetail(mysidedetail, ref allmytroopdetail);
        wrc.SummarizeAllTroopDetail(othersidedetail, ref allothertroopdetail);
        wrc.SummarizeAllDragonDetail(mysidedetail, ref allmydragondetail);
        wrc.SummarizeAllDragonDetail(othersidedetail, ref allotherdragondetail);
        wrc.SummarizeAllLegendDetail(mysidedetail, ref allmylegenddetail);
        wrc.SummarizeAllLegendDetail(othersidedetail, ref allotherlegenddetail);

        List<BoostInfo.Data> myboostdetail = new List<BoostInfo.Data>();
        List<BoostInfo.Data> otherboostdetail = new List<BoostInfo.Data>();

        mytd.SummarizeBoostDetail(ref myboostdetail);
        othertd.SummarizeBoostDetail(ref otherboostdetail);

        // Boosts with zero enhance are dropped before comparing, so only real bonuses start a row.
        myboostdetail.RemoveAll((x) => { return x.enhance == 0; });
        otherboostdetail.RemoveAll((x) => { return x.enhance == 0; });

        // First pass: each opposing boost (matched on name and pri) that the viewer lacks gets a
        // copy on the viewer's side with enhance 0, marked lower with an arrow.
        otherboostdetail.ForEach((x) =>
        {
            var info = myboostdetail.Find((y) =>
            {
                return y.name == x.name && y.pri == x.pri;
            });

            if (info == null || string.IsNullOrEmpty(info.name))
            {
                var newd = new BoostInfo.Data(x);
                newd.enhance = 0;
                newd.isHigher = false;
                newd.showArrow = true;
                myboostdetail.Add(newd);
            }
            else
            {
                info.showArrow = false;
            }
        });
        // Second pass: each viewer boost the opponent lacks gets a zero copy on the opposing side
        // and is marked higher. Zero-enhance placeholders from the first pass are marked lower.
        // Matched pairs hide the arrow for now.
        myboostdetail.ForEach((x) =>
        {
            var info = otherboostdetail.Find((y) =>
            {
                return y.name == x.name && y.pri == x.pri;
            });

            if (info == null || string.IsNullOrEmpty(info.name))
            {
                var newd = new BoostInfo.Data(x);
                newd.enhance = 0;
                otherboostdetail.Add(newd);

                x.isHigher = true;
                x.showArrow = true;
            }
            else if (x.enhance == 0)
            {
                x.isHigher = false;
                x.showArrow = true;
            }
            else
            {
                x.showArrow = false;
            }
        });

        // Third pass: pairs with the same sign but different values get an arrow. For positives
        // the larger is higher. For negatives the smaller is higher, so -5 against -3 marks the
        // viewer higher. The opposing list is rebuilt in the viewer's order, so row i on both
        // sides compares the same boost.
        List<BoostInfo.Data> templist = new List<BoostInfo.Data>();
        foreach (BoostInfo.Data a in myboostdetail)
        {
            BoostInfo.Data b = otherboostdetail.Find(x => { return (x.name == a.name && x.pri == a.pri); });
            if (b != null && string.IsNullOrEmpty(b.name) == false)
            {
                if (a.enhance > 0 && b.enhance > 0 && a.enhance != b.enhance)
                {
                    a.isHigher = a.enhance > b.enhance;
                    a.showArrow = true;
                }
                else if (a.enhance < 0 && b.enhance < 0 && a.enhance != b.enhance)
                {
                    a.isHigher = a.enhance < b.enhance;
                    a.showArrow = true;
                }
                templist.Add(b);
            }
        }
        otherboostdetail = templist;

        // Every report that gets past the disastrous return uses the winner header texture.
        if (headerTexture)
        {
            BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null);
        }
        if (coordinate)
        {
            coordinate.text = MapUtils.GetCoordinateString(wrc.k, wrc.x, wrc.y);
        }
        if (time)
        {
            time.text = Utils.FormatTimeForMail(mailtime);
        }

        #region lable数据源
        WarOverview.Data warOverData = new WarOverview.Data();
        warOverData.name = mymycityname;
        warOverData.icon = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + mytd.portrait;
        warOverData.setIcon = mytd.icon;
        warOverData.lordTitleId = mytd.lord_title;
        // A side with neither a portrait nor a set icon is flagged as an NPC.
        warOverData.isNpc = string.IsNullOrEmpty(mytd.portrait) && string.IsNullOrEmpty(mytd.icon);
        warOverData.k = mytd.k;
        warOverData.x = mytd.x;
        warOverData.y = mytd.y;
        warOverData.powerlost = mypowerlost;
        warOverData.dsht = mytd.dragon;
        warOverData.trooplost = mytroopnotgood;
        warOverData.mylegend = mytd.legends;
        mywaroverview.SeedData(warOverData);

        warOverData = new WarOverview.Data();
        warOverData.name = othercityname;
        warOverData.icon = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + othertd.portrait;
        warOverData.isNpc = string.IsNullOrEmpty(othertd.portrait) && string.IsNullOrEmpty(othertd.icon);
        warOverData.setIcon = othertd.icon;
        warOverData.lordTitleId = othertd.lord_title;
        warOverData.k = othertd.k;
        warOverData.x = othertd.x;
        warOverData.y = othertd.y;
        warOverData.powerlost = otherpowerlost;
        warOverData.dsht = othertd.dragon;
        warOverData.trooplost = othertroopnotgood;
        warOverData.mylegend = othertd.legends;

        // In alliance-war mail, only the opposing name gets a lowercase ".k" plus world id.
        if (maildata.IsInAllianceWar() && othertd.world_id > 0)
        {
            warOverData.name = $"{warOverData.name}.k{othertd.world_id}";
        }

        // Trials and tower monsters take their icon from config, keyed by the opposing uid parsed
        // as a number. If parsing fails, the key is 0, and a missing entry leaves the portrait
        // path.
        if (_isMerlinTrials)
        {
            long targetid = 0;
            long.TryParse(othertd.uid, out targetid);
            var merlinTrials = ConfigManager.inst.DB_MerlinTrialsMain.Get(targetid);
            if (merlinTrials != null)
            {
                warOverData.icon = merlinTrials.IconPath;
            }
            warOverData.isMerlinTrials = true;
        }
        else if (_isMerlinTowerFightMonster)
        {
            long targetid = 0;
            long.TryParse(othertd.uid, out targetid);
            var magicTowerMain = ConfigManager.inst.DB_MagicTowerMain.GetData(targetid);
            if (magicTowerMain != null)
            {
                warOverData.icon = magicTowerMain.IconPath;
            }
            warOverData.isMerlinTower = true;
        }

        otherwaroverview.SeedData(warOverData);

        TroopOverview.Data data = new TroopOverview.Data();
        data.kill = mykill;
        data.dragonAoeKill = mytd.dragon_skill_aoe_killed;
         data.dead = mytrooplost;
        data.wounded = mytroopwound;
        data.survived = mytroopsurvive;
        mytroopoverview.SeedData(data);

        data.kill = otherkill;
        data.dragonAoeKill = othertd.dragon_skill_aoe_killed;
        data.dead = othertrooplost;
        data.wounded = othertroopwound;
        data.survived = othertroopsurvive;
        othertroopoverview.SeedData(data);
        #endregion
        #region 战争加成奖励
        // Spawns a copy of the template for each boost row and stacks the copies downward from the
        // template's top edge. Each row takes its height plus 15 of gap, and sy tracks the next
        // center. For example, a template at y 0 and 40 tall starts at 20; a 30-tall row takes 45
        // and is centered at -2.5.
        float supSize = 0;
        float myheight = NGUIMath.CalculateRelativeWidgetBounds(myboostinfo.transform).size.y;
        float size = myheight;
        float sy = myboostinfo.transform.localPosition.y + size / 2;
        foreach (var i in myboostdetail)
        {
            var obj = PrefabManagerEx.Instance.Spawn(myboostinfo.gameObject, myboostinfo.transform.parent);
            pool.Add(obj);
            var bi = obj.GetComponent<BoostInfo>();
            bi.SeedData(i);
            size = NGUIMath.CalculateRelativeWidgetBounds(obj.transform).size.y + 15;
            supSize += size;
            sy -= size / 2;
            var p = myboostinfo.transform.localPosition;
            p.y = sy;
            obj.transform.localPosition = p;
            sy -= size / 2;
        }
        if (myboostdetail.Count != 0)
        {
            myboostbg.gameObject.SetActive(true);
            // Background height is the sum of the row heights plus half the template height.
            myboostbg.height = (int)supSize + (int)myheight / 2;
        }
        else
        {
            myboostbg.gameObject.SetActive(false);
        }

        supSize = 0;
        // The opposing column starts from the viewer template's height, so both columns share the
        // same top inset.
        float osy = otherboostinfo.transform.localPosition.y + myheight / 2;
        foreach (var i in otherboostdetail)
        {
            var obj = PrefabManagerEx.Instance.Spawn(otherboostinfo.gameObject, otherboostinfo.transform.parent);
            pool.Add(obj);
            var bi = obj.GetComponent<BoostInfo>();
            bi.SeedData(i);
            size = NGUIMath.CalculateRelativeWidgetBounds(obj.transform).size.y + 15;
            supSize += size;
            osy -= size / 2;
            var p = otherboostinfo.transform.localPosition;
            p.y = osy;
            obj.transform.localPosition = p;
            osy -= size / 2;
        }
        if (otherboostdetail.Count != 0)
        {
            otherboostbg.gameObject.SetActive(true);
            otherboostbg.height = (int)supSize + (int)myheight / 2;
        }
        else
        {
            otherboostbg.gameObject.SetActive(false);
        }
        #endregion


        // Abyss reports move the content under the abyss root. Other reports may shift, get tower
        // or anniversary blocks, and then move under the normal root.
        if (maildata.IsInAbyss())
        {
            rootAbyss.SetActive(true);
            contentTransform.SetParent(contentRootForAbyss);
        }
        else
        {
            // If either side shows more than 4 parliament heroes, both player backgrounds expand
            // and the content moves down 350. This is recorded so Reset can undo it.
            if ((mywaroverview.GetParliamentHeroCount() > 4 || otherwaroverview.GetParliamentHeroCount() > 4))
            {
                mywaroverview.UpdatePlayerBGHeight(true);
                otherwaroverview.UpdatePlayerBGHeight(true);
                contentRootForNotAbyss.localPosition += Vector3.down * 350;
                shiftedDown = true;
            }

            // The anniversary casualty note sits 87 below the bottom of the overview block, and
            // the content moves down by Y_OFFSET.
            if (maildata.type == MailType.MAIL_TYPE_ANNI_BATTLE_REPORT)
            {
                casultObj.SetActive(true);
                Vector3 pos = casultObj.transform.localPosition;
                pos.y = mywaroverview.transform.parent.parent.localPosition.y;
                Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(mywaroverview.transform.parent.parent);
                pos.y -= bounds.size.y + 87;
                casultObj.transform.localPosition = pos;
                casultyDes.text = Utils.XLAT("mail_1_year_tournament_casualty_description");
                Vector3 pos2 = contentRootForNotAbyss.localPosition;
                contentRootForNotAbyss.localPosition = new Vector3(pos2.x, pos2.y - Y_OFFSET, pos2.z);
            }
            else if (maildata.IsInMerlinTowerDefense()
            || maildata.IsInMerlinTowerAttack())
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                if (!_isMerlinTowerFightMonster)
                {
                    param.Add("0", (1.0 * 100).ToString());
                }
                else
                {
                    long targetid = 0;
                    long.TryParse(othertd.uid, out targetid);
                    var magicTowerMain = ConfigManager.inst.DB_MagicTowerMain.GetData(targetid);
                    if (magicTowerMain != null)
                    {
                        param.Add("0", ((1 - magicTowerMain.rescueRatio) * 100).ToString());
                    }
                }
                labelMerlinTowerDefense.text = ScriptLocalization.GetWithPara("mail_pve_boss_troops_healed_description", param, true);
                NGUITools.SetActive(rootMerlinTowerDefense, true);
                if ((mywaroverview.GetParliamentHeroCount() > 4 || otherwaroverview.GetParliamentHeroCount() > 4))
                {
                    // With many parliament heroes, the tower note moves down 360 to clear the
                    // expanded backgrounds.
                    rootMerlinTowerDefense.transform.localPosition += Vector3.down * 360;
                }
                Vector3 pos = contentRootForNotAbyss.localPosition;
                contentRootForNotAbyss.localPosition = new Vector3(pos.x, pos.y - Y_OFFSET * 2, pos.z);
            }
            else
            {
                NGUITools.SetActive(rootMerlinTowerDefense, false);
                casultObj.SetActive(false);
            }
            rootAbyss.SetActive(false);
            contentTransform.SetParent(contentRootForNotAbyss);
        }
        // Tower defense reports replace the resource list with the tower reward item and switch on
        // the custom style.
        if (maildata.IsInMerlinTowerDefense())
        {
            CustomStyle = true;
            merlinTowerWarReportItem.SetData(maildata.data);
            NGUITools.SetActive(rootMerlinTowerDefenseReward, true);
            NGUITools.SetActive(rootResouces, false);
        }
        else
        {
            NGUITools.SetActive(rootMerlinTowerDefenseReward, false);
            NGUITools.SetActive(rootResouces, true);
        }

        // After reparenting, the content is put back at its new root's origin and unit scale. Then
        // the buttons are placed, the templates hidden and the scroll reset.
        contentTransform.localPosition = Vector3.zero;
        contentTransform.localScale = Vector3.one;
        ArrangeLayout();
        HideTemplate(true);
        sv.ResetPosition();
    }

    /// <summary>
    /// Rebuilds each troop's legend list from the report-wide list. A legend goes to a troop when
    /// its "uid" entry's string equals the troop uid's string. A null report list leaves every
    /// troop untouched; an empty one clears each troop's list.
    /// </summary>
    public void SetLegends(List<TroopDetail> troops, List<Hashtable> _legends)
    {
        for (int i = 0; i < troops.Count; i++)
        {
            if (_legends != null)
            {
                if (troops[i].legends != null)
                {
                    troops[i].legends.Clear();
                }
                else
                {
                    troops[i].legends = new List<Hashtable>();
                }
                foreach (var item in _legends)
                {
                    if (item["uid"].ToString() == troops[i].uid.ToString())
                    {
                        troops[i].legends.Add(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps the "my" and "other" breakdowns back to attacking and defending slots, so the detail
    /// popup always gets them by battle role.
    /// </summary>
    public void OnLoadTroopDetail()
    {
        WarReportDetail.Parameter param = new WarReportDetail.Parameter();
        if (wrc.IsAttacker())
        {
            param.pattackertroopdetail = allmytroopdetail;
            param.pdefendertroopdetail = allothertroopdetail;
            param.pattackerdragon = allmydragondetail;
            param.pdefenderdragon = allotherdragondetail;
            param.pattackerlegend = allmylegenddetail;
            param.pdefenderlegend = allotherlegenddetail;
        }
        else
        {
            param.pattackertroopdetail = allothertroopdetail;
            param.pdefendertroopdetail = allmytroopdetail;
            param.pattackerdragon = allotherdragondetail;
            param.pdefenderdragon = allmydragondetail;
            param.pattackerlegend = allotherlegenddetail;
            param.pdefenderlegend = allmylegenddetail;
        }

        param.showLegend = _showLegend;
        UIManager.inst.OpenPopup("Report/WarReportDetail", param);
    }

    /// <summary>
    /// Puts the button group right under the boost group's bottom edge. For example, a group at
    /// -400 and 300 tall puts the buttons at -700. The scroll view then updates its bounds.
    /// </summary>
    private void ArrangeLayout()
    {
        float offsetY = boostdetailGroup.transform.localPosition.y;
        var bounds = NGUIMath.CalculateRelativeWidgetBounds(boostdetailGroup.transform);
        float height = bounds.size.y;
        Vector3 pos = btnGroup.transform.localPosition;
        pos.y = offsetY - height;
        btnGroup.transform.localPosition = pos;

        sv.UpdatePosition();
    }

    /// <summary>
    /// Undoes Init for the next open: resets the scroll, makes any body kinematic and drops
    /// gravity, and reverses the 350 shift. It also shows the templates again and destroys every
    /// pooled row after detaching it.
    /// </summary>
    private void Reset()
    {
        sv.ResetPosition();
        Rigidbody rigidbody = sv.transform.GetComponent<Rigidbody>();
        if (null != rigidbody)
        {
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }
        if (shiftedDown)
        {
            contentRootForNotAbyss.localPosition += Vector3.up * 350;
            shiftedDown = false;
        }
        HideTemplate(false);
        foreach (var i in pool)
        {
            i.transform.parent = null;
            PrefabManagerEx.Instance.Destroy(i);
        }
        pool.Clear();
    }

    /// <summary>
    /// The boost templates are the spawn sources. They are hidden after Init so only the copies
    /// show, and enabled again in Reset before the next Init spawns from them.
    /// </summary>
    private void HideTemplate(bool hide)
    {
        myboostinfo.gameObject.SetActive(!hide);
        otherboostinfo.gameObject.SetActive(!hide);
    }

    /// <summary>
    /// Converts the stored coordinates to ints through DatabaseTools before jumping. Values that do
    /// not convert stay 0.
    /// </summary>
    public void GotoMycity()
    {
        int k = 0;
        int x = 0;
        int y = 0;
        DB.DatabaseTools.UpdateData(mytd.k, out k);
        DB.DatabaseTools.UpdateData(mytd.x, out x);
        DB.DatabaseTools.UpdateData(mytd.y, out y);

        GoToTargetPlace(k, x, y);
    }

    public void GotoEnemycity()
    {
        int k = 0;
        int x = 0;
        int y = 0;
        DB.DatabaseTools.UpdateData(othertd.k, out k);
        DB.DatabaseTools.UpdateData(othertd.x, out x);
        DB.DatabaseTools.UpdateData(othertd.y, out y);

        GoToTargetPlace(k, x, y);
    }

    /// <summary>
    /// The base handler runs first and decides canShare. Rally and super-rally mail send a rally or
    /// mega-rally template from the viewer's role. PvP and anniversary mail send a plain attack or
    /// defense report. In every case the city name is the opposing side's.
    /// </summary>
    public override void OnShareBtnClicked()
    {
        base.OnShareBtnClicked();
        if (!canShare)
            return;

        if (maildata.type == MailType.MAIL_TYPE_RALLY_BATTLE_REPORT
        || maildata.type == MailType.MAIL_TYPE_PVP_BE_SUPER_RALLIED
        || maildata.type == MailType.MAIL_TYPE_SUPER_RALLY_BATTLE_REPORT)
        {
            if (wrc.IsAttacker())//集結端
            {
                string acronym = wrc.defender.acronym != null ? ("(" + wrc.defender.acronym + ")") : null;
                string cityname = acronym + wrc.defender.name;
                string template = string.Empty;
                if (wrc.super_rally)
                {
                    template = "chat_alliance_battle_report_mega_rally_attack_description";
                }
                else
                {
                    template = "chat_alliance_battle_report_rally_attack_description";
                }

                ChatMessageManager.SendWarReport_Rally(maildata.mailID, PlayerData.inst.uid, cityname, template, wrc.IsWinner());
            }
            else
            {
                string acronym = wrc.attacker.acronym != null ? ("(" + wrc.attacker.acronym + ")") : null;
                string cityname = acronym + wrc.attacker.name;
                string template = string.Empty;
                if (wrc.super_rally)
                {
                    template = "chat_alliance_battle_report_mega_rally_defense_description";
                }
                else
                {

                    template = "chat_alliance_battle_report_rally_defense_description";
                }
                ChatMessageManager.SendWarReport_BeRally(maildata.mailID, PlayerData.inst.uid, cityname, template, wrc.IsWinner());
            }
        }
        else if (maildata.type == MailType.MAIL_TYPE_PVP_BATTLE_REPORT
        || maildata.type == MailType.MAIL_TYPE_ANNI_BATTLE_REPORT)
        {
            if (wrc.IsAttacker())//攻击端
            {
                string acronym = wrc.defender.acronym != null ? ("(" + wrc.defender.acronym + ")") : null;
                string cityname = acronym + wrc.defender.name;

                ChatMessageManager.SendWarReport_Attack(maildata.mailID, PlayerData.inst.uid, cityname, wrc.IsWinner());
            }
            else//防御端
            {
                string acronym = wrc.attacker.acronym != null ? ("(" + wrc.attacker.acronym + ")") : null;
                string cityname = acronym + wrc.attacker.name;

                ChatMessageManager.SendWarReport_BeAttack(maildata.mailID, PlayerData.inst.uid, cityname, wrc.IsWinner());
            }

        }
    }

    /// <summary>
    /// The popup parameter is serialized to JSON and read back as a WarReport, which gives Init
    /// typed report data.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        string orgdata12 = Utils.Object2Json(param.hashtable);

        WarReport dataTest = JsonReader.Deserialize<WarReport>(orgdata12);

        wrc = dataTest.data;

        Init();
    }

    /// <summary>
    /// Base hide runs first. Reset then removes the spawned rows and restores the shifted layout.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Reset();
    }
}
