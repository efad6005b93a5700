/*
 * Shows the phase before the war opens, with a countdown to RegisterStartTime. Unlike the other
 * states, it passes requestData on to base.Show. Its sign-up button sends no request.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using I2.Loc;

public class AllianceWarNotOpenState : AllianceWarBaseState
{
	const string REGISTER = "alliance_warfare_register";
	const string UNREGISTER = "alliance_warfare_register_cancel";
	const string NOT_OPEN_TOAST = "toast_alliance_warfare_not_open";
	const string PLEASE_WAIT = "alliance_warfare_not_open_yet";

	public UIButton signUpButton;
	public UILabel signUpLabel;
	public UILabel waitLabel;

	public override void Show(bool requestData)
	{
		base.Show(requestData);
	}

	public override void UpdateUI()
	{
		instruction.text = Utils.XLAT(INSTRUCTION);
		// Time left until registration opens; for example, a start of 3000 and a current time of
		// 2900 give 100.
		long countDown = allianceWarData.RegisterStartTime - NetServerTime.inst.ServerTimestamp;
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", Utils.FormatTime(countDown, true, true, true));
		state.text = ScriptLocalization.GetWithPara("alliance_warfare_unopened_status", para, true);
		signUpLabel.text = Utils.XLAT(REGISTER);
		waitLabel.text = Utils.XLAT(PLEASE_WAIT);
	}

	/// <summary>
	/// Only shows the not-open toast; nothing is registered.
	/// </summary>
	public void OnSignUpButtonPressed()
	{
		string notOpenStr = Utils.XLAT(NOT_OPEN_TOAST);
		UIManager.inst.toast.Show(notOpenStr);
	}

	public override void Hide()
	{
		base.Hide();
	}
}
