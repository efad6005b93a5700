/*
 * Shows a scout report mail. OnOpen turns the parameter hashtable into JSON, deserializes it into
 * a ScoutReport and keeps its body. OnShow fills the header, lays out resource reward clones in a
 * row and seeds up to four DefendInfo sections for troops, traps, reinforcements and boosts. It
 * stacks those sections vertically and re-stacks them whenever one is toggled. OnHide resets
 * everything so the dialog can show another report. GotoTarget switches to the PVP map and queues
 * a jump to the scouted coordinates.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;
using I2.Loc;
using Pathfinding.Serialization.JsonFx;

public class ScoutReportDlg : BaseReportPopup
{
    public class Parameter : BaseReportPopup.Parameter
    {
        public System.Collections.Hashtable hashtable;
        public long time;
    }

    /// <summary>
    /// The report body set in OnOpen; Init and GotoTarget read it.
    /// </summary>
    private ScoutReportContent src;


    public UIScrollView sv;
    public UILabel location;
    public UISprite underline;
    public UILabel tarname;
    public UILabel tarpos;
    public UILabel tarpower;
    public UITexture taricon;
    public ItemInfo resreward;
    public GameObject troopdetailGroup;
    public GameObject troopdetailContent;
    public GameObject trapsGroup;
    public GameObject trapsContent;
    public GameObject reinforceGroup;
    public GameObject reinforceContent;
    public GameObject boostGroup;
    public GameObject boostContent;
    public UITable contentTable;
    public GameObject container;
    public GameObject enemy;

    /// <summary>
    /// Resource reward clones spawned in Init and destroyed in Reset.
    /// </summary>
    private List<GameObject> pool = new List<GameObject>();
    private GameObject enemyOverview;
    /// <summary>
    /// Horizontal spacing passed to ArrangePosition for the resource reward row.
    /// </summary>
    public float gapX = 100.0f;

    void Init()
    {
        var resData = new List<ItemInfo.Data>();
        src.SummarizeResourceReward(ref resData);

        location.text = MapUtils.GetCoordinateString(src.k, src.x, src.y);
        time.text = Utils.FormatTimeForMail(mailtime);
        // With no acronym the prefix is null, which concatenation treats as empty, so only the
        // name shows. Acronym "ABC" with name "Bob" gives "(ABC)Bob".
        var acronym = src.acronym != null ? "(" + src.acronym + ")" : null;
        var nameWithAcronym = acronym + src.user_name;
        tarname.text = nameWithAcronym;
        tarpos.text = location.text;
        tarpower.text = src.power;
        long userPortrait = 0;
        DB.DatabaseTools.UpdateData(src.portrait, ref userPortrait);
        CustomIconLoader.Instance.requestCustomIcon(taricon, DB.UserData.GetPortraitIconPath(userPortrait),
            src.icon);

        //for avatar head component
        LordTitlePayload.Instance.ApplyUserAvator(taricon, src.lord_title);

        underline.width = tarpos.width;

        var poses = new List<Vector3>(resData.Count);
        Utils.ArrangePosition(resreward.transform.localPosition, resData.Count, gapX, 0.0f, ref poses);
        // One clone is spawned per computed position and seeded with the resource entry at the
        // same index, so poses must not hold more entries than resData.
        for (int i = 0; i < poses.Count; i++)
        {
            var go = PrefabManagerEx.Instance.Spawn(resreward.gameObject, resreward.transform.parent);
            pool.Add(go);
            go.transform.localPosition = poses[i];
            go.GetComponent<ItemInfo>().SeedData(resData[i]);
        }

        // Without troop data no section is shown, but the reward template is still hidden before
        // returning.
        if (src.troops == null)
        {
            HideTemplate(true);

            return;
        }

        DefendTroopDetail dtroop;
        if (src.troops.TryGetValue("defending_troops", out dtroop))
        {
            troopdetailGroup.SetActive(true);
            DefendInfo.Data idata = new DefendInfo.Data();
            dtroop.SummarizeDefendTroop(ref idata);
            DefendInfo info = troopdetailGroup.GetComponent<DefendInfo>();
            info.SeedData(ScriptLocalization.Get("scout_report_section_uppercase_troops", true), idata);
            // Each section's toggle event reruns ArrangeLayout, so the sections below it move when
            // it expands or collapses.
            info.toggleDefendInfo += ArrangeLayout;
        }

        DefendTroopDetail dtrap;
        if (src.troops.TryGetValue("traps", out dtrap))
        {
            trapsGroup.SetActive(true);
            DefendInfo.Data idata = new DefendInfo.Data();
            dtrap.SummarizeDefendTrap(ref idata);
            DefendInfo info = trapsGroup.GetComponent<DefendInfo>();
            info.SeedData(ScriptLocalization.Get("scout_report_section_uppercase_traps", true), idata);
            info.toggleDefendInfo += ArrangeLayout;
        }

        DefendTroopDetail dreinforce;
        if (src.troops.TryGetValue("reinforcing_troops", out dreinforce))
        {
            reinforceGroup.SetActive(true);
            DefendInfo.Data idata = new DefendInfo.Data();
            dreinforce.SummarizeDefendReinforcement(ref idata);
            DefendInfo info = reinforceGroup.GetComponent<DefendInfo>();
            info.SeedData(ScriptLocalization.Get("scout_report_section_uppercase_reinforcement", true), idata);
            info.toggleDefendInfo += ArrangeLayout;
        }

        // The boost section is shown whenever battle_boost is non-null. If the map is empty, the
        // section is seeded with data that has no tier.
        if (null != src.battle_boost)
        {
            boostGroup.SetActive(true);
            DefendInfo.Data idata = new DefendInfo.Data();
            src.SummarizeDefendBoost(ref idata);
            DefendInfo info = boostGroup.GetComponent<DefendInfo>();
            info.SeedData(ScriptLocalization.Get("scout_report_section_uppercase_boostdetails", true), idata);
            info.toggleDefendInfo += ArrangeLayout;
        }

        // The first stacking runs only after every present section has been seeded, so the
        // measured bounds include their content.
        ArrangeLayout();

        HideTemplate(true);
    }

    public void OnBackBtnPressed()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void GotoTarget()
    {
        // The kingdom is checked first. A target outside reach shows a 3-second toast and stops
        // here.
        long kingdomId = 0;
        DB.DatabaseTools.UpdateData(src.k, ref kingdomId);
        if (!MapUtils.CanGotoTarget(kingdomId))
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3.0f);
            return;
        }

        // The city camera is turned off only when switching into PVP mode from another mode.
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.cityCamera.gameObject.SetActive(false);
            GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
        }
        var k = 0L;
        var x = 0L;
        var y = 0L;
        DB.DatabaseTools.UpdateData(src.k, ref k);
        DB.DatabaseTools.UpdateData(src.x, ref x);
        DB.DatabaseTools.UpdateData(src.y, ref y);
        // The jump is stored as a pending request for the PVP map, and then the dialog closes.
        PVPMap.PendingGotoRequest = new Coordinate(k, x, y);
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Places each section directly under the previous one in the fixed chain troops, traps,
    /// reinforcements, boost. Each y is the previous section's y minus that section's bounds
    /// height. With troops at 0 and 300 tall, traps go to -300. If traps are 120 tall,
    /// reinforcements go to -420.
    /// </summary>
    void ArrangeLayout()
    {
        if (null != trapsGroup)
        {
            var tbound = NGUIMath.CalculateRelativeWidgetBounds(troopdetailGroup.transform);
            var tbottom = troopdetailGroup.transform.localPosition.y - tbound.size.y;
            var trappos = trapsGroup.transform.localPosition;
            trappos.y = tbottom;
            trapsGroup.transform.localPosition = trappos;
        }

        if (null != reinforceGroup)
        {
            var tbound = NGUIMath.CalculateRelativeWidgetBounds(trapsGroup.transform);
            var tbottom = trapsGroup.transform.localPosition.y - tbound.size.y;
            var reinforcepos = reinforceGroup.transform.localPosition;
            reinforcepos.y = tbottom;
            reinforceGroup.transform.localPosition = reinforcepos;
        }

        if (null != boostGroup)
        {
            var tbound = NGUIMath.CalculateRelativeWidgetBounds(reinforceGroup.transform);
            var tbottom = reinforceGroup.transform.localPosition.y - tbound.size.y;
            var boostpos = boostGroup.transform.localPosition;
            boostpos.y = tbottom;
            boostGroup.transform.localPosition = boostpos;
        }
    }

    void Reset()
    {
        sv.ResetPosition();
        // A Rigidbody on the scroll view, if present, is made kinematic with gravity off.
        var rb = sv.transform.GetComponent<Rigidbody>();
        if (null != rb)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        // The reward template is reactivated first. Init never activates the clones it spawns, so
        // they show only if the template is active when they are copied.
        HideTemplate(false);
        foreach (var go in pool)
        {
            go.transform.parent = null;
            PrefabManagerEx.Instance.Destroy(go);
        }

        pool.Clear();

        // enemyOverview is created by UpdateUI on every show and destroyed here, so shows don't
        // pile up containers.
        if (null != enemyOverview)
        {
            NGUITools.Destroy(enemyOverview);
            enemyOverview = null;
        }

        // Every section is reset and deactivated, so the next report starts with all sections
        // hidden and Init reactivates only those it finds.
        troopdetailGroup.GetComponent<DefendInfo>().Reset();
        trapsGroup.GetComponent<DefendInfo>().Reset();
        reinforceGroup.GetComponent<DefendInfo>().Reset();
        boostGroup.GetComponent<DefendInfo>().Reset();

        troopdetailGroup.SetActive(false);
        trapsGroup.SetActive(false);
        reinforceGroup.SetActive(false);
        boostGroup.SetActive(false);
    }

    void HideTemplate(bool hide)
    {
        // Passing true deactivates the reward template and false activates it.
        resreward.gameObject.SetActive(hide == false);
    }

    private void UpdateUI()
    {
        DrawEnemyOverView();

        contentTable.Reposition();
    }

    private void DrawEnemyOverView()
    {
        // Adds the container under the content table, adds the enemy widget inside it, feeds fixed
        // icon data to its "enemyUser" child and resets the container's position.
        var poiGo = NGUITools.AddChild(contentTable.gameObject, container);
        enemyOverview = poiGo;

        var enemyGo = NGUITools.AddChild(poiGo, enemy);
        var data = new IconData("miss", new string[] { "aa", "b", "c" });
        enemyGo.transform.Find("enemyUser").GetComponent<Icon>().FeedData(data);

        poiGo.GetComponent<TableContainer>().ResetPosition();
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter p = orgParam as Parameter;
        // The hashtable is round-tripped through JSON so that JsonFx can map it onto the typed
        // ScoutReport classes by field name.
        string json = Utils.Object2Json(p.hashtable);
        var obj = JsonReader.Deserialize<ScoutReport>(json);
        src = obj.body;
        // Init reads mailtime to format the time label.
        mailtime = p.time;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Init needs src from OnOpen. UpdateUI runs after it and repositions the content table.
        Init();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Reset();
    }
}
