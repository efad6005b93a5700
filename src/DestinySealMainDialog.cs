/*
 * Hosts the step, selection and magic views and switches between them according to the manager's
 * current State. OnShow hides the subviews, wires up events, and only after RequestGetMyInfo
 * returns does it activate and Init the views and run Refresh. Refresh chooses the visible view
 * and runs DoRefresh, either at once or after the step view's start animation, with
 * TransparentMask shown in between. OnHide disposes the views and removes every handler added in
 * OnShow.
 */
using UnityEngine;

public class DestinySealMainDialog : UI.Dialog
{
	/// <summary>
	/// Other code can set this flag so the get-more popup opens once after the next data load, and
	/// the flag is cleared when used.
	/// </summary>
	public static bool OpenIAP = false;

	public string HELP_ID = "help_destiny_seal";
	public float AnimDuration = 1.0f;

	public GameObject TransparentMask;
	public UIButton buttonHelp;
	public UITexture texItem;
	public UILabel labelEnergy;
	public UIButton buttonMoreEnergy;
	public GameObject goGetMoreNotify;
	public DestinySealStepView stepView;
	public DestinySealRewardSelectView selectView;
	public DestinySealMagicView magicView;

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		if (groupInfo != null)
		{
			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(groupInfo.SpendItemID);
			BuilderFactory.Instance.HandyBuild(texItem, itemInfo.ImagePath, null, true, true, string.Empty);
		}

		TransparentMask.SetActive(false);
		stepView.gameObject.SetActive(false);
		selectView.gameObject.SetActive(false);
		magicView.gameObject.SetActive(false);
		goGetMoreNotify.gameObject.SetActive(false);

