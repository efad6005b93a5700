using RubyDLL;
using UI;
using UnityEngine;

/// <summary>
/// Boot step that signs in the channel account (TorlaZoSdkManager: token, GID, PID, refer), which
/// the login step sends to the game server. The channel SDK answers on its callback object
/// (TorlaZoHelper), which holds the account it signed in. An answer without a complete account is
/// asked again (TorlaZoSdkManager.CallLoginRetry, which gives up with a restart prompt after its
/// limit); a failed sign-in shows the splash's start button, and a tap on it signs in again. An
/// account still signed in from before a restart is kept, unless the player logged out.
/// </summary>
public class PreloginState : LoadBaseState
{
    private int _retry;

    public PreloginState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "PreloginState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.Prelogin;
        }
    }

    private static SplashScreen Splash
    {
        get { return UIManager.inst.splashScreen; }
    }

    protected override void Prepare()
    {
        TorlaZoSdkManager sdk = TorlaZoSdkManager.Instance;
        if (sdk.IsLogout)
        {
            sdk.IsLogout = false;
            sdk.Reset();
        }
        if (sdk.Cn37AccountReady())
        {
            Finish();
            return;
        }
        sdk.SetLoginSuccessHandler(OnLoginSuccess);
        sdk.SetLoginFailureHandler(OnLoginFailure);
        if (Splash != null)
        {
            Splash.onStartGameClickedCallback = OnStartGameClicked;
        }
        sdk.CallLogin();
    }

    private void OnLoginSuccess()
    {
        if (IsDestroy)
        {
            return;
        }
        TorlaZoSdkManager sdk = TorlaZoSdkManager.Instance;
        TorlaZoHelper helper = Helper;
        if (helper != null)
        {
            sdk.Token = helper.Token;
            sdk.GID = helper.GID;
            sdk.PID = helper.PID;
            sdk.Refer = helper.Refer;
        }
        if (sdk.Cn37AccountReady())
        {
            TorlaZoSdkManager.Log(string.Format("login ok, gid:{0}, pid:{1}, refer:{2}", sdk.GID, sdk.PID, sdk.Refer));
            Finish();
            return;
        }
        _retry++;
        sdk.CallLoginRetry(_retry, TorlaZoSdkManager.LoginRetry.EmptyToken);
    }

    private void OnLoginFailure()
    {
        if (IsDestroy)
        {
            return;
        }
        TorlaZoSdkManager.Log("login failed");
        if (Splash != null)
        {
            Splash.ShowStartGameBtn();
        }
    }

    private void OnStartGameClicked()
    {
        if (IsDestroy)
        {
            return;
        }
        if (Splash != null)
        {
            Splash.HideStartGameBtn();
        }
        _retry++;
        TorlaZoSdkManager.Instance.CallLoginRetry(_retry, TorlaZoSdkManager.LoginRetry.LoginFail);
    }

    /// <summary>
    /// The channel SDK's callback object, made with TorlaZoSdkManager.
    /// </summary>
    private static TorlaZoHelper Helper
    {
        get
        {
            GameObject go = GameObject.Find("TorlaZoHelper");
            return go == null ? null : go.GetComponent<TorlaZoHelper>();
        }
    }

    protected override void OnDispose()
    {
        if (Splash != null)
        {
            Splash.onStartGameClickedCallback = null;
        }
    }
}
