/*
 * Shows finished anniversary tournament results from the payload's over-activity list and picks
 * one of two layouts on open. With exactly one activity, it fills a single serialized arena.
 * Otherwise it clones one arena per activity under _subcontent, keyed by round. It also builds a
 * catalog of pooled tab slots: a click hides every arena and shows the one whose round matches the
 * clicked catalog type. Only the multi-activity layout subscribes to payload updates, which
 * refresh the badges on those tabs; OnClose disposes and destroys the clones and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using FastBuf = CryptoBuf.FastBuf;
using BufData = CryptoBuf.FastBuf.Data;

public class Anniversary2YearKingOverDlg : UI.Dialog
{
	/// <summary>
	/// Set in OnDestroy; both layout builders return at once when it is true, so nothing is built
	/// on a destroyed dialog.
	/// </summary>
	private bool _isDesroy = false;

	[SerializeField]
	private UIScrollView _catalogScrollView;

	[SerializeField]
	private UITable _catalogTable;

	[SerializeField]
	private GameObject _catalogItemPrefab;

	[SerializeField]
	private GameObject _catalogItemRoot;

	/// <summary>
	/// Catalog slots keyed by activity id, emptied and handed back to the pool by ClearCatalogData.
	/// </summary>
	private Dictionary<int, AnniversaryCatalog> _catalogItemDict = new Dictionary<int, AnniversaryCatalog>();

	private AnniversaryCatalog.CatalogType _defaultCatalogType;

	[SerializeField]
	private Anniversary2YearKingOverArena _finishArenaPrefab;

	[SerializeField]
	private Transform _content;

	[SerializeField]
	private Transform _subcontent;

	/// <summary>
	/// Cloned arenas keyed by round; OnCatalogClicked looks them up by casting the catalog type to
	/// long, so catalog type values are expected to equal round numbers.
	/// </summary>
	private Dictionary<long, Anniversary2YearKingOverArena> _totalContents = new Dictionary<long, Anniversary2YearKingOverArena>();
	/// <summary>
	/// Badge label of each catalog slot keyed by round, filled in UpdateCatalog and read by
	/// UpdateRedPoint.
	/// </summary>
	private Dictionary<long, UILabel> _redPointsDit = new Dictionary<long, UILabel>();
	//=================Only 1 Season=====================

	[SerializeField]
	private Transform _oneContent;

	[SerializeField]
	private Anniversary2YearKingOverArena _oneArea;


	private GameObjectPool _itemPool = new GameObjectPool();

	public Anniversary2YearKingOverDlg(){
	}
	public override void OnOpen (UI.UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		List<Anniversary2YearKingsPayload.Anniversary2YearData> _dataActivities = Anniversary2YearKingsPayload.Instance.GetOverActivity();

		// Only the multi-activity layout has badges to refresh, so only it subscribes; the
		// unsubscribe in OnClose has no effect when nothing was added.
		if (_dataActivities.Count == 1) {
			UpdateUIOne ();
		} else {
			UpdateUI ();
			Anniversary2YearKingsPayload.Instance.OnDataUpdate += OnDataChange;
		}
	}

	void OnDataChange(){
		UpdateRedPoint ();
	}

	void UpdateRedPoint(){
		// Does nothing until UpdateCatalog has filled the badge map. Every round returned must
		// have a badge entry, because the indexer throws on a missing key. The text is emptied and
		// only visibility carries information: a count of 3 shows the badge, 0 hides it.
		if (_redPointsDit.Count > 0) {
			List<Anniversary2YearKingsPayload.Anniversary2YearData> _datas = Anniversary2YearKingsPayload.Instance.GetOverActivity();
			for (int i = 0; i < _datas.Count; i++) {
				long _roundID = _datas[i].round;
				UILabel _badgeLabel = _redPointsDit[_roundID];
				long _count = Anniversary2YearKingsPayload.Instance.GetWorkshipCount(_datas[i].id);
				_badgeLabel.text = string.Empty;
				Utils.SetActive (_badgeLabel.gameObject, _count > 0);
			}
		}
	}

	public override void OnClose(UI.UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);

		// Each cloned arena is disposed before its GameObject is destroyed; the map is cleared
		// only after the loop, since it can't change while being enumerated.
		foreach (KeyValuePair<long, Anniversary2YearKingOverArena> kvp in _totalContents)
		{
			kvp.Value.Dispose();
			Object.Destroy(kvp.Value.gameObject);
		}
		Anniversary2YearKingsPayload.Instance.OnDataUpdate -= OnDataChange;
		_totalContents.Clear();
		// _oneArea is a serialized object, not a clone, so it is disposed but not destroyed, and
		// this runs for both layouts.
		_oneArea.Dispose ();
	}

	private void UpdateCatalog ()
	{
		// Starts from empty slot and badge maps; without this, the Add calls below would throw on
		// an id or round already present.
		ClearCatalogData();
		string catalogName = string.Empty;
		List<Anniversary2YearKingsPayload.Anniversary2YearData> _dataActivities = Anniversary2YearKingsPayload.Instance.GetOverActivity();
		Dictionary<long, AnniversaryCatalog.CatalogType> _types = Anniversary2YearKingsPayload.Instance.GetCatalogType();
		for (int i = 0; i < _dataActivities.Count; ++i)
		{
			var data = _dataActivities[i];

			var round = data.round;
			string key = string.Format("event_{0}_year_tournament_champion_year_label", round);
			catalogName = Utils.XLAT(key);
			// Only the last activity's slot is created selected, e.g. index 2 when there are 3
			// activities.
			AnniversaryCatalog catalogSlot = GenerateCatalogSlot(catalogName, _types[data.id], i == _dataActivities.Count - 1);
			_catalogItemDict.Add((int)data.id, catalogSlot);
			var _badge = Utils.FindChild(catalogSlot.gameObject, "Badge");
			var badgeLabel = _badge.GetComponent<UILabel>();
			badgeLabel.text = string.Empty;
			// Cleared by ClearCatalogData before each rebuild.
			_redPointsDit.Add (data.round, badgeLabel);
		}
		RepositionCatalog();
	}

	private AnniversaryCatalog GenerateCatalogSlot(string catalogName, AnniversaryCatalog.CatalogType catalogType, bool selected = false)
	{
		_itemPool.Initialize(_catalogItemPrefab, _catalogItemRoot);
		var slot = _itemPool.AddChild(_catalogTable.gameObject);
		NGUITools.SetActive(slot, true);
		
		AnniversaryCatalog script = slot.GetComponent<AnniversaryCatalog>();
		bool bUnlocked = false;
		// Every generated slot subscribes here; ClearCatalogData removes the handler before
		// release, so a reused pooled slot does not call OnCatalogClicked twice.
		script.OnCurrentCatalogClicked += OnCatalogClicked;
		// Slots in this dialog get -1 and bUnlocked false, unlike the live tournament dialog,
		// which passes true.
		script.SetData(catalogName, catalogType, -1, selected, bUnlocked);
		
		return script;
	}
	
	private void RepositionCatalog()
	{
		// Sets repositionNow and also calls Reposition so the new slots are laid out at once, then
		// resets the scroll view to its start.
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
		_redPointsDit.Clear();
		_itemPool.Clear ();
	}

	private void HideAllView()
	{
		foreach(KeyValuePair<long, Anniversary2YearKingOverArena> _kvp in _totalContents)
		{
			_kvp.Value.Hide();
		}
	}

	private void OnCatalogClicked(AnniversaryCatalog.CatalogType catalogType, int catalogIndex)
	{
		// Hiding every arena first leaves only the chosen one visible.
		HideAllView();

		_totalContents[(long)catalogType].Show();

		_defaultCatalogType = catalogType;
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
	}


	//=========================Only1=====================
	private void UpdateUIOne(){
		// Guards against a call arriving after OnDestroy.
		if (_isDesroy) {
			return;
		}
		Utils.SetActive (_content.gameObject,false);
		Utils.SetActive (_oneContent.gameObject, true);
		Utils.SetActive (_oneArea.gameObject, true);
		var _datas = Anniversary2YearKingsPayload.Instance.GetOverActivity();
		// OnOpen calls this only with one activity, so index 0 is that activity; with none, Show
		// would run without SetIndex.
		if (_datas.Count > 0) {
			var _data = _datas [0];
			_oneArea.SetIndex(_data.id);
		}
		_oneArea.Show ();
	}
	private void UpdateUI(){
		if (_isDesroy) {
			return;
		}
		Utils.SetActive (_content.gameObject, true);
		Utils.SetActive (_oneContent.gameObject, false);
		Utils.SetActive (_oneArea.gameObject, false);
		var _datas = Anniversary2YearKingsPayload.Instance.GetOverActivity();
		// One arena per activity; Add throws if two activities share a round.
		for (int i = 0; i < _datas.Count; i++) {
			var _data = _datas [i];
			var _index = _data.id;
			var _content = GetSubContent (_index, _data);
			_totalContents.Add (_data.round, _content);
		}
		// Arenas must exist before the catalog, since slot clicks look them up in _totalContents.
		UpdateCatalog ();
	}
	//==================End-Only1==================

	private Anniversary2YearKingOverArena GetSubContent(long index, Anniversary2YearKingsPayload.Anniversary2YearData data){
		// Clones the finish arena prefab under _subcontent and sets its index to the activity id;
		// the caller stores it by round.
		var _go = _finishArenaPrefab.gameObject;
		_go = Utils.DuplicateGOB (_go, _subcontent);
		var _script = _go.GetComponent<Anniversary2YearKingOverArena> ();
		_script.SetIndex (index);
		return _script;
	}

	private void OnDestroy()
	{
		_isDesroy = true;
	}
}
