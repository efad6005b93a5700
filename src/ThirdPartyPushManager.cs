using System;
using UnityEngine;

/// <summary>
/// Third party push manager
///
/// This class is responsible for communicating the event related to third party push.
/// The event is initiated from UI or mornitor or other manager class.
/// </summary> 
public class ThirdPartyPushManager {

    AndroidJavaClass brige;

    private ThirdPartyPushManager() 
    {
        try
        {
        	brige = new AndroidJavaClass("com.ixnelix.kingofavalon.push.PushBrige");
        } catch(Exception err) 
		{
			Debug.Log("Init PushBrige error: " + err.Message);
			brige = null;
		}
    }

    /// <summary>
    /// Built once when the type is first used, so a failed bridge load is not retried.
    /// </summary>
    private static readonly ThirdPartyPushManager _instance = new ThirdPartyPushManager();

    /// <summary>
    /// we don't use the unity singleton for this class because the GameObject singleton will be destroied on scene switch
    /// so we must make sure the singleton is maintained through the application life.
    /// </summary>
    public static ThirdPartyPushManager Instance
    { 
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Ignored when the bridge is unavailable. Otherwise the id is passed through unchanged.
    /// </summary>
    public void SetAlias(string fpid)
    {
        if (brige == null) {
            return ;
        }
        brige.CallStatic("setAlias", new object[]{ fpid });
    }

    public void UnsetAlias(string fpid)
    {
        if (brige == null) {
            return ;
        }
        brige.CallStatic("unsetAlias", new object[]{ fpid });
    }

    public string GetPushService()
    {
        if (brige == null) {
            return string.Empty;
        }
        return brige.CallStatic<string>("getPushService");
    }
}
