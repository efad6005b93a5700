/*
 * Popup for the local player's own requests. It shows one tab per trade assistance group from
 * config, and the request page shows the selected group for the given member. OnOpen builds the
 * tabs and selects the first one, which runs the same handler as a click. Each tab reports its
 * index into the group list, so tabs and groups must stay in the same order. OnClose destroys the
 * tabs and disposes the request page.
 */
using UnityEngine;
using UI;
using DB;
using System.Collections.Generic;

public class MutualAidRequestPopup : UI.Popup
{
	public class Parameter : UI.Popup.PopupParameter
	{
		public MutualAidMemberData memberData;
	}

	// tab part
	public UILabel title;
	public UITable tabTable;
	public UIScrollView tabScrollView;
	public GameObject tabTemplate;
	public RequestPageRender requestPage;

	private List<TradeAssistanceGroupInfo> groupList;
	private MutualAidMemberData memberData;
	private List<TabItemRender> tabRenderList = new List<TabItemRender>();

	public override void OnOpen(UI.UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);
		// With no parameter, the popup stays blank: no tabs and no title.
		if(orgParam == null)
		{
			return;
		}
		// A parameter of another type makes p null, and the next line then throws.
		Parameter p = orgParam as Parameter;
		memberData = p.memberData;
		InitDatas();
		UpdateUI();
	}

	public override void OnClose(UI.UIControler.UIParameter orgParam = null)
	{
		base.OnClose(orgParam);
		ClearData();
		requestPage.Dispose();
	}

	void InitDatas()
	{
		groupList = ConfigManager.inst.DB_TradeAssistanceGroup.GetGroupList();
		InitTabs(groupList);
	}

	private void InitTabs(List<TradeAssistanceGroupInfo> groupList)
	{
		for (int i = 0; i < groupList.Count; i++)
		{
			GameObject go = GameObject.Instantiate(tabTemplate);
			go.transform.parent = tabTable.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			TabItemRender tabRender = go.GetComponent<TabItemRender>();
			tabRender.ClickedByTabIDEvent += OnTabItemClickHandler;
			// The index i is the id the tab passes back to OnTabItemClickHandler, which uses it to
			// index groupList.
			tabRender.SetTabItem(i,groupList[i].LocTitle);
			tabRenderList.Add(tabRender);
		}
		tabTable.Reposition();
		tabScrollView.ResetPosition();
		SetFirstTabSelect();
	}

	private void SetFirstTabSelect()
	{
		if (tabRenderList.Count > 0)
			tabRenderList[0].OnTabClickedById();

	}

	private void OnTabItemClickHandler(int id)
	{
		ResetOtherTags(id);
		requestPage.ShowContent(groupList[id],memberData);
	}

	void ResetOtherTags(int id)
	{
		for (int i = 0; i < tabRenderList.Count; i++)
		{
			// Only the other tabs are deselected; the clicked tab's own state is left to the tab.
			if (i != id)
				tabRenderList[i].EnableSelect(false);
		}
	}

	void UpdateUI()
	{
		this.title.text = Utils.XLAT("marketplace_item_trade_uppercase_title");
	}

	void ClearData()
	{
		for (int i = 0; i < tabRenderList.Count; i++)
		{
			tabRenderList[i].transform.parent = null;
			tabRenderList[i].gameObject.SetActive(false);
			// Unsubscribing releases this popup from the tab's event before the tab is destroyed.
			tabRenderList[i].ClickedByTabIDEvent -= OnTabItemClickHandler;
			GameObject.Destroy(tabRenderList[i].gameObject);
		}
		tabRenderList.Clear();
	}

	public void OnCloseBtnClicked()
	{
		UIManager.inst.ClosePopup(ID);
	}
}
