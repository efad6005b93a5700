/*
 * CityCircleBtnPara holds one menu button's look and behaviour. CityTouchCircleBtn.Init applies it
 * by choosing the atlas, sizing the sprite, setting the title, wiring the click handlers or
 * greying the button out, replacing the attachment, and setting the effect and badge. Awake must
 * run before Init, because it creates the event trigger and the atlas-name map that Init reads. A
 * non-zero refreshTime with a refreshPara makes Init run again with the new parameters after that
 * delay.
 */
using UnityEngine;
using System.Collections;
using UI;
using System.Collections.Generic;
using I2.Loc;

public class CityCircleBtnPara
{
    public AtlasType at;
    public string spritename;
    public string titleid;
    public EventDelegate ed;
    public bool isActive;
    public string warnTextId;
    public GameObject attachment;
    public CityTouchCircleBtnAttachment.AttachmentData attachmentpara;
    public float refreshTime;
    public CityCircleBtnPara refreshPara;
    public bool needEffect;
    public bool showRedPoint;
    public string traceEventName;

    /// <summary>
    /// Not set by the constructor; when true, an active button also closes the CityTouchCircle
    /// after its own handlers run.
    /// </summary>
    public bool closeAfterClick = true;

    public CityCircleBtnPara(AtlasType pta, string psname, string ptid, EventDelegate ped = null, bool active = true, string textId = null, GameObject attachment = null, CityTouchCircleBtnAttachment.AttachmentData attachmentpara = null, bool showRedPoint = false, string traceEventName = null)
    {
        this.at = pta;
        this.spritename = psname;
        this.titleid = ptid;
        this.ed = ped;
        this.isActive = active;
        this.warnTextId = textId;
        this.attachment = attachment;
        this.attachmentpara = attachmentpara;
        this.showRedPoint = showRedPoint;
        this.traceEventName = traceEventName;
    }

    /// <summary>
    /// Clears only needEffect; every other field keeps its value.
    /// </summary>
    internal void Reset()
    {
        needEffect = false;
    }
}

public class CityTouchCircleBtn : SceneUI
{
    public GameObject icon;
    public UILabel title;
    public UIAtlas gui_2;
    public UIAtlas basic_gui;
    public UIAtlas scene_ui;
    public UISprite useUS;
    public GameObject effect;
    public UILabel badge;
    protected UIEventTrigger et;
    /// <summary>
    /// Maps AtlasType to atlas names and is filled in Awake; an AtlasType not added there makes
    /// Init throw on lookup.
    /// </summary>
    protected Dictionary<AtlasType, string> esPair = new Dictionary<AtlasType, string>(2);

    const string BasicGui = "Basic_GUI";
    const string Gui_2 = "GUI_2";
    const string Scene_UI = "Scene_UI";
    protected const string attatchname = "attatchGO";

    public CityCircleBtnPara mPara;

