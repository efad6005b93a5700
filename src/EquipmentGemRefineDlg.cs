/*
 * Lets the player pick gems to feed into one main gem to raise its experience, then hands the
 * choice to the confirmation popup. OnOpen reads the gem id and slot type, and Init subscribes to
 * gem DB changes, which only mark the dialog dirty. OnShow, and the next Update after a change,
 * rebuild the lists through UpdateUI. Gems owned in several copies get a count slider and single
 * gems get a toggle tile; both kinds are pooled and reused across rebuilds. Selection totals drive
 * the top info panel and the quick-select/cancel button pair, and OnClose unsubscribes.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class EquipmentGemRefineDlg : Dialog
{
	public class Parameter : DialogParameter
	{
		public long gemId;

		public GemConstant.SlotType slotType;
	}

	public GemEnhanceTopAreaInfo _TopInfo;

	public GameObject _NoGemHint;

	public GemEnhanceComponent _ItemComponentTemplate;

	public GemEnhanceItemSlideComponent _ItemSlideTemplate;

	public UIScrollView _ScrollView;

	public UITable _Container;

	public UITable _Table;

	public UIGrid _Grid;

	public ParticleSystem _ParticleSystem;

	public UILabel title;

	public UILabel tip;

	public UIButton _buttonQuickSelect;

	public UIButton _buttonCancelSelect;

	private long gemId;

	private GemConstant.SlotType slotType;

	private DB.GemData mainGemData;

	private ConfigEquipmentGemInfo gemConfig;

	/// <summary>
	/// Candidate gems for this slot type and main gem, sorted by SortRule and refreshed by
	/// UpdateGemDatas.
	/// </summary>
	private List<DB.GemData> edibleGemList;

	/// <summary>
	/// Gems chosen through toggle tiles; slider choices live in the slider components themselves.
	/// </summary>
	private List<DB.GemData> selectedGemList;

	private List<GemEnhanceItemSlideComponent> gemSliderList;

	private List<GemEnhanceComponent> gemComponentList;

	/// <summary>
	/// Set by DB change events and after a finished upgrade; Update consumes it, so several changes
	/// in one frame cause only one rebuild.
	/// </summary>
	private bool isDirty;

	private void Init()
	{
		mainGemData = DB.DBManager.inst.DB_Gems.Get(gemId);
		// When the main gem is missing, the lists stay null and no DB events are subscribed.
		if (mainGemData != null)
		{
			gemSliderList = new List<GemEnhanceItemSlideComponent>();
			gemComponentList = new List<GemEnhanceComponent>();
			selectedGemList = new List<DB.GemData>();
			DB.DBManager.inst.DB_Gems.onDataChanged += OnGemDataChanged;
			DB.DBManager.inst.DB_Gems.onDataRemoved += OnGemDataChanged;
		}
	}

	private void UpdateGemDatas()
	{
		gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(mainGemData.ConfigId);
		// Without a config, the edible list is not refreshed.
		if (!(gemConfig == null))
		{
			edibleGemList = DB.DBManager.inst.DB_Gems.GetEdibleGems(slotType, gemId);
			edibleGemList.Sort(SortRule);
		}
	}

	/// <summary>
	/// Exp gems come first, and among them the larger expContain comes first. Other gems go by
	/// ascending total exp (config expContain plus the gem's own Exp), with ties broken by
	/// ConfigId; e.g. non-exp totals 150 and 80 order as 80, 150. A missing config compares as
	/// equal.
	/// </summary>
	private int SortRule(DB.GemData x, DB.GemData y)
	{
		if (x.GemType == GemConstant.GemType.EXP && y.GemType != GemConstant.GemType.EXP)
		{
			return -1;
		}
		if (x.GemType != GemConstant.GemType.EXP && y.GemType == GemConstant.GemType.EXP)
		{
			return 1;
		}
		ConfigEquipmentGemInfo xConfig = ConfigManager.inst.DB_EquipmentGem.GetData(x.ConfigId);
		if (xConfig == null)
		{
			return 0;
		}
		ConfigEquipmentGemInfo yConfig = ConfigManager.inst.DB_EquipmentGem.GetData(y.ConfigId);
		if (yConfig == null)
		{
			return 0;
		}
		long xTotalExp = xConfig.expContain + x.Exp;
		long yTotalExp = yConfig.expContain + y.Exp;
		if (x.GemType == GemConstant.GemType.EXP && y.GemType == GemConstant.GemType.EXP)
		{
			return -xConfig.expContain.CompareTo(yConfig.expContain);
		}
		if (xTotalExp == yTotalExp)
		{
			return x.ConfigId.CompareTo(y.ConfigId);
		}
		return xTotalExp.CompareTo(yTotalExp);
	}

	private void UpdateUI()
	{
		UpdateGemDatas();
		_TopInfo.Init(mainGemData);
		selectedGemList.Clear();
		NGUITools.SetActive(_NoGemHint, edibleGemList.Count == 0);
		List<GemDataWrapper> gemDataWrapper = GemManager.Instance.GetGemDataWrapper(edibleGemList);
		// Every pooled item is hidden first; the loop then reactivates only as many as this
		// rebuild needs, so leftovers from a longer earlier list stay hidden.
		foreach (GemEnhanceItemSlideComponent slider in gemSliderList)
		{
			NGUITools.SetActive(slider.gameObject, false);
		}
		foreach (GemEnhanceComponent component in gemComponentList)
		{
			NGUITools.SetActive(component.gameObject, false);
		}
		int sliderCount = 0;
		int tileCount = 0;
		foreach (GemDataWrapper wrapper in gemDataWrapper)
		{
			// A wrapper holding more than one copy gets a count slider in _Table; a single gem
			// gets a toggle tile in _Grid.
			if (wrapper.GemCount > 1)
			{
				GemEnhanceItemSlideComponent gemEnhanceItemSlideComponent;
				if (sliderCount >= gemSliderList.Count)
				{
					GameObject sliderObject = NGUITools.AddChild(_Table.gameObject, _ItemSlideTemplate.gameObject);
					gemEnhanceItemSlideComponent = sliderObject.GetComponent<GemEnhanceItemSlideComponent>();
					gemSliderList.Add(gemEnhanceItemSlideComponent);
				}
				else
				{
					gemEnhanceItemSlideComponent = gemSliderList[sliderCount];
				}
				sliderCount++;
				NGUITools.SetActive(gemEnhanceItemSlideComponent.gameObject, true);
				GemEnhanceItemSlideComponentData gemEnhanceItemSlideComponentData = new GemEnhanceItemSlideComponentData();
				gemEnhanceItemSlideComponentData.gemDataWrapper = wrapper;
				gemEnhanceItemSlideComponent.FeedData(gemEnhanceItemSlideComponentData);
				// Handlers are reassigned on every rebuild, so reused sliders keep calling into
				// this dialog.
				gemEnhanceItemSlideComponent.OnSliderValueChangedHandler = OnSliderChanged;
				gemEnhanceItemSlideComponent.reachMaxCounter = GetReachMaxItemCount;
				continue;
			}
			GemEnhanceComponent gemEnhanceComponent;
			if (tileCount >= gemComponentList.Count)
			{
				GameObject tileObject = NGUITools.AddChild(_Grid.gameObject, _ItemComponentTemplate.gameObject);
				gemEnhanceComponent = tileObject.GetComponent<GemEnhanceComponent>();
				gemComponentList.Add(gemEnhanceComponent);
			}
			else
			{
				gemEnhanceComponent = gemComponentList[tileCount];
			}
			tileCount++;
			NGUITools.SetActive(gemEnhanceComponent.gameObject, true);
			GemEnhanceComponentData gemEnhanceComponentData = new GemEnhanceComponentData();
			gemEnhanceComponentData.gemData = wrapper.GemData;
			gemEnhanceComponent.FeedData(gemEnhanceComponentData);
			// Toggles reset on every rebuild, and selectedGemList is cleared at the start of
			// each rebuild.
			gemEnhanceComponent.Select = false;
			gemEnhanceComponent.OnToggleChangedHandler = OnToggleChanged;
		}
		Reposition();
	}

	/// <summary>
	/// Returns how many gems of this config would take the main gem to max level, after subtracting
	/// the exp already chosen on other active sliders. E.g. 1000 exp to max with 300 on other
	/// sliders and expContain 200 gives 700 / 200 = 3.5, rounded up to 4. A negative remainder
	/// clamps to 0.
	/// </summary>
	private int GetReachMaxItemCount(ConfigEquipmentGemInfo gemConfig)
	{
		long otherSlidersExp = 0L;
		foreach (GemEnhanceItemSlideComponent slider in gemSliderList)
		{
			if (!slider.gameObject.activeSelf)
			{
				continue;
			}
			if (slider.GemConfig.internalId != gemConfig.internalId)
			{
				otherSlidersExp += slider.GemConfig.expContain * slider.SelectedCount;
			}
		}
		long remainingExp = GemManager.Instance.GetExpNeedToMaxLevel(mainGemData) - otherSlidersExp;
		int count = Mathf.CeilToInt(remainingExp / (float)gemConfig.expContain);
		return Mathf.Max(0, count);
	}

	private void Reposition()
	{
		_Table.Reposition();
		_Grid.Reposition();
		_Container.Reposition();
	}

	/// <summary>
	/// The count argument is unused; totals are recomputed from all sliders.
	/// </summary>
	private void OnSliderChanged(long count)
	{
		UpdateTopInfo();
		UpdateQuickSelectState();
	}

	/// <summary>
	/// Sums expContain times the selected count over active sliders; hidden pooled sliders are
	/// skipped.
	/// </summary>
	private long SliderTotalExp
	{
		get
		{
			long total = 0L;
			foreach (GemEnhanceItemSlideComponent slider in gemSliderList)
			{
				if (!slider.gameObject.activeSelf || slider.GemConfig == null)
				{
					continue;
				}
				total += slider.GemConfig.expContain * slider.SelectedCount;
			}
			return total;
		}
	}

	private void OnToggleChanged(GemEnhanceComponent selected)
	{
		DB.GemData gemData = selected.gemData;
		if (selected.Select)
		{
			// The total is taken before this gem is added, so it covers only earlier choices. If
			// GemManager reports that total reaching max level, a toast is shown, the toggle is
			// turned back off and nothing is recorded.
			long exp = GemManager.Instance.GetGemListTotalExp(selectedGemList) + SliderTotalExp;
			if (GemManager.Instance.WillGemReachMaxLevel(mainGemData, exp))
			{
				string text = "toast_forge_gemstone_experience_max_reached";
				UIManager.inst.toast.Show(ScriptLocalization.Get(text, true));
				selected.Select = false;
				return;
			}
			if (!selectedGemList.Contains(gemData))
			{
				selectedGemList.Add(gemData);
			}
		}
		else if (selectedGemList.Contains(gemData))
		{
			selectedGemList.Remove(gemData);
		}
		UpdateTopInfo();
		UpdateQuickSelectState();
	}

	private void UpdateTopInfo()
	{
		long exp = GemManager.Instance.GetGemListTotalExp(selectedGemList) + SliderTotalExp;
		_TopInfo.UpdateUI(exp);
	}

	private void OnGemDataChanged(long uid, long gemId)
	{
		isDirty = true;
	}

	/// <summary>
	/// Unity per-frame hook; after a rebuild the scroll view position is reset.
	/// </summary>
	private void Update()
	{
		if (isDirty)
		{
			UpdateUI();
			_ScrollView.ResetPosition();
			isDirty = false;
		}
	}

	/// <summary>
	/// Builds the (gem id, count) list sent to the confirm popup. Slider choices come first,
	/// expanded into concrete exp gem ids by GetSomeExpGems, followed by each toggled gem with
	/// count 1. selectedGemList is sorted in place by selectPriority.
	/// </summary>
	private List<KeyValuePair<long, long>> SelectedGemIds
	{
		get
		{
			List<KeyValuePair<long, long>> gemIds = new List<KeyValuePair<long, long>>();
			foreach (GemEnhanceItemSlideComponent slider in gemSliderList)
			{
				if (slider.gameObject.activeSelf && slider.GemConfig != null)
				{
					List<KeyValuePair<long, long>> someExpGems = DB.DBManager.inst.DB_Gems.GetSomeExpGems(slider.GemConfig, slider.SelectedCount);
					gemIds.AddRange(someExpGems);
				}
			}
			selectedGemList.Sort(GemSortFunction);
			if (selectedGemList != null)
			{
				foreach (DB.GemData selectedGem in selectedGemList)
				{
					gemIds.Add(new KeyValuePair<long, long>(selectedGem.ID, 1L));
				}
			}
			return gemIds;
		}
	}

	public void OnEnhanceConfirmClick()
	{
		List<KeyValuePair<long, long>> selectedGemIds = SelectedGemIds;
		// When nothing is selected a toast is shown instead, worded for dragon knight slots where
		// that applies.
		if (selectedGemIds.Count == 0)
		{
			string text = "toast_forge_gemstone_select_gemstone";
			if (slotType == GemConstant.SlotType.dragon_knight)
			{
				text = "toast_forge_armory_dk_select_gemstone";
			}
			UIManager.inst.toast.Show(ScriptLocalization.Get(text, true));
		}
		else
		{
			GemEnhanceConfirmPopup.Parameter parameter = new GemEnhanceConfirmPopup.Parameter();
			parameter.mainGemId = gemId;
			parameter.ateGems = selectedGemIds;
			// The popup calls this back only after a successful upgrade.
			parameter.onRequestFinished = OnRequestFinished;
			UIManager.inst.OpenPopup("Gem/EquipmentGemEnhanceConfirmPopup", parameter);
		}
	}

	/// <summary>
	/// The consumed gems are gone, so the lists are marked for rebuild on the next Update, tile
	/// choices are cleared and the feed effect plays.
	/// </summary>
	private void OnRequestFinished()
	{
		isDirty = true;
		selectedGemList.Clear();
		PlayEatGemsEffect();
	}

	private void PlayEatGemsEffect()
	{
		if (_ParticleSystem != null)
		{
			_ParticleSystem.Clear();
			_ParticleSystem.Play();
		}
	}

	/// <summary>
	/// Undoes Init's subscriptions; the DB events keep a reference to this dialog's handler until
	/// it is removed.
	/// </summary>
	private void Dispose()
	{
		_TopInfo.Dispose();
		DB.DBManager.inst.DB_Gems.onDataChanged -= OnGemDataChanged;
		DB.DBManager.inst.DB_Gems.onDataRemoved -= OnGemDataChanged;
	}

	/// <summary>
	/// Auto-selects gems to cover the exp the main gem needs for its next level, not for max level.
	/// Only active items whose selectPriority is not -1 take part. Sliders are filled first in
	/// ascending selectPriority, then tiles in ascending selectPriority.
	/// </summary>
	public void OnButtonQuickSelectClicked()
	{
		Logger.Log("OnButtonQuickSelectClicked");
		List<GemEnhanceItemSlideComponent> sliders = new List<GemEnhanceItemSlideComponent>();
		foreach (GemEnhanceItemSlideComponent slider in gemSliderList)
		{
			if (slider.gameObject.activeSelf && slider.GemConfig != null && slider.GemConfig.selectPriority != -1)
			{
				sliders.Add(slider);
			}
		}
		List<GemEnhanceComponent> components = new List<GemEnhanceComponent>();
		foreach (GemEnhanceComponent gemComponent in gemComponentList)
		{
			if (gemComponent.gameObject.activeSelf && gemComponent.gemConfig != null && gemComponent.gemConfig.selectPriority != -1)
			{
				components.Add(gemComponent);
			}
		}
		sliders.Sort(ExpItemSortFunction);
		// Index records display order before sorting so that tiles with equal priority keep that
		// order, because List.Sort is not stable.
		for (int i = 0; i < components.Count; i++)
		{
			components[i].Index = i;
		}
		components.Sort(GemSortFunction);
		foreach (GemEnhanceItemSlideComponent slider in sliders)
		{
			Logger.Log(Color.green, "{0}", slider.GemConfig.expContain);
		}
		foreach (GemEnhanceComponent component in components)
		{
			Logger.Log(Color.yellow, "{0}", component.gemConfig.selectPriority);
		}
		gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(mainGemData.ConfigId);
		if (!(gemConfig == null))
		{
			// E.g. expReqToNext 1000 and current Exp 500 give 500 needed; a slider with expContain
			// 200 and MaxCount 5 is set to 3, which overshoots to -100, so no tile is then
			// selected.
			long expNeeded = gemConfig.expReqToNext - mainGemData.Exp;
			for (int j = 0; j < sliders.Count && expNeeded > 0; j++)
			{
				GemEnhanceItemSlideComponent gemEnhanceItemSlideComponent = sliders[j];
				long count = 0L;
				long maxCount = gemEnhanceItemSlideComponent.MaxCount;
				while (count < maxCount && expNeeded > 0)
				{
					expNeeded -= gemEnhanceItemSlideComponent.GemConfig.expContain;
					count++;
				}
				// Each slider the loop reaches gets an absolute count that replaces any earlier
				// choice; sliders after the need is met keep theirs.
				gemEnhanceItemSlideComponent.SelectedCount = count;
			}
			for (int k = 0; k < components.Count && expNeeded > 0; k++)
			{
				GemEnhanceComponent gemEnhanceComponent = components[k];
				// Tiles count only their config's expContain here, not the gem's own Exp.
				expNeeded -= gemEnhanceComponent.gemConfig.expContain;
				gemEnhanceComponent.Select = true;
			}
		}
	}

	protected int ExpItemSortFunction(GemEnhanceItemSlideComponent a, GemEnhanceItemSlideComponent b)
	{
		if (a.GemConfig != null && b.GemConfig != null)
		{
			return a.GemConfig.selectPriority.CompareTo(b.GemConfig.selectPriority);
		}
		Logger.Error("GemConfig Should Not Be Null");
		return 0;
	}

	protected int GemSortFunction(GemEnhanceComponent a, GemEnhanceComponent b)
	{
		if (a.gemConfig != null && b.gemConfig != null)
		{
			if (a.gemConfig.selectPriority == b.gemConfig.selectPriority)
			{
				return a.Index.CompareTo(b.Index);
			}
			return a.gemConfig.selectPriority.CompareTo(b.gemConfig.selectPriority);
		}
		Logger.Error("GemConfig Should Not Be Null");
		return 0;
	}

	/// <summary>
	/// Ascending selectPriority with no tiebreak, so gems of equal priority may come out in any
	/// order.
	/// </summary>
	protected int GemSortFunction(DB.GemData a, DB.GemData b)
	{
		ConfigEquipmentGemInfo aConfig = ConfigManager.inst.DB_EquipmentGem.GetData(a.ConfigId);
		ConfigEquipmentGemInfo bConfig = ConfigManager.inst.DB_EquipmentGem.GetData(b.ConfigId);
		return aConfig.selectPriority.CompareTo(bConfig.selectPriority);
	}

	public void OnButtonCancelSelectClicked()
	{
		Logger.Log("OnButtonCancelSelectClicked");
		foreach (GemEnhanceItemSlideComponent slider in gemSliderList)
		{
			if (slider.SelectedCount > 0)
			{
				slider.SelectedCount = 0L;
			}
		}
		foreach (GemEnhanceComponent component in gemComponentList)
		{
			if (component.Select)
			{
				component.Select = false;
			}
		}
	}

	/// <summary>
	/// True when any pooled slider has a count or any tile is on, including hidden pooled items.
	/// </summary>
	protected bool HaveSelected
	{
		get
		{
			foreach (GemEnhanceItemSlideComponent slider in gemSliderList)
			{
				if (slider.SelectedCount > 0)
				{
					return true;
				}
			}
			foreach (GemEnhanceComponent component in gemComponentList)
			{
				if (component.Select)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Exactly one of the two buttons is shown: cancel while something is selected, quick select
	/// otherwise.
	/// </summary>
	protected void UpdateQuickSelectState()
	{
		bool active = HaveSelected;
		_buttonCancelSelect.gameObject.SetActive(active);
		_buttonQuickSelect.gameObject.SetActive(!active);
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		// Init and every later rebuild depend on the gemId and slotType set here.
		gemId = (orgParam as Parameter).gemId;
		slotType = (orgParam as Parameter).slotType;
		string text = "forge_armory_gemstone_refine_title";
		if (slotType == GemConstant.SlotType.dragon_knight)
		{
			text = "forge_armory_dk_runestone_refine_title";
		}
		title.text = Utils.XLAT(text);
		Init();
		UpdateQuickSelectState();
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		// Each show rebuilds the lists and clears tile choices.
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		Dispose();
		base.OnClose(orgParam);
	}
}
