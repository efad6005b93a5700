/*
 * Shows the gems that can be fed into one main gem, lets the player tick some of them, and sends
 * the picks to a confirmation popup. OnOpen reads the main gem id and slot type, and Init loads
 * the main gem and builds the rows. After that the popup listens to gem database events. Those
 * events and the confirm callback only set isDirty, and Update rebuilds the rows on the next
 * frame, which also empties selectedGemList. The ticked gems live in selectedGemList, and their
 * total exp is passed to the top area after each toggle.
 */
using UI;
using UnityEngine;
using System.Collections.Generic;
using DB;
using I2.Loc;

public class GemEnhancePopup : Popup
{
	public class Parameter : PopupParameter
	{
		public int gemId;
		public GemConstant.SlotType slotType;
	}
	
	public GameObject noGemHint;
	public GemEnhanceComponent template;
	public GemEnhanceTopAreaInfo topInfo;
	public UIGrid grid;
	public UIScrollView scrollView;
	public UILabel lblGemName;
	public ParticleSystem particleSystem;

	/// <summary>
	/// Row widgets are pooled across refreshes. Row i shows notInlaidGemDataList[i], and rows past
	/// the list length are hidden rather than destroyed.
	/// </summary>
	private List<GemEnhanceComponent> gemWidgetList = null;
	private List<GemData> notInlaidGemDataList = null;
	/// <summary>
	/// Gems the player has ticked. The list is created on the first toggle, so it can be null
	/// before then.
	/// </summary>
	private List<GemData> selectedGemList = null;
	private int gemId = 0;

	private GemConstant.SlotType slotType;

	private GemData gemData = null;
	private ConfigEquipmentGemInfo gemConfig = null;
	private ItemStaticInfo gemItemConfig = null;

	/// <summary>
	/// Set by database events and by the confirm callback. Update consumes it, so several changes
	/// in one frame cause only one rebuild.
	/// </summary>
	private bool isDirty = false;

	private void Init()
	{
		// If the main gem is missing, no rows are built at all.
		gemData = DBManager.inst.DB_Gems.GetGemData(gemId);
		if (gemData == null)
		{
			return;
		}
		UpdateUI();
	}
	private void UpdateGemDatas()
	{
		gemConfig = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
		if (gemConfig == null)
		{
			return;
		}

		gemItemConfig = ConfigManager.inst.DB_Items.GetItem(gemConfig.itemID);
		if (gemItemConfig == null)
		{
			return;
		}

		notInlaidGemDataList = DBManager.inst.DB_Gems.GetNotInlaidGemList(slotType, gemId);
		// 优先显示未强化过的宝石(肉鸽宝石除外)
		notInlaidGemDataList.Sort((x,y)=>
		{
			// Roguelike gems come first, and among them a higher config expContain comes first.
			// All other gems sort by ascending expContain plus their own Exp, with ties broken by
			// ConfigId. For example, gem A with 100+20=120 and gem B with 50+0=50 puts B before A.
			if (x.GemType == GemConstant.Type.ROGUELIKE && y.GemType != GemConstant.Type.ROGUELIKE)
				return -1;
			if (x.GemType != GemConstant.Type.ROGUELIKE && y.GemType == GemConstant.Type.ROGUELIKE)
				return 1;
			var xcfg = ConfigManager.inst.DB_EquipmentGem.GetData(x.ConfigId);
			// A missing config makes the pair compare equal, which leaves their relative order to
			// the sort.
			if (xcfg == null)
				return 0;
			var ycfg = ConfigManager.inst.DB_EquipmentGem.GetData(y.ConfigId);
			if (ycfg == null)
				return 0;
			long xexp = xcfg.expContain + x.Exp;
			long yexp = ycfg.expContain + y.Exp;
			if (x.GemType == GemConstant.Type.ROGUELIKE && y.GemType == GemConstant.Type.ROGUELIKE)
			{
				return -xcfg.expContain.CompareTo(ycfg.expContain);
			}
			if (xexp == yexp)
			{
				return x.ConfigId.CompareTo(y.ConfigId);
			} else
			{
				return xexp.CompareTo(yexp);
			}
		});
	}
	void UpdateUI()
	{
		//镶嵌后刷新页面
		UpdateGemDatas();
		if(lblGemName != null)
			lblGemName.text = gemItemConfig.LocName;

		NGUITools.SetActive(noGemHint.gameObject, notInlaidGemDataList.Count == 0);
		
		if(topInfo != null)
		{
			topInfo.Init(gemData);
		}
		if (gemWidgetList == null)
		{
			gemWidgetList = new List<GemEnhanceComponent>();
		}
		if (selectedGemList != null)
		{
			selectedGemList.Clear();
		}
		//首先还原所有显示
		foreach(var item in gemWidgetList)
		{
			NGUITools.SetActive(item.gameObject, false);
		}

		// Rows are reused by index. New ones are cloned from template under grid only when the
		// list outgrows the pool.
		for (int i = 0, imax = notInlaidGemDataList.Count; i < imax; ++i)
		{
			GemEnhanceComponent comp = null;
			if (i >= gemWidgetList.Count)
			{
				GameObject widget = NGUITools.AddChild(grid.gameObject, template.gameObject);
				comp = widget.GetComponent<GemEnhanceComponent>();
				gemWidgetList.Add(comp);
			}
			else
			{
				comp = gemWidgetList[i];
			}

			NGUITools.SetActive(comp.gameObject, true);
			comp.FeedData(new GemEnhanceComponentData() { gemData = notInlaidGemDataList[i] });
			// Every refresh clears row selection, and selectedGemList is cleared with it.
			comp.Select = false;
			// Reassigned on every refresh, so both reused and newly cloned rows report their
			// toggles here.
			comp.OnToggleChangedHandler = OnToggleChanged;
		}
	}

