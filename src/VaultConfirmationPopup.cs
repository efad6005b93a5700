/*
 * Confirmation popup for vault actions, with three layouts chosen by ConfirmType. These are an
 * unlock notice built from the slot's treasury duration, a notice that gold is short with a top-up
 * button, and an early-withdrawal warning with two buttons. OnShow copies the parameter, then
 * UpdateUI fills in the texts and turns on the matching button group.
 */
using DB;
using System.Collections.Generic;
using System;
using I2.Loc;
using UI;
using UnityEngine;


public class VaultConfirmationPopup : Popup
{
    public enum ConfirmType
    {
        TO_UNLOCK = 0,
        TO_WITHDRAW_WITHOUT_INTEREST = 1,
        TO_EARN = 2,
    }

    public class Parameter : Popup.PopupParameter
    {
        public long slotId;
        public ConfirmType confirmType;
        public Action func;
    }

    public UILabel btnText;
    public UILabel titleText;
    public UILabel content;

    public GameObject oneButtonRootNode;
    public GameObject twoButtonRootNode;

    private long slotId;
    private ConfirmType confirmType;
    private Action func;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        VaultConfirmationPopup.Parameter param = orgParam as VaultConfirmationPopup.Parameter;
        if (param != null)
        {
            slotId = param.slotId;
            confirmType = param.confirmType;
            func = param.func;
        }

        UpdateUI();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnCancelBtnPressed()
    {
        OnCloseBtnPressed();
    }

    public void OnOkayBtnPressed()
    {
        // Hands the withdrawal to VaultFunHelper before closing; the popup itself sends no
        // request.
        VaultFunHelper.Instance.DrawGold(true);
        OnCloseBtnPressed();
    }

    public void OnEarnBtnPressed()
    {
        OperationTrace.TraceClickGetMoreButton(this.name);

        // Opens the in-app store and closes every popup, including this one.
        Utils.ShowIAPStore();
        UIManager.inst.CloseAllPopup(null);
    }

    private void UpdateUI()
    {
        // Both button groups are hidden first so that only the one for the current type ends up
        // visible; an unknown type shows neither.
        NGUITools.SetActive(oneButtonRootNode, false);
        NGUITools.SetActive(twoButtonRootNode, false);

        switch (confirmType)
        {
            case ConfirmType.TO_UNLOCK:
                btnText.text = ScriptLocalization.Get("vault_go_to_unlock_button", true);

                // The description is left unchanged when the slot id has no treasury entry.
                var treasuryInfo = ConfigManager.inst.DB_Treasury.Get(slotId);
                Dictionary<string, string> pars = new Dictionary<string, string>();
                if (treasuryInfo != null)
                {
                    pars.Add("1", treasuryInfo.duration.ToString());
                    // A duration above 1 picks the plural text, so 3 uses the plural key and 1 the
                    // singular one. The duration fills placeholder "1" in either text.
                    if (treasuryInfo.duration > 1f)
                    {
                        content.text = ScriptLocalization.GetWithPara("vault_unlock_plural_description", pars, true);
                    }
                    else
                    {
                        content.text = ScriptLocalization.GetWithPara("vault_unlock_description", pars, true);
                    }
                }

                NGUITools.SetActive(oneButtonRootNode, true);
                break;
            case ConfirmType.TO_EARN:
                btnText.text = Utils.XLAT("vault_gold_topup_button");

                content.text = Utils.XLAT("vault_gold_not_enough_description");

                NGUITools.SetActive(oneButtonRootNode, true);
                break;
            // Only this type uses the two-button layout, and it leaves btnText unchanged.
            case ConfirmType.TO_WITHDRAW_WITHOUT_INTEREST:
                content.text = Utils.XLAT("vault_withdrawal_early_warning");

                NGUITools.SetActive(twoButtonRootNode, true);
                break;
            default:
                break;
        }
    }
}