		UIEventListener.Get(buttonMoreEnergy.gameObject).onClick = OnGetMoreClick;
		UIEventListener.Get(buttonHelp.gameObject).onClick = OnHelpClick;
		DB.DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
		DestinySealManager.Instance.OnRequestClaim += OnRequestClaim;
		DestinySealManager.Instance.OnMagicDataStart += OnMagicDataStart;
		DestinySealManager.Instance.OnMagicDataReset += OnMagicDataReset;
		// The views are initialized only after the info request completes, so their first SetData
		// works on loaded data.
		DestinySealManager.Instance.RequestGetMyInfo(() =>
		{
			stepView.gameObject.SetActive(true);
			selectView.gameObject.SetActive(true);
			magicView.gameObject.SetActive(true);
			stepView.Init();
			selectView.Init();
			magicView.Init();

			Refresh(false);

			if (OpenIAP)
			{
				OpenIAP = false;
				UI.UIManager.inst.OpenPopup("Activity/DestinySeal/DestinySealGetMorePopup", null);
			}
		});
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);

		stepView.Dispose();
		selectView.Dispose();
		magicView.Dispose();
		DB.DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
		DestinySealManager.Instance.OnRequestClaim -= OnRequestClaim;
		DestinySealManager.Instance.OnMagicDataStart -= OnMagicDataStart;
		DestinySealManager.Instance.OnMagicDataReset -= OnMagicDataReset;
		UIEventListener.Get(buttonMoreEnergy.gameObject).onClick = null;
		UIEventListener.Get(buttonHelp.gameObject).onClick = null;
	}

	private void OnItemDataChanged(long itemID)
	{
		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();

		// Refreshes the energy label only when the changed item is the spend item.
		if (groupInfo.SpendItemID == itemID)
		{
			RefreshItemCount(itemID);
		}
	}

	private void OnRequestClaim()
	{
		goGetMoreNotify.SetActive(DestinySealManager.Instance.CheckCanGetMore());
	}

	private void OnMagicDataStart()
	{
		// A new magic round refreshes with the step animation, while a reset switches views
		// immediately.
		Refresh(true);
	}

	private void OnMagicDataReset()
	{
		Refresh(false);
	}

	private void Refresh(bool anim)
	{
		// The mask stays up until the animation callback clears it.
		if (anim)
			TransparentMask.SetActive(true);

		// The state is read before the animation, so the callback shows the view for the state at
		// the time of the request.
		DestinySealManager.State state = DestinySealManager.Instance.GetCurrentState();
		if (DestinySealManager.Instance.CheckFinished())
		{
			// The end popup opens right away on both the animated and the immediate path.
			UI.UIManager.inst.OpenPopup("Activity/DestinySeal/DestinySealEndPopup", null);
		}

		if (anim)
		{
			stepView.PlayStartAnim(AnimDuration, () =>
			{
				Utils.SetActive(selectView.gameObject, state == DestinySealManager.State.Selection);
				Utils.SetActive(magicView.gameObject, state == DestinySealManager.State.Magic);
				TransparentMask.SetActive(false);

				DoRefresh(state);
			});
		}
		else
		{
			Utils.SetActive(selectView.gameObject, state == DestinySealManager.State.Selection);
			Utils.SetActive(magicView.gameObject, state == DestinySealManager.State.Magic);

			DoRefresh(state);
		}
	}

	private void DoRefresh(DestinySealManager.State state)
	{
		stepView.SetData(state);
		if (state == DestinySealManager.State.Selection)
		{
			selectView.SetData(ActivityManager.Intance.DestinySealData.GroupID, 2);
		}
		else if (state == DestinySealManager.State.Magic)
		{
			magicView.SetData();
		}

		// With no argument, the default -1 refreshes the energy label whatever item changed.
		RefreshItemCount();

		goGetMoreNotify.SetActive(DestinySealManager.Instance.CheckCanGetMore());
	}

	private void RefreshItemCount(long itemID = -1)
	{
		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		if (groupInfo == null)
			return;

		// itemID is -1 on a full refresh, or the changed item from OnItemDataChanged.
		if (itemID == -1 || itemID == groupInfo.SpendItemID)
		{
			long energyCount = ItemBag.Instance.GetItemCount(groupInfo.SpendItemID);
			labelEnergy.text = energyCount.ToString();
		}
	}

	private void OnGetMoreClick(GameObject go)
	{
		UI.UIManager.inst.OpenPopup("Activity/DestinySeal/DestinySealGetMorePopup", null);
	}

	private void OnHelpClick(GameObject go)
	{
		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		// These two values fill the help text placeholders keyed "0" and "1".
		string param1 = groupInfo.GetItemRechargeGold.ToString();
		string param2 = groupInfo.GetItemRechargeNum.ToString();

		UI.UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
		{
			id = HELP_ID,
			descParam = new System.Collections.Generic.Dictionary<string, string>()
			{
				{ "0", param1 },
				{ "1", param2 },
			}
		});
	}

	/// <summary>
	/// Makes both views visible, gives them starting alphas, and tweens the view matching the state
	/// toward 1 and the other toward 0 over AnimDuration.
	/// </summary>
	void SlideAnim(DestinySealManager.State state)
	{
		magicView.gameObject.SetActive(true);
		selectView.gameObject.SetActive(true);

		if (state == DestinySealManager.State.Magic)
		{
			magicView.GetComponent<UIPanel>().alpha = 0.0f;
			selectView.GetComponent<UIPanel>().alpha = 1.0f;

			TweenAlpha.Begin(magicView.gameObject, AnimDuration, 1.0f, 0.0f);
			TweenAlpha.Begin(selectView.gameObject, AnimDuration, 0.0f, 0.0f);
		}
		else
		{
			magicView.GetComponent<UIPanel>().alpha = 1.0f;
			selectView.GetComponent<UIPanel>().alpha = 0.0f;

			TweenAlpha.Begin(magicView.gameObject, AnimDuration, 0.0f, 0.0f);
			TweenAlpha.Begin(selectView.gameObject, AnimDuration, 1.0f, 0.0f);
		}
	}
}
