/*
 * Shows the results of a multi-draw on the tavern wheel as a scrolling grid of reward items, with
 * the draw count, the total cost and buttons to close or draw again. OnShow copies the Parameter
 * into fields and calls UpdateUI, which builds one pooled renderer per reward and starts two timed
 * sequences. In the first, the next frame records each item's grid position and collapses the
 * item, after which the update event tweens the items back one by one. In the second, a delayed
 * pass starts each item's win animation and scrolls the grid. OnHide unsubscribes, empties the
 * pool and lists, then runs the win-finished callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using DB;
using UI;

public class RouletteMultiWinPopup : UI.Popup
{

	/// <summary>
	/// Data handed to OnShow; time is the number of draws, used both in the label and to multiply
	/// the per-draw cost.
	/// </summary>
	public class Parameter : UI.Popup.PopupParameter
	{
		public int time;
		public List<MultiWinItemData> rewardDataList;
		public System.Action onWinFinished;
		public System.Action onDrawBegin;
		/// <summary>
		/// When non-empty, the confirm and again buttons are hidden and the single normal button
		/// shows this text instead.
		/// </summary>
		public string buttonLabel;
		public System.Action OnCloseAction;
		public bool hideEffect;
	}

	[SerializeField]
	private GameObject _itemPrefab;
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private GameObject bigEffeParent;

	// Tavern wheel n times UI
	[SerializeField]
	private UILabel _diceLabel;
	[SerializeField]
	private UILabel _dicePrice;
	[SerializeField]
	private UITexture _diceTenTexture;

	[SerializeField]
	private UIButton _againButton;
	[SerializeField]
	private UIButton _confirmButton; // 确认

	//no again confirm
	[SerializeField]
	private UIButton _normalButton;
	[SerializeField]
	private UILabel _normalButtonLabel;

	// the related item asset
	private List<MultiWinItemData> _rewardDataList;
	/// <summary>
	/// Grid positions recorded one frame after the items are created, indexed in step with
	/// renderList; the two animation loops run over this count, so they do nothing until it is
	/// filled.
	/// </summary>
	private List<Vector3> localPos = new List<Vector3>();
	private System.Action _onWinFinished; //the popup close with callback
	private System.Action _onDrawBegin; //close popup and begin to draw again
    // tracking the popup
	private Dictionary<int, RouletteMultiWinItemRender> _itemDict = new Dictionary<int, RouletteMultiWinItemRender>();
	/// <summary>
	/// Holds the same renderers as _itemDict, whose keys are reward-list indexes, in creation
	/// order; loops that pair items with localPos index this list.
	/// </summary>
	private List<RouletteMultiWinItemRender> renderList = new List<RouletteMultiWinItemRender>();
	private GameObjectPool _itemPool = new GameObjectPool();
	private bool _isPopupHide;
	/// <summary>
	/// Set once positions are cached; the next update event starts ShowRewardAnimation, which
	/// clears the flag at once so the animation starts only one time.
	/// </summary>
	private bool _showAnimation;

	/// <summary>
	/// Item count above which CheckSingleRewardStatus starts scrolling the grid.
	/// </summary>
	private const int TOTAL_REWARD_COUNT = 10;
	private Color _dicePlayCostTextColor;
	private const string DRAW_LOC = "tavern_chance_spin_number";
	private const string MIDDLE_EFFECT   = "Prefab/VFX/fx_scroll_equipment_01";
	private const string HIGH_EFFECT = "Prefab/VFX/fx_scroll_equipment_02";
	private const string BIG_EFFECT = "Prefab/VFX/fx_TurnableWinPopup";

	private int _time;
	private bool _hideEffect;
	private string _buttonLabel;
	System.Action _onCloseAction;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Parameter data = orgParam as Parameter;
		if(data != null)
		{
			_rewardDataList = data.rewardDataList;
			_onWinFinished = data.onWinFinished;
			_onDrawBegin = data.onDrawBegin;
			_time = data.time;
			_onCloseAction = data.OnCloseAction;
			_buttonLabel = data.buttonLabel;
			_hideEffect = data.hideEffect;
		}
		// Cached before UpdateUI, which uses this colour for an affordable price.
		_dicePlayCostTextColor = _diceLabel.color;
		Oscillator.Instance.updateEvent += OnUpdateEvent;
		_isPopupHide = false;
		UpdateUI();
	}

	/// <summary>
	/// Called by the oscillator on each tick while the popup is shown; it polls the flag set by
	/// CacheOriginalTransformInNextFrame.
	/// </summary>
	void OnUpdateEvent (double time)
	{
		if(_showAnimation)
		{
			StartCoroutine(ShowRewardAnimation());
		}
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		Oscillator.Instance.updateEvent -= OnUpdateEvent;
		_isPopupHide = true;
		ClearData();
		// Runs after ClearData, so the callback fires once the items are already released.
		ExecuteWinFinished();
	}

	public override string Type { get { return "Roulette/TurnableWinPopup";} } //on the popupPath

	/// <summary>
	/// button event, the withdraw button
	/// </summary>
	public void OnCloseBtnPressed()
	{
		// The close action is cleared after it runs, so a second press closes again but does not
		// repeat the action.
		UIManager.inst.ClosePopup(ID, null);
		if(_onCloseAction != null)
		{
			_onCloseAction();
			_onCloseAction = null;
		}
	}
	
	public void OnOkayBtnPressed()
	{
		OnCloseBtnPressed();
	}

	public void OnRewardAnimSlammed()
	{
		StopMultiWinAnim();
	}

	public void OnPlayDrawPressed()
	{
		// Does nothing when no draw callback was given; otherwise the popup is closed first and
		// the new draw starts afterwards.
		if(_onDrawBegin != null)
		{
			OnCloseBtnPressed();
			_onDrawBegin();
		}
	}

	private void ExecuteWinFinished()
    {
		if(_onWinFinished != null)
		{
			_onWinFinished();
		}
	}

	private void StopMultiWinAnim()
	{
		foreach(KeyValuePair<int, RouletteMultiWinItemRender> kvp in _itemDict)
		{
			kvp.Value.StopMultiWinAnim();
		}
	}

	private IEnumerator CheckSingleRewardStatus()
	{
		// Dragging is turned off for the whole pass so the user cannot move the view while it is
		// scrolled by tween.
		scrollView.enabled = false;
		yield return null; //update the reward window
		for(int i = 0; i < localPos.Count; ++i)
		{
			RouletteMultiWinItemRender render = renderList[i];
			if(!render.WinMultiAnimPlayed)
			{
				render.StartMultiWinAnim();
			}

			// Scrolls up one row at every fifth item from the tenth on, and only when there are
			// more than ten items; with 15 items it fires at i = 9 and i = 14, but not at i = 4.
			if((i + 1) % 5 == 0 && i >= 9 && localPos.Count > TOTAL_REWARD_COUNT)
			{
				Vector3 before = scrollView.transform.localPosition;
				Vector3 after = new Vector3(before.x, before.y + grid.cellHeight, before.z);
				Hashtable param = new Hashtable();
				param.Add("position", after);
				param.Add("islocal", true);
				param.Add("time", 0.5f);
				param.Add("easeType", iTween.EaseType.easeInOutSine);
				iTween.MoveTo(scrollView.gameObject, param);
				yield return new WaitForSeconds(0.05f);
				// The clip offset moves by the opposite amount, so the clipped area stays in place
				// on screen while the contents move up one row.
				Vector3 offset = (after - before);
				Vector2 clip = scrollView.GetComponent<UIPanel>().clipOffset;
				clip.x -= offset.x;
				clip.y -= offset.y;
				scrollView.GetComponent<UIPanel>().clipOffset = clip;
			}
			yield return new WaitForSeconds(0.2f);
		}
		scrollView.enabled = true;
	}

	private IEnumerator CacheOriginalTransformInNextFrame()
	{
		// Positions are read only after a frame; then every item is put at the origin with zero
		// scale, so ShowRewardAnimation can grow each one back to its recorded spot.
		yield return null;
		scrollView.ResetPosition();
		for(int i = 0; i < renderList.Count; ++i)
		{
			localPos.Add(renderList[i].transform.localPosition);
		}
		ResetLocalPositons();
		ResetLocalScales();
		_showAnimation = true;
	}

	private void UpdateUI()
	{
		// Without reward data nothing is built, no timers start and the buttons keep their default
		// state.
		if(_rewardDataList == null)
		{
			return;
		}
		AddBigEffect();

		for(int i = 0; i < _rewardDataList.Count; ++i)
		{
			RouletteMultiWinItemRender render = CreateItemRenderer(_rewardDataList[i], grid.transform);
			_itemDict.Add(i, render);
			renderList.Add(render);
		}
		StartCoroutine(CacheOriginalTransformInNextFrame());

		// The cost icon comes from the item set in the current wheel group's configuration.
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(RoulettePayload.Instance.ItemId);
		MarksmanPayload.Instance.FeedMarksmanTexture(_diceTenTexture, itemInfo.ImagePath);

		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", _time.ToString());
		_diceLabel.text = ScriptLocalization.GetWithPara(DRAW_LOC, para, true);

		int single = RoulettePayload.Instance.GoldSpent;
		// Total cost is the per-draw cost times the draw count, e.g. 100 per draw and 10 draws
		// shows 1000; the price turns red unless the player holds strictly more than the total, so
		// holding exactly 1000 also shows red.
		int total = single * _time;
		_dicePrice.text = total.ToString();
		_dicePrice.color = RoulettePayload.Instance.ConsumableGoldCount > total ? _dicePlayCostTextColor : Color.red;

		// Delayed half a second; the hide flag keeps the pass from starting if the popup was
		// closed in the meantime.
		Utils.ExecuteInSecs(0.5f, new System.Action(() => 
		{
			if(_isPopupHide == false)
			{
				StartCoroutine(CheckSingleRewardStatus());
			}
		}));

		if(string.IsNullOrEmpty(_buttonLabel) == false)
		{
			_confirmButton.gameObject.SetActive(false);
			_againButton.gameObject.SetActive(false);
			_normalButton.gameObject.SetActive(true);
			_normalButtonLabel.text = _buttonLabel;
		}
	}

	private void ResetLocalPositons()
	{
		for(int i = 0; i < renderList.Count; ++i)
		{
			renderList[i].transform.localPosition = Vector3.zero;
		}
	}

	private void ResetLocalScales()
	{
		for(int i = 0; i < renderList.Count; ++i)
		{
			renderList[i].transform.localScale = Vector3.zero;
		}
	}

	private IEnumerator ShowRewardAnimation()
	{
		_showAnimation = false;
		// Each item flies out from the origin and grows to full scale, with starts staggered 0.2
		// seconds apart.
		for(int i = 0; i < localPos.Count; ++i)
		{
			iTween.MoveTo(renderList[i].gameObject, iTween.Hash("position", localPos[i], "islocal", true, "speed", 1400f, "easeType", iTween.EaseType.easeInOutSine));
			iTween.ScaleTo(renderList[i].gameObject, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "islocal", true, "speed", 4f, "easeType", iTween.EaseType.easeInOutSine));
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// clear the rendered items
	/// </summary>
	private void ClearData()
	{
		// Items are deactivated and returned to the pool, then the lists and the pool itself are
		// emptied, so the next show starts with no items.
		foreach(KeyValuePair<int, RouletteMultiWinItemRender> kvp in _itemDict)
		{
			GameObject go = kvp.Value.gameObject;
			go.SetActive(false);
			_itemPool.Release(go);
		}
		_itemDict.Clear();
		renderList.Clear();
		localPos.Clear();
		_itemPool.Clear();
	}

	/// <summary>
	/// create new item
	/// </summary>
	/// <returns>The item renderer.</returns>
	/// <param name="rewardData">Reward data.</param>
	/// <param name="parent">Parent.</param>
	private RouletteMultiWinItemRender CreateItemRenderer(MultiWinItemData rewardData, Transform parent)
	{
		// The pool is initialised on every call with the same prefab and parent.
		_itemPool.Initialize(_itemPrefab, parent.gameObject);
		GameObject go = _itemPool.AddChild(parent.gameObject);
		go.SetActive(true);
		RouletteMultiWinItemRender itemRenderer = go.GetComponent<RouletteMultiWinItemRender>();
		itemRenderer.SetData(rewardData);
		return itemRenderer;
	}

	private void AddVisualEffect()
	{
		// An item listed in both lists gets both effects, and an item that matches several entries
		// gets one effect per match.
		List<long> middle = RoulettePayload.Instance.MiddleRewards;
		List<long> high = RoulettePayload.Instance.HighRewards;
		
		for(int i = 0 ; i < renderList.Count; ++i)
		{
			for(int j = 0; j < middle.Count; ++j)
			{
				if(middle[j] == renderList[i].Data.itemId)
				{
					AttachEffect(renderList[i], MIDDLE_EFFECT);
				}
			}
		}

		for(int i = 0 ; i < renderList.Count; ++i)
		{
			for(int j = 0; j < high.Count; ++j)
			{
				if(high[j] == renderList[i].Data.itemId)
				{
					AttachEffect(renderList[i], HIGH_EFFECT);
				}
			}
		}
	}

	private void AttachEffect(RouletteMultiWinItemRender render, string path)
	{
		// The effect sits at the item's origin at unit scale and takes the item's layer.
		GameObject prefab = AssetManager.Instance.HandyLoad(path, null) as GameObject;
		GameObject effect = GameObject.Instantiate(prefab);
		effect.transform.parent = render.transform;
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localScale = Vector3.one;
		Utils.SetLayer(effect, render.gameObject.layer);
	}

	private void AddBigEffect()
	{
		// Skipped entirely when the parameter asked to hide effects; otherwise the effect goes
		// under bigEffeParent on the grid's layer.
		if(_hideEffect)
		{
			return;
		}
		GameObject prefab = AssetManager.Instance.HandyLoad(BIG_EFFECT, null) as GameObject;
		GameObject effect = GameObject.Instantiate(prefab);
		effect.transform.parent = bigEffeParent.transform;
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localScale = Vector3.one;
		Utils.SetLayer(effect, grid.gameObject.layer);
	}
}
