/*
 * A contact-us popup whose help action closes the popup and opens the FAQ screen through
 * AccountManager, and does nothing in the editor.
 */
using UnityEngine;
using I2.Loc;
using DG.Tweening;
using UI;

public class SettingContactUsPopup : Popup
{

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnOpenHelpShift()
    {
        if (Application.isEditor)
        {
            return;
        }
        
        UIManager.inst.ClosePopup(ID);
        //打开全局FAQs
        AccountManager.Instance.ShowFASQs();
    }

}
