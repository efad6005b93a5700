/*
 * Runs the roulette dialog: choosing a reward pool, paying for 1, 10 or 100 draws, animating a
 * highlight around the pool cells to the drawn reward, then showing the win and the new lucky
 * value. OnOpen subscribes to item, click and per-second events, requests user data, and fills the
 * UI both now and again in OnGetUserDataCallback. A spin checks the paused/closed state, whether a
 * pool is chosen and the balance, then sends a draw request. OnDrawRewardCallback disables the
 * spin buttons and tweens the hidden `empty` object along x; the integer x modulo the cell count
 * picks the highlighted cell. After optional slow steps, the win effect and lucky animation run,
 * and OnPlayLuckyEnd re-enables the buttons. lastPos and lastStopIndex carry the marquee position
 * from one spin to the next, and the stop index is also saved in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using DB;
using UnityEngine;
using I2.Loc;

public class RoulettePlayDlg : Dialog
{
	/// <summary>
	/// Localization keys for Utils.XLAT and ScriptLocalization.GetWithPara; ROULETTE_CLOSED is the
	/// toast shown by every paused-or-closed guard in this dialog.
	/// </summary>
	private const string TAVERN_CHANCE_TITLE = "tavern_chance_title";
	private const string ADJUST_REWARD_POOL = "tavern_chance_reward_pool_name";
	private const string VALUE_STATUS = "tavern_chance_value_status";
	private const string VALUE_DIS = "tavern_chance_value_description";
	private const string SPIN_NUM = "tavern_chance_spin_number";
	private const string ROULETTE_CLOSED = "tavern_chance_closed_description";

	/// <summary>
	/// Resource paths: the breathing highlight prefab loaded once by AddBreathEffect, and the NPC
	/// texture built in UpdateStaticUI.
	/// </summary>
	private const string BREATHE_EFFECT_PATH = "Prefab/VFX/fx_ContentPanel";
	private const string NPC_PATH = "Texture/GUI_Textures/npc_store_character";

	public UILabel title;
	public UILabel getMoreLabel;
	public UILabel coinCount;
	public UILabel adjustRewardsLabel;
	public UILabel spinOneLabel;
	public UILabel costCoinOne;
	public UILabel spinTenLabel;
	public UILabel costCoinTen;
	public UILabel spinOneHundredLabel;
	public UILabel costCoinOneHundred;
	public UILabel currentLuckyDis;
	public UILabel currentLuckyValue;
	public UILabel luckyDis;
	public UILabel luckyIncrement;
	public GameObject luckyWrapper;
	public UITexture coinIcon;
	public UITexture spinOneTexture;
	public UITexture spin10Texture;
	public UITexture spin100Texture;
	public UIButton spin1Btn;
	public UIButton spin10Btn;
	public UIButton spin100Btn;
	public UITexture npc;
	public GameObject rewardTip;

	/// <summary>
	/// `empty` is the invisible carrier whose local x the marquee tween drives; `vfx` is the grade
	/// effect under the lucky value label; `breath` is the single highlight glow that is reparented
	/// to whichever cell is selected.
	/// </summary>
	private GameObject empty;
	private GameObject vfx;
	private GameObject breath;

	/// <summary>
	/// Ring of pool cells; list order is the order the marquee walks, and these indices are what
	/// lastStopIndex and the saved stop position refer to.
	/// </summary>
	public List<RewardPoolItemRender> RewardPoolItems;

	/// <summary>
	/// Set only by OnSelectionCompleteHandler; when both this and RoulettePayload.RewardIds are
	/// null, no pool is chosen yet and the guards route to ShowConfirmBox.
	/// </summary>
	private List<long> selectedRewards;

	/// <summary>
	/// currentSelect is the highlighted cell, targetReward the cell holding the drawn reward, and
	/// backwardTarget the cell where the fast tween stops, 0 to 2 cells before the target.
	/// </summary>
	private RewardPoolItemRender currentSelect;
	private RewardPoolItemRender nextToSelect;
	private RewardPoolItemRender targetReward;
	private RewardPoolItemRender backwardTarget;

	/// <summary>
	/// Label colors captured once so UpdatePriceColors can restore them after painting red; the
	/// flag keeps a later UpdateStaticUI call, which happens after the data callback, from
	/// capturing red as the original.
	/// </summary>
	private Color oriCostOneColor;
	private Color oriCostTenColor;
	private Color oriCostOneHundredColor;
	private bool oriCostColorsCached;

	/// <summary>
	/// oriIncrementPos is the rest position of the "+N" wrapper, restored by OnAnimationEnd;
	/// cachedTargetPos is the marquee x after the slow steps.
	/// </summary>
	private Vector3 oriIncrementPos;
	private Vector3 cachedTargetPos;

	/// <summary>
	/// Marquee state. lastPos is the cumulative tween x and grows every spin, with lastPos % Count
	/// equal to lastStopIndex once a spin ends. currentTarget is the stop index of the tween,
	/// offsetStep is the count of slow steps (0 to 2), drawTime is the draw count, and
	/// cachedTargetIndex is the index of the drawn cell.
	/// </summary>
	private int lastStopIndex;
	private int lastPos;
	private int currentTarget;
	private int offsetStep;
	private int drawTime;
	private int cachedTargetIndex;

	private string vfxName;

	/// <summary>
	/// Kept so StopCurrentCoroutine can halt running animations when the dialog closes.
	/// </summary>
	private Coroutine marqueeAnimationCoroutine;
	private Coroutine lastStopCoroutine;
	private Coroutine luckyIncrementCoroutine;

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		// UpdateUI fills the UI from what RoulettePayload already holds; the request's callback
		// fills it again with fresh data.
		base.OnOpen(orgParam);
		AddEventHandler();
		SendGetUserDataRequest();
		UpdateUI();
	}

	private void UpdateUI()
	{
		UpdateStaticUI();
	}

	/// <summary>
	/// Mirrored by RemoveEventHandler in OnClose; any item DB change refreshes the balance and
	/// price colors.
	/// </summary>
	private void AddEventHandler()
	{
		for (int i = 0; i < RewardPoolItems.Count; i++)
		{
			RewardPoolItems[i].OnItemClickedHandler += OnRewardItemClicked;
		}
		DBManager.inst.DB_Item.onDataChanged += OnConsumableItemDBChanged;
		DBManager.inst.DB_Item.onDataUpdated += OnConsumableItemDBChanged;
		DBManager.inst.DB_Item.onDataRemoved += OnConsumableItemDBChanged;

		Oscillator.Instance.secondEvent += OnSecondEvent;
	}

	/// <summary>
	/// Runs every Oscillator tick and zeroes the lucky display while the roulette is closed.
	/// </summary>
	private void OnSecondEvent(int time)
	{
		if (RoulettePayload.Instance.IsRouletteClose)
		{
			currentLuckyValue.text = "0";
		}
	}

	private void UpdateStaticUI()
	{
		title.text = Utils.XLAT(TAVERN_CHANCE_TITLE);
		BuilderFactory.Instance.HandyBuild(npc, NPC_PATH, null, true, false, string.Empty);
		// The cost item's icon is used for the balance and all three spin buttons; if the config
		// has no such item, these textures are left as they are.
		ItemStaticInfo costItem = ConfigManager.inst.DB_Items.GetItem(RoulettePayload.Instance.ItemId);
		if (costItem != null)
		{
			BuilderFactory.Instance.HandyBuild(coinIcon, costItem.ImagePath, null, true, false, string.Empty);
			BuilderFactory.Instance.HandyBuild(spinOneTexture, costItem.ImagePath, null, true, false, string.Empty);
			BuilderFactory.Instance.HandyBuild(spin10Texture, costItem.ImagePath, null, true, false, string.Empty);
			BuilderFactory.Instance.HandyBuild(spin100Texture, costItem.ImagePath, null, true, false, string.Empty);
		}
		UpdateCoinCount();
		// The reward tip flags free gold that can be claimed, as computed by HasGoldToClaim.
		if (HasGoldToClaim())
		{
			rewardTip.SetActive(true);
		} else
		{
			rewardTip.SetActive(false);
		}
		getMoreLabel.text = Utils.XLAT("event_lucky_draw_get_more_free_button");
		adjustRewardsLabel.text = Utils.XLAT(ADJUST_REWARD_POOL);
		currentLuckyValue.text = RoulettePayload.Instance.LuckyGold.ToString();
		currentLuckyDis.text = Utils.XLAT(VALUE_STATUS);
		luckyDis.text = Utils.XLAT(VALUE_DIS);
		// Stores the wrapper's rest position before hiding it, so the float animation can return
		// it there.
		oriIncrementPos = luckyWrapper.transform.localPosition;
		luckyWrapper.gameObject.SetActive(false);
		// Costs scale linearly with draw count; with GoldSpent 5 the labels read 5, 50 and 500.
		int costPerDraw = RoulettePayload.Instance.GoldSpent;
		costCoinOne.text = costPerDraw.ToString();
		costCoinTen.text = (10 * costPerDraw).ToString();
		costCoinOneHundred.text = (100 * costPerDraw).ToString();
		if (!oriCostColorsCached)
		{
			oriCostOneColor = costCoinOne.color;
			oriCostTenColor = costCoinTen.color;
			oriCostOneHundredColor = costCoinOneHundred.color;
			oriCostColorsCached = true;
		}
		UpdatePriceColors();
		// One key, with parameter "0" filled in as 1, 10 and 100 for the three buttons.
		Dictionary<string, string> localizeParams = new Dictionary<string, string>();
		localizeParams.Add("0", "1");
		spinOneLabel.text = ScriptLocalization.GetWithPara(SPIN_NUM, localizeParams, true);
		localizeParams.Clear();
		localizeParams.Add("0", "10");
		spinTenLabel.text = ScriptLocalization.GetWithPara(SPIN_NUM, localizeParams, true);
		localizeParams.Clear();
		localizeParams.Add("0", "100");
		spinOneHundredLabel.text = ScriptLocalization.GetWithPara(SPIN_NUM, localizeParams, true);
		// Creates the marquee carrier under this dialog; zero scale keeps it invisible, and only
		// its local x is read. It must exist before UpdateRewardPool, which positions it.
		empty = new GameObject();
		empty.name = "empty";
		empty.transform.parent = this.gameObject.transform;
		empty.transform.localPosition = Vector3.zero;
		empty.transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// Paints each cost label red when the balance is below that cost. With GoldSpent 5 and a
	/// balance of 30, the 5 cost keeps its color while 50 and 500 turn red.
	/// </summary>
	private void UpdatePriceColors()
	{
		int goldSpent = RoulettePayload.Instance.GoldSpent;
		long consumableGold = RoulettePayload.Instance.ConsumableGoldCount;
		costCoinOne.color = consumableGold >= goldSpent ? oriCostOneColor : Color.red;
		costCoinTen.color = consumableGold >= 10 * goldSpent ? oriCostTenColor : Color.red;
		costCoinOneHundred.color = consumableGold >= 100 * goldSpent ? oriCostOneHundredColor : Color.red;
	}

	private void UpdateCoinCount()
	{
		coinCount.text = Utils.FormatThousands(RoulettePayload.Instance.ConsumableGoldCount.ToString());
	}

	/// <summary>
	/// Starts from the number now shown on the label. A drawn reward of grade 3 counts up at once,
	/// and any other result first floats the "+N" wrapper through LuckyIncrementEffect.
	/// </summary>
	private void PlayUpdateLuckyAnimation()
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		if (HasHighLevelAward())
		{
			int currentLucky = 0;
			DatabaseTools.UpdateData(currentLuckyValue.text, ref currentLucky);
			int targetLucky = (int)RoulettePayload.Instance.DrawReturnedLuck;
			PlayLuckyEffect(currentLucky, targetLucky);
		} else
		{
			// Stored so StopCurrentCoroutine can stop it on close.
			luckyIncrementCoroutine = StartCoroutine(LuckyIncrementEffect());
		}
	}

	private IEnumerator LuckyIncrementEffect()
	{
		int currentValue = 0;
		DatabaseTools.UpdateData(currentLuckyValue.text, ref currentValue);
		int newValue = (int)RoulettePayload.Instance.DrawReturnedLuck;
		// Absolute difference between the label and the returned luck: a label of 40 and a return
		// of 55 shows "+15".
		int increment = Mathf.Abs(newValue - currentValue);
		luckyIncrement.text = "+" + increment.ToString();
		luckyWrapper.gameObject.SetActive(true);
		float currentX = oriIncrementPos.x;
		float currentZ = oriIncrementPos.z;
		// Moves the wrapper to local y -172 while keeping its x and z. The one-second wait matches
		// the tween time, so the count-up starts as the float ends.
		float targetY = -172f;
		Hashtable param = new Hashtable();
		param.Add("x", currentX);
		param.Add("y", targetY);
		param.Add("z", currentZ);
		param.Add("islocal", true);
		param.Add("time", 1f);
		param.Add("oncomplete", "OnAnimationEnd");
		param.Add("oncompletetarget", this.gameObject);
		param.Add("easeType", iTween.EaseType.easeInOutQuad);
		iTween.MoveTo(luckyWrapper.gameObject, param);
		yield return new WaitForSeconds(1f);
		PlayLuckyEffect(currentValue, newValue);
	}

	/// <summary>
	/// iTween.ValueTo interpolates linearly over 2 s, calling OnValueUpdate each frame and
	/// OnPlayLuckyEnd at the end. iTween calls these by name through SendMessage on this
	/// gameObject, so renaming them breaks the callbacks.
	/// </summary>
	private void PlayLuckyEffect(int currentValue, int targetValue)
	{
		Hashtable param = new Hashtable();
		param.Add("from", currentValue);
		param.Add("to", targetValue);
		param.Add("time", 2f);
		param.Add("easeType", iTween.EaseType.linear);
		param.Add("oncomplete", "OnPlayLuckyEnd");
		param.Add("oncompletetarget", this.gameObject);
		param.Add("onupdate", "OnValueUpdate");
		param.Add("onupdatetarget", this.gameObject);
		iTween.ValueTo(currentLuckyValue.gameObject, param);
	}

	/// <summary>
	/// Sets the exact final value, since OnValueUpdate truncates floats. It re-enables the spin
	/// buttons that OnDrawRewardCallback disabled and swaps the grade effect for the new luck.
	/// </summary>
	private void OnPlayLuckyEnd()
	{
		currentLuckyValue.text = RoulettePayload.Instance.DrawReturnedLuck.ToString();
		EnableDrawButtons(true);
		UpdateLuckyEffect((int)RoulettePayload.Instance.DrawReturnedLuck);
	}

	private void OnValueUpdate(float value)
	{
		currentLuckyValue.text = ((int)value).ToString();
	}

	/// <summary>
	/// Completion target of the MoveTo in LuckyIncrementEffect; hides the wrapper and resets it for
	/// the next draw.
	/// </summary>
	private void OnAnimationEnd()
	{
		luckyWrapper.gameObject.SetActive(false);
		luckyWrapper.transform.localPosition = oriIncrementPos;
	}

	private void ShowInitLuckyNumber()
	{
		currentLuckyValue.text = RoulettePayload.Instance.LuckyGold.ToString();
		UpdateLuckyEffect((int)RoulettePayload.Instance.LuckyGold);
	}

	/// <summary>
	/// Only rebuilds when the grade's effect name changes. The old instance is detached and
	/// destroyed first, and if the new prefab does not load, vfx stays null until the name changes
	/// again.
	/// </summary>
	private void UpdateLuckyEffect(int lucky)
	{
		string parentFolder = "Prefab/VFX/";
		string effect = RoulettePayload.Instance.GradeInfo.GetEffectName(lucky);
		if (vfxName != effect)
		{
			vfxName = effect;
			if (vfx)
			{
				vfx.SetActive(false);
				vfx.transform.parent = null;
				UnityEngine.Object.Destroy(vfx);
				vfx = null;
			}
			GameObject prefab = AssetManager.Instance.HandyLoad(parentFolder + effect, null) as GameObject;
			if (prefab)
			{
				vfx = UnityEngine.Object.Instantiate(prefab);
				vfx.transform.parent = currentLuckyValue.gameObject.transform;
				vfx.transform.localPosition = Vector3.zero;
				vfx.transform.localScale = Vector3.one;
				Utils.SetLayer(vfx, currentLuckyValue.gameObject.layer);
			}
		}
	}

	/// <summary>
	/// A null id list clears every cell; otherwise the cells are filled and the saved stop cell is
	/// highlighted again.
	/// </summary>
	private void UpdateRewardPool()
	{
		if (null == RoulettePayload.Instance.RewardIds) 
			ResetRewardPool();
		else
		{
			List<long> ids = RoulettePayload.Instance.RewardIds;
			SetRewardPool(ids);
			SetLastSelected();
		}
	}

	/// <summary>
	/// Gives each cell, in order, the first id not yet used that has a config entry, showing only
	/// its first reward. With ids [a,b,c] and 8 cells, cells 0 to 2 get a, b and c. Cells 3 to 7
	/// find no unused id and keep their earlier data. Ids without a config entry are skipped and
	/// never used.
	/// </summary>
	private void SetRewardPool(List<long> mainIds)
	{
		List<int> existedIndex = new List<int>();
		for (int i = 0; i < RewardPoolItems.Count; i++)
		{
			for (int j = 0; j < mainIds.Count; j++)
			{
				TavernWheelMainInfo mainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(mainIds[j]);
				if (mainInfo != null)
				{
					TavernWheelGradeInfo gradeInfo = ConfigManager.inst.DB_TavernWheelGrade.Get(mainInfo.gradeId);
					List<Reward.RewardsValuePair> rewards = mainInfo.rewards.GetRewards();
					if (!existedIndex.Contains(j))
					{
						RewardPoolItemData data = new RewardPoolItemData();
						data.itemId = rewards[0].internalID;
						data.itemCount = rewards[0].value;
						data.color = gradeInfo.color;
						data.grade = gradeInfo.grade;
						existedIndex.Add(j);
						RewardPoolItems[i].FeedData(data);
						break;
					}
				}
			}
		}
	}

	private void ResetRewardPool()
	{
		for (int i = 0; i < RewardPoolItems.Count; i++)
		{
			RewardPoolItems[i].FeedData(null);
		}
	}

	private void RemoveEventHandler()
	{
		for (int i = 0; i < RewardPoolItems.Count; i++)
		{
			RewardPoolItems[i].OnItemClickedHandler -= OnRewardItemClicked;
		}
		DBManager.inst.DB_Item.onDataChanged -= OnConsumableItemDBChanged;
		DBManager.inst.DB_Item.onDataUpdated -= OnConsumableItemDBChanged;
		DBManager.inst.DB_Item.onDataRemoved -= OnConsumableItemDBChanged;

		Oscillator.Instance.secondEvent -= OnSecondEvent;
	}


	private void StopCurrentCoroutine()
	{
		if (null != marqueeAnimationCoroutine)
		{
			StopCoroutine(marqueeAnimationCoroutine);
		}
		if (null != lastStopCoroutine)
		{
			StopCoroutine(lastStopCoroutine);
		}
		if (null != luckyIncrementCoroutine)
		{
			StopCoroutine(luckyIncrementCoroutine);
		}
	}

	/// <summary>
	/// Buttons are re-enabled here because stopping the coroutines can leave OnPlayLuckyEnd
	/// uncalled after a draw disabled them. The runtime objects are destroyed and their fields
	/// cleared.
	/// </summary>
	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
		RemoveEventHandler();
		StopCurrentCoroutine();
		EnableDrawButtons(true);
		UnityEngine.Object.Destroy(empty);
		UnityEngine.Object.Destroy(vfx);
		UnityEngine.Object.Destroy(breath);
		empty = null;
		vfx = null;
		breath = null;
	}

	/// <summary>
	/// Checks run in a fixed order: paused or closed, then no pool chosen, then balance against one
	/// draw's cost. Only a request that passes all three is sent, with OnDrawRewardCallback as its
	/// reply.
	/// </summary>
	public void SpinOneTime()
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		if (null == RoulettePayload.Instance.RewardIds && null == selectedRewards)
		{
			ShowConfirmBox();
			return;
		}
		int goldSpent = RoulettePayload.Instance.GoldSpent;
		long consumableGold = RoulettePayload.Instance.ConsumableGoldCount;
		if (consumableGold >= goldSpent)
			RoulettePayload.Instance.SendDrawRewardsRequest(OnDrawRewardCallback, 1, true);
		else 
			ShowGetMore();
	}

	/// <summary>
	/// Same checks as SpinOneTime, against ten times the per-draw cost.
	/// </summary>
	public void SpinTenTimes()
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		if (null == RoulettePayload.Instance.RewardIds && null == selectedRewards)
		{
			ShowConfirmBox();
			return;
		}
		int goldSpent = RoulettePayload.Instance.GoldSpent;
		long consumableGold = RoulettePayload.Instance.ConsumableGoldCount;
		if (consumableGold >= goldSpent * 10)
			RoulettePayload.Instance.SendDrawRewardsRequest(OnDrawRewardCallback, 10, true);
		else 
			ShowGetMore();
	}

	/// <summary>
	/// Same checks as SpinOneTime, against one hundred times the per-draw cost.
	/// </summary>
	public void SpinOneHundredTimes()
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		if (null == RoulettePayload.Instance.RewardIds && null == selectedRewards)
		{
			ShowConfirmBox();
			return;
		}
		int goldSpent = RoulettePayload.Instance.GoldSpent;
		long consumableGold = RoulettePayload.Instance.ConsumableGoldCount;
		if (consumableGold >= goldSpent * 100)
			RoulettePayload.Instance.SendDrawRewardsRequest(OnDrawRewardCallback, 100, true);
		else 
			ShowGetMore();
	}

	/// <summary>
	/// Confirming opens the selection popup with no preselected rewards.
	/// </summary>
	private void ShowConfirmBox()
	{
		MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
		param.title = Utils.XLAT("id_uppercase_confirm");
		param.yes = Utils.XLAT("id_uppercase_okay");
		param.no = Utils.XLAT("id_uppercase_cancel");
		param.content = Utils.XLAT("tavern_wheel_reward_go_select_first");
		param.noCallback = null;
		param.yesCallback = delegate {
			OpenRewardSelectionPopup(null);
		};
		UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
	}

	/// <summary>
	/// The popup's confirm button leads to OnPropsBuyPressed, which opens the store.
	/// </summary>
	private void ShowGetMore()
	{
		UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", new CommonConfirmPopup.Parameter
		{
			title = Utils.XLAT("id_uppercase_insufficient_items"),
			content = Utils.XLAT("tavern_dice_insufficient_chips_description"),
			confirmButtonText = Utils.XLAT("id_uppercase_get_more"),
			onOkayCallback = OnPropsBuyPressed
		});
	}

	/// <summary>
	/// The item id is ignored; any change to the item DB refreshes the balance and the cost colors.
	/// </summary>
	private void OnConsumableItemDBChanged(long id)
	{
		UpdateCoinCount();
		UpdatePriceColors();
	}

	private void OnPropsBuyPressed()
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		OperationTrace.TraceClickGetMoreButton(name);
		Utils.ShowIAPStore(null);
	}

	/// <summary>
	/// With no pool chosen, a cell click prompts for selection, or shows the closed toast if the
	/// roulette is paused or closed. Otherwise it shows the tip for the clicked cell's item,
	/// anchored at that cell.
	/// </summary>
	private void OnRewardItemClicked(RewardPoolItemRender render)
	{
		if (null == RoulettePayload.Instance.RewardIds && null == selectedRewards)
		{
			if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
			{
				UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
				return;
			}
			ShowConfirmBox();
			return;
		}
		for (int i = 0; i < RewardPoolItems.Count; i++)
		{
			if (RewardPoolItems[i] == render)
			{
				Utils.ShowItemTip(render.Data.itemId, RewardPoolItems[i].transform, 0L, 0L, 0);
			}
		}
	}

	/// <summary>
	/// Opening the free-reward popup hides the reward tip, and OnClaimHandler refreshes the balance
	/// when collection completes.
	/// </summary>
	public void GetMoreCoin()
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		if (rewardTip.activeInHierarchy)
		{
			rewardTip.SetActive(false);
		}
		var param = new RouletteFreeRewardPopup.Parameter();
		param.CollectCompleteHandler = OnClaimHandler;
		UIManager.inst.OpenPopup("Roulette/TurnableFreeRewardPopup", param);
	}

	/// <summary>
	/// True when purchase-earned gold is unclaimed or the daily-score reward is available; false
	/// when the group config is missing.
	/// </summary>
	private bool HasGoldToClaim()
	{
		bool result = false;
		long tid = RoulettePayload.Instance.GroupId;
		TavernWheelGroupInfo groupInfo = ConfigManager.inst.DB_TavernWheelGroup.Get(tid);
		if (groupInfo != null)
		{
			int currentDailyScore = DBManager.inst.DB_DailyActives.CurrentPoint;
			int itemDailyScore = groupInfo.itemDailyScore;
			int itemGold = groupInfo.itemGold;
			int itemNumber = groupInfo.itemNumber;
			long paymentGotGold = RoulettePayload.Instance.PaymentGotGold;
			long claimedGold = RoulettePayload.Instance.ClaimedGold;
			// Integer division. With paymentGotGold 250, itemGold 100, itemNumber 3 and
			// claimedGold 4, this gives 250/100*3-4 = 2, so there is gold to claim. An itemGold of
			// 0 yields 0 instead of dividing.
			long dailyGold = itemGold != 0 ? paymentGotGold / itemGold * itemNumber - claimedGold : 0;
			if (dailyGold > 0 || (currentDailyScore >= itemDailyScore && RoulettePayload.Instance.DailyClaimable))
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Passes the current pool so the popup can preselect it, or null when no pool is chosen yet.
	/// </summary>
	public void AdjustRewardsPool()
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		if (null == RoulettePayload.Instance.RewardIds && null == selectedRewards)
		{
			OpenRewardSelectionPopup(null);
		} else
		{
			OpenRewardSelectionPopup(RoulettePayload.Instance.RewardIds);
		}
	}

	/// <summary>
	/// On failure nothing changes. On success the buttons stay disabled until OnPlayLuckyEnd, and
	/// the drawn cell's index is saved before the animation starts.
	/// </summary>
	private void OnDrawRewardCallback(bool ret, object data, int time)
	{
		if (ret)
		{
			EnableDrawButtons(false);
			drawTime = time;
			RecordLastSelect();
			PlayMarqueeAnimation();
		}
	}

	private void EnableDrawButtons(bool enable)
	{
		spin1Btn.isEnabled = enable;
		spin10Btn.isEnabled = enable;
		spin100Btn.isEnabled = enable;
	}

	private void PlayMarqueeAnimation()
	{
	    // Three seconds of tween covering three full laps plus the distance to the stop cell.
	    marqueeAnimationCoroutine = StartCoroutine(MarqueeAnimation(3.0f, 3));
	}

	private IEnumerator MarqueeAnimation(float time, int laps)
	{
		// Waits one frame before reading the draw result.
		yield return null;
		int backwardSteps = 0;
		int baseValue = RewardPoolItems.Count * laps;
		RewardPoolItemRender targetRender = GetDrawReturnedItem();
		// Random.Range with ints excludes the upper bound, so this gives 1 to 3, and the decrement
		// makes 0 to 2 backward steps.
		backwardSteps = UnityEngine.Random.Range(1, 4);
		backwardSteps--;
		targetReward = targetRender;
		int targetIndex = RewardPoolItems.IndexOf(targetRender);
		cachedTargetIndex = targetIndex;
		if (backwardSteps != 0)
		{
			// Moves the stop cell back by backwardSteps, wrapping past index 0. With 8 cells,
			// target 1 and 2 steps, the stop index is 8-2+1 = 7, and offsetStep below is (1-7+8)%8
			// = 2.
			if (targetIndex >= backwardSteps && targetIndex <= RewardPoolItems.Count - 1)
			{
				targetIndex -= backwardSteps;
			}
			else if (targetIndex >= 0 && targetIndex < backwardSteps)
			{
				targetIndex = RewardPoolItems.Count - backwardSteps + targetIndex;
			}
		}
		// This is the number of slow steps from the stop point forward to the target, counted
		// across the end of the list when the stop point wrapped past 0.
		offsetStep = (cachedTargetIndex - targetIndex + RewardPoolItems.Count) % RewardPoolItems.Count;
		backwardTarget = RewardPoolItems[targetIndex];
		currentTarget = targetIndex;
		// Forward distance from the last stop to the stop cell. With 8 cells: from 5 to 7 is 2,
		// from 5 to 3 is 8-5+3 = 6.
		int currentIndex = lastStopIndex;
		int offset = 0;
		if (targetIndex >= currentIndex)
		{
			offset = targetIndex - currentIndex;
		}
		else
		{
			offset = RewardPoolItems.Count - currentIndex + targetIndex;
		}
		// Because lastPos % Count equals lastStopIndex, adding full laps and the offset lands x
		// exactly on the stop cell. For example lastPos 13 (index 5), 24 for laps, and offset 2
		// gives 39, and 39 % 8 = 7.
		int targetPosX = lastPos + baseValue + offset;
		lastPos = targetPosX;
		if (offsetStep > 0)
		{
			// Final x after the slow steps; lastPos records it so the next spin starts from the
			// drawn cell.
			cachedTargetPos = new Vector3(targetPosX + offsetStep, 0f, 0f);
			lastPos = targetPosX + offsetStep;
		}
		Hashtable param = new Hashtable();
		param.Add("position", new Vector3(targetPosX, 0f, 0f));
		param.Add("islocal", true);
		param.Add("time", time);
		param.Add("easeType", iTween.EaseType.easeInOutCubic);
		param.Add("onupdate", "OnMarqueeAnimationUpdate");
		param.Add("onupdatetarget", this.gameObject);
		param.Add("oncomplete", "OnMarqueeAnimationEnd");
		param.Add("oncompletetarget", this.gameObject);
		// Tweens the carrier, not a visible object; OnMarqueeAnimationUpdate turns its x into a
		// cell each frame.
		iTween.MoveTo(empty, param);
	}

	private void OnMarqueeAnimationUpdate()
	{
		// Truncates x and wraps it into the ring: with 8 cells, x 29.6 becomes 29, which is index
		// 5. This relies on currentSelect already being set by SetFirstSelected or
		// SetLastSelected.
		int posX = (int)empty.transform.localPosition.x;
		if (((posX) / RewardPoolItems.Count) >= 0)
		{
			posX = posX % RewardPoolItems.Count;
		}
		int index = posX;
		nextToSelect = RewardPoolItems[index];
		if (currentSelect != nextToSelect)
		{
			currentSelect.Select = false;
			currentSelect = nextToSelect;
			currentSelect.Select = true;
		}
		AddBreathEffect(currentSelect);
	}

	private void OnMarqueeAnimationEnd()
	{
		// Snaps the highlight onto the stop cell in case the last update frame left it elsewhere.
		if (currentSelect != backwardTarget)
		{
			currentSelect.Select = false;
			currentSelect = backwardTarget;
			currentSelect.Select = true;
			AddBreathEffect(currentSelect);
		}

		// With no slow steps the stop cell is the drawn cell, so the result is shown at once.
		if (offsetStep > 0)
		{
			lastStopCoroutine = StartCoroutine(RunLastStopAnimation());
		} else 
		{
			lastStopIndex = currentTarget;
			PlayCollectWinEffect(drawTime);
			PlayUpdateLuckyAnimation();
			RecordLastSelect();
		}
	}

	/// <summary>
	/// Steps the highlight forward one cell every 0.8 s for offsetStep cells. The next index wraps
	/// past the end of the list, since the stop point may lie behind index 0.
	/// </summary>
	private IEnumerator RunLastStopAnimation()
	{
		for (int i = 0; i < offsetStep; i++)
		{
			yield return new WaitForSeconds(0.8f);
			int currentIndex = RewardPoolItems.IndexOf(currentSelect);
			nextToSelect = RewardPoolItems[(currentIndex + 1) % RewardPoolItems.Count];
			if (currentSelect != nextToSelect)
			{
				currentSelect.Select = false;
				currentSelect = nextToSelect;
				currentSelect.Select = true;
			}
			AddBreathEffect(currentSelect);
		}

		// Makes sure the highlight ends on the drawn cell after the slow steps.
		if (currentSelect != targetReward)
		{
			currentSelect.Select = false;
			currentSelect = targetReward;
			currentSelect.Select = true;
		}

		// Moves the carrier to the final x so that its position agrees with lastPos for the next
		// spin.
		empty.transform.localPosition = cachedTargetPos;

		lastStopIndex = cachedTargetIndex;
		AddBreathEffect(currentSelect);

		// Short pause on the winning cell before the win popup appears.
		yield return new WaitForSeconds(0.5f);

		PlayCollectWinEffect(drawTime);
		PlayUpdateLuckyAnimation();
		RecordLastSelect();
	}

	/// <summary>
	/// Only saves once some cell is highlighted. It saves the index of the cell matching the draw
	/// result, which need not be the currently highlighted cell.
	/// </summary>
	private void RecordLastSelect()
	{
		// Record last select pos in PlayerPrefs
		if (null != currentSelect)
		{
			RewardPoolItemRender returnRender = GetDrawReturnedItem();
			int at = RewardPoolItems.IndexOf(returnRender);
			PlayerPrefsEx.SetIntByUid("roulette_last_stop_position", at);
			PlayerPrefsEx.Save();
		}
	}

	/// <summary>
	/// Uses the saved index as the x coordinate, matching SetLastSelected, which sets lastPos to
	/// the same index.
	/// </summary>
	private Vector3 GetLastStopPoint()
	{
		int pos = RoulettePayload.Instance.LastSelectedReward;
		Vector3 lastSelectedPoint = new Vector3(pos, 0f, 0f);
		return lastSelectedPoint;
	}

	/// <summary>
	/// Map keys are numeric id strings parsed by DatabaseTools.UpdateData. The result is true as
	/// soon as any drawn entry's grade equals 3.
	/// </summary>
	private bool HasHighLevelAward()
	{
		bool result = false;
		Dictionary<string, int> rewardsMap = RoulettePayload.Instance.RewardsMap;
		foreach (KeyValuePair<string, int> entry in rewardsMap)
		{
			long mainId = 0;
			DatabaseTools.UpdateData(entry.Key, ref mainId);
			TavernWheelMainInfo mainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(mainId);
			TavernWheelGradeInfo gInfo = ConfigManager.inst.DB_TavernWheelGrade.Get(mainInfo.gradeId);
			if (gInfo.grade == 3)
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Every key is parsed but only the last one is kept, so with several entries the match follows
	/// the map's final key in enumeration order. A cell matches on both item id and count; the
	/// result is null when the map is empty or nothing matches.
	/// </summary>
	private RewardPoolItemRender GetDrawReturnedItem()
	{
		RewardPoolItemRender ItemRender = null;
		Dictionary<string, int> rewardsMap = RoulettePayload.Instance.RewardsMap;
		if (rewardsMap != null && rewardsMap.Count > 0)
		{
			long mainId = 0;
			foreach (KeyValuePair<string, int> entry in rewardsMap)
			{
				DatabaseTools.UpdateData(entry.Key, ref mainId);
			}
			TavernWheelMainInfo mainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(mainId);
			if (mainInfo != null)
			{
				List<Reward.RewardsValuePair> rewards = mainInfo.rewards.GetRewards();
				long itemId = rewards[0].internalID;
				int value = rewards[0].value;
				for (int j = 0; j < RewardPoolItems.Count; j++)
				{
					if (RewardPoolItems[j].Data.itemId == itemId && RewardPoolItems[j].Data.itemCount == value)
					{
						ItemRender = RewardPoolItems[j];
						break;
					}
				}
			}
		}
		return ItemRender;
	}

	/// <summary>
	/// A single draw shows the collect effect for the first map entry only. Larger draws collect
	/// all entries into one popup whose onDrawBegin spins the same count again.
	/// </summary>
	private void PlayCollectWinEffect(int time)
	{
		Dictionary<string, int> rewardsMap = RoulettePayload.Instance.RewardsMap;
		if (rewardsMap == null)
		{
			return;
		}
		if (time == 1)
		{
			Dictionary<string, int>.Enumerator iterator = rewardsMap.GetEnumerator();
			long mainId = 0;
			while (iterator.MoveNext())
			{
				DatabaseTools.UpdateData(iterator.Current.Key, ref mainId);
				break;
			}
			TavernWheelMainInfo mainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(mainId);
			TavernWheelGradeInfo gInfo = ConfigManager.inst.DB_TavernWheelGrade.Get(mainInfo.gradeId);
			List<Reward.RewardsValuePair> rewards = mainInfo.rewards.GetRewards();
			long itemId = rewards[0].internalID;
			int value = rewards[0].value;
			RoulettePayload.Instance.ShowCollectEffect(itemId, value, gInfo.grade);
		} else
		{
			RoulettePayload.Instance.SpecifyMiddleAndHignRewards();
			List<MultiWinItemData> rewardDataList = new List<MultiWinItemData>();
			Dictionary<string, int>.Enumerator iterator = rewardsMap.GetEnumerator();
			long mainId = 0;
			while (iterator.MoveNext())
			{
				DatabaseTools.UpdateData(iterator.Current.Key, ref mainId);
				TavernWheelMainInfo mainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(mainId);
				TavernWheelGradeInfo gInfo = ConfigManager.inst.DB_TavernWheelGrade.Get(mainInfo.gradeId);
				List<Reward.RewardsValuePair> rewards = mainInfo.rewards.GetRewards();
				long itemId = rewards[0].internalID;
				int value = rewards[0].value;
				int multiplier = iterator.Current.Value;	
				// Repeats of an item add to the first entry's total. For the same item with value
				// 100 and multipliers 2 then 3, the total is 200 plus 300, which is 500. The
				// stored itemCount stays 100 and the multiplier stays 2.
				if (ContainsItem(rewardDataList, itemId))
				{
					int totalValue = value * multiplier;
					UpdateItems(rewardDataList, itemId, totalValue);
				} else
				{
					MultiWinItemData data = new MultiWinItemData();
					data.itemId = itemId;
					data.itemCount = value;
					data.multiplier = multiplier;
					data.totalCount = value * multiplier;
					data.grade = gInfo.grade;
					rewardDataList.Add(data);
				}
			}

			// Closes other popups before opening the multi-win popup.
			UIManager.inst.CloseAllPopup(null);

			RouletteMultiWinPopup.Parameter param = new RouletteMultiWinPopup.Parameter();
			param.time = time;
			param.rewardDataList = rewardDataList;
			param.onWinFinished = null;
			param.onDrawBegin = delegate()
			{
				SpinMultipleTimes(time);
			};
			UIManager.inst.OpenPopup("Roulette/TurnableWinPopup", param);
		}
	}

	private bool ContainsItem(List<MultiWinItemData> rewardDataList, long itemId)
	{
		bool result = false;
		for (int i = 0; i < rewardDataList.Count; i++)
		{
			if (rewardDataList[i].itemId == itemId)
			{
				result = true;
				break;
			}
		}
		return result;
	}

	private void UpdateItems(List<MultiWinItemData> rewardDataList, long itemId, int totalCount)
	{
		for (int i = 0; i < rewardDataList.Count; i++)
		{
			if (rewardDataList[i].itemId == itemId)
			{
				rewardDataList[i].totalCount += totalCount;
			}
		}
	}

	/// <summary>
	/// Used only as the multi-win popup's repeat action; counts other than 10 and 100 do nothing.
	/// </summary>
	private void SpinMultipleTimes(int time)
	{
		if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
		{
			UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED), null, 3, false);
			return;
		}
		switch (time)
		{
		case 10:
			SpinTenTimes();
			break;
		case 100:
			SpinOneHundredTimes();
			break;
		}
	}

	/// <summary>
	/// Order matters: UpdateStaticUI creates the `empty` carrier that UpdateRewardPool then
	/// positions through SetLastSelected.
	/// </summary>
	private void OnGetUserDataCallback(bool ret, object data)
	{
		if (ret)
		{
			UpdateStaticUI();
			UpdateCoinCount();
			ShowInitLuckyNumber();
			UpdateRewardPool();
		}
	}

	private void OnClaimHandler()
	{
		UpdateCoinCount();
		UpdatePriceColors();
	}

	private void SendGetUserDataRequest()
	{
		RoulettePayload.Instance.SendGetUserDataRequest(OnGetUserDataCallback, true);
	}

	private void OpenRewardSelectionPopup(List<long> rewards)
	{
		var param = new SelectRewardsPopup.Parameter();
		param.SelectionCompleteHandler = OnSelectionCompleteHandler;
		param.rewards = rewards;
		UIManager.inst.OpenPopup("Roulette/TurnableChooseRewardPopup", param);
	}

	/// <summary>
	/// A first selection, made while RewardIds is null, resets the highlight to cell 0. Changing an
	/// existing pool keeps the current highlight. In both cases the payload's ids become the new
	/// selection.
	/// </summary>
	private void OnSelectionCompleteHandler(List<long> rewards)
	{
		selectedRewards = rewards;
		SetRewardPool(rewards);
		if (null == RoulettePayload.Instance.RewardIds) 
		{
			SetFirstSelected();
		} else 
		{
			RoulettePayload.Instance.RewardIds = null;
		}
		RoulettePayload.Instance.RewardIds = selectedRewards;
	}

	/// <summary>
	/// Resets all marquee coordinates to 0, so that lastPos % Count equals lastStopIndex, and saves
	/// 0 as the stop position.
	/// </summary>
	private void SetFirstSelected()
	{

		if (null != currentSelect)
		{
			currentSelect.Select = false;
			currentSelect = null;
		}
		lastPos = 0;
		lastStopIndex = 0;
		empty.transform.localPosition = Vector3.zero;
		RewardPoolItems[0].Select = true;
		currentSelect = RewardPoolItems[0];
		AddBreathEffect(currentSelect);
		PlayerPrefsEx.SetIntByUid("roulette_last_stop_position", lastStopIndex);
		PlayerPrefsEx.Save();
	}

	/// <summary>
	/// Restores the highlight from the payload's saved index, with the carrier x, lastPos and
	/// lastStopIndex all set to that index.
	/// </summary>
	private void SetLastSelected()
	{
		empty.transform.localPosition = GetLastStopPoint();
		int index = RoulettePayload.Instance.LastSelectedReward;
		RewardPoolItems[index].Select = true;
		currentSelect = RewardPoolItems[index];
		lastStopIndex = index;
		lastPos = index;
		AddBreathEffect(currentSelect);
	}

	/// <summary>
	/// Creates one glow the first time it is needed and then reparents it under each newly
	/// highlighted cell, resetting its position, scale and layer to match.
	/// </summary>
	private void AddBreathEffect(RewardPoolItemRender render)
	{
		if (null == breath)
		{
			GameObject prefab = AssetManager.Instance.HandyLoad(BREATHE_EFFECT_PATH, null) as GameObject;
			if (prefab)
			{
				breath = UnityEngine.Object.Instantiate(prefab);
			}
		}
		breath.transform.parent = render.transform;
		breath.transform.localPosition = Vector3.zero;
		breath.transform.localScale = Vector3.one;
		Utils.SetLayer(breath, render.gameObject.layer);
	}

}
