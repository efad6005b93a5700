/*
 * Sends analytics events to Facebook and Adjust through singleton access. Trace queues each event
 * until the Ixnelix SDK reports it is installed; the next Trace call after that flushes the queue
 * in order before sending its own event. Send records each event name in per-user prefs and skips
 * names already recorded, so each name goes out at most once per user. Separate Facebook helpers
 * log custom events and purchases directly.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnelix;
using Facebook.Unity;
using System;

public class TrackEvent 
{
    public struct FacebookEventNames
    {
        public const string STRONGHOLD_LEVEL = "Stronghold Level";
        public const string COMPLETED_TUTORIAL = "Completed Tutorial";
        public const string JOIN_ALLIANCE = "Join Group";
        public const string PURCHASE = "purchase";
    }

    public struct Name
    {
        public const string JOIN_ALLIANCE = "join_alliance";
        public const string STRONGHOLD_LEVEL = "stronghold_level_15";
        public const string COMPLETED_TUTORIAL = "completed_tutorial";
        public const string PURCHASE = "purchase";
        public const string PAYING_USER = "paying_user";
        public const string STRONGHOLD_LEVEL_10 = "stronghold_level_10";
        public const string STRONGHOLD_LEVEL_5 = "stronghold_level_5";
        public const string STRONGHOLD_LEVEL_4 = "stronghold_level_4";
        public const string LOGIN_2_DAY = "day_2_login";
        public const string LOGIN_7_DAY = "day_7_login";
    }

    /// <summary>
    /// Threshold values paired with the Name constants.
    /// </summary>
    public const int TRACK_LEVEL = 15;
    public const int TRACK_LEVEL_10 = 10;
    public const int TRACK_LEVEL_4 = 4;
    public const int TRACK_LEVEL_5 = 5;
    public const int TRACK_LOGIN_DAY_2 = 1;
    public const int TRACK_LOGIN_DAY_7 = 7;

    /// <summary>
    /// Maps event names to Adjust tokens for each platform; Send picks one by the running platform.
    /// </summary>
    Dictionary<string, string> _adjustEventsAndroid = new Dictionary<string, string>();
    Dictionary<string, string> _adjustEventsIOS = new Dictionary<string, string>();
    public TrackEvent()
    {
        _adjustEventsAndroid.Add("completed_tutorial","ADJUST_ANDROID_TOKEN_COMPLETED_TUTORIAL");
        _adjustEventsAndroid.Add("purchase","ADJUST_ANDROID_TOKEN_PURCHASE");
        _adjustEventsAndroid.Add("paying_user","ADJUST_ANDROID_TOKEN_PAYING_USER");
        _adjustEventsAndroid.Add("stronghold_level_10","ADJUST_ANDROID_TOKEN_STRONGHOLD_LEVEL_10");
        _adjustEventsAndroid.Add("day_2_login","ADJUST_ANDROID_TOKEN_DAY_2_LOGIN");
        _adjustEventsAndroid.Add("day_7_login","ADJUST_ANDROID_TOKEN_DAY_7_LOGIN");
        _adjustEventsAndroid.Add("stronghold_level_4", "ADJUST_ANDROID_TOKEN_STRONGHOLD_LEVEL_4");
        _adjustEventsAndroid.Add("stronghold_level_5", "ADJUST_ANDROID_TOKEN_STRONGHOLD_LEVEL_5");

        _adjustEventsIOS.Add("completed_tutorial", "ADJUST_IOS_TOKEN_COMPLETED_TUTORIAL");
        _adjustEventsIOS.Add("purchase", "ADJUST_IOS_TOKEN_PURCHASE");
        _adjustEventsIOS.Add("paying_user", "ADJUST_IOS_TOKEN_PAYING_USER");
        _adjustEventsIOS.Add("stronghold_level_10", "ADJUST_IOS_TOKEN_STRONGHOLD_LEVEL_10");
        _adjustEventsIOS.Add("day_2_login", "ADJUST_IOS_TOKEN_DAY_2_LOGIN");
        _adjustEventsIOS.Add("day_7_login", "ADJUST_IOS_TOKEN_DAY_7_LOGIN");
        _adjustEventsIOS.Add("stronghold_level_4", "ADJUST_IOS_TOKEN_STRONGHOLD_LEVEL_4");
        _adjustEventsIOS.Add("stronghold_level_5", "ADJUST_IOS_TOKEN_STRONGHOLD_LEVEL_5");
    }
    static private TrackEvent _instance = null;
    static public TrackEvent Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TrackEvent();
            }
            return _instance;
        }
    }

	/// <summary>
	/// 上报自定义事件到Facebook
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="param">Parameter.</param>
	public void TraceEventToFB(string eventName, params string[] param)
	{
        if(CustomDefine.IsTorlaZoPackage())
        {
            return;
        }

        if (Application.isEditor)
            return;

        Dictionary<string, object> dict = null;

		// The param array is read as key/value pairs, for example ("level", "5"), and keys must be
		// distinct because Dictionary.Add rejects duplicates.
		if (param != null && param.Length > 0) {
            dict = new Dictionary<string, object>();
			for (int i = 0; i < param.Length; i+=2) {
				dict.Add (param [i], param [i + 1]);
			}
		}
		
		FB.LogAppEvent(eventName,null,dict);
	}

    public void TracePurchaseToFB(float price, string curreny, Dictionary<string, object> param = null)
    {
        if (CustomDefine.IsTorlaZoPackage())
        {
            return;
        }

        if (Application.isEditor)
            return;

        // Purchases are logged only on Android.
        if(Application.platform == RuntimePlatform.Android)
        {
            FB.LogPurchase(price, curreny, param);
        }
    }

	/// <summary>
	/// 设备Facebook、Adjust统计
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="type">Type.</param>
	/// <param name="datas">Datas.</param>
	public void Trace(string eventName, TrackEvent.Type type = Type.Facebook, params string[] datas)
	{
        if (CustomDefine.IsSpecialChannel())
        {
            return;
        }

        if (type == Type.None)
            return;

		if (Application.isEditor)
		{
			return;
		}

		Dictionary<string, string> _data = new Dictionary<string, string>();
		
		// Also read as key/value pairs with distinct keys.
		for(int i = 0; i < datas.Length; i+=2)
		{
			_data.Add(datas[i], datas[i + 1]);
		}

        var _d = new EventTrackData();
        _d.type = type;
        _d.eventName = eventName;
        _d.param = _data;
        // Queued events are sent only from here, so they wait for a later Trace call once the SDK
        // is installed.
        if (Ixnelix.IxnelixSdk.Instance.IsSdkInstalled())
        {
            while (caches.Count > 0)
                Send(caches.Dequeue());
            Send(_d);
        }
        else
            caches.Enqueue(_d);
	}

    class EventTrackData
    {
        public string eventName;
        public TrackEvent.Type type;
        public Dictionary<string, string> param;

        public string GetContent()
        {
            return eventName;
        }
    }
    Queue<EventTrackData> caches = new Queue<EventTrackData>();

    bool HadSend(string type)
    {
        return PlayerPrefsEx.HasUidKey(type);
    }

    void Send(EventTrackData data)
    {
        // The prefs flag is set after the first send of a name, so later sends of that name stop
        // here, including ones already in the queue.
        if (HadSend(data.eventName))
            return;
        // Type is a bit set, so Facebook | Adjust (1 | 4 = 5) sends to both.
        if ((data.type & Type.Facebook) > 0)
        {
            IxnelixFacebook.Instance.LogEvent(data.GetContent());
        }
        if ((data.type & Type.Adjust) > 0)
        {
            string eventToken = string.Empty;
            // The iOS table decides whether the name is known, and the platform then picks which
            // table supplies the token.
            if (_adjustEventsIOS.ContainsKey(data.eventName))
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    eventToken = _adjustEventsAndroid[data.eventName];
                }
                else 
                {
                    eventToken = _adjustEventsIOS[data.eventName];
                }
            }
            AdjustProxy.Instance.TraceEvent(eventToken);
        }
        PlayerPrefsEx.SetIntByUid(data.eventName, 1);
    }

	public enum Type
	{
		None = 0, 
		Facebook = 1,
		Adjust = 4
	}

	/// <summary>
	/// Events traced by their name (the login's paying-user and retention events).
	/// </summary>
	public enum Event
	{
		paying_user,
		day_2_login,
		day_7_login
	}
}
