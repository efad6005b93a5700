/*
 * Drives a casino card-picking screen. On show it takes a chest id, the opened cells and a shuffle
 * flag either from the caller's parameter or from a casino:getChest request. It fills each card
 * slot from the chest's reward config and replays any cells already opened. Tapping a card sends
 * casino:openCell and reveals the reward config the server names on that slot, and the number of
 * opened cards sets the runestone cost of the next one. Multiplier cards build up a product that
 * the next live item card uses as its collected count. Shared fields carry this state between
 * server callbacks, and OnHide resets them so a later OnShow starts clean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class CasinoPickCardDlg : Dialog
{
	public class Parameter : DialogParameter
	{
		public long hitChestId;
		/// <summary>
		/// Entries are read as hashtables holding 1-based open_index and config_index; when null
		/// the dialog keeps its cleared list.
		/// </summary>
		public ArrayList openedCells;
		public bool canShuffle;
	}

	[Serializable]
	public class CardItemInfo
	{
		/// <summary>
		/// -1 when the slot shows no config item; set per slot by ShowAllCardItemData and again
		/// when the card is revealed.
		/// </summary>
		[HideInInspector]
		public long itemId;
		/// <summary>
		/// Reward type from the chest config; a type without "item" is parsed as a multiplier in
		/// ShowClickedRewardItemDetails.
		/// </summary>
		[HideInInspector]
		public string type;
		public UITexture texture;
		public UISprite sprite;
		public UISprite bkgSprite;
		public UILabel label;
		public GameObject effects;
		public GameObject highlight;
		public GameObject multiplier;
		public Animation clickedEffectAnim;
	}

	public Animator shuffleAnim;
	public UILabel runestone;
	public UIButton shuffleButton;
	public UIButton shareButton;
	public UIButton giveupButton;
	public UILabel giveupBtnText;
	public GameObject tipItem;
	public UILabel tipName;
	public UILabel tipDetails;
	public CardItemInfo[] cardItemInfo;
	/// <summary>
	/// Cards revealed so far, including cells replayed from the server list; drives the cost labels
	/// and the give-up or go-back choice.
	/// </summary>
	private int clickedCount;
	/// <summary>
	/// -1 means the chest id is unknown, which makes ShowCardItemDataDetails fetch it.
	/// </summary>
	private long currentChestId = -1;
	private long currentOpenedCell;
	/// <summary>
	/// Cost of the next card, recomputed by UpdateAllCostText and checked by CheckRunestoneCount.
	/// </summary>
	private long needRunestoneCount;
	/// <summary>
	/// Product of multiplier cards opened since the last item card; put back to 1 when an item is
	/// collected or replayed.
	/// </summary>
	private int totalMultiplier = 1;
	/// <summary>
	/// World-space shift to the left of a card used when placing the tip.
	/// </summary>
	private float tipShowOffsetX = 0.65f;
	private long currentRunestoneCount;
	/// <summary>
	/// True while cells are replayed from the server list, false once the player taps a card, so
	/// particles and the collect animation play only for live picks.
	/// </summary>
	private bool isCardPicked = true;
	private ArrayList openedCellList = new ArrayList();
	private bool canShuffle;
	private CasinoChestInfo chestItemInfo;
	private static Action<bool, object> bla;

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		// Per-show state is reset first because the same instance is shown again; the runestone
		// text is filled later by UpdateAllCostText.
		currentChestId = -1;
		runestone.text = string.Empty;
		openedCellList.Clear();
		clickedCount = 0;
		totalMultiplier = 1;
		isCardPicked = true;
		currentRunestoneCount = PlayerData.inst.userData.dragon_coin;
		// Subscribed here and removed in OnHide; the two must stay paired or the handler is added
		// more than once.
		AddEventHandler();
		Parameter parameter = orgParam as Parameter;
		if (parameter != null)
		{
			currentChestId = parameter.hitChestId;
			if (parameter.openedCells != null)
			{
				openedCellList = parameter.openedCells;
			}
			canShuffle = parameter.canShuffle;
		}
		else
		{
			// Without a parameter the chest state comes from the server; that callback sets
			// canShuffle, plays PreShuffle itself and then calls ShowCardItemDataDetails.
			CheckCardShuffledStatus();
		}
		// Plays the pre-shuffle pose from time 0 and samples it at once so the first frame already
		// shows it.
		if ((canShuffle) && (shuffleAnim != null))
		{
			shuffleAnim.Play("PreShuffle", -1, 0f);
			shuffleAnim.Update(0f);
		}
		// Only the parameter path draws here; the other path draws from its request callback.
		if (parameter != null)
		{
			ShowCardItemDataDetails();
		}
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);
		// Clears the pick state so the next show starts with no cards counted and a multiplier of
		// 1.
		clickedCount = 0;
		totalMultiplier = 1;
		canShuffle = false;
		if (shuffleAnim != null)
		{
			shuffleAnim.Play("Empty", -1, 0f);
			shuffleAnim.Update(0f);
		}
		// Restores the card backs, labels, rotation and buttons that reveals had turned off.
		UpdateFrameInitStatus();
		RemoveEventHandler();
	}

	/// <summary>
	/// Raises the card reward item pressed event.
	/// </summary>
	/// <param name="clickedIndex">Clicked card item index.</param>
	public void OnCardRewardItemPressed(int clickedIndex)
	{
		// The first card costs 0 so this passes; later cards need dragon_coin of at least
		// needRunestoneCount.
		if (!CheckRunestoneCount())
		{
			return;
		}
		// Marks this as a live pick so the reveal plays its particles and the collect animation.
		isCardPicked = false;
		shuffleAnim.Play("Empty", -1, 0f);
		shuffleAnim.Update(0f);
		AudioManager.Instance.StopAndPlaySound("sfx_city_casino_turn");
		// The reveal itself waits for the server's openCell reply.
		ShowClickedRewardItem(clickedIndex);
	}

	/// <summary>
	/// Raises the share button pressed event.
	/// </summary>
	public void OnShareBtnPressed()
	{
		UIManager.inst.OpenPopup("Casino/ConfirmationPopup", new CasinoConfirmationPopup.Parameter { type = CasinoConfirmationPopup.TYPE_SHARE });
	}

	/// <summary>
	/// Raises the back button pressed event.
	/// </summary>
	public void OnBackBtnPressed()
	{
		OnGiveupBtnPressed();
	}

	/// <summary>
	/// Raises the giveup button pressed event.
	/// </summary>
	public void OnGiveupBtnPressed()
	{
		// With every card opened the chest is closed on the server and the main casino dialog
		// opens; otherwise the player must confirm giving up.
		if (clickedCount == cardItemInfo.Length)
		{
			MessageHub.inst.GetPortByAction("casino:closeChest").SendRequest(null, null, true);
			UIManager.inst.OpenDlg("Casino/CasinoDlg", null, true, true, true);
		}
		else
		{
			UIManager.inst.OpenPopup("Casino/ConfirmationPopup", new CasinoConfirmationPopup.Parameter { type = CasinoConfirmationPopup.TYPE_GIVE_UP });
		}
	}

	/// <summary>
	/// Raises the shuffle button pressed event.
	/// </summary>
	public void OnShuffleBtnPressed()
	{
		// Stops the highlight, switches the shuffle button to share and plays the animation before
		// the server replies; canShuffle clears only on success.
		DisableHighlightEffect();
		if (shuffleAnim != null)
		{
			shuffleAnim.Play("Shuffle", -1, 0f);
			shuffleAnim.Update(0f);
		}
		tipItem.SetActive(false);
		shuffleButton.gameObject.SetActive(false);
		shareButton.gameObject.SetActive(true);
		AudioManager.Instance.StopAndPlaySound("sfx_city_casino_shuffle");
		UpdateCardShuffleStatus();
	}

	/// <summary>
	/// Raises the item press handler event.
	/// </summary>
	/// <param name="clickId">Click identifier.</param>
	public void OnItemPressHandler(int clickId)
	{
		// Shows the shared item tip after a delay when the slot holds a matching config item.
		if (clickId <= cardItemInfo.Length - 1)
		{

			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(cardItemInfo[clickId].itemId);
			if (itemInfo != null)
			{
				Utils.DelayShowTip(itemInfo.internalId, cardItemInfo[clickId].texture.transform, 0, 0);
			}
		}
	}

	/// <summary>
	/// Raises the item release handler event.
	/// </summary>
	public void OnItemReleaseHandler()
	{
		Utils.StopShowItemTip();
	}

	/// <summary>
	/// Raises the displayed icon pressed event.
	/// </summary>
	/// <param name="clickedId">Clicked identifier.</param>
	public void OnDisplayedIconPressed(int clickedId)
	{
		// Card-face tips work only before any card has been opened.
		if (clickedCount > 0)
			return;

		ShowClickedItemTipInfo(clickedId);
		if (clickedId < cardItemInfo.Length)
		{
			Vector3 targetPos = cardItemInfo[clickedId].texture.transform.position;
			Vector3 tipPos = tipItem.transform.position;
			// Places the tip tipShowOffsetX (0.65) world units left of the card while keeping the
			// tip's own z.
			tipItem.transform.position = new Vector3(targetPos.x - tipShowOffsetX, targetPos.y, tipPos.z);
		}
	}

	/// <summary>
	/// Shows the clicked item tip info.
	/// </summary>
	/// <param name="clickedIndex">Clicked index.</param>
	public void ShowClickedItemTipInfo(int clickedIndex)
	{
		if (clickedIndex <= cardItemInfo.Length - 1)
		{
			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(cardItemInfo[clickedIndex].itemId);
			// Labels start as "~"; a config item uses the shared item tip instead, and a type
			// without "item" fills the labels with the type and a multiply description.
			tipName.text = "~";
			tipDetails.text = "~";
			if (itemInfo != null)
			{
				Utils.ShowItemTip(itemInfo.internalId, cardItemInfo[clickedIndex].texture.transform);
			}
			else if (!cardItemInfo[clickedIndex].type.Contains("item"))
			{
				tipName.text = cardItemInfo[clickedIndex].type;
				tipDetails.text = Utils.XLAT("tavern_cards_rewards_multiply_description");
			}
		}
	}

	/// <summary>
	/// Shows the card item data details.
	/// </summary>
	public void ShowCardItemDataDetails()
	{
		// Gives the cards a new random stacking order on each draw.
		ResetCardsDepthByRandom();
		// A missing chest id is fetched first; the reply fills the id and opened cells before the
		// cards are drawn.
		if (currentChestId == -1)
		{
			MessageHub.inst.GetPortByAction("casino:getChest").SendRequest(null, (bool ret, object data) =>
				{
					if (ret)
					{
						Hashtable hash = data as Hashtable;
						if(null!=hash && null!=hash["chest_id"])
						{
							DB.DatabaseTools.UpdateData(hash, "chest_id", ref currentChestId);
							DB.DatabaseTools.CheckAndParseOrgData(hash["opened"], out openedCellList);
							ShowAllCardItemData();
						}
					}
				}, true);
		}
		else
		{
			ShowAllCardItemData();
		}
		// These run at once rather than after the request above, so cost labels can be drawn
		// before the cards.
		ShowMainContent();
		UpdataNPC();
		UpdateAllCostText();
	}

	public void ShowAllCardItemData()
	{
		if (canShuffle)
		{
			shuffleButton.gameObject.SetActive(true);
			shareButton.gameObject.SetActive(false);
		}
		else
		{
			shuffleButton.gameObject.SetActive(false);
			shareButton.gameObject.SetActive(true);
		}
		// Without a config entry for the chest the buttons are set but the cards are left as they
		// were.
		chestItemInfo = ConfigManager.inst.DB_CasinoChest.GetItem(currentChestId);
		if (chestItemInfo == null)
		{
			return;
		}
		List<CasinoChestInfo> casinoChest = ConfigManager.inst.DB_CasinoChest.GetCasinoChestInfoList();
		Dictionary<int, CasinoChestInfo.RewardItemInfo> rewardInfo = chestItemInfo.GetRewardItemInfo();
		for (int i = 0; i < cardItemInfo.Length; i++)
		{
			string texturePath = string.Empty;
			CardItemInfo cardItemObject = cardItemInfo[i];
			// Before any reveal, slot i shows reward config i; a reveal may later replace it with
			// a different config entry.
			if(null!=cardItemObject && null!=rewardInfo[i])
			{
				cardItemObject.itemId = -1;
				cardItemObject.type = rewardInfo[i].type;
				if (rewardInfo[i].type == "item")
				{
					long itemConfigId = 0;
					// The reward text is parsed into an item id; an empty reward gives -1.
					DB.DatabaseTools.UpdateData(rewardInfo[i].reward, ref itemConfigId);
					long interId = string.IsNullOrEmpty(rewardInfo[i].reward) ? -1 : itemConfigId;
					ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(interId);
					cardItemObject.itemId = interId;
					if (itemStaticInfo != null)
					{
						texturePath = itemStaticInfo.ImagePath;
					}
				}
				else
				{
					// Non-item types load an icon named after the lower-cased type.
					texturePath = "Texture/ItemIcons/icon_casino_" + rewardInfo[i].type.ToLower();
				}
				if (!string.IsNullOrEmpty(texturePath))
				{
                    BuilderFactory.Instance.HandyBuild(cardItemObject.texture, texturePath, null, true, false, string.Empty);
					if (rewardInfo[i].type != "item")
					{
						// Non-item icons then drop their AdvancedItemIcon child; see ResetTexture.
						ResetTexture(cardItemObject.texture);
					}
				}
				// highlightIndex is 1-based, so slot i matches when it equals i + 1; the marker
				// shows only while a shuffle is still possible.
				if ((chestItemInfo.highlightIndex == i + 1) && (canShuffle))
				{
					CasinoFunHelper.Instance.PlayParticles(cardItemObject.highlight);
				}
			}
		}
		// Opened cells are replayed after the default faces are drawn so they overwrite them.
		UpdateCellFrameStatus();
	}

	/// <summary>
	/// Updates the cell frame status.
	/// </summary>
	public void UpdateCellFrameStatus()
	{
		// Check opened cell list, if it is not empty, meaning that we just need show outside part of cell.
		if ((openedCellList != null && openedCellList.Count <= 0) || openedCellList == null)
		{
			return;
		}
		// Every card is first put back to its closed look with particles stopped, then each opened
		// cell is revealed; reversing the order would hide the reveals.
		for (int i = 0; i < cardItemInfo.Length; i++)
		{
			CardItemInfo cardItemObject = cardItemInfo[i];
			cardItemObject.sprite.enabled = true;
			cardItemObject.label.enabled = true;
			CasinoFunHelper.Instance.StopParticles(cardItemObject.effects);
			CasinoFunHelper.Instance.StopParticles(cardItemObject.highlight);
		}
		for (int i = 0; i < openedCellList.Count; i++)
		{
			// Both indices are 1-based on the server, and entries missing either key stay -1 and
			// are skipped; open_index 3 with config_index 7 reveals slot 2 with reward 6.
			Hashtable open_cell_idx = openedCellList[i] as Hashtable;
			long rewardIndex = -1;
			long configIndex = -1;
			DB.DatabaseTools.UpdateData(open_cell_idx, "open_index", ref rewardIndex);
			DB.DatabaseTools.UpdateData(open_cell_idx, "config_index", ref configIndex);
			if (rewardIndex != -1 && configIndex != -1)
			{
				ShowClickedRewardItemDetails((int)rewardIndex - 1, (int)configIndex - 1);
			}
		}
	}
	
	/// <summary>
	/// Raises the currency button pressed event.
	/// </summary>
	public void OnCurrencyBtnPressed()
	{
		UIManager.inst.OpenDlg("Casino/CasinoStoreDlg", new CasinoStoreDlg.Parameter { displayType = CasinoStoreDlg.DisplayType.CARD_BEACH }, true, true, true);
	}

	/// <summary>
	/// Raises the reward record button pressed event.
	/// </summary>
	public void OnRewardRecordBtnPressed()
	{
		tipItem.SetActive(false);
		// Fetches the chest fresh; the local openedCellList shadows the field, so the dialog's own
		// list stays unchanged.
		MessageHub.inst.GetPortByAction("casino:getChest").SendRequest(null, (bool ret, object data) =>
			{
				if (ret)
				{
					Hashtable hash = data as Hashtable;
					long result = -1;
					ArrayList openedCellList = new ArrayList();
					if(null!=hash && null!=hash["chest_id"])
					{
						DB.DatabaseTools.UpdateData(hash, "chest_id", ref result);
						DB.DatabaseTools.CheckAndParseOrgData(hash["opened"], out openedCellList);
						UIManager.inst.OpenPopup("Casino/CardHistoryPopup", new CasinoCardHistoryPopup.Parameter { uid = PlayerData.inst.uid, chestId = result, openedCellList = openedCellList });     
					}
				}
			}, true);        
	}

	// Add network event.
	private void AddEventHandler()
	{
		DBManager.inst.DB_User.onDataChanged += OnUerDataChange;
	}

	// Remove network event.
	private void RemoveEventHandler()
	{
		DBManager.inst.DB_User.onDataChanged -= OnUerDataChange;
	}

	private void OnUerDataChange(long user_id)
	{
		if (user_id == PlayerData.inst.uid)
		{
			runestone.text = PlayerData.inst.userData.dragon_coin.ToString();
		}
	}

	/// <summary>
	/// Checks the runestone count.
	/// </summary>
	/// <returns><c>true</c>, if runestone count was checked, <c>false</c> otherwise.</returns>
	private bool CheckRunestoneCount()
	{
		// needRunestoneCount holds the value UpdateAllCostText last set.
		if (PlayerData.inst.userData.dragon_coin < needRunestoneCount)
		{
			UIManager.inst.OpenPopup("Casino/GetMorePopup", new CasinoGetMorePopup.Parameter { type = "casino2" });
			return false;
		}
		return true;
	}

	/// <summary>
	/// Shows the clicked reward item, and animation
	/// </summary>
	/// <param name="clickedIndex">Clicked index.</param>
	private void ShowClickedRewardItem(int clickedIndex)
	{
		Hashtable paramHash = new Hashtable();
		// Server cells are 1-based, so slot 0 is sent as cellIndex 1.
		paramHash.Add("cellIndex", clickedIndex + 1);
		MessageHub.inst.GetPortByAction("casino:openCell").SendRequest(paramHash, (bool ret, object data) =>
			{
				if (ret)
				{
					Hashtable msgHash = data as Hashtable; 
					if(null!=msgHash && null!=msgHash["config_index"])
					{
						// config_index names which reward config this cell holds; it is shown on
						// the tapped slot after converting it to 0-based.
						DB.DatabaseTools.UpdateData(msgHash, "config_index", ref currentOpenedCell);
						Hashtable cellIndexHash = new Hashtable();
						cellIndexHash.Add("open_index", clickedIndex + 1);
						cellIndexHash.Add("config_index", currentOpenedCell);
						ShowClickedRewardItemDetails(clickedIndex, (int)currentOpenedCell - 1);
					}
				}
			}, true);
	}

	/// <summary>
	/// Shows the clicked reward item details.
	/// </summary>
	/// <param name="clickedIndex">Clicked index.</param>
	/// <param name="hitIndex">Hit index.</param>
	private void ShowClickedRewardItemDetails(int clickedIndex, int hitIndex)
	{
		// Config indices outside the card range are ignored without counting a click.
		if (hitIndex < 0 || hitIndex > cardItemInfo.Length - 1)
		{
			return;
		}
		int chestIndex = hitIndex;
		string texturePath = string.Empty;
		Dictionary<int, CasinoChestInfo.RewardItemInfo> rewardInfo = chestItemInfo.GetRewardItemInfo();
		// item comes from the config index while cardItemObject is the tapped slot, so the two
		// indices can differ.
		CasinoChestInfo.RewardItemInfo item = rewardInfo[chestIndex];
		CardItemInfo cardItemObject = cardItemInfo[clickedIndex];
		if(null!=cardItemObject)
		{
			// Hiding the back sprite and cost label shows the texture, and disabling the card
			// button stops the same card from being opened again.
			cardItemObject.sprite.enabled = false;
			cardItemObject.label.enabled = false;
			shareButton.gameObject.SetActive(true);
			shuffleButton.gameObject.SetActive(false);
			cardItemObject.sprite.gameObject.GetComponent<UIButton>().enabled = false;
			if (!isCardPicked)
			{
				CasinoFunHelper.Instance.PlayParticles(cardItemObject.effects);
			}
			// Stop then Play restarts the clicked animation from its start even if it is still
			// playing.
			cardItemObject.clickedEffectAnim.Stop();
			cardItemObject.clickedEffectAnim.Play();
			cardItemObject.type = item.type;
			cardItemObject.itemId = -1;
			long itemConfigId = 0;
			DB.DatabaseTools.UpdateData(item.reward, ref itemConfigId);
			ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(string.IsNullOrEmpty(item.reward) ? -1 : itemConfigId);
			if (itemStaticInfo != null)
			{
				texturePath = itemStaticInfo.ImagePath;
				cardItemObject.itemId = itemStaticInfo.internalId;
			}
			// A type without "item" is a multiplier: it is lower-cased, every "x" is removed and
			// the rest parsed, so "X3" gives 3 and a running total of 2 becomes 6.
			if (!item.type.Contains("item"))
			{
				CasinoFunHelper.Instance.PlayParticles(cardItemObject.multiplier);
				int multi = 0;
				DB.DatabaseTools.UpdateData(item.type.ToLower().Replace("x", string.Empty), ref multi);
				totalMultiplier *= multi;
				texturePath = "Texture/ItemIcons/icon_casino_" + item.type.ToLower();
			}
			else
			{
				// When replaying, an item card ends any multiplier run; in a live pick the total
				// is kept for ShowItemCollectedEffect, which resets it.
				if (isCardPicked)
				{
					totalMultiplier = 1;
				}
				// Stops the multiplier particles on every card once an item card is revealed.
				DisableAllMultiplierEffect();
			}
			if (!string.IsNullOrEmpty(texturePath))
			{
                BuilderFactory.Instance.HandyBuild(cardItemObject.texture, texturePath, null, true, false, string.Empty);
				if (!item.type.Contains("item"))
				{
					ResetTexture(cardItemObject.texture);
				}
				if (item.type.Contains("item") && !isCardPicked)
				{
					ShowItemCollectedEffect(texturePath);
				}
			}
			
			// The highlight follows the config entry shown, not the tapped slot.
			if (chestItemInfo.highlightIndex == chestIndex + 1)
			{
				CasinoFunHelper.Instance.PlayParticles(cardItemObject.highlight);
			}
		}
		// Counted for every valid config index, so replayed cells also raise the cost of the next
		// card.
		clickedCount++;
		UpdateAllCostText();
	}

	private void ShowItemCollectedEffect(string texturePath)
	{
		// Clears any queued rewards, then queues one entry whose count is the multiplier total;
		// after x2 and x3 an item shows count 6, and the total goes back to 1.
		RewardsCollectionAnimator.Instance.Clear();
		ItemRewardInfo.Data d = new ItemRewardInfo.Data();
		d.icon = texturePath;
		d.count = totalMultiplier;
		totalMultiplier = 1;
		RewardsCollectionAnimator.Instance.items.Add(d);
		RewardsCollectionAnimator.Instance.CollectItems(false);
	}

	/// <summary>
	/// Resets the texture, due we firstly use webtexture to load png icon, later we should reset with atals icon
	/// </summary>
	/// <param name="texture">Texture.</param>
	private void ResetTexture(UITexture texture)
	{
		AdvancedItemIcon child = texture.gameObject.GetComponentInChildren<AdvancedItemIcon>();
		if (child)
		{
			NGUITools.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Disables all clicked effect.
	/// </summary>
	private void DisableAllClickedEffect()
	{
		for (int i = 0; i < cardItemInfo.Length; i++)
		{
			CardItemInfo cardItemObject = cardItemInfo[i];
			CasinoFunHelper.Instance.StopParticles(cardItemObject.effects);
		}
	}

	private void DisableAllMultiplierEffect()
	{
		for (int i = 0; i < cardItemInfo.Length; i++)
		{
			CardItemInfo cardItemObject = cardItemInfo[i];
			CasinoFunHelper.Instance.StopParticles(cardItemObject.multiplier);
		}
	}
	
	/// <summary>
	/// Disables all highlight effect.
	/// </summary>
	private void DisableHighlightEffect()
	{
		// highlightIndex is 1-based and is only stopped when it falls inside 1 to the card count.
		if (chestItemInfo != null && chestItemInfo.highlightIndex > 0 && chestItemInfo.highlightIndex <= cardItemInfo.Length)
		{
			CasinoFunHelper.Instance.StopParticles(cardItemInfo[chestItemInfo.highlightIndex - 1].highlight);
		}
	}

	/// <summary>
	/// Updates the frame initialize status.
	/// due this dialog is pool list, so we need reset some value while close this dialog
	/// </summary>
	private void UpdateFrameInitStatus()
	{
		for (int i = 0; i < cardItemInfo.Length; i++)
		{
			CardItemInfo cardItemObject = cardItemInfo[i];
			cardItemObject.sprite.enabled = true;
			cardItemObject.label.enabled = true;
			cardItemObject.sprite.gameObject.SetActive(true);
			cardItemObject.label.gameObject.SetActive(true);
			cardItemObject.sprite.transform.localRotation = Quaternion.identity;
			cardItemObject.sprite.gameObject.GetComponent<UIButton>().enabled = true;
		}
	}

	/// <summary>
	/// Updates all cost text for card frame label
	/// </summary>
	private void UpdateAllCostText()
	{
		// Cost doubles per opened card: 0 opened is free, then 1, 2, 4 and so on, so after 3 opens
		// each label shows 4. Once every card is open, the labels and needRunestoneCount keep
		// their last values.
		for (int i = 0; i < cardItemInfo.Length; i++)
		{
			if (clickedCount == 0)
			{
				needRunestoneCount = 0;
				cardItemInfo[i].label.color = Color.white;
				cardItemInfo[i].label.text = Utils.XLAT("id_uppercase_free");
			}
			else if (clickedCount > 0 && clickedCount < cardItemInfo.Length)
			{
				needRunestoneCount = (long)Mathf.Pow(2, (clickedCount - 1));
				cardItemInfo[i].label.text = needRunestoneCount.ToString();
				// A red label marks a cost the player's dragon_coin can't cover.
				if (PlayerData.inst.userData.dragon_coin < needRunestoneCount)
				{
					cardItemInfo[i].label.color = Color.red;
				}
				else
				{
					cardItemInfo[i].label.color = Color.white;
				}
			}
		}
		// When every card is open the button reads go back, which matches the branch in
		// OnGiveupBtnPressed.
		if (clickedCount == cardItemInfo.Length)
		{
			giveupBtnText.text = Utils.XLAT("tavern_uppercase_go_back");
		}
		else
		{
			giveupBtnText.text = Utils.XLAT("tavern_uppercase_give_up");
		}
		runestone.text = PlayerData.inst.userData.dragon_coin.ToString();
	}

	/// <summary>
	/// Updates the share button status.
	/// </summary>
	private void UpdateShareBtnStatus(bool enable)
	{
		shareButton.isEnabled = enable;
		shareButton.UpdateColor(true);
	}

	/// <summary>
	/// Shows the main content.
	/// </summary>
	private void ShowMainContent()
	{
		// Found by path under this dialog; if the object or its texture is missing, nothing
		// happens.
		Transform temp = this.transform.Find("CasinoPickCard/FrontPanel/PremiumCurrencyBtn/icon");
		if (temp != null)
		{
			UITexture texture = temp.GetComponent<UITexture>();
			if (texture)
			{
				MarksmanPayload.Instance.FeedMarksmanTexture(texture, "Texture/ItemIcons/item_casino_rune_stone_tiny");
			}
		}
	}

	/// <summary>
	/// Updates all npc
	/// </summary>
	private void UpdataNPC()
	{
		Transform temp = this.transform.Find("CasinoPickCard/npc");
		if (temp != null)
		{
			UITexture texture = temp.GetComponent<UITexture>();
			if (texture != null)
			{
				Utils.SetPortrait(texture, "Texture/STATIC_TEXTURE/tutorial_npc_03");
			}
		}
	}

	/// <summary>
	/// Compares two values in a random order.
	/// </summary>
	/// <returns>A random comparison result.</returns>
	/// <param name="a">First value.</param>
	/// <param name="b">Second value.</param>
	private int SortByRandom(int a, int b)
	{
		int[] array = new int[] { -1, 0, 1 };
		int ran = UnityEngine.Random.Range(0, array.Length);
		return array[ran];
	}

	/// <summary>
	/// Resets the cards depth by random.
	/// </summary>
	private void ResetCardsDepthByRandom()
	{
		// Fisher–Yates shuffle of nine depth slots; card i takes slot indexList[i], and cards past
		// the ninth keep their depths.
		List<int> indexList = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
		for (int i = indexList.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			int tmp = indexList[i];
			indexList[i] = indexList[j];
			indexList[j] = tmp;
		}
		int eachElementDepth = 0;
		for (int i = 0; i < cardItemInfo.Length; i++)
		{
			CardItemInfo cardItemObject = cardItemInfo[i];
			if(null!=cardItemObject && i < indexList.Count)
			{
				// Each card gets a block of depths from its slot times 4: slot 2 gives background
				// 8, texture 9, back sprite 14 and label 15, so the back and label sit above the
				// texture.
				eachElementDepth = indexList[i] * 4;
				cardItemObject.bkgSprite.depth = eachElementDepth;
				cardItemObject.texture.depth = ++eachElementDepth;
				cardItemObject.sprite.depth = ++eachElementDepth + 4;
				cardItemObject.label.depth = ++eachElementDepth + 4;
			}
		}
	}

	/// <summary>
	/// Updates the card shuffle status.
	/// </summary>
	private void UpdateCardShuffleStatus()
	{
		MessageHub.inst.GetPortByAction("casino:shuffle").SendRequest(null, (bool ret, object data) =>
			{
				if (ret)
				{
					// Cleared only on success; the buttons and animation were already switched in
					// OnShuffleBtnPressed.
					canShuffle = false;
				}
			}, true);
	}

	/// <summary>
	/// Checks the card shuffled status.
	/// </summary>
	private void CheckCardShuffledStatus()
	{
		MessageHub.inst.GetPortByAction("casino:getChest").SendRequest(null, (bool ret, object data) =>
			{
				if (ret)
				{
					Hashtable hash = data as Hashtable;
					long shuffleFlag = -1;
					if (null != hash && null != hash["chest_id"])
					{
						DB.DatabaseTools.UpdateData(hash, "chest_id", ref currentChestId);
						DB.DatabaseTools.UpdateData(hash, "shuffle", ref shuffleFlag);
						DB.DatabaseTools.CheckAndParseOrgData(hash["opened"], out openedCellList);
						// A shuffle flag of 1 disallows shuffling; any other value, including a
						// missing one left at -1, allows it.
						canShuffle = shuffleFlag == 1 ? false : true;
						if ((canShuffle) && (shuffleAnim != null))
						{
							shuffleAnim.Play("PreShuffle", -1, 0f);
							shuffleAnim.Update(0f);
							shuffleButton.gameObject.SetActive(true);
							shareButton.gameObject.SetActive(false);
						}
						else
						{
							shuffleButton.gameObject.SetActive(false);
							shareButton.gameObject.SetActive(true);
						}
						// Draws with the chest id and opened cells just stored.
						ShowCardItemDataDetails();
					}
				}
			}, true);
	}
}
