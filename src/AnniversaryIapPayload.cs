/*
 * Holds the client-side state of the anniversary purchase event as a lazily created singleton:
 * server-sent package and token data, a set of event timestamps, and config-derived token values.
 * Server data enters through three request methods, the anniversary_package push and
 * SetTimeFromServer. Every successful response goes through Decode, which updates AnnvIapData and
 * then raises OnAnnvIapDataUpdated so open views can refresh. Initialize must run before pushes
 * are received; Dispose unsubscribes and resets the data and every timestamp to zero. The time
 * properties combine these stamps into the event's visibility window.
 */
using System;
using System.Collections;
using DB;

public class AnniversaryIapPayload
{
	private static AnniversaryIapPayload _instance;

	private AnniversaryIapData _annvIapData;

	public Action<bool> OnAnnvIapBuySuccess;

	public Action OnAnnvIapDataUpdated;

	private bool _isOpen;

	private long _kcStartTime;

	private long _kcEndTime;

	private long _kcShowTime;

	private long _iapShowTime;

	private long _communityStartTime;

	private long _communityEndTime;

	private long _portraitStartTime;

	private long _portraitEndTime;

	public static AnniversaryIapPayload Instance
	{
		get
		{
			if (AnniversaryIapPayload._instance == null)
			{
				AnniversaryIapPayload._instance = new AnniversaryIapPayload();
			}
			return AnniversaryIapPayload._instance;
		}
	}

	/// <summary>
	/// Created on first access, so after Dispose the next read yields a fresh empty data object
	/// rather than null.
	/// </summary>
	public AnniversaryIapData AnnvIapData
	{
		get
		{
			if (this._annvIapData == null)
			{
				this._annvIapData = new AnniversaryIapData();
			}
			return this._annvIapData;
		}
	}

	public bool IsOpen
	{
		get
		{
			return this._isOpen;
		}
		set
		{
			this._isOpen = value;
		}
	}

	public int TopupGoldNumber
	{
		get
		{
			// Config-backed values return 0 when their key is missing.
			GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("anniversary_get_item_gold");
			if (data != null)
			{
				return data.ValueInt;
			}
			return 0;
		}
	}

	public int TopupGoldReturnNumber
	{
		get
		{
			GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("anniversary_get_item_number");
			if (data != null)
			{
				return data.ValueInt;
			}
			return 0;
		}
	}

	public long NeedPropsId
	{
		get
		{
			// Resolves the configured item name to its internal id. A result of 0 means the key or
			// the item is missing, which also makes PropsImagePath empty and PropsAmount 0.
			GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("anniversary_get_item");
			if (data != null)
			{
				ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(data.ValueString);
				if (item != null)
				{
					return item.internalId;
				}
			}
			return 0L;
		}
	}

	public string PropsImagePath
	{
		get
		{
			ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(this.NeedPropsId);
			if (item != null)
			{
				return item.ImagePath;
			}
			return string.Empty;
		}
	}

	public long PropsAmount
	{
		get
		{
			ConsumableItemData consumableItemData = DBManager.inst.DB_Item.Get(this.NeedPropsId);
			if (consumableItemData != null)
			{
				return consumableItemData.quantity;
			}
			return 0L;
		}
	}

	public long StartTime
	{
		get
		{
			return this.IapShowTime;
		}
	}

	public long TournamentStartTime
	{
		get
		{
			return this.KcStartTime;
		}
	}

	public long EndTime
	{
		get
		{
			// The anniversary manager's end time wins whenever it is positive; otherwise the
			// server's kc end time is used.
			if (AnniversaryManager.Instance.EndTime > 0)
			{
				return AnniversaryManager.Instance.EndTime;
			}
			return this.KcEndTime;
		}
	}

	public long TournamentShowTime
	{
		get
		{
			// Returns the earlier of the show time and the start time; for example, a show time of
			// 500 with a start of 400 yields 400.
			long kcShowTime = this.KcShowTime;
			if (kcShowTime > this.TournamentStartTime)
			{
				return this.TournamentStartTime;
			}
			return kcShowTime;
		}
	}

