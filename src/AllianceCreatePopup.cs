/*
 * Alliance creation popup. Each name edit cancels any pending check, normalises the name and
 * checks its UTF-8 byte length. Names in range are sent for an availability check after a
 * half-second pause, and only a positive reply sets m_NameOkay, which Update copies into both
 * create buttons every frame. City level decides which of the two create buttons is shown.
 * Creating filters the motto, calls AllianceManager and, on success, shows a toast with the new
 * alliance's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using UI;
using DB;
using I2.Loc;


public class AllianceCreatePopup : UI.Popup
{	
	public UILabel m_NameCount;
	public UILabel m_NameTip;
	public UIInput m_NameInput;
	public UISprite m_NameStatus;
	public SpriteAnimation m_NameBusyIcon;
	public UIInput m_MessageInput;
	public UIButton m_CreateButton;
    public UIButton m_CreateGoldButton;

    public UILabel m_GoldTip;

	private bool m_NameOkay;
	private IEnumerator m_NameCoroutine;
	private string m_CheckingName;

	public override void OnShow(UIControler.UIParameter orgParam)
	{		
		base.OnShow (orgParam);

		ResetNameTip ();
		m_NameStatus.spriteName = string.Empty;
		m_NameBusyIcon.gameObject.SetActive (false);
		m_NameOkay = false;
		m_CreateButton.isEnabled = false;
        m_CreateGoldButton.isEnabled = false;

		m_NameInput.onValidate = Utils.AllianceNameValidator;
		m_NameInput.defaultText = ScriptLocalization.Get( "alliance_name_placeholder", true );

		m_MessageInput.defaultText = ScriptLocalization.Get( "alliance_no_motto_description", true );
		m_MessageInput.onValidate = InputValidator;
        UpdateCreateButton();
    }

	public void OnClosePopupClick()
	{
		UIManager.inst.ClosePopup (ID);
	}

	public void OnCreateClick()
	{
		if (IllegalWordsUtils.WarningIllegalWords (m_NameInput.value))
			return;
		// Creation stops here when the name holds illegal words. The motto is filtered rather than
		// blocked, and an empty motto is sent as an empty string.
		AllianceManager.Instance.CreateAlliance(m_NameInput.value, string.Empty, string.IsNullOrEmpty(m_MessageInput.value) ? string.Empty : IllegalWordsUtils.Filter(m_MessageInput.value), Language.Instance.GetAllianceLanguage(), 0, false, "0", CreateAllianceCallback);
	}

	private void CreateAllianceCallback(bool ret, object data)
	{
		// The popup and the current dialog both close whether creation succeeded or failed.
		OnClosePopupClick ();
		UIManager.inst.CloseDlg ();

		if (ret)
		{
			// On success, the new alliance is read from the local DB by the player's alliance id
			// to get its name for the toast.
			AllianceData data1 = DBManager.inst.DB_Alliance.Get (PlayerData.inst.allianceId);
			Dictionary<string, string> paras = new Dictionary<string, string>();
			paras["Alliance_Name"] = data1.allianceName;
			ToastData toastData = ConfigManager.inst.DB_Toast.GetData("toast_alliance_create");
			ToastArgs toastArgs = new ToastArgs(toastData, paras);
			ToastManager.Instance.AddToast("BASIC_TOAST", toastArgs);
		}
	}

	public void OnNameInputChanged()
	{
		m_NameBusyIcon.gameObject.SetActive (false);
		m_NameStatus.spriteName = string.Empty;
		m_NameOkay = false;
		m_CheckingName = null;

		if (m_NameCoroutine != null) {
			StopCoroutine (m_NameCoroutine);
			m_NameCoroutine = null;
		}

		string name = m_NameInput.value.Trim ();
		// Square brackets become full-width ones of 3 UTF-8 bytes each, so "[A]" counts as 7
		// bytes.
		name = name.Replace ("[", "【");
		name = name.Replace ("]", "】");
		name = name.Replace ("\n", string.Empty);

		byte[] bytes = Encoding.UTF8.GetBytes (name);
		m_NameCount.text = string.Format ("{0}/20", bytes.Length);

		// The allowed range is 3 to 20 bytes: "AB" (2 bytes) fails, while three CJK characters (9
		// bytes) go on to the server check.
		if (bytes.Length < 3 || bytes.Length > 20) {
			m_NameStatus.spriteName = "red_cross";
			SetNameError (Utils.XLAT("alliance_settings_change_name_conditions"));
		} else {
			m_CheckingName = name;
			StartCoroutine (m_NameCoroutine = WaitAndCheckName (name));
		}
	}

	private IEnumerator WaitAndCheckName(string newName)
	{
		m_NameBusyIcon.gameObject.SetActive (true);
		m_NameBusyIcon.RebuildSpriteList ();

		// pause a bit before checking, to wait for player to input full name
		yield return new WaitForSeconds (0.5f);

		Hashtable htRequest = new Hashtable ();
		htRequest.Add ("name", newName);
		// A reply for a name that is no longer m_CheckingName is dropped, so a slow answer for
		// older text cannot mark the current name as available.
		MessageHub.inst.GetPortByAction ("Alliance:checkAllianceNameAvailable").SendLoader (htRequest, (ret, data) => {
			if (newName == m_CheckingName)
				CheckNameCallback (ret, data);
		}, true);

		m_NameCoroutine = null;
	}

	private void CheckNameCallback(bool ret, object data)
	{
		// This guards against a reply that arrives while _state reports invalid states.
		if (_state.isStatesInvalid)
		{
			return;
		}
		
		m_NameBusyIcon.gameObject.SetActive (false);

		if (ret) {
			m_NameOkay = true;
			m_NameStatus.spriteName = "green_tick";
			ResetNameTip ();
		} else {
			m_NameOkay = false;
			m_NameStatus.spriteName = "red_cross";
			SetNameError (Utils.XLAT("alliance_create_name_reminder"));
		}
	}

	void ResetNameTip()
	{
		m_NameTip.text = ScriptLocalization.Get ("alliance_name_conditions", true);
		m_NameTip.color = new Color (0.69411767F, 0.69411767F, 0.69411767F, 1);
	}

	void SetNameError(string errmsg)
	{
		m_NameTip.text = errmsg;
		m_NameTip.color = Color.red;
	}


	void Update()
	{
        m_CreateButton.isEnabled = m_NameOkay;
        m_CreateGoldButton.isEnabled = m_NameOkay;
    }

    void UpdateCreateButton()
    {
        CityData cityData = PlayerData.inst.playerCityData;
        // At level 6 or higher the plain create button is shown; at lower levels the gold button
        // and its tip are shown instead.
        bool hasToCreateCheck = cityData.level >= 6 ? true : false;
        m_CreateButton.gameObject.SetActive(hasToCreateCheck);
        m_CreateGoldButton.gameObject.SetActive(!hasToCreateCheck);
        m_GoldTip.gameObject.SetActive(!hasToCreateCheck);
    }

    char InputValidator(string text, int charIndex, char addedChar)
    {
		// The byte check runs on the text before the new character is added, so typing stops once
		// the motto passes 300 UTF-8 bytes. Newlines are always refused.
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes( text );
		if( bytes.Length > 300 )
		{
			return '\0';
		}

		if (addedChar == '\n')
		{
			return '\0';
		}

		return addedChar;
    }


}
