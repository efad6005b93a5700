/*
 * Keeps the client-side state of the tavern wheel event in one lazily created instance and turns
 * server messages into that state. Initialize subscribes to open, resume, pause and close pushes,
 * which toggle the open flags and read the group id and end time; Dispose unsubscribes and resets
 * the cached amounts. The Send methods post requests and, only on success, decode the reply into
 * fields before the caller's callback runs. Properties such as ItemId, GoldSpent and GradeInfo
 * look up configuration for the current group id, while popups read the draw results and the grade
 * lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;

/// <summary> 
/// A Wrapper layer on serve response
/// </summary>

public class RoulettePayload
{

	private static RoulettePayload instance;

	private bool isOpen; // weather the roulette is open
	private long groupId; // which group of the data
	private long endTime;// event end time in secs

	private long paymentGotGold; // accumulated the gold(cash) draw roulette
	private long claimedGold; // already claimed gold(cash)
	private long luckyGold; // the luck inside
	private long drawReturnedLucky; // the luck we draw from the system
	private List<long> rewardIds; // what did we draw
	private bool dailyClaimable; // can we draw the free token
	private Dictionary <string, int> rewardsMap; //what did we got in the current draw

	/// <summary>
	/// Filled only on the first read of ColorMap; keys 0 to 5 index the colours by grade.
	/// </summary>
	private Dictionary<int, Color> colorMap = new Dictionary<int, Color>(); // color for different grade
	/// <summary>
	/// Item ids from the last draw, sorted by grade; filled by SpecifyMiddleAndHignRewards and read
	/// by the multi-win popup to attach effects.
	/// </summary>
	private List<long> middleRewards = new List<long>();
	private List<long> highRewards = new List<long>();
	private bool isRouletteClose;
	private bool isRoulettePaused;
	/// <summary>
	/// Grade passed to ShowCollectEffect, held until AttachCollectEffect runs half a second later.
	/// </summary>
	private int grade;

	#region property and api
	public static RoulettePayload Instance
	{
		get
		{
			// Created on first access and kept for every later call.
			if(instance == null)
			{
				instance = new RoulettePayload();
			}
			return instance;
		}
	}

	public bool IsOpen
	{
		get
		{
			return isOpen;
		}
		set
		{
			isOpen = value;
		}
	}

	public long GroupId
	{
		get
		{
			return groupId;
		}
		set
		{
			groupId = value;
		}
	}

	public long ItemId
	{
		get
		{
			// Returns 0 when the group id has no entry in the wheel group configuration.
			long itemId = 0;
			TavernWheelGroupInfo info = ConfigManager.inst.DB_TavernWheelGroup.Get(groupId);
			if(info != null)
			{
				itemId = info.itemId;
			}
			return itemId;
		}
	}

	public int GoldSpent // gold spent on per-draw
	{
		get
		{
			// Cost of one draw, 0 when the group is not configured; the multi-win popup multiplies
			// it by the draw count.
			int spend = 0;
			TavernWheelGroupInfo info = ConfigManager.inst.DB_TavernWheelGroup.Get(groupId);
			if(info != null)
			{
				spend = info.spend;
			}
			return spend;
		}
	}

	public long ConsumableGoldCount
	{
		get
		{
			// How many of the wheel's item the player holds, 0 when no item record exists.
			ConsumableItemData item = DBManager.inst.DB_Item.Get(ItemId);
			if(item != null)
			{
				return item.quantity;
			}
			return 0;
		}
	}

	public TavernWheelGradeInfo GradeInfo
	{
		get
		{
			// Only the first grade listed for the group is returned; null when there is none.
			List<TavernWheelGradeInfo> grades = ConfigManager.inst.DB_TavernWheelGrade.GetGradesWithGroupId(groupId);
			if(grades != null && grades.Count > 0)
			{
				return grades[0];
			}
			return null;
		}
	}

	public long EndTime
	{
		get
		{
			return endTime;
		}
		set
		{
			endTime = value;
		}
	}

	public long PaymentGotGold
	{
		get
		{
			return paymentGotGold;
		}
		set
		{
			paymentGotGold = value;
		}
	}

	public long ClaimedGold
	{
		get
		{
			return claimedGold;
		}
		set
		{
			claimedGold = value;
		}
	}

	public long LuckyGold
	{
		get
		{
			return luckyGold;
		}
		set
		{
			luckyGold = value;
		}
	}

	public long DrawReturnedLuck
	{
		get
		{
			return drawReturnedLucky;
		}
	}

	public List<long> RewardIds
	{
		get
		{
			return rewardIds;
		}
		set
		{
			rewardIds = value;
		}
	}

	public bool DailyClaimable
	{
		get
		{
			return dailyClaimable;
		}
		set
		{
			dailyClaimable = value;
		}
	}

	public Dictionary<string, int> RewardsMap
	{
		get
		{
			return rewardsMap;
		}
	}

	public bool IsRouletteClose
	{
		get
		{
			return isRouletteClose;
		}
	}

	public bool IsRoulettePaused
	{
		get
		{
			return isRoulettePaused;
		}
	}

	public Dictionary<int, Color> ColorMap
	{
		get
		{
			// The map is filled on first access, and later reads return the same map.
			if(colorMap.Count == 0)
			{
				InitColorMap();
			}
			return colorMap;
		}
	}
	
	public List<long> MiddleRewards
	{
		get
		{
			return middleRewards;
		}
	}
	
	public List<long> HighRewards
	{
		get
		{
			return highRewards;
		}
	}

	public int LastSelectedReward
	{
		get
		{
			// Read from per-user preferences on every access; nothing in this class writes that
			// key.
			return loc_rouletteLastStopPos;
		}
	}
	
	public int loc_rouletteLastStopPos
	{
		get {
			return PlayerPrefsEx.GetIntByUid("roulette_last_stop_position");
		}
	}
	#endregion

	#region base

	public void Initialize()
	{
		// Each push action is bound to one handler; Dispose removes the same four handlers.
		MessageHub.inst.GetPortByAction("open_tavern_wheel").AddEvent(OnTavernWheelOpen);
		MessageHub.inst.GetPortByAction("resume_tavern_wheel").AddEvent (OnTavernWheelResume);
		MessageHub.inst.GetPortByAction("paused_tavern_wheel").AddEvent(OnTavernWheelPause);
		MessageHub.inst.GetPortByAction("close_tavern_wheel").AddEvent(OnTavernWheelClose);
	}

	public void Dispose()
	{
		MessageHub.inst.GetPortByAction("open_tavern_wheel").RemoveEvent(OnTavernWheelOpen);
		MessageHub.inst.GetPortByAction("resume_tavern_wheel").RemoveEvent (OnTavernWheelResume);
		MessageHub.inst.GetPortByAction("paused_tavern_wheel").RemoveEvent(OnTavernWheelPause);
		MessageHub.inst.GetPortByAction("close_tavern_wheel").RemoveEvent(OnTavernWheelClose);
		// Group id, end time and the grade lists survive Dispose; only the cached amounts and draw
		// results are reset.
		ClearCachedDatas();
	}

	private void InitColorMap()
	{
		colorMap.Add(0, Utils.GetColorFromHex(0xffffff));
		colorMap.Add(1, Utils.GetColorFromHex(0x63f300));
		colorMap.Add(2, Utils.GetColorFromHex(0x00aaff));
		colorMap.Add(3, Utils.GetColorFromHex(0xC600FF));
		colorMap.Add(4, Utils.GetColorFromHex(0xff8300));
		colorMap.Add(5, Utils.GetColorFromHex(0xFFC509));
	}
	#endregion

	#region vmn event call back

	/// <summary>
	/// Open and resume both set the open flag and reread the group id and end time; open also
	/// clears the closed flag, while resume clears the paused flag.
	/// </summary>
	private void OnTavernWheelOpen(object data) // we just use the reopen notification as open too
	{	
		this.isRouletteClose = false;
		isOpen = true; 
		DecodeSwitchData(data);
	}

	private void OnTavernWheelClose(object data)
	{
		this.isRouletteClose = true;
		isOpen = false; 
		// Closing drops the cached amounts and results, while pausing keeps them.
		ClearCachedDatas();
	}

	private void OnTavernWheelPause(object data)
	{
		isRoulettePaused = true;
		isOpen = false;
	}
	
	private void OnTavernWheelResume(object data)
	{
		isRoulettePaused = false;
		isOpen = true;
		DecodeSwitchData(data);
	}

	private void DecodeSwitchData(object data)
	{
		Hashtable parameters = data as Hashtable;
		// Data that is not a Hashtable leaves the group id and end time unchanged.
		if (parameters == null)
		{
			return;
		}
		
		if(parameters.ContainsKey("groupId") && parameters["groupId"] != null)
		{
			long groupId = 0;
			// A value that fails to parse sets the group id to 0, so ItemId and GoldSpent then
			// return 0.
			long.TryParse(parameters["groupId"].ToString(), out groupId);
			RoulettePayload.Instance.GroupId = groupId;
		}
		
		if(parameters.ContainsKey("end") && parameters["end"] != null)
		{
			int endTamp = 0;
			// The end time is parsed as an int and then widened to long.
			int.TryParse(parameters["end"].ToString(), out endTamp);
			RoulettePayload.Instance.EndTime = endTamp;
		}
	}

	#endregion

	public bool IsMiddleReward()
	{
		return false;
	}

	public bool IsHighReward()
	{
		return false;
	}

	/// <summary>
	/// clear the cached data when we close the roulette
	/// </summary>
	private void ClearCachedDatas()
	{
		// Group id, end time, the flags and the grade lists are left as they are.
		paymentGotGold = 0;
		claimedGold = 0;
		luckyGold = 0;
		drawReturnedLucky = 0;
		rewardIds = null;
		rewardsMap = null;
		dailyClaimable = false;
	}

	/// <summary>
	/// sort the drawn rewards into middle and high grade rewards
	/// </summary>
	public void SpecifyMiddleAndHignRewards()
	{
		// Requires rewardsMap to be set by a draw reply; when it is empty, the previous grade
		// lists are kept.
		if(rewardsMap.Count > 0)
		{
			middleRewards.Clear();
			highRewards.Clear();
			foreach(var item in rewardsMap)
			{
				 string index = item.Key;
				long indexLong = 0;
				// Each key is a wheel entry id in text form; the count stored with it is not used
				// here.
				DatabaseTools.UpdateData(index, ref indexLong);
				TavernWheelMainInfo main = ConfigManager.inst.DB_TavernWheelMain.Get(indexLong);
				TavernWheelGradeInfo grade = ConfigManager.inst.DB_TavernWheelGrade.Get(main.gradeId);
				List<Reward.RewardsValuePair> rewards = main.rewards.GetRewards();
				// Normal grade is skipped, Rare goes to middle and every other grade goes to high;
				// only the entry's first reward is recorded, e.g. a Rare entry whose rewards start
				// with item 5001 adds 5001 to middleRewards.
				if(grade.grade == (int)ItemStaticInfo.Grade.Normal)
				{
					//nothing
				}
				else if (grade.grade == (int)ItemStaticInfo.Grade.Rare)
				{
					middleRewards.Add(rewards[0].internalID);
				}
				else
				{
					highRewards.Add(rewards[0].internalID);
				}
			}
		}
	}

	/// <summary>
	/// update the data from get user data message
	/// </summary>
	/// <param name="data">Data.</param>
	private void DecodeUserData(object data)
	{
		// Reset first, so any key missing from the reply leaves its field at the reset value
		// rather than the old one.
		ClearCachedDatas();

		if (data == null)
		{
			return;
		}
		Hashtable parameters = data as Hashtable;
		
		//gold decode
		if(parameters.ContainsKey("luck") && parameters["luck"] != null)
		{
			luckyGold = Utils.TryParseLong(parameters, "luck");
		}
		
		if(parameters.ContainsKey("claimed_tokens") && parameters["claimed_tokens"] != null)
		{
			claimedGold = Utils.TryParseLong(parameters, "claimed_tokens");
		}
		
		if(parameters.ContainsKey("payment") && parameters["payment"] != null)
		{
			paymentGotGold = Utils.TryParseLong(parameters, "payment");
		}
		
		// reward ids
		if(parameters.ContainsKey("rewards") && parameters["rewards"] != null)
		{
			string jsonData = Utils.Object2Json(parameters["rewards"]);
			rewardIds = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<List<long>>(jsonData);
		}
		
		//free draw is enabled
		if(parameters.ContainsKey("daily_claimable") && parameters["daily_claimable"] != null)
		{
			// Only text that equals true after trimming and lowercasing, such as True or " TRUE ",
			// enables the free draw; anything else disables it.
			string claimable = parameters["daily_claimable"].ToString();
			claimable = claimable.Trim();
			claimable = claimable.ToLower();
			if(claimable == "true")
			{
				dailyClaimable = true;
			}
			else
			{
				dailyClaimable = false;
			}
		}
	}

	private void DecodeTokenData(object data)
	{
		if (data == null)
		{
			return;
		}
		Hashtable parameters = data as Hashtable;
		
		//gold decode
		if(parameters.ContainsKey("claimed_tokens") && parameters["claimed_tokens"] != null)
		{
			// Only the claimed count is refreshed; the other fields keep their values.
			claimedGold = Utils.TryParseLong(parameters, "claimed_tokens");
		}
	}

	/// <summary>
	/// we get the winit rewards and the luck changes
	/// </summary>
	/// <param name="data">Data.</param>
	private void DecodeDrawResult(object data)
	{
		if (data == null)
		{
			return;
		}
		Hashtable parameters = data as Hashtable;
		
		// Unlike DecodeUserData, nothing is reset here, so a missing key keeps the value from the
		// previous draw.
		if(parameters.ContainsKey("rewards") && parameters["rewards"] != null)
		{
			string jsonData = Utils.Object2Json(parameters["rewards"]);
			// Maps wheel entry ids in text form to counts; SpecifyMiddleAndHignRewards reads it.
			rewardsMap = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary <string, int>>(jsonData);
		}
		
		if(parameters.ContainsKey("changes") && parameters["changes"] != null)
		{
			Hashtable info = parameters["changes"] as Hashtable;
			if(info.ContainsKey("luck") && info["luck"] != null)
			{
				drawReturnedLucky = Utils.TryParseLong(info, "luck");
			}
		}
	}

	#region the collect effect

	/// <summary>
	/// Show the effect on the fly icon.
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	/// <param name="count">Count.</param>
	public void ShowCollectEffect(long itemId, int count)
	{
		// The animator is cleared first, so only this one item is flown.
		RewardsCollectionAnimator.Instance.Clear();
		Item2RewardInfo.Data item = new Item2RewardInfo.Data();
		item.count = count;
		item.itemid = itemId;
		RewardsCollectionAnimator.Instance.items2.Add(item);
		RewardsCollectionAnimator.Instance.CollectItems2(false);
		AudioManager.Instance.StopAndPlaySound("sfx_rural_resource_boost");
	}

	/// <summary>
	/// Show the effect on the fly icon and attach the grade effect.
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	/// <param name="count">Count.</param>
	/// <param name="grade">Grade.</param>
	public void ShowCollectEffect(long itemId, int count, int grade)
	{
		// Stored in a field, so a second call within half a second changes the grade used by the
		// first call's effect.
		this.grade = grade;
		ShowCollectEffect(itemId, count);
		Utils.ExecuteInSecs(0.5f, new System.Action(AttachCollectEffect));
	}

	/// <summary>
	/// add the effect on the fly icon
	/// </summary>
	private void AttachCollectEffect()
	{
		string path = string.Empty;
		// Normal grade adds no effect; Rare uses one prefab and every other grade uses the other.
		if(grade != (int)ItemStaticInfo.Grade.Normal)
		{
			if(grade == (int)ItemStaticInfo.Grade.Rare)
			{
				path = "Prefab/VFX/fx_choujiang_02";
			}
			else
			{
				path = "Prefab/VFX/fx_choujiang_01";
			}
			// The effect goes on the first reward icon found under the animator.
			Item2RewardInfo item = RewardsCollectionAnimator.Instance.GetComponentInChildren<Item2RewardInfo>();
			Transform parent = item.transform;
			GameObject effectPrefab = AssetManager.Instance.HandyLoad(path, null) as GameObject;
			GameObject effect = GameObject.Instantiate(effectPrefab);
			effect.transform.parent = parent;
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localScale = Vector3.one;
			Utils.SetLayer(effect, parent.gameObject.layer);
		}
	}
#endregion

	#region send request

	/// <summary>
	/// send request to update fresh, should be only use the time we show the popup and others synthetic popup
	/// </summary>
	public void SendGetUserDataRequest(System.Action<bool,object> callback, bool blockScreen = true)
	{
		MessageHub.inst.GetPortByAction("tavernWheel:getUserData").SendRequest(null,  (bool ret, object data) =>  
		{
			// The reply is decoded before the callback runs, and a failed request reaches neither,
			// so callers hear only of success.
			if (ret) 
			{
				DecodeUserData(data);
			}
			
			if(ret && callback != null)
			{
				callback(ret, data);
			}
		}, blockScreen);
	}

	public void SendGetTokenRequest(System.Action<bool,object> callback, int type, bool blockScreen = true)
	{
		Hashtable sendData = new Hashtable();
		sendData.Add("type", type);
		RequestManager.inst.SendRequest("tavernWheel:claimTokenItem", sendData, (bool ret, object data) =>
		{
			// Only type 1 replies update the claimed count; replies for other types still reach
			// the callback.
			if (ret && type == 1) 
			{
				DecodeTokenData(data);
			}
			
			if(ret && callback != null)
			{
				callback(ret, data);
			}
		}, blockScreen);
	}
	
	/// <summary>
	/// send the message to the server sync the draw and get the rewards
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="times">Times.</param>
	/// <param name="blockScreen">If set to <c>true</c> block screen.</param>
	public void SendDrawRewardsRequest(System.Action<bool,object, int> callback, int times, bool blockScreen = true)
	{
		Hashtable sendData = new Hashtable();
		// The draw count is also passed back to the callback along with the reply.
		sendData["times"] = times; //draw times
		MessageHub.inst.GetPortByAction("tavernWheel:draw").SendRequest(sendData,  (bool ret, object data) =>  
		{
			if (ret) 
			{
				DecodeDrawResult(data);
			}
			
			if(ret && callback != null)
			{
				callback(ret, data, times);
			}
		}, blockScreen);
	}

	#endregion
}

/// <summary>
/// Holds one reward pool entry: the item, its count, a colour index and a grade.
/// </summary>
public class RewardPoolItemData
{
	public long itemId;
	public int itemCount;
	public int color;
	public int grade;
}
