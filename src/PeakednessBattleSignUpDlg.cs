/*
 * Runs the sign-up screen for the peakedness battle. It shows the registered kingdom count, the
 * sign-up countdown, the cheer-up currency count and a row of reward icons, and it lets an R5
 * member sign up or cancel. OnShow subscribes to the one-second tick and starts an information
 * load. Network callbacks only set _uiDirty, and the next Update redraws everything. Once
 * registration is over and the data reports RegisterEnd, the per-second UpdateTime closes this
 * dialog and opens the main battle dialog.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class PeakednessBattleSignUpDlg:Dialog
{
	[SerializeField]
	private UILabel _labelInformation;
	[SerializeField]
	private ItemIconRenderer _itemIcon;
	[SerializeField]
	private UIScrollView _scrollView;
	[SerializeField]
	private UIGrid _gridContainer;
	[SerializeField]
	private UIButton _buttonSignUp;
	[SerializeField]
	private UIButton _buttonCancel;
	[SerializeField]
	private UILabel _labelCurrencyCount;
	[SerializeField]
	private UILabel _labelSignUp;

	/// <summary>
	/// Clones of the _itemIcon template. Once this list holds any icon, UpdateRewardItems returns
	/// at once, so the reward row is built only once per dialog instance.
	/// </summary>
	private List<ItemIconRenderer> _allItemIcon = new List<ItemIconRenderer>();
	/// <summary>
	/// Set by network callbacks and cleared in Update, so the redraw happens on the next frame
	/// rather than inside the callback.
	/// </summary>
	private bool _uiDirty;
	public override void OnShow( UIControler.UIParameter orgParam )
	{
		base.OnShow( orgParam );
		// _itemIcon serves only as the template that reward icons are cloned from, so the template
		// itself stays hidden.
		_itemIcon.gameObject.SetActive (false);
		
		// Must stay paired with the removal in OnHide, or ticks would keep reaching a hidden
		// dialog.
		Oscillator.Instance.secondEvent += OnSecondTick;

		PeakednessBattlePayload.Instance.LoadInformation( () =>
		                                       {
			_uiDirty = true;
		});
		
		// Draws at once with whatever activity data is already held. The callback above triggers a
		// second redraw when the load finishes.
		UpdateUI();
	}
	
	public override void OnHide(UIControler.UIParameter orgParam)
	{
		Oscillator.Instance.secondEvent -= OnSecondTick;
		base.OnHide(orgParam);
	}
	
	protected void Update()
	{
		if (_uiDirty)
		{
			_uiDirty = false;
			UpdateUI();	
		}
	}
	
	protected void OnSecondTick(int delta)
	{
		UpdateTime();
	}
	
	protected void UpdateUI()
	{
		UpdateCurrencyCount ();
		UpdateTime ();
		UpdateRewardItems ();
	}

	protected PeakednessBattleActivityData ActivityData
	{
		get
		{
			return ActivityManager.Intance.PeakednessBattle;
		}
	}

	protected void UpdateSignUpState()
	{
		// Only one of the two buttons is visible at a time, chosen by whether the player's side is
		// already signed up.
		SignUpInformation info = ActivityData.SignUpInformation;
		_buttonCancel.gameObject.SetActive (info.AlreadySignUp);
		_buttonSignUp.gameObject.SetActive (!info.AlreadySignUp);
	}
	
	protected void UpdateCurrencyCount()
	{
		_labelCurrencyCount.text = PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount.ToString();
	}
	
	protected void UpdateTime()
	{
		SignUpInformation info = ActivityData.SignUpInformation;
		// Seconds left to register, taken from server time. For example, RegistEndTime 1000 with
		// server time 940 gives 60, which selects the countdown branch.
		long leftTime = ActivityData.RegistEndTime - NetServerTime.inst.ServerTimestamp;
		UpdateSignUpState ();

		if (leftTime > 0) 
		{
			Dictionary<string,string> para = new Dictionary<string, string> ();
			para.Add ("0", info.KingdomCount.ToString());
			para.Add ("1", Utils.FormatTime(leftTime, true, false, true));
			
			_labelInformation.text = ScriptLocalization.GetWithPara ("event_kingdom_conquest_join_status", para);
			_buttonCancel.isEnabled = true;
			_buttonSignUp.isEnabled = true;
		} 
		else
		{
			// Once registration has closed, the label counts down to the preliminaries match
			// instead, and both buttons are disabled.
			RoundData round = ActivityData.GetRoundData (RoundType.Preliminaries);
			long timeTo = round.MatchTime - NetServerTime.inst.ServerTimestamp;
			
			Dictionary<string,string> para = new Dictionary<string, string> ();
			para.Add ("0", Utils.FormatTime(timeTo, true, false, true));
			
			_labelInformation.text = ScriptLocalization.GetWithPara ("event_kingdom_conquest_kingdom_preparing_description", para);

			_buttonCancel.isEnabled = false;
			_buttonSignUp.isEnabled = false;
		}

		// Both conditions are needed: the countdown must have run out, and the data must report
		// RegisterEnd before the screen switches to the main dialog.
		if (leftTime <= 0 && info.RegisterEnd)
		{
			UIManager.inst.CloseDlg (null);
			
			UIManager.inst.OpenDlg("PeakednessBattle/PeakednessMainDlg",
			                       null,
			                       true, true, true);
		}
		
		// Checked after the branch above, so an active sign-up cooldown disables the sign-up
		// button even while registration is still open. The label then shows the seconds left, as
		// in "(12s)".
		if (info.SignUpCd > 0)
		{
			_labelSignUp.text = string.Format ("{0}({1}s)", ScriptLocalization.Get ("alliance_warfare_register", true), info.SignUpCd);
			_buttonSignUp.isEnabled = false;
		} else {
			_labelSignUp.text = ScriptLocalization.Get("alliance_warfare_register", true);
		}
	}
	
	protected void UpdateRewardItems()
	{
		if (_allItemIcon.Count > 0) return;

		foreach (ItemIconRenderer _iconItem in _allItemIcon) 
		{
			if (_iconItem)
			{
				UnityEngine.Object.DestroyImmediate (_iconItem.gameObject);
			}
		}
		_allItemIcon.Clear ();

		string reward_item_ids = ConfigManager.inst.DB_GameConfig.GetStringValue("anniversary_2_rewards_show", string.Empty);
		// The config value is a comma-separated list of item ids. Empty entries are dropped, and
		// ids unknown to the item table are skipped below.
		string[] item_list = reward_item_ids.Split (new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < item_list.Length; ++i)
		{
			ItemStaticInfo iteminfo = ConfigManager.inst.DB_Items.GetItem (item_list[i]);
			
			if (iteminfo == null)
				continue;
			
			GameObject iconObject = GameObject.Instantiate(_itemIcon.gameObject);
			// Passing false keeps the clone's local transform; scale and position are then reset
			// so the grid lays it out.
			iconObject.transform.SetParent (_gridContainer.transform, false);
			iconObject.transform.localScale = Vector3.one;
			iconObject.transform.localPosition = Vector3.zero;
			iconObject.gameObject.SetActive (true);

			ItemIconRenderer _item = iconObject.GetComponent<ItemIconRenderer>();
			_item.SetData (iteminfo.internalId, string.Empty, false);
			
			_allItemIcon.Add (_item);
		}
		_gridContainer.Reposition ();
		_scrollView.ResetPosition ();
	}
	
	public void OnButtonSignUpClicked()
	{
		// Only R5 members may sign up. Everyone else gets a toast and no request is sent.
		if (!Utils.IsR5Member ()) {
			UIManager.inst.toast.Show (ScriptLocalization.Get ("toast_alliance_warfare_only_leader", true), null);
			return;
		}
		
		SignUpInformation info = ActivityData.SignUpInformation;
		// Guards against clicks during the cooldown, which UpdateTime also shows by disabling the
		// button.
		if (info.SignUpCd > 0) 
		{
			return;
		}

		PeakednessBattlePayload.Instance.SendSignUpRequest(
			delegate( bool result )
			{
				if ( result )
				{
					UIManager.inst.toast.Show( ScriptLocalization.Get( "toast_alliance_warfare_registration_success", true ), null );
				}
				
				// Marked dirty whatever the result, so the buttons and labels redraw from the
				// updated data either way.
				_uiDirty = true;
			});
	}
	
	public void OnButtonCancelClicked()
	{
		if (!Utils.IsR5Member ()) {
			UIManager.inst.toast.Show (ScriptLocalization.Get ("toast_alliance_warfare_only_leader", true), null);
			return;
		}
		
		PeakednessBattlePayload.Instance.SendCancelSignUpRequest (
			delegate(bool result) {
				if (result) {
					UIManager.inst.toast.Show (ScriptLocalization.Get ("toast_alliance_warfare_registration_cancelled", true), null);
				}
				
				_uiDirty = true;
			});
	}
	
	public void OnButtonRewardClicked()
	{
		PeakednessBattlePayload.Instance.ShowPlogIntroductionPopup();
	}
	
	public void OnButtonShopClicked()
	{
		PeakednessBattlePayload.Instance.ShowCheerupShop();
	}
}
