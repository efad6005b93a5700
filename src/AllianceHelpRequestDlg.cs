/*
 * Lists alliance help requests: the player's own requests first, then other members' requests that
 * the player can still help with. OnOpen subscribes to help, push-leave and leave events and asks
 * the server for member info before the first load. Each load destroys the old rows, rebuilds them
 * from the alliance's help data and repositions the table. OnClose removes those handlers and
 * destroys the rows.
 */
using System.Collections.Generic;
using DB;
using System.Collections;
using UI;
using UnityEngine;
using I2.Loc;

public class AllianceHelpRequestDlg : Dialog 
{
	public GameObject m_HelpRequestItemPrefab = null;
	public GameObject m_NoDataItem;
	public GameObject m_HelpAllButton;
	public UIScrollView m_ScrollView;
	public UITable m_Table;

	public class Parameter : Dialog.DialogParameter 
	{
		public bool showBack;
	}

	public void OnCancelPressed()
	{
		UIManager.inst.BackToPreDlg();
	}

	void OnPushLeave(object data)
	{
		OnHelpChanged ();
	}

	void OnHelpChanged()
	{
		LoadHelpRequests();
	}

	void OnLeaveAlliance()
	{
		OnCancelPressed();
	}

	/// <summary>
	/// Rows created by the last load; ClearData destroys them.
	/// </summary>
	List<GameObject> m_ItemList = new List<GameObject>();

	void ClearData()
	{
		foreach(GameObject go in m_ItemList)
		{
			// Unity's Destroy takes effect only at the end of the frame, so each row is detached
			// first to keep it out of the table repositioning that follows.
			go.transform.parent = null;
			Destroy(go);
		}
		
		m_ItemList.Clear ();
	}

	private void LoadHelpRequests()
	{
		// Returns without changes when the dialog's state is marked invalid.
		if(_state.isStatesInvalid)
			return;
		ClearData ();

		List<AllianceHelpData> others = new List<AllianceHelpData>();
		List<AllianceHelpData> owned = new List<AllianceHelpData>();

		AllianceData ad = PlayerData.inst.allianceData;
		if(ad != null)
		{
			var itr = ad.helps.datas.Values.GetEnumerator();
			while(itr.MoveNext())
			{
				AllianceHelpData help = itr.Current;
				int count = help.GetLogCount();
				// total is helpAvailable plus the helps already logged, so count < total holds
				// exactly when helpAvailable is positive. For example, 3 logged and 2 available
				// gives a total of 5, and the request is listed.
				long total = help.helpAvailable + count;
				if(help.identifier.uid != PlayerData.inst.uid)
				{
					// Another member's request is listed only if the player has not helped it yet
					// and helps remain.
					if(!help.FindMyLog(PlayerData.inst.uid) && count < total)
						others.Add(help);
				}
				else
				{
					owned.Add(help);
				}
			}
		}

		m_NoDataItem.SetActive(others.Count + owned.Count == 0);
		m_HelpAllButton.SetActive(others.Count > 0);

		// Own requests come first and other members' requests follow in one list.
		owned.AddRange(others);
		foreach(AllianceHelpData data in owned)
		{
			if(data == null) continue;

			GameObject itemGo = Utils.DuplicateGOB(m_HelpRequestItemPrefab);
			itemGo.SetActive(true);
			m_ItemList.Add(itemGo);
			AllianceHelpRequestItem item = itemGo.GetComponent<AllianceHelpRequestItem>();
			item.SetDetails(data);

		}

		m_Table.Reposition();

		m_ScrollView.ResetPosition();
	}

	public void OnHelpAllPressed()
	{
		AllianceManager.Instance.HelpAll ((bool ret, object data) =>
		{	
			AudioManager.Instance.StopAndPlaySound("sfx_alliance_help_request");
			string label = ScriptLocalization.Get("toast_help_success", true);
			UIManager.inst.toast.Show(label, null, 3.0f);
			// The reload runs whatever the request result.
			LoadHelpRequests();
		});
	}

	#region Dialog overrides

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);

		AllianceManager.Instance.onHelpChanged += OnHelpChanged;
		AllianceManager.Instance.onPushLeave += OnPushLeave;
		AllianceManager.Instance.onLeave += OnLeaveAlliance;

		Hashtable ht = new Hashtable ();
		ht ["alliance_id"] = PlayerData.inst.allianceId;

		// The list is loaded only after the member info request returns, whatever its result.
		MessageHub.inst.GetPortByAction ("Alliance:getAllianceMemberInfo").SendRequest (ht, (bool ret, object data) => 
		{
			LoadHelpRequests();
		}, true);
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);

		AllianceManager.Instance.onHelpChanged -= OnHelpChanged;
		AllianceManager.Instance.onPushLeave -= OnPushLeave;
		AllianceManager.Instance.onLeave -= OnLeaveAlliance;
		ClearData ();
	}

	#endregion
}
