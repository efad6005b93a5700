/*
 * Dialog that lists the anniversary sub-activities as catalog entries and shows one view per
 * entry. OnShow takes the preselected type from its parameter and builds an entry for each
 * activity whose time window contains server time. It also subscribes so the dialog closes once
 * AnniversaryManager reports the event ended. Clicking an entry hides every view, shows the
 * matching one, and records the type. OnHide hides the views, returns the entries to the pool, and
 * unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class AnniversaryMainDlg : Dialog
{
	public class Parameter : DialogParameter
	{
		public AnniversaryCatalog.CatalogType catalogType;
	}

	[SerializeField]
	private AnniversaryIapView _iapView;

	[SerializeField]
	private UIScrollView _catalogScrollView;
	[SerializeField]
	private UITable _catalogTable;
	[SerializeField]
	private GameObject _catalogItemPrefab;
	[SerializeField]
	private GameObject _catalogItemRoot;

	[SerializeField]
	private AnniversaryKingArena _kingArena;
	[SerializeField]
	private NewLordController _newLord;
	[SerializeField]
	private CommunityEventsController _communityEvent;

	/// <summary>
	/// The entry of this type is created selected; it is set from the show parameter and updated on
	/// each click, and keeps its previous value when no Parameter is passed.
	/// </summary>
	private AnniversaryCatalog.CatalogType _defaultCatalogType;
	/// <summary>
	/// Keys 0 to 3 are fixed per activity (package, tournament, portrait, community), so each
	/// activity appears at most once per UpdateCatalog.
	/// </summary>
	private Dictionary<int, AnniversaryCatalog> _catalogItemDict = new Dictionary<int, AnniversaryCatalog>();
	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Parameter tmpParam = orgParam as Parameter;
		if (tmpParam != null)
		{
			_defaultCatalogType = tmpParam.catalogType;
		}

		UpdateCatalog();
		// Paired with the removal in OnHide.
		AnniversaryManager.Instance.OnDataUpdate += OnDataChange;
	}

	private void OnDataChange()
	{
		if (AnniversaryManager.Instance.EndTime <= NetServerTime.inst.ServerTimestamp)
		{
			UIManager.inst.CloseDlg();
		}
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		HideAllView();
		ClearCatalogData();
		AnniversaryManager.Instance.OnDataUpdate -= OnDataChange;
	}

	private void UpdateCatalog()
	{
		// Clearing first keeps the fixed-key Add calls below from throwing on a repeated build.
		ClearCatalogData();
		string catgName = string.Empty;

		//年年有礼
		if (AnniversaryIapPayload.Instance.ShouldShowAnnvIap)
		{
			catgName = string.Format("{0}\n{1}",
			                         Utils.XLAT("event_1_year_celebration_carnival_name"),
			                         AnniversaryIapPayload.Instance.FormatTimeStamp(
				                         AnniversaryIapPayload.Instance.KcStartTime,
				                         AnniversaryIapPayload.Instance.KcEndTime,
				                         AnniversaryIapPayload.Instance.EndTime));
			AnniversaryCatalog packageSlot = GenerateCatalogSlot(catgName, AnniversaryCatalog.CatalogType.IAP_PACKAGE);
			_catalogItemDict.Add(0, packageSlot);
		}

		//周年赛
		if (NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.TournamentShowTime &&
		    NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.EndTime)
		{
			catgName = string.Format("{0}\n{1}",
			                         Utils.XLAT("event_1_year_celebration_1_year_tournament_name"),
			                         AnniversaryIapPayload.Instance.FormatTimeStamp(
				                         AnniversaryIapPayload.Instance.KcStartTime,
				                         AnniversaryIapPayload.Instance.KcEndTime,
				                         AnniversaryIapPayload.Instance.EndTime));
			AnniversaryCatalog tournamentSlot = GenerateCatalogSlot(catgName, AnniversaryCatalog.CatalogType.TOURNAMENT);
			_catalogItemDict.Add(1, tournamentSlot);
		}

		//新头像
		if (NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.PortraitStartTime &&
		    NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.PortraitEndTime)
		{
			catgName = string.Format("{0}\n{1}",
			                         Utils.XLAT("event_1_year_celebration_new_equipment_name"),
			                         AnniversaryIapPayload.Instance.FormatTimeStamp(
				                         AnniversaryIapPayload.Instance.PortraitStartTime,
				                         AnniversaryIapPayload.Instance.PortraitEndTime,
				                         0L));
			AnniversaryCatalog portraitSlot = GenerateCatalogSlot(catgName, AnniversaryCatalog.CatalogType.NEW_SKIN);
			_catalogItemDict.Add(2, portraitSlot);
		}

		//社区活动
		if (NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.CommunityStartTime &&
		    NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.CommunityEndTime)
		{
			catgName = string.Format("{0}\n{1}",
			                         Utils.XLAT("event_1_year_celebration_community_event_name"),
			                         AnniversaryIapPayload.Instance.FormatTimeStamp(
				                         AnniversaryIapPayload.Instance.CommunityStartTime,
				                         AnniversaryIapPayload.Instance.CommunityEndTime,
				                         0L));
			AnniversaryCatalog communitySlot = GenerateCatalogSlot(catgName, AnniversaryCatalog.CatalogType.COMMUNITY_EVENT);
			_catalogItemDict.Add(3, communitySlot);
		}

		RepositionCatalog();
	}

	private AnniversaryCatalog GenerateCatalogSlot(string catalogName, AnniversaryCatalog.CatalogType catalogType)
	{
		_itemPool.Initialize(_catalogItemPrefab, _catalogItemRoot);
		GameObject go = _itemPool.AddChild(_catalogTable.gameObject);
		NGUITools.SetActive(go, true);
		AnniversaryCatalog item = go.GetComponent<AnniversaryCatalog>();
		bool showRedPoint = false;
		// Red point for KING_ARENA or TOURNAMENT; of the types UpdateCatalog creates, only
		// TOURNAMENT gets it.
		if (catalogType == AnniversaryCatalog.CatalogType.KING_ARENA || catalogType == AnniversaryCatalog.CatalogType.TOURNAMENT)
		{
			showRedPoint = true;
		}

		item.OnCurrentCatalogClicked += OnCatalogClicked;
		// The entry is passed as selected when its type equals _defaultCatalogType.
		item.SetData(catalogName, catalogType, -1, catalogType == _defaultCatalogType, showRedPoint);
		return item;
	}

	private void RepositionCatalog()
	{
		// Forces an immediate table layout, then resets the scroll view's position to match the
		// new entry set.
		_catalogTable.repositionNow = true;
		_catalogTable.Reposition();
		_catalogScrollView.ResetPosition();
	}

	private void ClearCatalogData()
	{
		foreach (var kvp in _catalogItemDict)
		{
			// Unsubscribing before release keeps a reused pooled entry from invoking
			// OnCatalogClicked more than once.
			kvp.Value.OnCurrentCatalogClicked -= OnCatalogClicked;
			kvp.Value.ClearData();
			GameObject go = kvp.Value.gameObject;
			go.SetActive(false);
			_itemPool.Release(go);
		}

		_catalogItemDict.Clear();
		_itemPool.Clear();
	}

	private void OnCatalogClicked(AnniversaryCatalog.CatalogType catalogType, int catalogIndex)
	{
		HideAllView();
		switch (catalogType)
		{
		case AnniversaryCatalog.CatalogType.IAP_PACKAGE:
			// The IAP view appears only after the server request succeeds; on failure, every view
			// stays hidden.
			AnniversaryIapPayload.Instance.RequestServerData(delegate(bool ret, object data)
			                                                 {
				if (ret)
				{
					_iapView.Show();
				}
			});
			break;
		case AnniversaryCatalog.CatalogType.TOURNAMENT:
			ShowTournamentButtons();
			_kingArena.Show();
			break;
		case AnniversaryCatalog.CatalogType.NEW_SKIN:
			_newLord.Show();
			break;
		case AnniversaryCatalog.CatalogType.COMMUNITY_EVENT:
			_communityEvent.Show();
			break;
		}

		// Recorded even if the IAP request later fails.
		_defaultCatalogType = catalogType;
	}

	private void HideAllView()
	{
		_iapView.Hide();
		_kingArena.Hide();
		_newLord.Hide();
		_communityEvent.Hide();
		// The tournament top buttons are shown again only in the tournament case of
		// OnCatalogClicked.
		HideTournamentButtons();
	}

	/// <summary>
	/// 打开奖励界面
	/// </summary>
	public void OnOpenRewards()
	{
		UIManager.inst.OpenPopup("Anniversary/AnniversaryKingRewardPopup", null);
	}

	public void OnOpenHistroy()
	{
		// Reuses the alliance history popup, passing the anniversary challenge-history action with
		// viewMail set.
		AllianceMagicHistoryPopup.Parameter data = new AllianceMagicHistoryPopup.Parameter();
		data.action = "anniversary:getChallengeHistory";
		data.viewMail = true;
		UIManager.inst.OpenPopup("Alliance/AllianceMagicWarLogPop", data);
	}

	private void ShowTournamentButtons()
	{
		// Each button is looked up by a fixed child path; a missing child is skipped.
		Transform topButton = transform.FindChild("Root/Top/Btn_Help");
		if (topButton)
		{
			NGUITools.SetActive(topButton.gameObject, true);
		}

		topButton = transform.FindChild("Root/Top/Btn_histroy");
		if (topButton)
		{
			NGUITools.SetActive(topButton.gameObject, true);
		}

		topButton = transform.FindChild("Root/Top/Btn_reward");
		if (topButton)
		{
			NGUITools.SetActive(topButton.gameObject, true);
		}
	}

	private void HideTournamentButtons()
	{
		Transform topButton = transform.FindChild("Root/Top/Btn_Help");
		if (topButton)
		{
			NGUITools.SetActive(topButton.gameObject, false);
		}

		topButton = transform.FindChild("Root/Top/Btn_histroy");
		if (topButton)
		{
			NGUITools.SetActive(topButton.gameObject, false);
		}

		topButton = transform.FindChild("Root/Top/Btn_reward");
		if (topButton)
		{
			NGUITools.SetActive(topButton.gameObject, false);
		}
	}
}
