/*
 * A process-wide singleton holding mutual-aid state: an ordered list of member title values and,
 * for each title, the alliance members paired with their marketplace entries. Initialize fills the
 * title list and hooks both marketplace table notifications, which it relays without arguments
 * through MarketDBChangedEvent to listeners such as member rows. After a successful member info
 * request, DecodeData rebuilds the per-title map from the player's alliance data and the
 * marketplace table. The remaining methods send server actions and invoke their callbacks only on
 * success.
 */
using System;
using UnityEngine;
using DB;
using System.Collections;
using System.Collections.Generic;

public class MutualAidPayload
{
	private static MutualAidPayload instance = null;
	/// <summary>
	/// The titles in the order DecodeData groups members by; InitTitleList fills it.
	/// </summary>
	private List<int> titleList = new List<int>();
	private Dictionary<int,List<MutualAidMemberData>> memberDic = new Dictionary<int, List<MutualAidMemberData>>();
	// notify when market db data was changed.
	public Action MarketDBChangedEvent;

	public List<int> TitleList
	{
		get
		{
			return titleList;
		}
	}

	private void InitTitleList()
	{
		titleList.Clear();
		titleList.Add(6);
		titleList.Add(4);
		titleList.Add(3);
		titleList.Add(2);
		titleList.Add(1);
		titleList.Add(0);
	}

	/// <summary>
	/// This uses the static field rather than this, so it must be reached through Instance, which
	/// creates that field.
	/// </summary>
	public void Initialize()
	{
		instance.InitTitleList();
		AddEventHandler();
	}

	public void Dispose()
	{
		RemoveEventHandler();
		// Clears the title list too, so Initialize must run again before members can be grouped.
		ClearData();
	}

	private void AddEventHandler()
	{
		DB.DBManager.inst.DB_MarketPlace.onDataUpdate += OnMarketDBChanged;
		DB.DBManager.inst.DB_MarketPlace.onDataChanged += OnMarketDBChanged;
	}

	private void RemoveEventHandler()
	{
		DB.DBManager.inst.DB_MarketPlace.onDataUpdate -= OnMarketDBChanged;
		DB.DBManager.inst.DB_MarketPlace.onDataChanged -= OnMarketDBChanged;
	}

	private void ClearData()
	{
		titleList.Clear();
		memberDic.Clear();
	}

	/// <summary>
	/// The key is ignored: every marketplace update or change fires the relay.
	/// </summary>
	private void OnMarketDBChanged(DB.MarketPlaceDataKey datqKey)
	{
		if (null != MarketDBChangedEvent)
		{
			MarketDBChangedEvent();
		}
	}

	public Dictionary<int,List<MutualAidMemberData>> MemberDic
	{
		get
		{
			return memberDic;
		}
	}

	/// <summary>
	/// Every title in titleList gets an entry, even an empty one, and members whose title is not
	/// listed are left out. If a title were listed twice, only its first list would be kept.
	/// </summary>
	void DecodeData()
	{
		memberDic.Clear();
		for (int i = 0; i < titleList.Count; i++)
		{
			List<MutualAidMemberData> memberOfTitle = new List<MutualAidMemberData>();
			List<AllianceMemberData> memberList = GetMemberByTitle(titleList[i]);
			for (int j = 0; j < memberList.Count; j++)
			{
				List<MarketPlaceData> memberGoods = DB.DBManager.inst.DB_MarketPlace.GetMarketPlaceDatas(memberList[j].uid);
				memberOfTitle.Add(new MutualAidMemberData(){memberData = memberList[j],memberGoods = memberGoods, hasSendRequest = memberGoods.Count > 0 && IsRequesting(memberGoods) ? true : false});
			}
			if (!memberDic.ContainsKey(titleList[i]))
			{
				memberDic.Add(titleList[i],memberOfTitle);
			}
		}
	}
		
	/// <summary>
	/// Stops at the first requesting entry; an empty list returns false.
	/// </summary>
	public bool IsRequesting(List<MarketPlaceData> marketDatas)
	{
		bool isRequsting = false;
		for (int i = 0; i < marketDatas.Count; i++)
		{
			if (marketDatas[i].IsRequesting)
			{
				isRequsting = true;
				break;
			}
		}
		return isRequsting;
	}

	/// <summary>
	/// If the player has no alliance, this returns an empty list.
	/// </summary>
	private List<AllianceMemberData> GetMemberByTitle(int title)
	{
		List<AllianceMemberData> memberList = new List<AllianceMemberData>();
		if (null != PlayerData.inst.allianceData)
		{
			foreach (AllianceMemberData memberData in PlayerData.inst.allianceData.members.datas.Values)
			{
				if (memberData.title == title)
					memberList.Add(memberData);
			}
		}
		return memberList;
	}

	/// <summary>
	/// The response data is not read here. On success, DecodeData rebuilds the map from local
	/// alliance and marketplace data before the callback runs. On failure, the callback is never
	/// called.
	/// </summary>
	public void SendGetAllianceMembersRequest(System.Action<bool, object> callback = null, bool blockScreen = true)
	{
		Hashtable ht = new Hashtable();
		ht["alliance_id"] = PlayerData.inst.allianceId;
		MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(ht, (bool ret, object data) =>
		{
			if (ret)
			{
				DecodeData();
	
				if (null != callback)
				{
					callback(ret, data);
				}
			}
		}, blockScreen);
	}

	/// <summary>
	/// As with the other wrappers, the callback runs only when the request succeeds.
	/// </summary>
	public void RequestMarketPlace(Hashtable ht, System.Action<bool, object> callback = null, bool blockScreen = true)
	{
		MessageHub.inst.GetPortByAction("alliance:requestMarketplace").SendRequest(ht, (bool ret, object data) =>
		{
			if (ret)
			{
				if (null != callback)
				{
					callback(ret, data);
				}
			}
		}, blockScreen);
	}
	public void CancelMarketPlaceRequest(Hashtable ht, System.Action<bool, object> callback = null, bool blockScreen = true)
	{
		MessageHub.inst.GetPortByAction("alliance:cancelMarketplace").SendRequest(ht, (bool ret, object data) =>
		{
			if (ret)
			{
				if (null != callback)
				{
					callback(ret, data);
				}
			}
		}, blockScreen);
	}

	public void SendMarketPlace(Hashtable ht, System.Action<bool, object> callback = null, bool blockScreen = true)
	{
		MessageHub.inst.GetPortByAction("alliance:sendMarketplace").SendRequest(ht, (bool ret, object data) =>
		{
			if (ret)
			{
				if (null != callback)
				{
					callback(ret, data);
				}
			}
		}, blockScreen);
	}

	/// <summary>
	/// Created on first access and then shared by every caller.
	/// </summary>
	public static MutualAidPayload Instance
	{
		get
		{
			if (instance == null)
				instance = new MutualAidPayload();
			return instance;
		}
	}
				
}