	private void OnGemDataChanged(long uid, long gemId)
	{
		isDirty = true;
	}

	/// <summary>
	/// Called by the confirm popup once its request is done. The selection is dropped here, and the
	/// row rebuild waits for Update.
	/// </summary>
	private void OnRequestFinished()
	{
		isDirty = true;

		selectedGemList.Clear();

		PlayEatGemsEffect();
	}

	private void PlayEatGemsEffect()
	{
		if (particleSystem != null)
		{
			particleSystem.Clear();
			particleSystem.Play();
		}
	}

	void Update()
	{
		if(isDirty)
		{
			UpdateUI();
			// The scroll goes back to the start because the rebuilt list can change length.
			scrollView.ResetPosition();
			isDirty = false;
		}
	}

	private void OnToggleChanged(GemEnhanceComponent selected)
	{
		if(selected == null)
		{
			return;
		}
		GemData data = selected.gemData;
		if(data == null)
		{
			return;
		}
		if(selectedGemList == null)
		{
			selectedGemList = new List<GemData>();
		}
		//选中
		if(selected.Select)
		{
			// The check uses the exp of gems already selected, before this one is added. A tick is
			// therefore refused once the earlier picks alone would bring the main gem to max
			// level.
			long allItemExp = GemManager.Instance.GetGemListTotalExp(selectedGemList);
			if(GemManager.Instance.WillGemReachMaxLevel(gemData, allItemExp))
			{
				UIManager.inst.toast.Show(ScriptLocalization.Get("toast_forge_gemstone_experience_max_reached", true), null, 4.0f);
				selected.Select = false;
				return;
			}
			if(!selectedGemList.Contains(data))
			{			
				selectedGemList.Add(data);
			}
		}
		else	//未选中
		{
			if (selectedGemList.Contains(data))
			{
				selectedGemList.Remove(data);
			}
		}
		// Recomputed from the whole list after every accepted change and shown by the top area.
		long totalExp = GemManager.Instance.GetGemListTotalExp(selectedGemList);
		topInfo.UpdateUI(totalExp);
	}

	private void Dispose()
	{
		topInfo.Dispose();
	}

	public void OnEnhanceConfirmClick()
	{
		// When nothing is picked, a toast asks for a gem, with separate text for the dragon_knight
		// slot.
		if (selectedGemList == null || selectedGemList.Count == 0)
		{
			string toastKey = "toast_forge_gemstone_select_gemstone";
			if (slotType == GemConstant.SlotType.dragon_knight)
				toastKey = "toast_forge_armory_dk_select_gemstone";
			
			UIManager.inst.toast.Show(ScriptLocalization.Get(toastKey, true), null, 4.0f);
			return;
		}

		List<long> ateGemIds = new List<long>();
		foreach (GemData item in selectedGemList)
		{
			ateGemIds.Add(item.ID);
		}
		GemEnhanceConfirmPopup.Parameter p = new GemEnhanceConfirmPopup.Parameter();
		p.mainGemId = gemId;
		// Each selected gem is sent keyed by its ID with a count of 1.
		p.ateGems = ateGemIds.ConvertAll(id => new KeyValuePair<long, long>(id, 1L));
		p.onRequestFinished = OnRequestFinished;
		UIManager.inst.OpenPopup("Gem/EquipmentGemEnhanceConfirmPopup", p);
	}

	public void OnCloseBtnClick()
	{
		UIManager.inst.ClosePopup(ID);
	}

	public override void OnOpen(UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);
		// orgParam must be a GemEnhancePopup.Parameter carrying the main gem id and slot type.
		gemId = (orgParam as Parameter).gemId;
		slotType = (orgParam as Parameter).slotType;
		Init();
		// Both change and removal events only mark the popup dirty. OnClose removes these same
		// handlers.
		DBManager.inst.DB_Gems.onDataChanged += OnGemDataChanged;
		DBManager.inst.DB_Gems.onDataRemoved += OnGemDataChanged;
	}

	public override void OnClose(UIControler.UIParameter orgParam = null)
	{
		DBManager.inst.DB_Gems.onDataChanged -= OnGemDataChanged;
		DBManager.inst.DB_Gems.onDataRemoved -= OnGemDataChanged;

		Dispose();
		base.OnClose(orgParam);
	}
}
