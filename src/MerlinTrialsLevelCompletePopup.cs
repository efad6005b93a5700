/*
 * Tells the player that every challenge in a Merlin Trials group is complete. OnOpen takes the
 * group id from a Parameter, and OnShow writes the group's localized name into the description as
 * placeholder "0". Both buttons just close the popup.
 */
using UI;
using UnityEngine;

public class MerlinTrialsLevelCompletePopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long groupId;
    }

    public UILabel _descrption;

    private long _groupId;

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        // orgParam is expected to be a Parameter carrying the group id.
        Parameter param = orgParam as Parameter;
        _groupId = param.groupId;
    }

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        InitUI();
    }
    private void InitUI()
    {
        MerlinTrialsGroupInfo curGroupInfo = ConfigManager.inst.DB_MerlinTrialsGroup.Get(_groupId);
        _descrption.text = Utils.XLAT("trial_challenge_all_complete_description", "0", curGroupInfo.LocName);
    }

    public void OnCloseClick()
    {
        Close();
    }

    public void OnConfirmClick()
    {
        Close();
    }

    private void Close()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
