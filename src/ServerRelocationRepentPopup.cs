/*
 * Popup for returning to the previous kingdom during the repent window. OnShow labels the confirm
 * button with LastWorldID and shows each of the four repent conditions as achieved or not. It also
 * wires the buttons and subscribes to a per-second tick that updates the countdown; OnHide undoes
 * the wiring and the subscription. Confirm re-checks the conditions, then hands over to the
 * confirmation popup in repent mode.
 */
using UnityEngine;
using UI;

public class ServerRelocationRepentPopup : Popup 
{
	public UILabel LabelTime;
	public UILabel LabelCondition;
	public UIButton ButtonConfirm;
	public UILabel LabelButtonConfirm;
	public UIButton ButtonCancel;

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		LabelButtonConfirm.text = Utils.XLAT("event_relocate_return_to_button", "0", "#" + PlayerData.inst.userData.LastWorldID);

		bool checkAlliance = ServerRelocationManager.Instance.CheckAlliance();
		bool checkKingdom = ServerRelocationManager.Instance.CheckKingdom();
		bool checkMarch = ServerRelocationManager.Instance.CheckMarch();
		bool checkAcution = ServerRelocationManager.Instance.CheckAuction();

		// These are the same four checks CheckRepentConditions runs. They are evaluated once per
		// show and are not refreshed by the tick.
		LabelCondition.text = Utils.XLAT("event_relocate_no_alliance_now_name",
			"0", checkAlliance ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"),
			"1", checkKingdom ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"),
			"2", checkMarch ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"),
			"3", checkAcution ? Utils.XLAT("event_relocate_confirm_achieved_status") : Utils.XLAT("event_relocate_confirm_not_achieved_status"));

		UIEventListener.Get(ButtonConfirm.gameObject).onClick = OnConfirmClick;
		UIEventListener.Get(ButtonCancel.gameObject).onClick = OnCancelClick;
		Oscillator.Instance.secondEvent += OnSecond;
		// Called once directly, so the time label and button state are set before the first tick
		// arrives.
		OnSecond(0);
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);
		UIEventListener.Get(ButtonConfirm.gameObject).onClick = null;
		UIEventListener.Get(ButtonCancel.gameObject).onClick = null;
		// The tick source may already be gone during teardown, so the unsubscription is guarded.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

	public void OnCloseBtnClicked()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void OnConfirmClick(GameObject go)
	{
		// Without a go-back time, the click does nothing and the popup stays open.
		if (ServerRelocationManager.Instance.GetRepentTime() <= 0)
		{
			return;
		}

		// On failure CheckRepentConditions has already shown its alert, and this popup stays open.
		if (!ServerRelocationManager.Instance.CheckRepentConditions())
			return;
		UIManager.inst.ClosePopup(ID);

		UIManager.inst.OpenPopup("Activity/Relocation/ServerRelocationConfirmPopup",
		                         new ServerRelocationConfirmPopup.Parameter{ IsRepent = true });
	}

	private void OnCancelClick(GameObject go)
	{
		UIManager.inst.ClosePopup(ID);
	}

    private void OnSecond(int second)
    {
		// Clamped at zero, so a passed deadline shows zero time. For example, goBackTime 1000 at
		// server time 940 gives 60 seconds.
		long diff = System.Math.Max(0L, ServerRelocationManager.Instance.GetRepentTime() - NetServerTime.inst.ServerTimestamp);
        LabelTime.text = Utils.XLAT("event_relocate_return_time_status") + Utils.FormatTime(diff, true, false, true);

        // Once the countdown reaches zero the confirm button is disabled. Nothing in this popup
        // enables it again.
        if (diff <= 0)
        {
            ButtonConfirm.isEnabled = false;
        }
    }
}