	public string FormatTimeStamp(string start, string end, long replaceEndTime = 0)
	{
		GameConfigInfo startConfig = ConfigManager.inst.DB_GameConfig.GetData(start);
		GameConfigInfo endConfig = ConfigManager.inst.DB_GameConfig.GetData(end);
		if (startConfig != null && endConfig != null)
		{
			long startServerTimeStamp = Utils.DateTime2ServerTime(startConfig.ValueString);
			// A positive replaceEndTime overrides the configured end. Both ends are formatted as
			// dot-separated dates with the year removed and joined with a hyphen. If either config
			// key is missing, the result is an empty string.
			long endTime = ((replaceEndTime > 0L) ? replaceEndTime : Utils.DateTime2ServerTime(endConfig.ValueString));
			string startText = this.RemoveTimeYY(Utils.FormatTimeYYYYMMDD(startServerTimeStamp, "."));
			string endText = this.RemoveTimeYY(Utils.FormatTimeYYYYMMDD(endTime, "."));
			return string.Format("{0}-{1}", startText, endText);
		}
		return string.Empty;
	}

	public string FormatTimeStamp(long start, long end, long replaceEndTime = 0)
	{
		long endTime = ((replaceEndTime > 0L) ? replaceEndTime : end);
		string startText = this.RemoveTimeYY(Utils.FormatTimeYYYYMMDD(start, "."));
		string endText = this.RemoveTimeYY(Utils.FormatTimeYYYYMMDD(endTime, "."));
		return string.Format("{0}-{1}", startText, endText);
	}

	public string RemoveTimeYY(string yymmdd)
	{
		// Keeps only the last two of exactly three dot-separated parts, so "YYYY.MM.DD" becomes
		// "MM.DD"; any other shape returns an empty string.
		string[] dateParts = yymmdd.Split(new char[]
		{
			'.'
		});
		if (dateParts != null && dateParts.Length == 3)
		{
			return string.Format("{0}.{1}", dateParts[1], dateParts[2]);
		}
		return string.Empty;
	}

	public long GetTimeStamp(string configTime)
	{
		GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData(configTime);
		if (data != null)
		{
			// Returns 0 when the key is missing.
			return Utils.DateTime2ServerTime(data.ValueString);
		}
		return 0L;
	}

	public long KcStartTime
	{
		get
		{
			return this._kcStartTime;
		}
	}

	public long KcEndTime
	{
		get
		{
			return this._kcEndTime;
		}
	}

	public long KcShowTime
	{
		get
		{
			return this._kcShowTime;
		}
	}

	public long IapShowTime
	{
		get
		{
			return this._iapShowTime;
		}
	}

	public long CommunityStartTime
	{
		get
		{
			return this._communityStartTime;
		}
	}

	public long CommunityEndTime
	{
		get
		{
			return this._communityEndTime;
		}
	}

	public long PortraitStartTime
	{
		get
		{
			return this._portraitStartTime;
		}
	}

	public long PortraitEndTime
	{
		get
		{
			return this._portraitEndTime;
		}
	}

	public void SetTimeFromServer(Hashtable data)
	{
		// A null table leaves every stored time unchanged.
		if (data == null)
		{
			return;
		}
		// Each field is passed by reference so the helper can overwrite it from the matching key.
		DatabaseTools.UpdateData(data, "kc_start_time", ref this._kcStartTime);
		DatabaseTools.UpdateData(data, "kc_end_time", ref this._kcEndTime);
		DatabaseTools.UpdateData(data, "kc_show_time", ref this._kcShowTime);
		DatabaseTools.UpdateData(data, "iap_show_time", ref this._iapShowTime);
		DatabaseTools.UpdateData(data, "community_start_time", ref this._communityStartTime);
		DatabaseTools.UpdateData(data, "community_end_time", ref this._communityEndTime);
		DatabaseTools.UpdateData(data, "portrait_start_time", ref this._portraitStartTime);
		DatabaseTools.UpdateData(data, "portrait_end_time", ref this._portraitEndTime);
	}

	public bool ShouldShowAnnvIap
	{
		get
		{
			// True over the half-open window from IapShowTime up to EndTime. While both are still
			// zero, no server timestamp passes both tests, so the event stays hidden.
			return NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.StartTime && NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.EndTime;
		}
	}

	public long GetIapPackageRemained(long annvIapPackageId)
	{
		// Server counts take priority. A package the server hasn't reported falls back to its
		// config BuyMax, and an unknown id yields 0, which the main dialog treats as sold out.
		if (this.AnnvIapData.PackageDict.ContainsKey(annvIapPackageId))
		{
			return this.AnnvIapData.PackageDict[annvIapPackageId];
		}
		AnniversaryIapMainInfo anniversaryIapMainInfo = ConfigManager.inst.DB_AnniversaryIapMain.Get(annvIapPackageId);
		if (anniversaryIapMainInfo != null)
		{
			return anniversaryIapMainInfo.BuyMax;
		}
		return 0L;
	}

