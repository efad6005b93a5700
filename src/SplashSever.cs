/*
 * Runs the loading splash screen. SplashDataConfig maps each loading phase to a fixed progress
 * fraction and a localized tip. SplashScreen shows the background, music, alternating tips, an
 * optional announcement and a progress bar. The bar eases every frame toward a target that only
 * ever rises. Show subscribes once to the announcement event; Hide unsubscribes, resets progress
 * and raises onSplashScreenHide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UI;

public class SplashDataConfig
{
	public enum Phase
	{
		None,
		Init,
		ClientVersion,
		SetupSDK,
		ConfigFileVersion,
		BunldeInfoVersion,
		LoadBundles,
		LoadConfigFiles,
		LoadUserData,
		First,
		ConnectRTM,
		LoadPreUI,
		PreOpenUpdate,
		LoadExtraData,
		OTAUpdate,
		Logo,
		Prelogin,
	}
	
	/// <summary>
	/// Filled once by Init. The fractions rise with the loading order, for example LoadBundles 0.6
	/// then LoadConfigFiles 0.65. None and OTAUpdate have no entry.
	/// </summary>
	public static Dictionary<Phase,float> Key2Values = new Dictionary<Phase, float>();
	//All key
	public static float CACHE_BUNDLE_TIME = 80;
	public static int CACHE_BUNDLE_COUT_FRAME = 5;
	
	public static float PRASE_CONFIG_TIME = 1;
	public static int PRASE_CONFIG_COUNT_FRAME = 1;

	public static float PRLOAD_UI_TIME = 5;
	private static bool init = false;

	
	/// <summary>
	/// The static flag matters because Dictionary.Add throws on a duplicate key, and Start on each
	/// SplashScreen calls this.
	/// </summary>
	public static void Init()
	{
		if(!init)
		{
			init = true;

			Key2Values.Add (Phase.Logo, 0f);

			Key2Values.Add (Phase.First, 0.01f);

			Key2Values.Add (Phase.Init, 0.02f);

			Key2Values.Add (Phase.ClientVersion, 0.03f); //wait for server version response.

			Key2Values.Add (Phase.SetupSDK, 0.04f); //init sdk

			Key2Values.Add (Phase.ConfigFileVersion, 0.05f); //check config file version

			Key2Values.Add (Phase.BunldeInfoVersion, 0.3f); //update bundle info

			Key2Values.Add (Phase.LoadBundles, 0.6f);
			Key2Values.Add (Phase.LoadConfigFiles, 0.65f);
			Key2Values.Add (Phase.Prelogin, 0.67f);
			Key2Values.Add (Phase.LoadUserData, 0.7f); //wait for server user data.

			Key2Values.Add (Phase.ConnectRTM, 0.8f);

			Key2Values.Add (Phase.LoadExtraData, 0.85f);
			Key2Values.Add (Phase.LoadPreUI, 0.9f);

			Key2Values.Add (Phase.PreOpenUpdate, 0.95f);
		}
	}
	
	/// <summary>
	/// Phases without a case, such as None and Logo, return an empty string with no localization
	/// lookup; several phases share one key.
	/// </summary>
	public static string GetTipFromPhaseKey(Phase phase) {
		string key = string.Empty;
		switch(phase)
		{
		case Phase.First:
			key = "load_setup_tip";
			break;
		case Phase.Init:
			key = "load_setup_tip";
			break;
		case Phase.ClientVersion:
			key = "load_version_tip";
			break;
		case Phase.SetupSDK:	
			key = "load_set_up_sdk_tip";
			break;
		case Phase.ConfigFileVersion:
			key = "load_configversion_tip";
			break;
		case Phase.BunldeInfoVersion:
			key = "load_bundleversion_tip";
			break;
		case Phase.Prelogin:
			key = "id_uppercase_tap_to_start";
			break;
		case Phase.LoadUserData:
			key = "load_data_tip";
			break;
		case Phase.LoadBundles:
			key = "load_cache_bundle";
			break;
		case Phase.LoadConfigFiles:
			key = "load_parse_config";
			break;
		case Phase.ConnectRTM:
			key = "load_connect_rtm";
			break;
		case Phase.LoadPreUI:
			key = "load_scene_tip";
			break;
		case Phase.LoadExtraData:
			key = "load_scene_tip";
			break;
		case Phase.PreOpenUpdate:
			key = "load_cache_bundle";
			break;
		case Phase.OTAUpdate:
			key = "load_scene_tip";
			break;
		};
		
		if (string.IsNullOrEmpty(key))
			return string.Empty;
		
		return I2.Loc.ScriptLocalization.Get(key);
	}
	
	/// <summary>
	/// Returns 0 for any phase without an entry, and for every phase before Init has run.
	/// </summary>
	public static float GetValue(Phase phase)
	{
		if (Key2Values.ContainsKey(phase))
			return Key2Values[phase];
		return 0;
	}
	
	
}


public class SplashScreen : MonoBehaviour 
{
	
	public UISlider progressBar;
	
	public UILabel progressMessage;
	
	public UIAnchor logoAnchor;
	
	public UITexture bgStretch;

	public UITexture moviePlayer;

	public UIStretch moviewStretch;

	public UILabel tip;
	public AudioSource bgMusic;
	
	private float currentTime;
	public UILabel version;

	private Vector3 orign = new Vector3(0,0,0);
	private float durationTime = 1f;
	private float refreshTime = 5f; 
	
	/// <summary>
	/// Set by AsyncProgress; while the operation runs, Update raises the target to its progress.
	/// </summary>
	private AsyncOperation _operation = null;
	
	private float _baseValue;
	private float _targetValue;
	
	public GameObject loadingEffect;

	private string tip_pre = "loading_tip_";
	private string tip_joke = "loading_quote_";
	private int TIP_MAX_SIZE = 25;
	private int TIP_JOKE_SIZE = 25;
	
	List<string> passTips = new List<string>();

	private string annoucement;
	
	public UIButton startGameBtn;

	public Action onStartGameClickedCallback;

	public UILabel annoucementContent;
	public UILabel buttonDes;
	public UIButton helpBtn;

	public GameObject loadingAnnouncement;
	public UIScrollView scrollView;
	
	// Use this for initialization
	void Start ()
	{
		logoAnchor.uiCamera = UIManager.inst.ui2DCamera;
		moviewStretch.uiCamera = UIManager.inst.ui2DCamera;
		progressBar.value = 0;
		SplashDataConfig.Init();
		NGUITools.SetActive(tip.gameObject, false);
		NGUITools.SetActive(startGameBtn.gameObject, false);
	}


	public void ShowStartGameBtn()
	{
		TorlaZoSdkManager.Log("ShowStartGameBtn");
		NGUITools.SetActive(startGameBtn.gameObject, true);
	}

	public void HideStartGameBtn()
	{
		TorlaZoSdkManager.Log("HideStartGameBtn");
		NGUITools.SetActive(startGameBtn.gameObject, false);
	}

	public void OnHelpBtnClicked()
	{
		AccountManager.Instance.ShowFASQs ();
	}
	public void OnStartGameClicked()
	{
		if(null != onStartGameClickedCallback)
		{
			onStartGameClickedCallback ();
		}
	}
	
	public void ShowBg()
	{
		bgStretch.gameObject.SetActive(true);
		moviePlayer.gameObject.SetActive(false);	

		if (!SettingManager.Instance.IsMusicOff)
		{
			AudioManager.Instance.StopCurrentBGM();			
			bgMusic.Play();
		}
	}

	/// <summary>
	/// The panel is shown only when announcement text exists, and hidden otherwise.
	/// </summary>
	void ShowAnnouncement()
	{
		if(null != loadingAnnouncement)
		{
			if(!string.IsNullOrEmpty(annoucement) )
			{
				loadingAnnouncement.SetActive(true);
				annoucementContent.text = Utils.XLAT(annoucement);
				buttonDes.text = Utils.XLAT("account_contact_support_button");
				scrollView.ResetPosition();
			}
			else
			{
				loadingAnnouncement.SetActive(false);
			}
		}
	}
	
	public void HideBg()
	{
		if (!SettingManager.Instance.IsMusicOff)
		{
			bgMusic.Stop();
		}
	}
	
	public void SetVersion()
	{
		 version.text = "V "+ NativeManager.inst.AppMajorVersion + CustomDefine.GetVersionFlag() + CustomDefine.GetSDKFlag();	
	}
	
	float elapseTime = 0;
	
	int type = 0;
	
	
	/// <summary>
	/// Each frame the bar moves toward _targetValue by a Lerp factor of elapseTime, which grows
	/// from 0 and wraps after durationTime (1 s), so each second the bar closes more of the gap.
	/// </summary>
	void Update()
	{
		loadingEffect.SetActive(progressBar.value > 0 );
		
		if(_operation != null && !_operation.isDone && _targetValue < _operation.progress)
		{
			_targetValue = _operation.progress;
		}
		
		elapseTime += Time.deltaTime;
		progressBar.value = Mathf.Lerp(progressBar.value, _targetValue, elapseTime);
		Vector3 pos = loadingEffect.transform.localPosition;
		// The glow follows the bar's fill: at value 0.5, x is orign.x + 639 + 70 = 709 with orign
		// at zero.
		pos.x = orign.x + 1278 * progressBar.value + 70;
		loadingEffect.transform.localPosition = pos;

		if( elapseTime > durationTime )
		{
			elapseTime = 0;
		}
		
		// Once the value equals 1, FinishProgress sets the flag, so this runs a single time.
		if (progressBar.value == 1 && !isStopRefreshTip)
		{
			FinishProgress();
		}
	}

	void RefreshTip()
	{
		tip.text = GetNextTip();
	}

	bool isStopRefreshTip = false;
	
	/// <summary>
	/// Counts calls and refreshes the tip on every fifth, since refreshTime is 5, then restarts the
	/// count.
	/// </summary>
	void UpdateCoutine(int time)
	{
		currentTime ++;
		if(currentTime % refreshTime == 0)
		{
			RefreshTip();
			currentTime = 0;
		}
	}
	
	/// <summary>
	/// Alternates tip families on each call; type starts at 0, so the first call picks a quote.
	/// Random.Range with int bounds excludes the upper bound, so index is 1 to 24, giving keys such
	/// as "loading_quote_7" before localization.
	/// </summary>
	private string GetNextTip() {
		type = type == 1?0:1;
		string tipPrefix = tip_pre;
		
		int tips_size = TIP_MAX_SIZE;
		if(type == 1)
		{
			tipPrefix = tip_joke;
			tips_size = TIP_JOKE_SIZE;
		}
		
		if(passTips.Count == TIP_MAX_SIZE + TIP_JOKE_SIZE )
		{
			passTips.Clear();
		}
		
		int index = UnityEngine.Random.Range(1, tips_size);
		
		string key = tipPrefix + index;			
		key = I2.Loc.ScriptLocalization.Get(key);
		
		
		return key;
	}
	
	/// <summary>
	/// A null operation is ignored. Otherwise it shows the screen and stores the operation for
	/// Update to follow.
	/// </summary>
	public void AsyncProgress(AsyncOperation inOperation, float inBaseValue, string inMessage)
	{
		if(inOperation == null)
			return;
		
		Show();
		
		_operation = inOperation;
		
		progressMessage.text = inMessage;
	}
	
	public void FinishProgress()
	{
		isStopRefreshTip = true;
	}

	public bool showing
	{
		get;
		set;
	}
	
	/// <summary>
	/// The showing flag makes repeated calls do nothing, and isAdd keeps the announcement
	/// subscription single until Hide clears it.
	/// </summary>
	public void Show()
	{
		if(showing)
			return;
		showing = true;

		if(!isAdd)
		{
			isAdd = true;
			AddEventHandler();
		}

		gameObject.SetActive(true);
		ShowBg();
		RefreshTip();
	}

	void RemoveEventHandler()
	{
		GameLoadingAnnouncementPayload.Instance.AnnoucementContentReady -= OnAnnoucementContentReady;
	}

	void AddEventHandler()
	{
		GameLoadingAnnouncementPayload.Instance.AnnoucementContentReady += OnAnnoucementContentReady;
	}

	void OnAnnoucementContentReady()
	{    
		annoucement = GameLoadingAnnouncementPayload.Instance.AnnouncementContent;
		ShowAnnouncement();
	}
	
	void OnGameModeStarted(bool clear)
	{
		if(clear)
		{
			Clear();
		}
	}
	
	public void Clear()
	{
		_targetValue = 0.0f;
		_baseValue = 0.0f;
		progressBar.value = 0.0f;
		elapseTime = 0;
	}

	bool isAdd = false;
	
	/// <summary>
	/// Stops the music and resets the bar before deactivating. It then unsubscribes, drops the
	/// announcement text, notifies onSplashScreenHide, and finally shows offline verification.
	/// </summary>
	public void Hide()
	{
		showing = false;

		HideBg();
		Clear();
		base.gameObject.SetActive(false);
		RemoveEventHandler();
		isAdd = false;
		annoucement = null;

		if(null != onSplashScreenHide)
		{
			onSplashScreenHide();
		}

		OfflineVerificationPayload.Instance.ShowVerification();
	}
	
	public void SetMessage(string text)
	{	
		//示例：load_update_tip
		if (progressMessage != null)
		{
			// The caller's text is shown only in a reload mode other than None; otherwise a fixed
			// localized sync message replaces it.
			if(EGameReloadMode.None != GameEngine.ReloadMode)
			{
				progressMessage.text = text;
			}
			else
			{
				progressMessage.text = I2.Loc.ScriptLocalization.Get("load_internal_sync_data_tip");
			}
		}
	}
	
	/// <summary>
	/// Keeps the target monotonic: after 0.6, SetValue(0.3) is ignored. Clear is the only place
	/// that lowers it.
	/// </summary>
	public void SetValue(float progress)
	{
		if (_targetValue < progress)
		{
			_targetValue = progress;
		}

	}

	public System.Action  onSplashScreenHide;

}
public class AsynTask : BaseTask
{
}
