/*
 * Sends BI tracking events through IxnelixBi. Each public method builds a Hashtable of fields, and
 * TraceAction turns it into JSON, sends it under an action name and logs it in green. Page open
 * and close events go out only for pages whose id contains an entry of allPageNeedTrace. One piece
 * of shared state, the last clicked area id, lets an open_page sent right after a click_area carry
 * that area as pre_click_area.
 */
using System.Collections.Generic;
using Ixnelix.Sdk;
using UnityEngine;
using Ixnelix;
using System.Collections;

public static class OperationTrace
{
	/// <summary>
	/// 在这个集合中的所有页面, 打开的时候都需要埋点
	/// </summary>
	public static List<string> allPageNeedTrace = new List<string> () {
		"VipBaseDlg(Clone)",
		"GetMoreResDlg(Clone)",
		"IAPStoreDialog(Clone)",
		"IAPStoreMonthlyDisountDlg(Clone)",
		"IAPRecommendedPackageDialog(Clone)",
		"ActivityMainDlg(Clone)",
		"MonthCardPopupB(Clone)",
		"SubscibePopup(Clone)",
		"SignPopup(Clone)",  //签到活动只需要检测这一个活动就够了
		"IAPDailyRechargePopup(Clone)",
		"SecondAnniversarySignPopup(Clone)",//早期触发的week1签到活动只能通过这个关键字确认
		"ActivityCalendarDlg(Clone)",
	};

	/// <summary>
	/// Set only by a click_area event and reset to empty by every other event, so it lasts only
	/// until the next traced action.
	/// </summary>
	private static string PreviousClickedArea = string.Empty;

	public static void TraceClickCircleMenu(string key )
	{
		TraceClick (ClickArea.ClickCircleMenuPrefix + key);
	}

	public static void TraceClickCityBuilding(string buildingType)
	{
		TraceClick (ClickArea.ClickBuildingPrefix + buildingType);
	}

	/// <summary>
	/// 点击GetMore按钮
	/// 这个按钮只有在IAP store启动时才有效
	/// </summary>
	public static void TraceClickGetMoreButton(string clickFrom)
	{
		if (Utils.IsIAPStoreEnabled)
			TraceClick (ClickArea.ClickGetMoreButtonPrefix + clickFrom);
	}

	/// <summary>
	/// 查询排行榜之后埋点
	/// </summary>
	/// <param name="rankId">排行榜ID </param>
	/// <param name="rewardData">只是为了减少重复代码, 这个hashtable包括了所有需要埋点的内容</param>
	public static void TraceRank(string rankId, Hashtable rewardData)
	{
		Hashtable contentInHashtable = new Hashtable ();
		contentInHashtable ["rank_id"] = rankId;

		// rewardData 是服务器传递过来的rew字段, 结构已经是可以直接埋点的结构了, 例如
		// "rew":[[{"t":1,"i":"res_food","c":925},{"t":1,"i":"res_wood","c":925},{"t":1,"i":"res_stone","c":925},{"t":1,"i":"res_ironore","c":925},{"t":1,"i":"res_silver","c":925}],[{"t":1,"i":"res_food","c":620},{"t":1,"i":"res_wood","c":620},{"t":1,"i":"res_stone","c":620},{"t":1,"i":"res_ironore","c":620},{"t":1,"i":"res_silver","c":620}],[{"t":1,"i":"res_food","c":425},{"t":1,"i":"res_wood","c":425},{"t":1,"i":"res_stone","c":425},{"t":1,"i":"res_ironore","c":425},{"t":1,"i":"res_silver","c":425}],[{"t":1,"i":"res_food","c":305},{"t":1,"i":"res_wood","c":305},{"t":1,"i":"res_stone","c":305},{"t":1,"i":"res_ironore","c":305},{"t":1,"i":"res_silver","c":305}],[{"t":1,"i":"res_food","c":220},{"t":1,"i":"res_wood","c":220},{"t":1,"i":"res_stone","c":220},{"t":1,"i":"res_ironore","c":220},{"t":1,"i":"res_silver","c":220}],[{"t":1,"i":"res_food","c":150},{"t":1,"i":"res_wood","c":150},{"t":1,"i":"res_stone","c":150},{"t":1,"i":"res_ironore","c":150},{"t":1,"i":"res_silver","c":150}],[{"t":1,"i":"res_food","c":75},{"t":1,"i":"res_wood","c":75},{"t":1,"i":"res_stone","c":75},{"t":1,"i":"res_ironore","c":75},{"t":1,"i":"res_silver","c":75}]]
		contentInHashtable ["rank_order"] = rewardData;

		TraceAction ("rank_detail", contentInHashtable);
	}

