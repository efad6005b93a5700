/*
 * Shows a war report popup for a fight against a GVE boss, with the player's side against the
 * boss's side. OnShow turns the popup's hashtable into a WarReport and then runs Init. Init works
 * out which side is "mine" from the attacker flag, fills the overview, troop and boost widgets,
 * spawns one boost row per entry into the pool, and may shift the lower groups down. It also fills
 * the six summary dictionaries that OnLoadTroopDetail later hands to the detail popup. OnHide
 * calls Reset, which undoes the shift and destroys the pooled rows, so each showing starts from
 * the same layout.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UI;


public class GVEWarReportPopup : BaseReportPopup
{
    /// <summary>
    /// Report content from the last OnShow; every other method reads it, so none of them work
    /// before OnShow.
    /// </summary>
    private WarReportContent wrc;
    public UIScrollView sv;
    public WarOverview mywaroverview;
    public WarOverview otherwaroverview;
    public UILabel recovery;
    public TroopOverview mytroopoverview;
    public TroopOverview othertroopoverview;
    public GameObject goRecovery;
    public GameObject goWarAndTroop;
    public GameObject boostdetailGroup;
    public BoostInfo myboostinfo;
    public BoostInfo otherboostinfo;
    public UISprite myboostbg;
    public UISprite otherboostbg;
    public GameObject btnGroup;
    /// <summary>
    /// The player's side and the boss side, chosen in Init by whether the player attacked.
    /// </summary>
    private TroopLeader mytd;
    private TroopLeader othertd;
    /// <summary>
    /// Boost rows spawned by Init; Reset destroys them and empties the list.
    /// </summary>
    List<GameObject> pool = new List<GameObject>();
    public float gapX = 100f;
    /// <summary>
    /// Set when Init moves the lower groups down by 350, so Reset moves them back only once.
    /// </summary>
    private bool shiftedDown = false;
    /// <summary>
    /// All mine troop to one dictionary
    /// </summary>
    Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> allmytroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
    /// <summary>
    /// Per-side summaries built once in Init and passed on, unchanged, by OnLoadTroopDetail.
    /// </summary>
    Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> allothertroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
    Dictionary<string, Hashtable> allmydragondetail = new Dictionary<string, Hashtable>();
    Dictionary<string, Hashtable> allotherdragondetail = new Dictionary<string, Hashtable>();
    Dictionary<string, List<Hashtable>> allmylegenddetail = new Dictionary<string, List<Hashtable>>();
    Dictionary<string, List<Hashtable>> allotherlegenddetail = new Dictionary<string, List<Hashtable>>();

    void Init()
    {
        // Init needs wrc to be set, so it runs only from OnShow after the report is parsed.
        bool isWinner = wrc.IsWinner();
        List<TroopDetail> mysidedetail = null;
        List<TroopDetail> othersidedetail = null;

        if (wrc.IsAttacker())
        {
            mytd = wrc.attacker;
            mytd.SetLegend(wrc.legend);
            othertd = wrc.defender;
            mysidedetail = wrc.attacker_troop_detail;
            othersidedetail = wrc.defender_troop_detail;
        }
        else
        {
            mytd = wrc.defender;
            mytd.SetLegend(wrc.legend);
            othertd = wrc.attacker;
            mysidedetail = wrc.defender_troop_detail;
            othersidedetail = wrc.attacker_troop_detail;
        }

        // Both sides get legends from the same report-wide list, matched by uid in SetLegends.
        SetLegends(mysidedetail, wrc.legend);
        SetLegends(othersidedetail, wrc.legend);
 
        // An acronym shows as a "(ABC)" prefix; when it is null, concatenating null adds nothing
        // to the name.
        string acronym = mytd.acronym != null ? "(" + mytd.acronym + ")" : null;
        string otheracronym = othertd.acronym != null ? "(" + othertd.acronym + ")" : null;
        string mycityname = acronym + mytd.name;
        long gveBossId = 0;
        // The boss side is named by reading othertd.uid into a boss id and looking up that boss's
        // level and localized name, not by a city name.
        DatabaseTools.UpdateData(othertd.uid, ref gveBossId);
        ConfigGveBossData data = ConfigManager.inst.DB_GveBoss.GetData(gveBossId);
        string othercityname = Utils.XLAT("id_lv") + data.boss_level + " " + Utils.XLAT(data.name);

        long mypowerlost = wrc.CalculateAllPowerLost(mysidedetail);
        long otherpowerlost = wrc.CalculateAllPowerLost(othersidedetail);
        long mytrookilled = wrc.CalculateAllTroopKill(mysidedetail);
        long othertrookilled = wrc.CalculateAllTroopKill(othersidedetail);
        long mytrooplost = wrc.CalculateAllTroopNotGood(mysidedetail);
        long othertrooplost = wrc.CalculateAllTroopNotGood(othersidedetail);
        long mytroopdead = wrc.CalculateAllTroopLost(mysidedetail);
        long othertroopdead = wrc.CalculateAllTroopLost(othersidedetail);
        long mytroopwound = wrc.CalculateAllTroopWound(mysidedetail);
        long othertroopwound = wrc.CalculateAllTroopWound(othersidedetail);
        long mytroopsurvive = wrc.CalculateAllTroopSurvive(mysidedetail);
        long othertroopsurvive = wrc.CalculateAllTroopSurvive(othersidedetail);

        /// Summarize the output of flow view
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

        if (isWinner)
        {
            BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, true);
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_loser", null, true, true);
        }
        coordinate.text = "K: " + wrc.k + " X: " + wrc.x + " Y: " + wrc.y;
        time.text = Utils.FormatTimeForMail(mailtime);

        // One Data object is filled for the player, seeded, then every field is reassigned for the
        // boss side and seeded again.
        WarOverview.Data epwoData = new WarOverview.Data();
        //Configure player
        epwoData.name = mycityname;
        epwoData.icon = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + mytd.portrait;
        epwoData.setIcon = mytd.icon;
        epwoData.lordTitleId = mytd.lord_title;
        epwoData.k = mytd.k;
        epwoData.x = mytd.x;
        epwoData.y = mytd.y;
        epwoData.powerlost = mypowerlost;
        epwoData.dsht = mytd.dragon;
        epwoData.trooplost = mytrooplost;
        epwoData.mylegend = mytd.legends;
        mywaroverview.SeedData(epwoData);
        //Configure enemy
        epwoData.name = othercityname;
        epwoData.icon = data.ImagePath;
        // The boss has no set icon or lord title, so those fields are cleared after the player's
        // values.
        epwoData.setIcon = null;
        epwoData.lordTitleId = 0;
        epwoData.k = othertd.k;
        epwoData.x = othertd.x;
        epwoData.y = othertd.y;
        epwoData.powerlost = otherpowerlost;
        epwoData.dsht = othertd.dragon;
        epwoData.trooplost = othertrooplost;
        epwoData.mylegend = othertd.legends;
        otherwaroverview.SeedData(epwoData);

        TroopOverview.Data toData = new TroopOverview.Data();
        //configuring me
        toData.kill = mytrookilled;
        toData.dragonAoeKill = mytd.dragon_skill_aoe_killed;
        toData.dead = mytroopdead;
        toData.wounded = mytroopwound;
        toData.survived = mytroopsurvive;
        mytroopoverview.SeedData(toData);
        //configuring
        toData.kill = othertrookilled;
        toData.dragonAoeKill = othertd.dragon_skill_aoe_killed;
        toData.dead = othertroopdead;
        toData.wounded = othertroopwound;
        toData.survived = othertroopsurvive;
        othertroopoverview.SeedData(toData);

        ConfigBattleWoundedData woundedData = ConfigManager.inst.DB_BattleWounded.GetData("battle_wounded_7");
        Dictionary<string, string> param = new Dictionary<string, string>();
        // Healed share shown as a percent: a loss_rate of 0.3 gives (1 - 0.3) * 100 = 70, passed
        // as parameter "0".
        param.Add("0", ((1.0f - woundedData.loss_rate) * 100).ToString());
        recovery.text = I2.Loc.ScriptLocalization.GetWithPara("mail_pve_boss_troops_healed_description", param);

        #region My boost Detail
        float mytotallocalYsize = 0;
        //cumulate progress marker
        float mybosstboostinfoheight = NGUIMath.CalculateRelativeWidgetBounds(myboostinfo.transform).size.y;
        float myboostbgheight = mybosstboostinfoheight;
        // The cursor starts half a template above the template's centre. With a template 40 high
        // at y = 0 it starts at 20.
        float myboostposY = myboostinfo.transform.localPosition.y + myboostbgheight / 2;
        foreach (BoostInfo.Data boost in myboostdetail)
        {
            GameObject go = PrefabManagerEx.Instance.Spawn(myboostinfo.gameObject, myboostinfo.transform.parent);
            pool.Add(go);
            BoostInfo bi = go.GetComponent<BoostInfo>();
            bi.SeedData(boost);

            // Each row takes its measured height plus a 15 gap. A row 30 high uses 45, is centred
            // at 20 - 22.5 = -2.5, and moves the cursor to -25.
            myboostbgheight = NGUIMath.CalculateRelativeWidgetBounds(go.transform).size.y + 15f;
            mytotallocalYsize += myboostbgheight;
            //Arrange
            myboostposY = myboostposY - myboostbgheight / 2;
            Vector3 pos = myboostinfo.transform.localPosition;
            pos.y = myboostposY;
            go.transform.localPosition = pos;
            myboostposY = myboostposY - myboostbgheight / 2;
        }

        //Setting backgrounds
        if (myboostdetail.Count != 0)
        {
            myboostbg.gameObject.SetActive(true);
            // Background height is the rows' total plus half the template height. Two 45-high rows
            // with a 40-high template give 90 + 20 = 110.
            myboostbg.height = (int)mytotallocalYsize + (int)mybosstboostinfoheight / 2;
        }
        else
        {
            myboostbg.gameObject.SetActive(false);
        }
        #endregion

        #region Other boost detail
        float othertotallocalYsize = 0;
        // Same stacking as the player's side, so both columns begin at the same offset from their
        // templates.
        float othertboostposY = otherboostinfo.transform.localPosition.y + mybosstboostinfoheight / 2;

        foreach (BoostInfo.Data boost in otherboostdetail)
        {
            GameObject go = PrefabManagerEx.Instance.Spawn(otherboostinfo.gameObject, otherboostinfo.transform.parent);
            pool.Add(go);
            BoostInfo bi = go.GetComponent<BoostInfo>();
            bi.SeedData(boost);
            myboostbgheight = NGUIMath.CalculateRelativeWidgetBounds(otherboostinfo.transform).size.y + 15f;
            othertotallocalYsize += myboostbgheight;
            //Arrange
            othertboostposY = othertboostposY - myboostbgheight / 2;
            Vector3 pos = otherboostinfo.transform.localPosition;
            pos.y = othertboostposY;
            go.transform.localPosition = pos;
            othertboostposY = othertboostposY - myboostbgheight / 2;
        }

        //Setting backgrounds
        if (otherboostdetail.Count != 0)
        {
            otherboostbg.gameObject.SetActive(true);
            otherboostbg.height = (int)othertotallocalYsize + (int)mybosstboostinfoheight / 2;
        }
        else
        {
            otherboostbg.gameObject.SetActive(false);
        }
        #endregion

        // When either side shows more than four parliament heroes, the player backgrounds grow and
        // the three lower groups drop 350 units to make room.
        if (mywaroverview.GetParliamentHeroCount() > 4 || otherwaroverview.GetParliamentHeroCount() > 4)
        {
            mywaroverview.UpdatePlayerBGHeight(true);
            otherwaroverview.UpdatePlayerBGHeight(true);
            boostdetailGroup.transform.localPosition += Vector3.down * 350;
            goRecovery.transform.localPosition += Vector3.down * 350;
            goWarAndTroop.transform.localPosition += Vector3.down * 350;
            shiftedDown = true;
        }
        // Runs after any shift, so the buttons are placed under the boost group's final position.
        // The templates are hidden afterwards so only spawned rows show.
        ArrangeLayout();
        HideTemplate(true);
        sv.ResetPosition();
    }

    /// <summary>
    /// Replaces each troop entry's legends with the entries from _legends whose "uid" text equals
    /// the troop's uid. A uid with no match leaves an empty list. If _legends is null, the entries
    /// keep whatever legends they had.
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

                foreach (Hashtable _legend in _legends)
                {
                    if (_legend["uid"].ToString() == troops[i].uid.ToString())
                    {
                        troops[i].legends.Add(_legend);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps the "my" and "other" summaries back to attacker and defender, so the detail popup
    /// always gets the attacker first. It needs Init to have run.
    /// </summary>
    public void OnLoadTroopDetail()
    {
        WarReportDetail.Parameter arg = new WarReportDetail.Parameter();
        if (wrc.IsAttacker())
        {
            arg.pattackertroopdetail = allmytroopdetail;
            arg.pdefendertroopdetail = allothertroopdetail;
            arg.pattackerdragon = allmydragondetail;
            arg.pdefenderdragon = allotherdragondetail;
            arg.pattackerlegend = allmylegenddetail;
            arg.pdefenderlegend = allotherlegenddetail;
        }
        else
        {
            arg.pattackertroopdetail = allothertroopdetail;
            arg.pdefendertroopdetail = allmytroopdetail;
            arg.pattackerdragon = allotherdragondetail;
            arg.pdefenderdragon = allmydragondetail;
            arg.pattackerlegend = allotherlegenddetail;
            arg.pdefenderlegend = allmylegenddetail;
        }
        UIManager.inst.OpenPopup("Report/WarReportDetail", arg);
    }

    /// <summary>
    /// Puts btnGroup's y at the boost group's top minus that group's widget height, then refreshes
    /// the scroll view.
    /// </summary>
    void ArrangeLayout()
    {
        float topmsgY = boostdetailGroup.transform.localPosition.y;
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(boostdetailGroup.transform);
        float bgheight = bounds.size.y;
        Vector3 relbtnpos = btnGroup.transform.localPosition;
        relbtnpos.y = topmsgY - bgheight;
        btnGroup.transform.localPosition = relbtnpos;
        sv.UpdatePosition();
    }

    /// <summary>
    /// Undoes Init's state so the next OnShow starts clean: scroll position, the 350 shift,
    /// template visibility and the spawned rows.
    /// </summary>
    private void Reset()
    {
        sv.ResetPosition();

        // Keeps a Rigidbody on the scroll view, if any, from falling or being moved by physics.
        Rigidbody body = sv.transform.GetComponent<Rigidbody>();
        if (null != body)
        {
            body.isKinematic = true;
            body.useGravity = false;
        }

        if (shiftedDown)
        {
            boostdetailGroup.transform.localPosition += Vector3.up * 350;
            goRecovery.transform.localPosition += Vector3.up * 350;
            goWarAndTroop.transform.localPosition += Vector3.up * 350;
            shiftedDown = false;
        }

        // Templates are shown again before the next Init measures and clones them.
        HideTemplate(false);
        foreach (GameObject go in pool)
        {
            go.transform.parent = null;
            PrefabManagerEx.Instance.Destroy(go);
        }
        pool.Clear();
    }

    void HideTemplate(bool hide)
    {
        myboostinfo.gameObject.SetActive(!hide);
        otherboostinfo.gameObject.SetActive(!hide);
    }

    /// <summary>
    /// The troop leader's k, x and y are read into ints through DatabaseTools.UpdateData before
    /// jumping to the map.
    /// </summary>
    public void GotoMycity()
    {
        int k = 0;
        int x = 0;
        int y = 0;
        DatabaseTools.UpdateData(mytd.k, ref k);
        DatabaseTools.UpdateData(mytd.x, ref x);
        DatabaseTools.UpdateData(mytd.y, ref y);
        GoToTargetPlace(k, x, y);
    }

    public void GotoEnemycity()
    {
        int k = 0;
        int x = 0;
        int y = 0;
        DatabaseTools.UpdateData(othertd.k, ref k);
        DatabaseTools.UpdateData(othertd.x, ref x);
        DatabaseTools.UpdateData(othertd.y, ref y);
        GoToTargetPlace(k, x, y);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Turns the hashtable into JSON and back into a typed WarReport, so JsonFx fills the
        // report classes from the same keys.
        string srcjson = Utils.Object2Json(param.hashtable);
        WarReport report = JsonReader.Deserialize<WarReport>(srcjson);
        wrc = report.data;
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Reset();
    }
}
