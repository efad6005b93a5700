/*
 * A yes/no popup for confirming a speedup. InitUI wires the three buttons and stores the yes
 * callback. Every button closes the popup, and only yes then runs the callback, if one was given.
 */
using System;
using UnityEngine;

public class SpeedupConfimPopup : PopupBase
{
    public UIButton closeBtn;
    public UIButton yesBtn;
    public UIButton noBtn;

    Action yes = null;

	public void InitUI(Action yes)
    {
        closeBtn.onClick.Add(new EventDelegate(OnCloseBtnClicked));
        yesBtn.onClick.Add(new EventDelegate(OnYesBtnClicked));
        noBtn.onClick.Add(new EventDelegate(OnNoBtnClicked));
        this.yes = yes;
    }

    void OnCloseBtnClicked()
    {
        base.Close();
    }

    void OnYesBtnClicked()
    {
			// The popup closes first, then the stored callback runs.
			base.Close();
            if (yes != null)
                yes();
    }
    
    void OnNoBtnClicked()
    {
        base.Close();
    }
}
