/*
 * Runs the magic phase UI: the play button, the animation toggle, and the card list popup. A play
 * click checks CanPlay, locks the buttons, sets the manager state to CardRotating, and calls
 * RequestPlay. Its callback either animates the machine to a stop or shows the result instantly,
 * then OnMagicEnd moves the state to ActorMoving with the result values. OnMagicStateChanged
 * reacts to that state by unlocking the buttons, queuing rewards and spent items for the
 * collection animation, refreshing the cost, and opening the end or announce popups. Init and
 * Dispose must be called in pairs, so the event subscriptions are added and removed together.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestinySealMagicView : MonoBehaviour
{
	public DestinySealMagicMachine magicMachine;
	public UILabel labelPlayTips;
	public UIButton buttonAnim;
	public UISprite spriteCheck;
	public UIButton buttonCard;
	public UIButton buttonPlay;
	public UILabel labelPlay;
	public UITexture texPlay;

	public void Init()
	{
		DB.DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
		DestinySealManager.Instance.OnMagicStateChanged += OnMagicStateChanged;
		UIEventListener.Get(buttonCard.gameObject).onClick = OnButtonCardClick;
		UIEventListener.Get(buttonPlay.gameObject).onClick = OnButtonPlayClick;
		UIEventListener.Get(buttonAnim.gameObject).onClick = OnButtonAnimClick;

		magicMachine.Init();
	}

	public void Dispose()
	{
		magicMachine.Dispose();
		DB.DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
		DestinySealManager.Instance.OnMagicStateChanged -= OnMagicStateChanged;
		UIEventListener.Get(buttonCard.gameObject).onClick = null;
		UIEventListener.Get(buttonPlay.gameObject).onClick = null;
		UIEventListener.Get(buttonAnim.gameObject).onClick = null;
	}

	public void SetData()
	{
		labelPlayTips.text = string.Empty;
		// The check mark is shown when animation is off, which is the inverse of PlayAnim.
		spriteCheck.gameObject.SetActive(!DestinySealManager.Instance.PlayAnim);
		magicMachine.Reset();

		UpdateEnergyCost();
	}

	private void OnButtonAnimClick(GameObject go)
	{
		DestinySealManager.Instance.PlayAnim = !DestinySealManager.Instance.PlayAnim;
		spriteCheck.gameObject.SetActive(!DestinySealManager.Instance.PlayAnim);
	}

	private void OnButtonCardClick(GameObject go)
	{
		int maxNum = DestinySealManager.Instance.GetCurrentCardNum();

		// Passes the full image list along with the current card count, so the popup can tell
		// which cards are within the current count.
		UI.UIManager.inst.OpenPopup("Activity/DestinySeal/DestinySealCardPopup", new DestinySealCardPopup.Parameter()
		{
			ImageList = magicMachine.Config.CardImageList,
			MaxNum = maxNum
		});
	}

	private void OnButtonPlayClick(GameObject go)
	{
		// When CanPlay fails, only a message box opens, and its button leads to the store dialog.
		if (!DestinySealManager.Instance.CanPlay())
		{
			MessageBoxWith1Button.Parameter popContent = new MessageBoxWith1Button.Parameter();
			popContent.Title = I2.Loc.ScriptLocalization.Get("tavern_destiny_insufficient_items_title", true);
			popContent.Content = I2.Loc.ScriptLocalization.Get("tavern_destiny_insufficient_items_description", true);
			popContent.Okay = I2.Loc.ScriptLocalization.Get("id_uppercase_get_more", true);
			popContent.OkayCallback = () =>
			{
				OperationTrace.TraceClick(ClickArea.DestinySealPlayGetMoreFromIap, null);

				UI.UIManager.inst.OpenDlg(UI.UIManager.DialogType.IAPStoreDialog, null, true, true, true);
			};

			UI.UIManager.inst.OpenPopup("MessageBoxWith1Button", popContent);
			return;
		}

		// The buttons stay disabled until OnMagicStateChanged receives ActorMoving with a
		// parameter.
		buttonAnim.isEnabled = false;
		buttonPlay.isEnabled = false;

		labelPlayTips.text = string.Empty;
		DestinySealManager.Instance.SetMagicState(DestinySealManager.PlayState.CardRotating, null);
		AudioManager.Instance.PlaySound("sfx_city_casino_shuffle", false);
		long step = DestinySealManager.Instance.GetCurrentStep() + 1;

		if (DestinySealManager.Instance.PlayAnim)
		{
			magicMachine.StartRotating(step);
			DestinySealManager.Instance.RequestPlay((sameCardNum, spendItemNum, isEnd) =>
			{
				// OnMagicEnd runs only after the third card has stopped, so the reward flow waits
				// for the animation.
				magicMachine.StopRotating((int)sameCardNum, () => { OnMagicEnd(sameCardNum, spendItemNum, isEnd); });
			});
		}
		else
		{
			magicMachine.InstantStartRotating();
			DestinySealManager.Instance.RequestPlay((sameCardNum, spendItemNum, isEnd) =>
			{
				// Without animation, the result and OnMagicEnd follow at once inside the same
				// callback.
				magicMachine.InstantEndRotating(step, (int)sameCardNum);
				OnMagicEnd(sameCardNum, spendItemNum, isEnd);
			});
		}
	}

	private void OnMagicEnd(long sameCardNum, long spendItemNum, bool isEnd)
	{
		DestinySealManager.Instance.SetMagicState(DestinySealManager.PlayState.ActorMoving,
			new DestinySealManager.PlayStateParam() { sameCardNum = sameCardNum, spendItemNum = spendItemNum, isEnd = isEnd });

		// Clamping chooses the localization key suffix. For example, 0 becomes 1, 2 stays 2, and 5
		// becomes 3.
		int sameNum = Mathf.Clamp((int)sameCardNum, 1, 3);
		labelPlayTips.text = Utils.XLAT("tavern_destiny_seal_steps_description") + Utils.XLAT(string.Format("tavern_destiny_seal_steps_{0}_description", sameNum));
	}

	private void OnMagicStateChanged(DestinySealManager.PlayState state, DestinySealManager.PlayStateParam param)
	{
		// Only ActorMoving with a non-null parameter is handled here, so other state changes leave
		// the buttons locked.
		if ((state != DestinySealManager.PlayState.ActorMoving) || param == null)
			return;

		buttonPlay.isEnabled = true;
		buttonAnim.isEnabled = true;
		// Clearing first keeps entries queued by an earlier collection from being shown again.
		RewardsCollectionAnimator.Instance.Clear();

		List<long> list = DestinySealManager.Instance.Data.NewRewardDic;
		for (int i = 0; i < list.Count; ++i)
		{
			long itemInternalID = list[i];
			// Each id is resolved through the DestinySealMain config to an item and a count, and
			// that item's image is what gets animated.
			DestinySealMainInfo info = ConfigManager.inst.DB_DestinySealMain.GetInfo(itemInternalID);
			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.ItemID);
			ItemRewardInfo.Data tempData = RewardsCollectionAnimator.Instance.GetIRID(itemInfo.ImagePath, (int)info.Number);
			RewardsCollectionAnimator.Instance.items.Add(tempData);
		}

		// The spent item is added to the animation only when the play actually consumed something.
		if (param.spendItemNum > 0L)
		{
			DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(groupInfo.SpendItemID);
			ItemRewardInfo.Data tempData = RewardsCollectionAnimator.Instance.GetIRID(itemInfo.ImagePath, (int)param.spendItemNum);
			RewardsCollectionAnimator.Instance.items.Add(tempData);
		}

		RewardsCollectionAnimator.Instance.CollectItems(true);

		UpdateEnergyCost();

		if (param.isEnd)
		{
			UI.UIManager.inst.OpenPopup("Activity/DestinySeal/DestinySealEndPopup", null);
		}

		// Three matching cards also open the announce popup, alongside the end popup if both
		// apply.
		if (param.sameCardNum >= 3L)
		{
			UI.UIManager.inst.OpenPopup("Activity/DestinySeal/DestinySealAnnouncePopup", null);
		}
	}

	private void UpdateEnergyCost()
	{
		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		if (groupInfo == null)
			return;

		long requireCount = DestinySealManager.Instance.GetCurrentEnergyCost();
		long itemCount = ItemBag.Instance.GetItemCount(groupInfo.SpendItemID);
		labelPlay.text = requireCount.ToString();
		// The cost turns red when the bag holds fewer spend items than the current cost.
		labelPlay.color = itemCount >= requireCount ? Utils.GetColorFromHex(0xF4B52D) : Color.red;

		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(groupInfo.SpendItemID);
		BuilderFactory.Instance.HandyBuild(texPlay, itemInfo.ImagePath, null, true, true, string.Empty);
	}

	private void OnItemDataChanged(long itemID)
	{
		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(groupInfo.SpendItemID);

		// Compares against the spend item's internalId, so changes to other items leave the cost
		// label alone.
		if (itemID == itemInfo.internalId)
		{
			UpdateEnergyCost();
		}
	}
}
