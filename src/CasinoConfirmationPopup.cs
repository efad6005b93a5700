using UnityEngine;
using UI;

/// <summary>
/// The fortune teller's confirmation ("Casino/ConfirmationPopup"), opened with its Parameter.
/// Type 0: share the chest's cards in the alliance or the kingdom chat
/// (CasinoFunHelper.ShareCasinoCardDetails). Type 1: give up the chest before every
/// card is turned ("casino:closeChest") and go back to the fortune teller.
/// </summary>
public class CasinoConfirmationPopup : Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public int type;
    }

    public const int TYPE_SHARE = 0;
    public const int TYPE_GIVE_UP = 1;

    public UILabel title;
    public UILabel content;
    public UIButton shareAllianceButton;
    public UIButton shareKingdomButton;
    public UIButton giveUpButton;

    private int _type;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;
        _type = param != null ? param.type : TYPE_SHARE;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        bool share = _type == TYPE_SHARE;
        title.text = Utils.XLAT(share ? "id_uppercase_share" : "id_uppercase_warning");
        content.text = Utils.XLAT(share ? "tavern_fortune_teller_share_description" : "tavern_fortune_teller_give_up_description");
        NGUITools.SetActive(shareAllianceButton.gameObject, share);
        NGUITools.SetActive(shareKingdomButton.gameObject, share);
        NGUITools.SetActive(giveUpButton.gameObject, !share);
        // Alliance chat needs an alliance.
        shareAllianceButton.isEnabled = PlayerData.inst.allianceId > 0;
    }

    public void OnShareAllianceClick()
    {
        UIManager.inst.ClosePopup(ID, null);
        CasinoFunHelper.Instance.ShareCasinoCardDetails(false);
    }

    public void OnShareKingdomClick()
    {
        UIManager.inst.ClosePopup(ID, null);
        CasinoFunHelper.Instance.ShareCasinoCardDetails(true);
    }

    public void OnGiveUpClick()
    {
        UIManager.inst.ClosePopup(ID, null);
        MessageHub.inst.GetPortByAction("casino:closeChest").SendRequest(null, null, true);
        UIManager.inst.OpenDlg("Casino/CasinoDlg", null, true, true, true);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
