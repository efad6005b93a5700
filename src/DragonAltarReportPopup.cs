using System.Collections;
using System.Collections.Generic;
using DB;
using Pathfinding.Serialization.JsonFx;
using UI;
using UnityEngine;

/// <summary>
/// Battle report of the alliance dragon altar: who won, both sides with their troops sent, killed
/// and lost, and the per-player troop detail (WarReportDetail, which lays altar reports out
/// without the player-name header, heroes and dragons). The mail's record is the report itself,
/// in the WarReportContent shape.
/// </summary>
public class DragonAltarReportPopup : BaseReportPopup
{
    public UILabel resultLabel;
    public UILabel attackerName;
    public UILabel attackerSite;
    public UILabel attackerTroops;
    public UILabel attackerKilled;
    public UILabel attackerLost;
    public UILabel defenderName;
    public UILabel defenderSite;
    public UILabel defenderTroops;
    public UILabel defenderKilled;
    public UILabel defenderLost;

    private WarReportContent _wrc;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The raw record goes through JSON to become the typed report.
        _wrc = JsonReader.Deserialize<WarReportContent>(Utils.Object2Json(param.hashtable));

        bool isWinner = _wrc.IsWinner();
        BuilderFactory.Instance.HandyBuild(headerTexture, isWinner ? "Texture/GUI_Textures/mail_report_winner" : "Texture/GUI_Textures/mail_report_loser");
        resultLabel.text = Utils.XLAT(isWinner ? "mail_uppercase_victory" : "mail_uppercase_defeat");

        ShowSide(_wrc.attacker, _wrc.attacker_troop_detail, attackerName, attackerSite, attackerTroops, attackerKilled, attackerLost);
        ShowSide(_wrc.defender, _wrc.defender_troop_detail, defenderName, defenderSite, defenderTroops, defenderKilled, defenderLost);
    }

    void ShowSide(TroopLeader leader, List<TroopDetail> troops, UILabel name, UILabel site, UILabel sent, UILabel killed, UILabel lost)
    {
        name.text = leader != null ? leader.fullname : string.Empty;
        site.text = leader != null ? leader.site : string.Empty;
        if (troops == null)
        {
            troops = new List<TroopDetail>();
        }
        sent.text = Utils.FormatThousands(_wrc.CalculateAllTroop(troops).ToString());
        killed.text = Utils.FormatThousands(_wrc.CalculateAllTroopKill(troops).ToString());
        lost.text = Utils.FormatThousands(_wrc.CalculateAllTroopLost(troops).ToString());
    }

    public void OnLoadTroopDetail()
    {
        WarReportDetail.Parameter detail = new WarReportDetail.Parameter();
        detail.pattackertroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
        detail.pdefendertroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
        _wrc.SummarizeAllTroopDetail(_wrc.attacker_troop_detail, ref detail.pattackertroopdetail);
        _wrc.SummarizeAllTroopDetail(_wrc.defender_troop_detail, ref detail.pdefendertroopdetail);
        detail.needDragon = false;
        detail.showLegend = false;
        // The mail tells the detail rows that this is an altar report.
        detail.mail = maildata;
        UIManager.inst.OpenPopup("Report/WarReportDetail", detail);
    }

    public void GotoAttacker()
    {
        GotoLeader(_wrc.attacker);
    }

    public void GotoDefender()
    {
        GotoLeader(_wrc.defender);
    }

    void GotoLeader(TroopLeader leader)
    {
        if (leader == null)
        {
            return;
        }
        int k = 0;
        int x = 0;
        int y = 0;
        DatabaseTools.UpdateData(leader.k, ref k);
        DatabaseTools.UpdateData(leader.x, ref x);
        DatabaseTools.UpdateData(leader.y, ref y);
        GoToTargetPlace(k, x, y);
    }
}
