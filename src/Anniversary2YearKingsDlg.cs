/*
 * Shows the live anniversary tournament: one cloned arena per current challenge, keyed by round,
 * with a catalog of pooled, unlocked tab slots that switch between them. OnOpen reads an optional
 * catalog type from its parameter, builds the arenas, then the catalog. It then subscribes to
 * payload updates so the dialog closes itself once the current activity is gone or has ended.
 * Selecting a tab hides every arena and the top help, history and reward buttons, then shows the
 * chosen arena and the buttons again.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using FastBuf = CryptoBuf.FastBuf;
using BufData = CryptoBuf.FastBuf.Data;

public class Anniversary2YearKingsDlg : UI.Dialog
{	
	/// <summary>
	/// Open parameter; its catalogType is copied to _defaultCatalogType when the dialog is opened
	/// with it.
	/// </summary>
	public class Parameter : UI.Dialog.DialogParameter
	{
		public AnniversaryCatalog.CatalogType catalogType;
	}

	[SerializeField]
	private UIScrollView _catalogScrollView;
	
	[SerializeField]
	private UITable _catalogTable;
	
	[SerializeField]
	private GameObject _catalogItemPrefab;
	
	[SerializeField]
	private GameObject _catalogItemRoot;
	
	/// <summary>
	/// Catalog slots keyed by the challenge dictionary key minus one.
	/// </summary>
	private Dictionary<int, AnniversaryCatalog> _catalogItemDict = new Dictionary<int, AnniversaryCatalog>();
	
	private AnniversaryCatalog.CatalogType _defaultCatalogType;
	
	[SerializeField]
	private Anniversary2YearKingArena _fightArenaPrefab;
	
	[SerializeField]
	private Anniversary2YearKingArena _finishArenaPrefab;
	
	[SerializeField]
	private Transform _content;
	
	/// <summary>
	/// Arenas keyed by round; OnCatalogClicked reaches them by casting the catalog type to long.
	/// </summary>
	private Dictionary<long, Anniversary2YearKingArena> _totalContents = new Dictionary<long, Anniversary2YearKingArena>();
	
	private GameObjectPool _itemPool = new GameObjectPool();
	public Anniversary2YearKingsDlg(){
	}
	private bool init = false;

	public override void OnOpen (UI.UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		
		Anniversary2YearKingsDlg.Parameter param = orgParam as Anniversary2YearKingsDlg.Parameter;
		
		// Opening with no parameter or another parameter type leaves _defaultCatalogType as it
		// was.
		if (param != null)
		{
			_defaultCatalogType = param.catalogType;
		}
		
		// Arenas are built before the catalog so that a slot click finds its arena.
		UpdateUI();
		UpdateCatalog();
		Anniversary2YearKingsPayload.Instance.OnDataUpdate += OnDataChange;
	}
	
	public override void OnClose(UI.UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
		
		// Arenas and buttons are hidden and catalog slots released before the handler is removed,
		// then the arenas are disposed and the map emptied.
		HideAllView();
		ClearCatalogData();
		Anniversary2YearKingsPayload.Instance.OnDataUpdate -= OnDataChange;
		
		foreach (KeyValuePair<long, Anniversary2YearKingArena> kvp in _totalContents)
		{
			kvp.Value.Dispose(); 
		}
		
		_totalContents.Clear();
	}
	
	private void UpdateUI ()
	{
		Dictionary<long, Anniversary2YearKingsPayload.Anniversary2YearData> _kingDatas = Anniversary2YearKingsPayload.Instance.GetCurrentChallenge();
		
		var it = _kingDatas.GetEnumerator ();
		
		// One arena per current challenge; Add throws if two challenges share a round.
		while (it.MoveNext())
		{
			var _index = it.Current.Value.id;
			var _data = it.Current.Value;
			var _content = GetSubContent (_index, _data);
			_totalContents.Add (_data.round, _content);
		}
	}
	
	private Anniversary2YearKingArena GetSubContent(long index, Anniversary2YearKingsPayload.Anniversary2YearData data){
		// Clones the fight arena prefab under _content and sets its index to the challenge id; the
		// caller stores it by round.
		var _go = _fightArenaPrefab.gameObject;
		_go = Utils.DuplicateGOB (_go, _content);
		var _script = _go.GetComponent<Anniversary2YearKingArena> ();
		_script.SetIndex (index);
		return _script;
	}

	private void OnDataChange(){
		// && binds tighter than ||, so this closes when there is no current activity, or when its
		// end time is at or before server time: EndTime 1000 against timestamp 1000 closes,
		// against 999 it stays open.
		if (Anniversary2YearKingsPayload.Instance.CurrentActivity != null && Anniversary2YearKingsPayload.Instance.CurrentActivity.EndTime <= NetServerTime.inst.ServerTimestamp || Anniversary2YearKingsPayload.Instance.CurrentActivity == null) {
			UI.UIManager.inst.CloseDlg (null);
		}
	}
	
	private void UpdateCatalog ()
	{
		ClearCatalogData();

		string catalogName = string.Empty;
		Dictionary<long, Anniversary2YearKingsPayload.Anniversary2YearData> _kingDatas = Anniversary2YearKingsPayload.Instance.GetCurrentChallenge();
		Dictionary<long, AnniversaryCatalog.CatalogType> _types = Anniversary2YearKingsPayload.Instance.GetCatalogType();
		int _count = _kingDatas.Count;
		int currentIndex = 0;
		var it = _kingDatas.GetEnumerator ();
		while (it.MoveNext())
		{
			// currentIndex is raised before the comparison, so with 3 challenges it reaches 3 on
			// the third pass and only the last enumerated slot is created selected.
			currentIndex++;
			catalogName = Utils.XLAT("event_x_year_tournament_champion_year_label", 0, it.Current.Value.round);
			AnniversaryCatalog s1 = GenerateCatalogSlot(catalogName, _types[it.Current.Value.id], currentIndex == _count);
			// Keyed by the challenge key minus one, e.g. key 1 is stored at 0; Add throws on a
			// repeated key.
			_catalogItemDict.Add((int)it.Current.Key - 1, s1);
		}
		
		RepositionCatalog();
	}
	
	private AnniversaryCatalog GenerateCatalogSlot(string catalogName, AnniversaryCatalog.CatalogType catalogType, bool selected = false)
	{
		_itemPool.Initialize(_catalogItemPrefab, _catalogItemRoot);
		var slot = _itemPool.AddChild(_catalogTable.gameObject);
		NGUITools.SetActive(slot, true);
		
		AnniversaryCatalog script = slot.GetComponent<AnniversaryCatalog>();
		// Every slot here is created unlocked, with -1 as the third argument.
		bool bUnlocked = true;
		// Removed again in ClearCatalogData, so a pooled slot reused on the next rebuild holds a
		// single subscription.
		script.OnCurrentCatalogClicked += OnCatalogClicked;
		script.SetData(catalogName, catalogType, -1, selected, bUnlocked);
		
		return script;
	}
	
	private void RepositionCatalog()
	{
		_catalogTable.repositionNow = true;
		_catalogTable.Reposition();
		_catalogScrollView.ResetPosition();
	}
	
	private void ClearCatalogData()
	{
		foreach(KeyValuePair<int, AnniversaryCatalog> _slot in _catalogItemDict)
		{
			_slot.Value.OnCurrentCatalogClicked -= OnCatalogClicked;
			_slot.Value.ClearData();
			var _go = _slot.Value.gameObject;
			_go.SetActive(false);
			_itemPool.Release (_go);
		}
		_catalogItemDict.Clear();

		// The pool is cleared only after every slot has been released into it.
		_itemPool.Clear ();
	}

	private void OnCatalogClicked(AnniversaryCatalog.CatalogType catalogType, int catalogIndex)
	{
		
		// HideAllView also hides the top buttons, so ShowTournamentButtons must come after it to
		// bring them back.
		HideAllView();
		
		// Throws if no arena's round equals the clicked catalog type.
		_totalContents[(long)catalogType].Show();
		ShowTournamentButtons();
		
		_defaultCatalogType = catalogType;
	}

	private void HideAllView()
	{
		foreach(KeyValuePair<long, Anniversary2YearKingArena> _kvp in _totalContents)
		{
			_kvp.Value.Hide();
		}
		
		HideTournamentButtons();
	}

	public void OnOpenRewards(){
		// Opens the reward popup with no parameter.
		UI.UIManager.inst.OpenPopup ("Anniversary/AnniversaryKingRewardPopup", null);
	}

	public void OnOpenHistroy(){
		AllianceMagicHistoryPopup.Parameter _param = new AllianceMagicHistoryPopup.Parameter ();
		// Reuses the alliance log popup, with the action string selecting challenge history and
		// viewMail set.
		_param.action = "AnniversaryActivity:getChallengeHistory";
		_param.viewMail = true;
		UI.UIManager.inst.OpenPopup ( "Alliance/AllianceMagicWarLogPop",_param);
	}

	
	private void ShowTournamentButtons()
	{
		// Each button is looked up by path under this dialog; a path that isn't found gives null,
		// which the Unity bool check skips.
		Transform _tHelp = transform.FindChild("Root/Top/Btn_Help");
		
		if(_tHelp)
		{
			NGUITools.SetActive(_tHelp.gameObject, true);
		}

		Transform _tHistroy = transform.FindChild("Root/Top/Btn_histroy");
		
		if(_tHistroy)
		{
			NGUITools.SetActive(_tHistroy.gameObject, true);
		}

		Transform _tReward = transform.FindChild("Root/Top/Btn_reward");
		
		if(_tReward)
		{
			NGUITools.SetActive(_tReward.gameObject, true);
		}
	}
	
	private void HideTournamentButtons()
	{
		// Uses the same three paths as ShowTournamentButtons, deactivating instead of activating.
		Transform _tHelp = transform.FindChild("Root/Top/Btn_Help");
		
		if(_tHelp)
		{
			NGUITools.SetActive(_tHelp.gameObject, false);
		}

		Transform _tHistroy = transform.FindChild("Root/Top/Btn_histroy");
		
		if(_tHistroy)
		{
			NGUITools.SetActive(_tHistroy.gameObject, false);
		}

		Transform _tReward = transform.FindChild("Root/Top/Btn_reward");
		
		if(_tReward)
		{
			NGUITools.SetActive(_tReward.gameObject, false);
		}
	}
}
