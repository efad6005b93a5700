/*
 * View for one donation slot. SetData copies a slot from AllianceTechDonateData into a local Data
 * value, shows the rewards and required amount, and compares the amount with the player's current
 * stock. OnDonateHandler then offers a gold cooldown clear, opens a buy-missing-resources popup,
 * or reports the slot index to the popup through OnDonateDelegater. Cooldown clears and instant
 * buys report back through the two delegates the popup assigns.
 */
using DB;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceTechDonateItem : MonoBehaviour
{
	public struct Data
	{
		public long honorValue;

		public long allianceDonation;

		public long allianceFund;

		public long allianceXp;

		public string type;

		public long count;

		public bool isOpen;
	}

	public UILabel title;

	public UILabel allianceDonation;

	public UILabel allianceXp;

	public UILabel honorValue;

	public RewardNormalItem[] rewardItems;

	public int index;

	public UISprite resourceIcon;

	public UILabel donateValue;

	public GameObject closeContent;

	private Data _data;

	/// <summary>
	/// Shortfalls keyed by icon texture path. SetDetail rebuilds them, and they are handed to the
	/// resource popup.
	/// </summary>
	private Dictionary<string, long> m_lackRes = new Dictionary<string, long>(4);

	private Dictionary<string, long> m_lackitem = new Dictionary<string, long>(1);

	public Action<int, long> OnDonateDelegater;

	private ItemBag.ItemType resourceType = ItemBag.ItemType.food;

	/// <summary>
	/// Stock of the slot's resource as read when SetData last ran. Donation checks use this
	/// snapshot, not a live value.
	/// </summary>
	private long currentValue;

	/// <summary>
	/// Keeps the gold popup from opening twice. Its close callback and its confirm callback both
	/// reset it.
	/// </summary>
	private bool displayClearCD;

	public Action OnRefreshHandler;

	public void OnDonateHandler()
	{
		// During cooldown, pressing the button offers to clear the cooldown with gold. The cost
		// comes from the remaining seconds and the configured seconds per gold, which is 1 if the
		// config is unset.
		if (!PlayerData.inst.allianceTechManager.canDonate)
		{
			if (!displayClearCD)
			{
				displayClearCD = true;
				long gold = 0L;
				GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("alliance_donate_cd_second_per_gold");
				int secondsPerGold = 1;
				if (config != null)
				{
					secondsPerGold = config.ValueInt;
				}
				long leftTime = PlayerData.inst.allianceTechManager.codeDownTime - NetServerTime.inst.ServerTimestamp;
				gold = ItemBag.CalculateCost(leftTime, secondsPerGold);
				GoldConsumePopup.Parameter parameter = new GoldConsumePopup.Parameter();
				parameter.confirmButtonClickEvent = ConFirmCallBack;
				parameter.closeButtonCallbackEvent = OnClosePopUpHandler;
				parameter.lefttime = leftTime;
				parameter.goldNum = gold;
				parameter.unitprice = secondsPerGold;
				Dictionary<string, string> para = new Dictionary<string, string>();
				para.Add("num", gold.ToString());
				parameter.description = ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", para, true);
				UI.UIManager.inst.OpenPopup("GoldConsumePopup", parameter);
			}
		}
		else
		{
			// When stock is short, gold slots show the not-enough-gold tip and other resources
			// open the buy popup. No donation is sent.
			if (_data.count > currentValue)
			{
				if (_data.type == "gold")
				{
					OperationTrace.TraceClickGetMoreButton(base.name);
					UI.UIManager.inst.CloseTopPopup(null);
					Utils.ShowNotEnoughGoldTip();
				}
				else
				{
					ResNotEngough();
				}
				return;
			}
			if (OnDonateDelegater != null)
			{
				// Gold 0 tells the popup to donate from resources already owned.
				OnDonateDelegater(index, 0L);
			}
		}
	}

	private void OnClosePopUpHandler()
	{
		displayClearCD = false;
	}

	private void ConFirmCallBack()
	{
		displayClearCD = false;
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		// On success, the manager is refreshed from the response and the popup redraws through
		// OnRefreshHandler.
		RequestManager.inst.SendRequest("AllianceTech:clearCdTime", postData, delegate(bool ret, object result)
		{
			if (ret)
			{
				PlayerData.inst.allianceTechManager.Update(result);
				if (OnRefreshHandler != null)
				{
					OnRefreshHandler();
				}
			}
		});
	}

	private void ResNotEngough()
	{
		Hashtable resources = new Hashtable();
		// The requirement is the slot's full amount, not just the shortfall. CalculateCost's
		// result is shown as the gold price.
		resources.Add(resourceType, _data.count);
		Hashtable resultMap = new Hashtable
		{
			{
				"resources",
				resources
			}
		};
		int gold = ItemBag.CalculateCost(resultMap);
		UI.UIManager.inst.OpenPopup("BuildingResPopUp", new BuildingResPopUp.Parameter
		{
			lackItem = m_lackitem,
			lackRes = m_lackRes,
			requireRes = resultMap,
			action = ScriptLocalization.Get("id_uppercase_donate", true),
			gold = gold,
			buyResourCallBack = OnInstBuyPressed,
			title = ScriptLocalization.Get("alliance_knowledge_donate_not_enough_resources", true),
			content = ScriptLocalization.Get("alliance_knowledge_donate_not_enough_resources_description", true)
		});
	}

	/// <summary>
	/// Receives the gold price from the resource popup. If the player has enough currency, it
	/// donates with that gold, which the popup passes to the server.
	/// </summary>
	private void OnInstBuyPressed(long gold)
	{
		if (PlayerData.inst.hostPlayer.Currency < gold)
		{
			OperationTrace.TraceClickGetMoreButton(base.name);
			Utils.ShowNotEnoughGoldTip();
		}
		else if (OnDonateDelegater != null)
		{
			OnDonateDelegater(index, gold);
		}
	}

	public void SetData(AllianceTechDonateData.AllianceTechDonateStruct allianceTechDonateStruct)
	{
		// A null slot or an empty type gives a closed slot. On the other path isOpen is always
		// true.
		Data data = default(Data);
		if (allianceTechDonateStruct == null || string.IsNullOrEmpty(allianceTechDonateStruct.type))
		{
			data.isOpen = false;
			SetDetail(data);
			return;
		}
		data.type = allianceTechDonateStruct.type;
		data.count = allianceTechDonateStruct.count;
		data.honorValue = allianceTechDonateStruct.rewardHonor;
		data.allianceFund = allianceTechDonateStruct.rewardFund;
		data.allianceXp = allianceTechDonateStruct.rewardXp;
		data.allianceDonation = allianceTechDonateStruct.rewardDonation;
		data.isOpen = !string.IsNullOrEmpty(allianceTechDonateStruct.type);
		SetDetail(data);
	}

	private void SetDetail(Data data)
	{
		_data = data;
		if (data.isOpen)
		{
			if (closeContent != null)
			{
				NGUITools.SetActive(closeContent, false);
			}
			CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
			string iconName = string.Empty;
			currentValue = 0L;
			m_lackRes.Clear();
			m_lackitem.Clear();
			string lackResKey = string.Empty;
			// Whenever the array is non-empty, it must hold at least three items: donation,
			// experience and honor, in that order.
			if (rewardItems != null && rewardItems.Length > 0)
			{
				rewardItems[0].SetData(data.allianceDonation, RewardNormalItem.RewardType.none);
				rewardItems[1].SetData(data.allianceXp, RewardNormalItem.RewardType.none);
				rewardItems[2].SetData(data.honorValue, RewardNormalItem.RewardType.none);
			}
			// Gold leaves resourceType unchanged, since OnDonateHandler never opens the resource
			// popup for gold. An unlisted type leaves currentValue at 0.
			switch (data.type)
			{
			case "food":
				iconName = "food_icon";
				resourceType = ItemBag.ItemType.food;
				lackResKey = "Texture/BuildingConstruction/food_icon";
				currentValue = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);
				break;
			case "wood":
				iconName = "wood_icon";
				resourceType = ItemBag.ItemType.wood;
				lackResKey = "Texture/BuildingConstruction/wood_icon";
				currentValue = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.WOOD);
				break;
			case "ore":
				iconName = "ore_icon";
				resourceType = ItemBag.ItemType.ore;
				lackResKey = "Texture/BuildingConstruction/ore_icon";
				currentValue = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.ORE);
				break;
			case "silver":
				iconName = "silver_icon";
				resourceType = ItemBag.ItemType.silver;
				lackResKey = "Texture/BuildingConstruction/silver_icon";
				currentValue = (long)cityData.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);
				break;
			case "gold":
				iconName = "icon_currency_premium";
				currentValue = PlayerData.inst.userData.currency.gold;
				break;
			}
			// Example: needing 5000 wood with 3200 in stock records 1800 under the wood icon key
			// and switches the amount to the warning colour.
			if (currentValue < data.count)
			{
				m_lackRes.Add(lackResKey, data.count - currentValue);
			}
			resourceIcon.spriteName = iconName;
			donateValue.text = data.count.ToString();
			donateValue.color = ((currentValue < data.count) ? new Color(0.90588236f, 0.07058824f, 0f) : Color.white);
		}
		else
		{
			// Closed slots show placeholders and the close overlay. Reward items keep their
			// previous values.
			Clear();
			if (closeContent != null)
			{
				NGUITools.SetActive(closeContent, true);
			}
		}
	}

	private void Clear()
	{
		donateValue.color = Color.white;
		honorValue.text = "?";
		allianceDonation.text = "?";
		allianceXp.text = "?";
		resourceIcon.spriteName = "?";
		donateValue.text = "?";
	}
}
