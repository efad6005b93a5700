using System.Collections;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Boot step that asks the game server for the manifest ("call manifest"): the app version state,
/// the CDN addresses, the config and bundle versions, the translation sources and the other
/// operating parameters NetApi reads from NetApi.Manifest. An app version the server no longer
/// supports cannot go on: the player is sent to the update. A newer version is offered; the
/// current one may go on.
/// </summary>
public class ClientVersionState : LoadBaseState
{
    private const string ACTION = "call manifest";

    public ClientVersionState(int step) : base(step)
    {
    }

    public override string Key
    {
        get
        {
            return "ClientVersionState";
        }
    }

    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.ClientVersion;
        }
    }

    protected override void Prepare()
    {
        Hashtable postData = new Hashtable();
        postData["client_version"] = NativeManager.inst.AppMajorVersion;
        postData["client_full_version"] = AppSetting.AppVersion;
        postData["sys_lang"] = NativeManager.inst.SysLanguage;
        postData["client_lang"] = QuadaNo.Localization.Instance.CurrentLanguage;
        postData["os"] = NativeManager.inst.GetOS();
        postData["channel"] = CustomDefine.GetSeverChannel();

        Hashtable httpPostData = new Hashtable();
        httpPostData["class"] = "call";
        httpPostData["method"] = "manifest";
        httpPostData["params"] = postData;

        LoaderInfo info = GetLoaderInfo(ACTION, NetApi.inst.BuildApiUrl(string.Empty));
        info.PostData = httpPostData;
        batch.Add(info);
        LoaderManager.inst.Add(batch);
    }

    protected override void OnAllFileFinish(LoaderBatch batch)
    {
        base.OnAllFileFinish(batch);
        LoaderInfo info = batch.GetResultInfo(ACTION);
        if (info == null || info.ResData == null || !CheckResult(info))
        {
            return;
        }
        Hashtable reply = Utils.Json2Object(Encryptor.LoaderDecode(info), true) as Hashtable;
        Hashtable manifest = reply["payload"] as Hashtable;
        if (manifest == null || !manifest.ContainsKey("app_ver"))
        {
            D.error("[{0}] the server sent no manifest", Key);
            NetWorkDetector.Instance.RetryTip(Retry, null, null);
            return;
        }
        NetApi.inst.Manifest = manifest;
        D.Log("[{0}] app version state {1}, config version {2}", Key, NetApi.inst.State, NetApi.inst.ConfigFilesVersion);

        switch (NetApi.inst.State)
        {
            case NetApi.AppVersioState.NotSupported:
                OfferUpdate(true);
                break;
            case NetApi.AppVersioState.Update:
                OfferUpdate(false);
                break;
            default:
                Finish();
                break;
        }
    }

    /// <summary>
    /// A forced update keeps the box up (opening the update again each time); an optional one goes
    /// on either way.
    /// </summary>
    private void OfferUpdate(bool forced)
    {
        string title = ScriptLocalization.Get("id_uppercase_notice", true);
        string description = ScriptLocalization.Get(forced ? "load_version_not_supported_description" : "load_version_update_description", true);
        string update = ScriptLocalization.Get("id_uppercase_update", true);
        if (forced)
        {
            UIManager.inst.ShowConfirmationBox(title, description, update, string.Empty, ChooseConfirmationBox.ButtonState.OK_CENTER, () =>
            {
                OpenUpdate();
                OfferUpdate(true);
            });
        }
        else
        {
            string later = ScriptLocalization.Get("id_uppercase_cancel", true);
            UIManager.inst.ShowConfirmationBox(title, description, update, later, ChooseConfirmationBox.ButtonState.CNACEL_AND_OK, () =>
            {
                OpenUpdate();
                Finish();
            }, Finish, Finish);
        }
    }

    private void OpenUpdate()
    {
        string url = !string.IsNullOrEmpty(NetApi.inst.OfficialUpdateURL) ? NetApi.inst.OfficialUpdateURL : NetApi.inst.UpdateURL;
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }
}
