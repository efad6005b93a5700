/*
 * Lets the player open new or old support help, or the new FAQ, through IxnelixHelpshift. The
 * Parameter flags enable the buttons, and the FAQ button follows ShowNew. When exactly one channel
 * is available, a tip explains that the other is closed. When both or neither are available, the
 * tip is cleared. Click handlers are bound on show and removed on close.
 */
using Ixnelix;
using UnityEngine;
using UI;

public class HelpSettingPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public bool ShowNew;
        public bool ShowOld;
    }

    [System.Serializable]
    protected class Panel
    {
        public UIButton ButtonNewHelp;
        public UIButton ButtonOldHelp;
        public UIButton ButtonNewFAQ;
        public UILabel LabelHelpTip;
    }
    [SerializeField]
    private Panel panel;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // OnShow needs a Parameter, because its flags are read with no null check.
        var param = orgParam as Parameter;
        panel.ButtonNewHelp.isEnabled = param.ShowNew;
        panel.ButtonOldHelp.isEnabled = param.ShowOld;
        panel.ButtonNewFAQ.isEnabled = param.ShowNew;
        // For example, ShowNew true and ShowOld false shows the message that old support is
        // closed. Equal flags fall through to an empty tip.
        if (param.ShowNew != param.ShowOld)
        {
            if (param.ShowNew)
            {
                panel.LabelHelpTip.text = I2.Loc.ScriptLocalization.Get("account_contact_support_old_closed_description");
            }
            else if (param.ShowOld)
            {
                panel.LabelHelpTip.text = I2.Loc.ScriptLocalization.Get("account_contact_support_new_closed_description");
            }
        }
        else
        {
            panel.LabelHelpTip.text = string.Empty;
        }
        panel.ButtonNewFAQ.GetComponentInChildren<UILabel>().text = Utils.XLAT("id_faq");
        UIEventListener.Get(panel.ButtonNewHelp.gameObject).onClick = OnButtonNewHelpClicked;
        UIEventListener.Get(panel.ButtonNewFAQ.gameObject).onClick = OnButtonNewFAQClicked;
        UIEventListener.Get(panel.ButtonOldHelp.gameObject).onClick = OnButtonOldHelpClicked;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        // Removing the handlers stops the buttons from calling into this popup after it has
        // closed.
        UIEventListener.Get(panel.ButtonNewHelp.gameObject).onClick = null;
        UIEventListener.Get(panel.ButtonNewFAQ.gameObject).onClick = null;
        UIEventListener.Get(panel.ButtonOldHelp.gameObject).onClick = null;
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void OnButtonNewHelpClicked(GameObject go)
    {
        DoHelp(true);
    }

    private void OnButtonNewFAQClicked(GameObject go)
    {
        DoFAQ(true);
    }

    private void OnButtonOldHelpClicked(GameObject go)
    {
        DoHelp(false);
    }

    private void DoHelp(bool isNew)
    {
        IxnelixHelpshift.Instance.ShowHelp(isNew);
    }

    private void DoFAQ(bool isNew)
    {
        IxnelixHelpshift.Instance.ShowFAQs(isNew);
    }
}
