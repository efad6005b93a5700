/*
 * Lets the player edit their motto (signature) in a popup. InitUI loads the stored signature into
 * the input and the label and installs the character validator. Confirm sends the filtered label
 * text to the server and closes the popup only on success. The close callback from the Parameter
 * is called by the close handler and by OnHide.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Globalization;
using DB;
using UI;

public class PlayerProfileChangeMottoPopup : Popup
{
    public UILabel title;
    public UILabel tip1;
    public UILabel tip2;
    public UILabel mottonLabel;
    public UIInput inputLabel;

    public UIButton confirmBtn;
    private System.Action closeCallBack;
    public class Parameter : PopupParameter
    {
        public System.Action closeCallBack;
    }
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The popup must be opened with a Parameter; any other parameter type makes this cast
        // throw.
        closeCallBack = ((Parameter)orgParam).closeCallBack;
        InitUI();
    }
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (closeCallBack != null)
        {
            closeCallBack();
        }
    }

    public void InitUI()
    {
        inputLabel.value = mottonLabel.text = DBManager.inst.DB_User.Get(PlayerData.inst.uid).signature;
        inputLabel.onValidate = InputValidator;
    }

    public void OnConfirmBtnClick()
    {
        Hashtable param = new Hashtable();
        param.Add("uid", PlayerData.inst.uid);
        // The label text goes through IllegalWordsUtils.Filter before it is sent.
        param.Add("signature", IllegalWordsUtils.Filter(mottonLabel.text));
        MessageHub.inst.GetPortByAction("player:updateSignature").SendRequest(param, UpdageSignatureCallback);
    }

    public void OnCloseBtnClick()
    {
		if (closeCallBack != null)
		{
			closeCallBack();
		}
        UIManager.inst.ClosePopup(ID);
    }

    void UpdageSignatureCallback(bool ret, object data)
    {
        if (ret)
        {
            // Only a successful update closes the popup; on failure it stays open.
            OnCloseBtnClick();
        }
    }


    private char InputValidator(string text, int charIndex, char addedChar)
    {
        // The limit is 25 UTF-8 bytes of the current value plus the new character, not 25
        // characters; e.g. ASCII allows 25 characters, while three-byte CJK characters allow 8.
        byte[] textBytes = Encoding.UTF8.GetBytes(inputLabel.value + addedChar);
        bool tempFlag = textBytes.Length <= 25;
        if (isValidateCharacter(addedChar) && tempFlag)
        {
            return addedChar;
        }
        // Returning '\0' rejects the typed character.
        return '\0';
    }

    private bool isValidateCharacter(char codePoint)
    {
        bool isEnter = codePoint.ToString() == "\n";
        // Rejects newlines and surrogate halves, so characters outside the Basic Multilingual
        // Plane, such as most emoji, cannot be typed.
        return CharUnicodeInfo.GetUnicodeCategory(codePoint) != UnicodeCategory.Surrogate&&!isEnter;
    }
}