    Coroutine refreshCoroutine;
    /// <summary>
    /// Can be called again on a live button; the click list, attachment and refresh coroutine are
    /// replaced each time.
    /// </summary>
    public virtual void Init(CityCircleBtnPara para)
    {
        this.mPara = para;
        AdjustAtlas(esPair[para.at]);
        AdjustSprite(para.spritename);
        useUS.spriteName = para.spritename;
        useUS.gameObject.name = para.spritename;
        title.text = ScriptLocalization.Get(para.titleid, true);
        if (para.isActive)
        {
            GreyUtility.Normal(useUS.gameObject);
            et.onClick.Clear();
            // Click order: OnBtnClicked records the trace and guide flag, then the caller's
            // delegate runs, then the menu's Close.
            EventDelegate d = new EventDelegate(OnBtnClicked);
            et.onClick.Add(d);
            et.onClick.Add(para.ed);
            if (para.closeAfterClick)
            {
                EventDelegate d1 = new EventDelegate(CityTouchCircle.Instance, "Close");
                et.onClick.Add(d1);
            }
        }
        else
        {
            // A disabled button is greyed out and responds only with a three-second warning toast,
            // or not at all when warnTextId is null.
            GreyUtility.Grey(useUS.gameObject);
            et.onClick.Clear();
            if (para.warnTextId != null)
            {
                WarningPara p = new WarningPara();
                p.titleId = para.warnTextId;
                EventDelegate d = new EventDelegate(() =>
                {
                    UIManager.inst.toast.Show(ScriptLocalization.Get(para.warnTextId, true), null, 3f, true);
                });
                et.onClick.Add(d);
            }
        }
        Transform attatchTF = transform.FindChild(attatchname);
        if (null != attatchTF)
        {
            attatchTF.gameObject.SetActive(false);
            // Destroy runs only at the end of the frame, so the old attachment is first hidden and
            // unparented to keep it out of the button's children at once.
            attatchTF.parent = null;
            GameObject.Destroy(attatchTF.gameObject);
        }
        if (null != para.attachment)
        {
            GameObject attatchGO = Utils.DuplicateGOB(para.attachment, this.transform);
            attatchGO.name = attatchname;
            CityTouchCircleBtnAttachment attatchScript = attatchGO.GetComponent<CityTouchCircleBtnAttachment>();
            if (null != attatchScript)
            {
                attatchScript.SeedData(para.attachmentpara);
            }
        }
        // At most one pending refresh per button: any earlier one is stopped before a new one
        // starts.
        if (refreshCoroutine != null)
        {
            StopCoroutine(refreshCoroutine);
            refreshCoroutine = null;
        }
        if (para.refreshTime != 0 && para.refreshPara != null)
        {
            refreshCoroutine = StartCoroutine(RefreshStates(para.refreshTime, para.refreshPara));
        }
        if (null != effect)
        {
            // The effect object is switched only when its state differs from needEffect.
            if (para.needEffect && !effect.activeSelf)
            {
                effect.SetActive(true);
            }
            else if (!para.needEffect && effect.activeSelf)
            {
                effect.SetActive(false);
            }
        }
        if (badge)
        {
            NGUITools.SetActive(badge.gameObject, para.showRedPoint);
        }
    }

    internal void Reset()
    {
    }

    IEnumerator RefreshStates(float p, CityCircleBtnPara cityCircleBtnPara)
    {
        yield return new WaitForSeconds(p);

        Init(cityCircleBtnPara);
    }

    /// <summary>
    /// Keeps the sprite's width and sets its height from the sprite's aspect ratio. For example,
    /// width 100 with 50×80 sprite data gives height 160, and y scale 100 / 160 = 0.625.
    /// </summary>
    protected void AdjustSprite(string p)
    {
        if (null == useUS)
        {
            return;
        }
        UISpriteData tarData = useUS.atlas.GetSprite(p);
        if (tarData != null)
        {
            float height = useUS.width / (float)tarData.width * tarData.height;
            useUS.height = (int)height;
            useUS.transform.localScale = new Vector3(1f, useUS.width / (float)useUS.height, 1f);
        }
    }

    /// <summary>
    /// Any name other than the three known ones leaves the current atlas unchanged.
    /// </summary>
    protected void AdjustAtlas(string name)
    {
        if (BasicGui == name)
        {
            useUS.atlas = basic_gui;
        }
        else if (Gui_2 == name)
        {
            useUS.atlas = gui_2;
        }
        else if (Scene_UI == name)
        {
            useUS.atlas = scene_ui;
        }
    }

    protected virtual void Awake()
    {
        et = gameObject.GetComponent<UIEventTrigger>();
        if (null == et)
        {
            et = gameObject.AddComponent<UIEventTrigger>();
        }
        esPair.Add(AtlasType.BasicGui, BasicGui);
        esPair.Add(AtlasType.Gui_2, Gui_2);
        esPair.Add(AtlasType.Scene_UI, Scene_UI);
    }


    void Update()
    {

    }

    /// <summary>
    /// The trace uses traceEventName when it is set and falls back to titleid.
    /// </summary>
    public void OnBtnClicked()
    {
        if (mPara.needEffect)
        {
            LinkerHub.Instance.NeedGuide = true;
        }
        if (!string.IsNullOrEmpty(mPara.traceEventName))
        {
            OperationTrace.TraceClickCircleMenu(mPara.traceEventName);
        }
        else
        {
            //track click circle menu
            OperationTrace.TraceClickCircleMenu(mPara.titleid);
        }
    }
}
