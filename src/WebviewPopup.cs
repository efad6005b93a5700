/*
 * Shows a web page in a native web view laid over a widget's area. OnShow adds a WebViewObject
 * component, fits it with margins from the widget's screen corners, keeps it hidden and loads the
 * URL from its WebviewPopupParam. The first OnLoaded makes the view visible. Either that load or
 * OnError hides the loading tip. OnHide destroys the component. WebviewSystem is a lazily created
 * singleton whose Start opens this popup for a URL.
 */
using UnityEngine;
using System;
using UI;


public class WebviewPopup : Popup
{
    WebViewObject webviewInst;

    public UIButton close;
    public UIButton back;
    public UIButton forward;
    public UIButton refresh;
    public UILabel loadingtips;

    bool visiable = false;
    bool loading = false;

    public UIWidget webArea;

    /// <summary>
    /// Button handlers test webviewInst with Unity's bool conversion, so presses do nothing while
    /// no view exists.
    /// </summary>
    void Start()
    {
        EventDelegate.Add(close.onClick, new EventDelegate.Callback(() =>
        {
            UIManager.inst.CloseTopPopup();
        }));
        EventDelegate.Add(back.onClick, new EventDelegate.Callback(() =>
        {
            if ((bool)webviewInst && webviewInst.CanGoBack())
            {
                webviewInst.GoBack();
            }
        }));
        EventDelegate.Add(forward.onClick, new EventDelegate.Callback(() =>
        {
            if ((bool)webviewInst && webviewInst.CanGoForward())
            {
                webviewInst.GoForward();
            }
        }));
        EventDelegate.Add(refresh.onClick, new EventDelegate.Callback(() =>
        {
            if ((bool)webviewInst)
            {
                // Refresh reloads from inside the page through script, so the current page is
                // reloaded rather than the URL first given.
                webviewInst.EvaluateJS("window.location.reload();");
            }
        }));
    }

    void Update()
    {
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // A fresh component is added on every show and destroyed on hide, so each showing starts
        // with no history.
        webviewInst = gameObject.AddComponent<WebViewObject>();
        webviewInst.Init(
            OnCallFromJS,
            false,
            "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53",
            OnError,
            OnLoaded,
            true
            );

        // Screen y grows upward. The left and bottom margins are therefore the screen x and y of
        // corners[0], and the top and right margins are the distances from corners[2] to the
        // screen's top and right edges.
        Vector3[] corners = webArea.worldCorners;
        Vector3 topleft = UICamera.current.cachedCamera.WorldToScreenPoint(corners[0]);
        Vector3 bottomright = UICamera.current.cachedCamera.WorldToScreenPoint(corners[2]);
        Vector2 size = webArea.localSize;
        Vector3 scale = webArea.transform.lossyScale;
        webviewInst.SetMargins((int)topleft.x, (int)(Screen.height - bottomright.y), (int)(Screen.width - bottomright.x), (int)topleft.y);
        // The view starts hidden; OnLoaded shows it once the first page reports loaded.
        visiable = false;
        webviewInst.SetVisibility(visiable);

        // orgParam must be a WebviewPopupParam; otherwise param is null and reading URL throws.
        WebviewPopupParam param = orgParam as WebviewPopupParam;
        LoadURL(param.URL);
    }

    void DestroyWebview()
    {
        GameObject.Destroy(webviewInst);
        webviewInst = null;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        DestroyWebview();

    }

    void OnCallFromJS(string command)
    {
        Debug.Log(string.Format("CallFromJS[{0}]", command));
    }

    void OnError(string errorString)
    {
        Debug.Log(string.Format("CallOnError[{0}]", errorString));
        // An error ends the loading tip but leaves the view hidden if no page had loaded yet.
        OnLoadResult();
    }

    void OnLoaded(string loadInfo)
    {
        // The flag makes only the first load show the view and hide the tip; later navigations
        // only log.
        if (!visiable)
        {
            visiable = true;
            webviewInst.SetVisibility(visiable);
            OnLoadResult();
        }

        Debug.Log(string.Format("CallOnLoaded[{0}]", loadInfo));
    }

    void LoadURL(string url)
    {
        loading = true;

        loadingtips.gameObject.SetActive(true);
        webviewInst.LoadURL(url);
    }

    void OnLoadResult()
    {
        loading = false;
        loadingtips.gameObject.SetActive(false);
    }
}

public class WebviewSystem
{
    static WebviewSystem m_Inst = null;
    /// <summary>
    /// Created on first access and kept for the rest of the process.
    /// </summary>
    public static WebviewSystem Instance
    {
        get
        {
            if (m_Inst == null)
            {
                m_Inst = new WebviewSystem();
            }

            return m_Inst;
        }
    }

    void Start()
    {
    }

    void Update()
    {
    }
    /// <summary>
    /// Opens the WebviewPopup with the URL; the popup's OnShow does the loading.
    /// </summary>
    public void Start(string url)
    {
        WebviewPopupParam param = new WebviewPopupParam(url);

        UIManager.inst.OpenPopup("WebviewPopup", param);
    }
}
