/*
 * Shows the state for an alliance that did not get registered, with a countdown to CloseTime and a
 * fixed notice.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class AllianceWarSignUpFailedState : AllianceWarBaseState
{
	const string SIGNUP_FAILED = "alliance_warfare_unregistered_notice";

	public UILabel failedDescription;

	public override void Show(bool requestData)
	{
		base.Show(false);
	}

	public override void UpdateUI()
	{
		// Time left until CloseTime; for example, 900 - 600 gives 300.
		long countDown = allianceWarData.CloseTime - NetServerTime.inst.ServerTimestamp;
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", Utils.FormatTime(countDown, true, true, true));
		state.text = ScriptLocalization.GetWithPara("event_alliance_war_sign_up_failed", para, true);

		instruction.text = Utils.XLAT(INSTRUCTION);
		failedDescription.text = Utils.XLAT(SIGNUP_FAILED);
	}

	public override void Hide()
	{
		base.Hide();
	}
}
