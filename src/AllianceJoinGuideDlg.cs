/*
 * Dialog that sets its title when opened and opens the alliance join dialog when its button is
 * pressed.
 */
using UnityEngine;
using UI;

public class AllianceJoinGuideDlg : UI.Dialog
{
    public UILabel tile;

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
    }

    private void UpdateUI()
    {
        tile.text = Utils.XLAT("alliance_trade_name");
    }

    public void OnJoinBtnClicked()
    {
        UIManager.inst.OpenDlg("Alliance/AllianceJoinDlg", null, true, true, true);
    }
}
