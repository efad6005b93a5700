using Funplus;
using UnityEngine;

/// <summary>
/// Boot step that sets up the SDKs: it signs in the platform account (the session AccountManager
/// keeps: IxnelixID and SessionKey, sent with the login), registers the channel SDK's account
/// listeners and the store payment's (PaymentManager, which fetches the store's products). It goes on once the platform SDK has opened a session; a sign-in that brings none
/// within the time limit is offered again.
/// </summary>
public class SetupSDKState : LoadBaseState
{
    private float _waited;

    public SetupSDKState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "SetupSDKState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.SetupSDK;
        }
    }

    protected override void Prepare()
    {
        TorlaZoSdkManager.Instance.RegisterListeners();
        TorlaZoSdkManager.Instance.Inited = true;
        PaymentManager.Instance.Initialize();
        SignIn();
    }

    protected override void Retry()
    {
        SignIn();
    }

    /// <summary>
    /// A session still open from before a restart is kept.
    /// </summary>
    private void SignIn()
    {
        _waited = 0f;
        // AccountManager is the SDK's account delegate, so it must exist before the sign-in answers.
        if (!string.IsNullOrEmpty(AccountManager.Instance.IxnelixID))
        {
            Finish();
            return;
        }
        Oscillator.Instance.updateEvent -= UpdateEventHandler;
        Oscillator.Instance.updateEvent += UpdateEventHandler;
        FunplusAccount.Instance.Login();
    }

    private void UpdateEventHandler(double t)
    {
        if (!string.IsNullOrEmpty(AccountManager.Instance.IxnelixID))
        {
            D.Log("[{0}] signed in as {1}", Key, AccountManager.Instance.IxnelixID);
            Finish();
            return;
        }
        _waited += (float)t;
        if (_waited > LoaderManager.DEFAULT_TIME_OUT)
        {
            Oscillator.Instance.updateEvent -= UpdateEventHandler;
            D.error("[{0}] the platform SDK opened no session", Key);
            NetWorkDetector.Instance.RetryTip(Retry, null, null);
        }
    }

    protected override void Finish()
    {
        if (IsDestroy)
        {
            return;
        }
        RemoveHandler();
        base.Finish();
    }

    protected override void OnDispose()
    {
        RemoveHandler();
    }

    private void RemoveHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.updateEvent -= UpdateEventHandler;
        }
    }
}
