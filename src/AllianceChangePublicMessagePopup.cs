/*
 * Edits the alliance public announcement in a popup. It prefills the input, limits what may be
 * typed, sends the word-filtered text to the server and closes on success; the caller's callback
 * runs whenever the popup hides.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System;
using UI;

public class AllianceChangePublicMessagePopup : Popup {

    public UILabel title;
    public UILabel tip1;
    public UILabel tip2;

    public UILabel mottonLabel;
    public UIInput inputLabel;
    public UIButton confirmBtn;
    public class Parameter : PopupParameter
    {
        public Action publicMessageChangeCallBack;
        public string originalAnnouncement = string.Empty;
    }

    private Action publicMessageChangeCallBack;
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter parameter = orgParam as Parameter;
        // The argument must be a Parameter; any other type makes the cast null, and reading its
        // fields then throws.
        publicMessageChangeCallBack = parameter.publicMessageChangeCallBack;

        inputLabel.value = parameter.originalAnnouncement;
        UIInput.OnValidate validator = InputValidator;
        inputLabel.onValidate = validator;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (publicMessageChangeCallBack != null)
        {
            // Runs on every hide, whether the text was sent or the popup was simply closed.
            publicMessageChangeCallBack();
        }
    }

    public void OnConfirmBtnClick()
    {
        Hashtable ht = new Hashtable();
        ht.Add("uid", PlayerData.inst.uid);
        // The text is taken from mottonLabel and passed through IllegalWordsUtils.Filter before
        // sending.
        ht.Add("content", IllegalWordsUtils.Filter(mottonLabel.text));

        MessageHub.inst.GetPortByAction("Alliance:updateAnnouncement").SendRequest(ht, UpdageAnnouncementCallback);
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void UpdageAnnouncementCallback(bool ret, object data)
    {
        if (ret)
        {
            // Closes only when the request succeeded, so the popup stays open after a failure.
            OnCloseBtnClick();
        }
    }

    private char InputValidator(string text, int charIndex, char addedChar)
    {

        byte[] outputb = System.Text.Encoding.UTF8.GetBytes(text);
        // Counts UTF-8 bytes of the current text, not characters: 50 three-byte characters reach
        // 150 and block further input, while 149 ASCII characters still accept one more. Returning
        // '\0' drops the typed character, and newlines are always dropped.
        if (outputb.Length >= 150)
        {
            return '\0';
        }
        else
        {
            if (addedChar == '\n')
            {
                return '\0';
            }
            else
            {
                return addedChar;
            }
        }
    }
}
