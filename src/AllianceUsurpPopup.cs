/*
 * Two-button message box that sets goldLabel to the fixed text 1000 after the base open setup; the
 * close button closes it.
 */
using UI;
using UnityEngine;

/** 
 *  @class  AllianceUsurpPopup
 */
public class AllianceUsurpPopup : MessageBoxWith2Buttons
{
    public UILabel goldLabel;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        goldLabel.text = "1000";
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
