/*
 * Wraps the Adjust attribution SDK behind a lazily created singleton. The SDK environment comes
 * from build-define checks. When attribution changes, a non-null click label is granted to the
 * account as a gift, and a non-empty Adjust device id is forwarded to a second tracker.
 */
using UnityEngine;
using com.adjust.sdk;

public class AdjustProxy {
    private bool startManually = true;
    private bool printAttribution = true;
	private bool launchDeferredDeeplink = true;

    private string appToken;
    private string firstLaunchEventToken;
    private string trackerToken;

    private bool eventBuffering;
    private bool sendInBackground;

    private bool isInit = false;

	private static AdjustProxy _instance;
	/// <summary>
	/// Created on first access and reused afterwards.
	/// </summary>
	public static AdjustProxy Instance 
	{
		get
		{
			if(_instance == null)
			{
				_instance = new AdjustProxy();
			}
			return _instance;
		}
	}

	public void SetConfig(string appToken, string firstLaunchEventToken, string trackerToken)
	{
	}

    private void Setup()
    {
    }

	/// <summary>
	/// Starts from Production. The sandbox check runs last, so if both defines report true the
	/// result is Sandbox; if neither does, it stays Production.
	/// </summary>
	private AdjustEnvironment GetEnironment()
	{
        AdjustEnvironment e = AdjustEnvironment.Sandbox;
        e = AdjustEnvironment.Production;

        if (CustomDefine.IsProductionSDK())
            e = AdjustEnvironment.Production;

        if(CustomDefine.IsSandboxSDK())
            e = AdjustEnvironment.Sandbox;

        return e;
	}

    public void SendOpenEvent()
    {
    }

	public void TraceEvent(string token)
    {
    }

    // Helper methods

    private void AttributionChangedCallback(AdjustAttribution attributionData) {
        if (attributionData.trackerName != null) {
        }

        // The click label is logged and stored through AddGift under the fixed key "label".
        if (attributionData.clickLabel != null) {
            string git = attributionData.clickLabel;

            Debug.Log("adjust git label=" + git);

            AccountManager.Instance.AddGift("label", git);
        }

        // Send adjust Id
        string adjustId = Adjust.getAdid();
        // Forwarding is skipped when getAdid returns null or an empty string.
        if (!string.IsNullOrEmpty(adjustId))
        {
            Ixnelix.IxnelixAdjust.Instance.trackEvent(adjustId);
        }
    }

    private void EventSuccessCallback (AdjustEventSuccess eventSuccessData) {
    }

    private void EventFailureCallback (AdjustEventFailure eventFailureData) {
    }
}
