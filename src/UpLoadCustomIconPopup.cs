//============================
//  Function : Popup -> Upload avatar window
//============================
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;
using DB;

public class UpLoadCustomIconPopup : Popup
{
    /// <summary>
    /// Uploaded avatars have exactly this size; the importer is asked for it, and ensureTextureSize
    /// rescales any other size.
    /// </summary>
    protected const int TEXTURE_WIDTH = 128;
    protected const int TEXTURE_HEIGHT = 128;
    /// <summary>
    /// Seconds uploadCoroutine waits for the response before it stops waiting.
    /// </summary>
    protected const float TIME_OUT_TIME = 30f;

    //true :正在上传自定义头像数据
    //false:已经结束上传数据。
    protected bool m_uploading = false;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Subscribed only while the popup is shown, so import results that arrive while it is
        // hidden do not reach it.
        ImageImporter.Instance.ImportCallback += OnImageImported;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        ImageImporter.Instance.ImportCallback -= OnImageImported;
    }
    /// <summary>
    /// Samples the source bilinearly at each target pixel's normalized position, so a 256-wide
    /// source scaled to 128 reads u = 0.5 for column 64; the caller owns and destroys the result.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, false);
        float incX = (1 / (float)targetWidth);
        float incY = (1 / (float)targetHeight);
        for (int i = 0; i < result.height; ++i)
        {
            for (int j = 0; j < result.width; ++j)
            {
                Color newColor = source.GetPixelBilinear(j / (float)result.width, i / (float)result.height);
                result.SetPixel(j, i, newColor);
            }
        }

        result.Apply();
        return result;
    }

    protected byte[] ensureTextureSize(byte[] bytes)
    {
        byte[] ret = bytes;

        // LoadImage resizes this 1x1 placeholder to the decoded image's size, so the check below
        // sees the real dimensions.
        Texture2D raw = new Texture2D(1, 1);
        raw.LoadImage(bytes);
        // A 128x128 image is sent as its original bytes; any other size is rescaled and re-encoded
        // as JPEG.
        if (raw.width != TEXTURE_WIDTH || raw.height != TEXTURE_HEIGHT)
        {
            Texture2D sclaed = ScaleTexture(raw, TEXTURE_WIDTH, TEXTURE_HEIGHT);
            ret = sclaed.EncodeToJPG();
            Texture2D.Destroy(sclaed);
        }

        Texture2D.Destroy(raw);

        return ret;
    }
    protected IEnumerator uploadCoroutine(string imagePath)
    {
        if (GameEngine.IsReady())
        {
            UIManager.inst.ShowSystemBlocker("FullScreenWait");
        }

        byte[] bytes = System.IO.File.ReadAllBytes(imagePath);
        bytes = ensureTextureSize(bytes);


        DateTime startTime = DateTime.Now;

        var form = new WWWForm();
        form.AddField("token", NetApi.inst.Token);

        form.AddField("class", "Callback");
        form.AddField("method", "uploadIcon");
        form.AddBinaryData("icon", bytes);

        WWW www = new WWW(NetApi.inst.GetRootUrl(), form);

        double httpLatency = 0;
        int requestSize = form.data.Length;
        int responseSize = 0;

        // Polls once per frame; after 30 seconds the loop stops, and because the request is not
        // done, the failure branch runs.
        while (!www.isDone)
        {
            TimeSpan costTime = DateTime.Now - startTime;
            httpLatency = costTime.TotalSeconds;
            if (httpLatency > TIME_OUT_TIME)
            {
                break;
            }
            yield return null;
        }

        // Cleared whatever the outcome, which lets the close and pick buttons act again.
        m_uploading = false;
        bool result = false;
        string icon = string.Empty;
        long icon_cd = 0;


        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            if (www.bytes != null)
                responseSize = www.bytes.Length;
            // Status recorded for metrics: "0" when no JSON is parsed, otherwise the returned ok
            // value; only an ok of 1 counts as success and reads icon and icon_cd.
            string status = "0";
            if (www.text != null)
            {
                Hashtable data = Utils.Json2Object(www.text, true) as Hashtable;
                if (data != null)
                {
                    long ok = 0;
                    if (DatabaseTools.UpdateData(data, "ok", ref ok))
                    {
                        result = ok == 1;
                        if (result)
                        {
                            DatabaseTools.UpdateData(data, "icon", ref icon);
                            DatabaseTools.UpdateData(data, "icon_cd", ref icon_cd);

                        }
                    }
                    status = ok.ToString();
                }
            }


            // Latency is recorded in milliseconds, so 1.25 seconds becomes 1250.
            NetWorkDetector.Instance.SaveRUMData("Callback:uploadIcon", NetApi.inst.GetRootUrl(), status, (int)(httpLatency * 1000f), requestSize, responseSize);

        }
        else
        {
            D.error(string.Format("upload custom icon error, bytes count: {0},error : {1}", bytes.Length, string.IsNullOrEmpty(www.error) ? "unkonw" : www.error));


            NetWorkDetector.Instance.SaveRUMData("Callback:uploadIcon", NetApi.inst.GetRootUrl(), "fail", (int)(httpLatency * 1000f), requestSize, responseSize);


        }
        OnUpLoadResult(result, icon, icon_cd);
        if (GameEngine.IsReady())
        {
            UIManager.inst.HideSystemBlocker("FullScreenWait");
        }
    }
    protected void OnImageImported(bool result, string imagePath)
    {
        // A failed import or a missing file starts no upload.
        if (result && System.IO.File.Exists(imagePath))
        {
            StartCoroutine(uploadCoroutine(imagePath));
        }
        else
        {
            //上传图片失败
            m_uploading = false;
        }
    }
    /// <summary>
    /// On success the new icon and its cooldown are stored locally, this popup closes, the HUD hero
    /// panel refreshes if present, and a confirmation popup opens; on failure a toast is shown and
    /// the popup stays open.
    /// </summary>
    protected void OnUpLoadResult(bool result, string icon, long icon_cd)
    {
        if (result)
        {
            PlayerData.inst.userData.Icon = icon;
            PlayerData.inst.userData.IconCd = icon_cd;
            //change 1.22.1 上传成功提示
            UIManager.inst.ClosePopup(ID);
            if (UIManager.inst.publicHUD
                && UIManager.inst.publicHUD.heroMiniDlg)
            {
                UIManager.inst.publicHUD.heroMiniDlg.ForceRefresh();
            }
            UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", new CommonConfirmPopup.Parameter()
            {
                title = Utils.XLAT("avatar_upload_check_title"),
                content = Utils.XLAT("avatar_upload_check_description"),
                confirmButtonText = Utils.XLAT("id_uppercase_okay")
            });
        }
        else
        {
			UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_avatar_upload_fail"), null, 3f, true);
        }
    }
    public void OnButtonCloseClicked()
    {
        // Closing is refused while an import or an upload is in progress.
        if (!m_uploading)
            UIManager.inst.ClosePopup(ID);
    }
    //直接打开设备内的照片库
    public void OnPickImageClicked()
    {
        if (m_uploading)
            return;
        // Set before the request, so repeated taps are ignored until OnImageImported or the upload
        // clears it.
        m_uploading = true;
        //发起调取本地图片的请求
		ImageImporter.Instance.requestPickImage(TEXTURE_WIDTH, TEXTURE_HEIGHT, NetApi.inst.GetRootUrl(), NetApi.inst.Token);
    }
    //打开相机拍照
    public void OnCaptureImageClicked()
    {
        if (m_uploading)
            return;

        m_uploading = true;
        //发起拍照的请求
		ImageImporter.Instance.requestCaptureImage(TEXTURE_WIDTH, TEXTURE_HEIGHT, NetApi.inst.GetRootUrl(), NetApi.inst.Token);
    }
}