	public void Initialize()
	{
		// Paired with Dispose, which removes the same handler.
		MessageHub.inst.GetPortByAction("anniversary_package").AddEvent(new Action<object>(this.AnnvPackageDataPush));
	}

	public void Dispose()
	{
		MessageHub.inst.GetPortByAction("anniversary_package").RemoveEvent(new Action<object>(this.AnnvPackageDataPush));
		this._annvIapData = null;
		this._kcStartTime = 0L;
		this._kcEndTime = 0L;
		this._kcShowTime = 0L;
		this._iapShowTime = 0L;
		this._communityStartTime = 0L;
		this._communityEndTime = 0L;
		this._portraitStartTime = 0L;
		this._portraitEndTime = 0L;
	}

	private void AnnvPackageDataPush(object data)
	{
		Hashtable table = data as Hashtable;
		if (table != null && table.ContainsKey("buy_iap_id"))
		{
			long num = 0L;
			// A value that doesn't parse leaves the id at 0, which then has to match a config
			// entry for any popup to appear.
			long.TryParse(table["buy_iap_id"].ToString(), out num);
			AnniversaryIapMainInfo anniversaryIapMainInfo = ConfigManager.inst.DB_AnniversaryIapMain.Get(num);
			if (anniversaryIapMainInfo != null)
			{
				// A purchase push for a known package shows the account-bind prompt and the
				// success popup before the data is decoded.
				AccountManager.Instance.ShowBindPop();
				UI.UIManager.inst.OpenPopup("IAPBuySuccessPopup", new IAPBuySuccessPopup.Parameter
				{
					annvIapMainInfo = anniversaryIapMainInfo
				});
			}
		}
		// Decoding and the buy-success event run for every push, whether or not it names a
		// purchase.
		this.Decode(table);
		if (this.OnAnnvIapBuySuccess != null)
		{
			this.OnAnnvIapBuySuccess(true);
		}
	}

	public void RequestServerData(Action<bool, object> callback)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("uid", PlayerData.inst.uid);
		// Without a callback, the request goes through SendLoader and only decodes. With one,
		// SendRequest is used and the response is decoded before the callback runs, so the caller
		// already sees updated data.
		if (callback == null)
		{
			MessageHub.inst.GetPortByAction("anniversary:getPackageInfo").SendLoader(hashtable, delegate(bool ret, object data)
			{
				if (ret)
				{
					this.Decode(data as Hashtable);
				}
			}, true, false);
			return;
		}
		MessageHub.inst.GetPortByAction("anniversary:getPackageInfo").SendRequest(hashtable, delegate(bool ret, object data)
		{
			if (ret)
			{
				this.Decode(data as Hashtable);
			}
			// The callback runs on failure too, with ret false.
			callback(ret, data);
		}, true);
	}

	public void AnnvExchangePackage(long iapId, Action<bool, object> callback)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("uid", PlayerData.inst.uid);
		hashtable.Add("pid", iapId);
		MessageHub.inst.GetPortByAction("anniversary:exchangePackage").SendRequest(hashtable, delegate(bool ret, object data)
		{
			if (ret)
			{
				this.Decode(data as Hashtable);
			}
			if (callback != null)
			{
				callback(ret, data);
			}
		}, true);
	}

	public void AnnvClaimProps(Action<bool, object> callback)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("uid", PlayerData.inst.uid);
		MessageHub.inst.GetPortByAction("anniversary:claim").SendRequest(hashtable, delegate(bool ret, object data)
		{
			if (ret)
			{
				this.Decode(data as Hashtable);
			}
			if (callback != null)
			{
				callback(ret, data);
			}
		}, true);
	}

	/// <summary>
	/// Every path that accepts server data ends here, so OnAnnvIapDataUpdated fires after each
	/// successful update.
	/// </summary>
	private void Decode(Hashtable data)
	{
		this.AnnvIapData.Decode(data);
		if (this.OnAnnvIapDataUpdated != null)
		{
			this.OnAnnvIapDataUpdated();
		}
	}
}
