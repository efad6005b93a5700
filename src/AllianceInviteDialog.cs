/*
 * Lists users that can be invited to the alliance, fetched page by page from the server. OnShow
 * and the search button reset paging and send the first request; dragging well past the end of the
 * list sends the next one. Each reply gives the language flag and offset for the following
 * request, and its rows are decoded into InviteSearchData and added as items keyed by uid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InviteSearchData
{
	public long uid = 0;
	public string name;
	public string language;
	public long power = 0;
	public long portrait = 0;

	/// <summary>
	/// A key missing from the table leaves that field at its current value.
	/// </summary>
	public void Decode(object data)
	{
		Hashtable hashtable = data as Hashtable;
		DB.DatabaseTools.UpdateData(hashtable, "uid", ref uid);
		DB.DatabaseTools.UpdateData(hashtable, "name", ref name);
		DB.DatabaseTools.UpdateData(hashtable, "power", ref power);
		DB.DatabaseTools.UpdateData(hashtable, "portrait", ref portrait);
		DB.DatabaseTools.UpdateData(hashtable, "language", ref language);
	}
}

public class AllianceInviteDialog : UI.Dialog
{
	public UIViewport m_Viewport;
	public UIInput m_SearchInput;
	public UIScrollView m_ScrollView;
	public UIGrid m_Grid;
	public GameObject m_ItemPrefab;
	public GameObject m_Loading;

	/// <summary>
	/// Keyed by user uid, so a user returned in more than one page is shown once.
	/// </summary>
	private Dictionary<long, AllianceInviteItemRenderer> m_ItemDict = new Dictionary<long, AllianceInviteItemRenderer>();
	private bool m_Language;
	private bool m_ShouldResetPosition = false;

	private long m_Offset = 0;

	public override void OnShow(UI.UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		m_Loading.SetActive(false);
		m_Viewport.gameObject.SetActive(false);
		m_Viewport.sourceCamera = UI.UIManager.inst.ui2DCamera;
		m_SearchInput.defaultText = I2.Loc.ScriptLocalization.Get("id_search_bar_placeholder", true);
		m_SearchInput.value = string.Empty;
		m_ScrollView.onDragFinished += OnDragFinished;
		m_Language = true;
		m_Offset = 0;
		m_ShouldResetPosition = true;
		SendRequest();
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);
		ClearData();
		m_ScrollView.onDragFinished -= OnDragFinished;
	}

	private void OnDragFinished()
	{
		Bounds bounds = m_ScrollView.bounds;
		Vector3 constraintOffset = m_ScrollView.panel.CalculateConstrainOffset(bounds.min, bounds.max);
		// The constrain offset shows how far the content is dragged past its limit; for example
		// -250 loads the next page, -150 does not.
		if (constraintOffset.y <= (-200.0f))
		{
			m_ShouldResetPosition = false;
			SendRequest();
		}
	}

	/// <summary>
	/// Shows the loading indicator each frame under the same -200 threshold that OnDragFinished
	/// uses to load more.
	/// </summary>
	private void Update()
	{
		Bounds bounds = m_ScrollView.bounds;
		Vector3 constraintOffset = m_ScrollView.panel.CalculateConstrainOffset(bounds.min, bounds.max);
		if (!m_ScrollView.canMoveHorizontally)
			constraintOffset.x = 0;
		if (!m_ScrollView.canMoveVertically)
			constraintOffset.y = 0;
		m_Loading.SetActive((constraintOffset.y <= (-200.0f)));
	}

	private void ClearData()
	{
		foreach (var item in m_ItemDict.Values)
		{
			// Detaching before Destroy takes the item out of the grid at once, since Unity
			// destroys the object only at the end of the frame.
			item.transform.parent = null;
			GameObject.Destroy(item.gameObject);
		}
		m_ItemDict.Clear();
		m_Viewport.gameObject.SetActive(false);
	}

	public void OnSearchButtonClick()
	{
		ClearData();
		m_Language = true;
		m_Offset = 0;
		m_ShouldResetPosition = true;
		SendRequest();
	}

	private void SendRequest()
	{
		Hashtable postData = new Hashtable();
		// True on a fresh search; later requests send whatever value the last reply returned.
		postData["lang"] = m_Language;
		postData["offset"] = m_Offset;
		postData["context"] = m_SearchInput.value;
		MessageHub.inst.GetPortByAction("Alliance:searchUserByAlliance").SendRequest(postData, AllianceMemberListCallback, true);
	}

	private void AllianceMemberListCallback(bool ret, object data)
	{
		try
		{
			Hashtable hashtable = data as Hashtable;
			// The next request's language flag and offset come from this reply, not from counting
			// the rows shown.
			m_Language = (bool)hashtable["lang"];
			m_Offset = Utils.TryParseLong(hashtable, "offset");
			m_Viewport.gameObject.SetActive(true);
			ArrayList list = hashtable["res"] as ArrayList;
			for (int i = 0; i < list.Count; ++i)
			{
				InviteSearchData inviteDat = new InviteSearchData();
				inviteDat.Decode(list[i]);
                if (!m_ItemDict.ContainsKey(inviteDat.uid))
                {
                    GameObject go = Utils.DuplicateGOB(m_ItemPrefab);
                    go.SetActive(true);
					AllianceInviteItemRenderer renderer = go.GetComponent<AllianceInviteItemRenderer>();
					renderer.SetData(inviteDat);
					m_ItemDict.Add(inviteDat.uid, renderer);
				}
			}
			m_Grid.Reposition();
			// Only a fresh search jumps back to the top; a page loaded by dragging keeps the
			// current position.
			if (m_ShouldResetPosition)
			{
				m_ScrollView.ResetPosition();
			}
		}
		catch
		{
		}
	}
}
