/*
 * Asks the player to review the game and reports their choice as analytics events. OnOpen reads a
 * Parameter. If its level is positive, it marks that level in per-user prefs, locks escape, pauses
 * the tutorial and shows a congratulation text. OnDisplay sends goto_review, closes the popup,
 * opens a review destination that depends on the platform, and requests a comment reward. OnClose
 * always unlocks escape and resumes the tutorial, and it sends reject_review unless OnDisplay has
 * cleared _needToPushBi.
 */
using UnityEngine;
using UI;

public class RecommendV2PopUp : Popup
{
    public UILabel desc;
    public class Parameter : PopupParameter
    {
        public int level;
        public bool auto;
    }
    /// <summary>
    /// Records whether the popup appeared automatically. It is reported as "auto" or "manual" in
    /// both events.
    /// </summary>
    private bool _autoShow = false;
    /// <summary>
    /// True until the player chooses to review. OnClose checks it to decide whether to send
    /// reject_review.
    /// </summary>
    private bool _needToPushBi = true;

    #region Private Function

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnDisplay()
    {
        // Clearing this first stops OnClose from also sending reject_review after the player has
        // chosen to review.
        _needToPushBi = false;
        BIStep step1 = new BIStep();
        step1.value = PlayerData.inst.CityData.mStronghold.mLevel.ToString();
        step1.key = "level";
        BIStep step2 = new BIStep();
        step2.value = _autoShow ? "auto" : "manual";
        step2.key = "type";
        BIDataFormat format = new BIDataFormat();
        format.d_c1 = step1;
        format.d_c2 = step2;
        string data = Utils.Object2Json(format);
        NetWorkDetector.Instance.PushBI("goto_review", data);
        OnCloseHandler();
        Open();
        RequestManager.inst.SendLoader("gift:commentReward", null, null, true, false);
    }

    void Open()
    {
        // On Android, the store page opens unless the build is a special channel; in that case the
        // current game's CommentLink from config is opened if it is set. On iPhone, OpenAppStore
        // is called. Other platforms do nothing.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                if (!CustomDefine.IsSpecialChannel())
                {
                    OpenGoogleStore();
                }
                else
                {
                    GameStaticInfo info = ConfigManager.inst.DB_MoreGame.GetCurrentGame();
                    if (info != null && !string.IsNullOrEmpty(info.CommentLink))
                    {
                        Application.OpenURL(info.CommentLink);
                    }
                }
                break;
            case RuntimePlatform.IPhonePlayer:
                OpenAppStore();
                break;
        }
    }
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter p = orgParam as Parameter;
        // The parameter fields are read only when desc is assigned. Otherwise _autoShow stays
        // false.
        if (desc != null)
        {
            _autoShow = p.auto;
            if (p.level > 0)
            {
                // Stores a flag keyed by level. For example, level 5 writes recommend_5 = 1 for
                // the current user.
                PlayerPrefsEx.SetIntByUid("recommend_" + p.level, 1);
                GameEngine.Instance.LockEscape();
                TutorialManager.Instance.Pause();
                desc.text = Utils.XLAT("stronghold_level_congratulations_description", 0, p.level);
                desc.gameObject.SetActive(true);
            }
            else
            {
                desc.gameObject.SetActive(false);
            }
        }
    }


    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        GameEngine.Instance.UnLockEscape();
        TutorialManager.Instance.Resume();
        if (_needToPushBi)
        {
            BIStep step1 = new BIStep();
            step1.value = PlayerData.inst.CityData.mStronghold.mLevel.ToString();
            step1.key = "level";
            BIStep step2 = new BIStep();
            step2.value = _autoShow ? "auto" : "manual";
            step2.key = "type";
            BIDataFormat format = new BIDataFormat();
            format.d_c1 = step1;
            format.d_c2 = step2;
            string data = Utils.Object2Json(format);
            NetWorkDetector.Instance.PushBI("reject_review", data);
        }
    }

    void OpenAppStore()
    {
    }

    void OpenGoogleStore()
    {
        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        string packageName = activity.Call<string>("getPackageName");
        // Falls back to a fixed package name when the activity reports none.
        if (string.IsNullOrEmpty(packageName))
        {
            packageName = "com.ixnelix.kingofavalon";
        }
        AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("parse", "market://details?id=" + packageName);
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"), uri);
        activity.Call("startActivity", intent);
    }

    /// <summary>
    /// A key/value pair that is serialized to JSON inside BIDataFormat. The key defaults to
    /// loading_step, but both places that use it overwrite the key.
    /// </summary>
    public class BIStep
    {
        public string value;
        public string key = "loading_step";
    }
    public class BIDataFormat
    {
        public BIStep d_c1;
        public BIStep d_c2;
        public BIStep d_c3;
    }
    #endregion
}
