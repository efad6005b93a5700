/*
 * Shows a queue of notices, one for each key of the Hashtable passed in. Each key is an area id,
 * and its value is a Hashtable holding "title" and "body" localization keys. Accepting reports
 * stat 1 for the current area through player:setPolicyStats and moves on to the next area. Once no
 * areas remain, it closes the popup and calls Preloader's OnInitDataFinish. Declining reports stat
 * 0 and quits the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UI;

public class NoticePopup : Popup
{
	public class Parameter : Popup.PopupParameter
	{
		public Hashtable ht;
	}

	public UILabel title;
	public UILabel content;
	public GameObject taiwangroup;
	public GameObject eurogroup;

	private string currentArea;
	private List<string> areas = new List<string>();
	private Hashtable ht;
	private static Action<bool, object> dmo;
	private static Action<bool, object> dmp;

	public override void OnOpen(UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);

		ht = ((orgParam as Parameter)).ht;

		foreach (var key in ht.Keys)
		{
			areas.Add(key.ToString());
		}

		// Hashtable key order is unspecified, so which area shows first depends on hashing. The
		// table must hold at least one key.
		currentArea = areas[0];

		// Only the first area picks the group. Ids other than "euro" and "tw" leave both groups as
		// they were, and later areas keep this choice.
		if (currentArea == "euro")
		{
			taiwangroup.SetActive(false);
			eurogroup.SetActive(true);
		}
		else if (currentArea == "tw")
		{
			taiwangroup.SetActive(true);
			eurogroup.SetActive(false);
		}

		ChangeContent();
		
	}

	void ChangeContent()
	{
		var obj = ht[currentArea] as Hashtable;
		title.text = I2.Loc.ScriptLocalization.Get(obj["title"].ToString());
		content.text = I2.Loc.ScriptLocalization.Get(obj["body"].ToString());
	}

	public void OnNoHandler()
	{
		Hashtable postData = new Hashtable();
		postData["uid"] = PlayerData.inst.uid;
		postData["id"] = currentArea;
		postData["stat"] = 0;
		// The reply handler is empty, so QuitGame runs right after sending without waiting for the
		// server.
		MessageHub.inst.GetPortByAction("player:setPolicyStats").SendRequest(postData, delegate (bool ret, object data)
		{
			
		});
		GameEngine.Instance.QuitGame();
	}

	public void OnFuwuHandler()
	{
		UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
		{
			id = "help_service_announcement"
		});
	}

	public void OnYinsiHandler()
	{
		UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
		{
			id = "help_secret_announcement"
		});
	}

	public void OnYesHandler()
	{
		Hashtable postData = new Hashtable();
		postData["uid"] = PlayerData.inst.uid;
		postData["id"] = currentArea;
		postData["stat"] = 1;
		MessageHub.inst.GetPortByAction("player:setPolicyStats").SendRequest(postData, delegate (bool ret, object data)
		{

		});

		// Removing the current id before reading areas[0] is what advances the queue; the popup
		// closes when the last one is accepted.
		areas.Remove(currentArea);
		if (areas.Count > 0)
		{
			currentArea = areas[0];
			ChangeContent();
		}
		else
		{
			UIManager.inst.CloseTopPopup();
			Preloader.inst.OnInitDataFinish();
		}
	}

	public override void OnClose(UIControler.UIParameter orgParam = null)
	{
		base.OnClose(orgParam);
	}
}
