/*
 * Opened by the march dialog after a combat reply. It picks the winner or loser header texture and
 * the victory or defeat text from winWar. It then fills the attacker and defender rows from the
 * report's same-named subtables through one shared routine. The header texture built here is
 * released in OnHide.
 */
using System.Collections;
using UI;
using UnityEngine;

/// <summary>
/// War report of one Merlin trials fight: the result banner and, from the report detail, both
/// sides' names and troops at start and lost.
/// </summary>
public class MerlinTrialsWarReportPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public bool winWar;
        public Hashtable mailData;
    }

    public UITexture headerTexture;
    public UILabel resultLabel;
    public UILabel attackerName;
    public UILabel attackerTroops;
    public UILabel attackerLost;
    public UILabel defenderName;
    public UILabel defenderTroops;
    public UILabel defenderLost;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        // With no Parameter, every widget keeps its earlier content.
        if (param == null)
            return;
        if (headerTexture != null)
            BuilderFactory.Instance.HandyBuild(headerTexture, param.winWar ? "Texture/GUI_Textures/mail_report_winner" : "Texture/GUI_Textures/mail_report_loser", null, true, true);
        if (resultLabel != null)
            resultLabel.text = Utils.XLAT(param.winWar ? "id_victory" : "id_defeat");
        ShowSide(param.mailData, "attacker", attackerName, attackerTroops, attackerLost);
        ShowSide(param.mailData, "defender", defenderName, defenderTroops, defenderLost);
    }

    /// <summary>
    /// A side table holds "name", "start_total_troops" and "end_total_troops".
    /// </summary>
    private static void ShowSide(Hashtable mailData, string key, UILabel name, UILabel troops, UILabel lost)
    {
        // A missing report or side leaves the name empty and both counts at 0, so that row shows 0
        // troops and 0 lost.
        Hashtable side = mailData != null ? mailData[key] as Hashtable : null;
        string sideName = string.Empty;
        long start = 0;
        long end = 0;
        if (side != null)
        {
            DB.DatabaseTools.UpdateData(side, "name", ref sideName);
            DB.DatabaseTools.UpdateData(side, "start_total_troops", ref start);
            DB.DatabaseTools.UpdateData(side, "end_total_troops", ref end);
        }
        if (name != null)
            name.text = Utils.XLAT(sideName);
        if (troops != null)
            troops.text = Utils.FormatThousands(start.ToString());
        if (lost != null)
            lost.text = Utils.FormatThousands((start - end).ToString());
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (headerTexture != null)
            BuilderFactory.Instance.Release(headerTexture);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