	/// <summary>
	/// 需要手动埋点的, 例如carousel
	/// </summary>
	public static void TraceClick(string areaId, Hashtable appendParameter = null)
	{
		// When appendParameter is given, area_id is written into the caller's own Hashtable, so a
		// table reused later still holds the old area_id.
		var tmp = appendParameter;
		if (null == tmp)
		{
			tmp = new Hashtable ();
		}

		tmp ["area_id"] = areaId;
		TraceAction ("click_area", tmp);
	}

	public static bool NeedTraceBI(string pageId) {
		foreach (var page in allPageNeedTrace) {
			// This is a substring match. SecondAnniversarySignPopup(Clone) already matches the
			// SignPopup(Clone) entry.
			if (pageId.Contains (page)) {
				return true;
			}
		}
		return false;
	}

	public static void TraceOpenPage(string pageId, bool autoOpen, string additiveParameter)
	{
		if (!NeedTraceBI (pageId)) {
			return;
		}
		var tmp = new Hashtable ();
		tmp ["page_id"] = pageId;
		// Booleans are sent as 1 or 0. The true passed to TraceAction adds the area clicked just
		// before this page opened.
		tmp ["auto_open"] = autoOpen ? 1 : 0;
		tmp ["parameter"] = additiveParameter;

		TraceAction ("open_page", tmp, true);
	}

	public static void TraceClosePage(string pageId, bool autoOpen)
	{
		if (!NeedTraceBI (pageId)) {
			return;
		}
		var tmp = new Hashtable ();
		tmp ["page_id"] = pageId;
		tmp ["auto_open"] = autoOpen ? 1 : 0;

		TraceAction ("close_page", tmp);
	}

	public static void TraceViewShopItemDetail(
		string page
		, string packageId
		, int packageOrder
		, int totalPackageCount
		, double price
		, bool isSubscribe
	    , double discount
		, long remainTime)
	{
		var tmp = new Hashtable ();
		tmp ["page_id"] = page;
		tmp ["package_id"] = packageId;
		tmp ["package_order"] = packageOrder;
		tmp ["total_package_count"] = totalPackageCount;
		tmp ["price"] = price;
		// The key is is_subscriber, not the parameter's name.
		tmp ["is_subscriber"] = isSubscribe ? 1 : 0;
		tmp ["discount"] = discount;
		tmp ["remain_time"] = remainTime;

		TraceAction ("view_shop_item_detail", tmp);
	}

	private static void TraceAction(string action, Hashtable parameter, bool recordPrevious = false)
	{
		// Must come before serializing to appear in the JSON. Hashtable.Add throws if the table
		// already holds this key.
		if (recordPrevious) {
			parameter.Add ("pre_click_area", PreviousClickedArea);
		}

		var json = Utils.Object2Json (parameter);
		IxnelixBi.Instance.TraceAction (action, json);
		// Updated only after sending, so open_page reads the area left by the click before it.
		// TraceClickCityBuilding("Farm") followed by TraceOpenPage gives pre_click_area
		// CityBuilding_Farm, and the open_page then clears it.
		if (action == "click_area") {
			PreviousClickedArea = parameter ["area_id"].ToString();
		} else {
			PreviousClickedArea = string.Empty;
		}
		Logger.Log (Color.green, "{0}:{1}", action, json);
	}
}
