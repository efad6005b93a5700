/*
 * Shows the matching phase with a status text and the round's fight start time, and waits for the
 * server's grouping-finished push. Show registers the push handler and Hide removes it; when the
 * push arrives, the state requests fresh data with RequestData(true).
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class AllianceWarMatchState : AllianceWarBaseState
{
    const string STATE_DIS = "alliance_warfare_matching_status_description";
	public UILabel stateDisLabel;
	public UILabel allianceWarStartTimeLabel;

	public override void Show(bool requestData)
	{
		base.Show(false);
		AddEventHandler();
	}

	
	public override void Hide()
	{
		base.Hide();
		RemoveEventHandler();
	}

	public override void UpdateUI()
	{
		instruction.text = Utils.XLAT(INSTRUCTION);
		state.text = Utils.XLAT("alliance_warfare_matching_status");

		stateDisLabel.text = Utils.XLAT(STATE_DIS);

        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", Utils.FormatTimeYYYYMMDDHHMMSS(ActivityManager.Intance.allianceWar.FightStartTime, "-"));
        allianceWarStartTimeLabel.text = ScriptLocalization.GetWithPara("alliance_warfare_this_round_opens_description", para, true);
	}

	void OnGroupingFinished(object result)
	{
		// Fetches the war data again once grouping is reported finished.
		RequestData(true);
	}

    void AddEventHandler()
    {
        // The same handler is removed in RemoveEventHandler, so Show and Hide must stay paired to
        // avoid double handling.
        MessageHub.inst.GetPortByAction("ac_grouping_finished").AddEvent(OnGroupingFinished);
    }

    void RemoveEventHandler()
    {
        MessageHub.inst.GetPortByAction("ac_grouping_finished").RemoveEvent(OnGroupingFinished);
    }
}
