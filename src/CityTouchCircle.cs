/*
 * Radial button menu shown over the selected city building, kept as one lazily created instance.
 * Instance loads the prefab and builds a fixed pool of button clones. Callers fill TypeList before
 * Open, which binds each entry to a pooled button, computes target positions, sets the title and
 * tweens the buttons outward. Close restores the parent state and calls Reset, which hides the
 * buttons and empties TypeList. The callback region finds the sibling CityTimerbar and the
 * selected building's job to run a normal or gold speedup.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;
using UI;
using DB;
using I2.Loc;

public class CityTouchCircle : SceneUI
{
    private static CityTouchCircle _instance;

    public UILabel lblTitle;
    public CityTouchCircleBtn btnTemplate;
    public GameObject titleGroup;
    public GameObject bg;
    public Transform btnGroup;

    public float gapX = 100f;
    public float gapY = 40f;

    public float openTime = 1.0f;
    public float gapTime = 0.5f;
    public float tarScale = 0.5f;
    public float dropDistance = -50f;

    /// <summary>
    /// Size of the button pool; at most this many TypeList entries can be shown.
    /// </summary>
    private int maxBtn = 7;
    private List<CityTouchCircleBtn> btnList;
    private List<Vector3> btnTarPos;
    private List<CityCircleBtnPara> typeList = new List<CityCircleBtnPara>();
    private Vector3 recordBgPos = Vector3.zero;

    private string title;

    /// <summary>
    /// The first access loads and instantiates the prefab and runs Init. It throws if the clone has
    /// no CityTouchCircle component. The instance lives until Dispose clears it.
    /// </summary>
    public static CityTouchCircle Instance
    {
        get
        {
            if (_instance == null)
            {
                UnityEngine.Object loadedRes = AssetManager.Instance.HandyLoad("Prefab/City/CityTouchCircle", null);
                GameObject clone = GameObject.Instantiate(loadedRes) as GameObject;
                _instance = clone.GetComponent<CityTouchCircle>();

                if (null == _instance)
                {
                    throw new ArgumentException("lost of CityTouchCircle");
                }

                _instance.Init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Extra offset for the buttons and background: down by dropDistance when the parent also holds
    /// a CityTimerbar, otherwise zero.
    /// </summary>
    private Vector3 Distance
    {
        get
        {
            bool hasAction = HasAction();
            if (hasAction)
            {
                return new Vector3(0, dropDistance, 0);
            }
            else
            {
                return Vector3.zero;
            }
        }
    }

    public static bool IsAvailable
    {
        get
        {
            return _instance != null;
        }
    }
    /// <summary>
    /// Reset calls Clear on this same list object, so a list handed in through the setter is
    /// emptied for its owner as well.
    /// </summary>
    public List<CityCircleBtnPara> TypeList
    {
        get
        {
            return typeList;
        }
        set
        {
            typeList = value;
        }
    }
    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            title = value;
            lblTitle.text = title;
        }
    }

    /// <summary>
    /// Clones the template maxBtn times under the template's parent and records the background's
    /// starting position. It then resets the clones to hidden, hides the template itself and calls
    /// CityCircleBtnCollection.Instance.Create().
    /// </summary>
    public void Init()
    {
        btnList = new List<CityTouchCircleBtn>(maxBtn);
        for (int i = 0; i < maxBtn; i++)
        {
            CityTouchCircleBtn b = GameObject.Instantiate(btnTemplate);
            b.transform.parent = btnTemplate.transform.parent;
            btnList.Add(b);
        }

        recordBgPos = bg.transform.localPosition;

        Reset();

        btnTemplate.gameObject.SetActive(false);

        CityCircleBtnCollection.Instance.Create();
    }

    /// <summary>
    /// Binds entry i to pool button i, so TypeList must hold at most maxBtn entries; buttons past
    /// the count keep the zero scale Reset gave them. The title changes only when a building is
    /// selected.
    /// </summary>
    private void UpdateData()
    {
        if (TypeList.Count == 0)
            return;
        btnTarPos = new List<Vector3>(TypeList.Count);
        for (int i = 0; i < TypeList.Count; i++)
        {
            btnList[i].GetComponent<CityTouchCircleBtn>().Init(TypeList[i]);
        }
        Utils.ArrangePosition(btnTemplate.transform.localPosition, TypeList.Count, gapX, gapY, ref btnTarPos);

        BuildingInfo info = CitadelSystem.inst.GetCurSelectedBuildingInfo();
        if (info != null)
            Title = ScriptLocalization.Get(info.Building_LOC_ID, true);
    }

    private void PlayBtnAnimation()
    {
        if (TypeList == null || TypeList.Count == 0)
        {
            return;
        }

        // Tweens a value from 0 to 1 over openTime seconds with easeOutBack, so the value briefly
        // goes past 1 before settling; each step calls CircleAnimation and the end calls
        // OnAnimationComplete.
        Hashtable table = iTween.Hash("from", 0,
                              "to", 1,
                              "time", openTime,
                              "easetype", iTween.EaseType.easeOutBack,
                              "onupdate", "CircleAnimation",
                              "oncomplete", "OnAnimationComplete");
        iTween.ValueTo(gameObject, table);
    }

    /// <summary>
    /// Scales each shown button's target position and size by the tween value. For example, a
    /// target of (100, 40, 0) with a timer bar present, dropDistance -50 and value 0.5 gives (50,
    /// -5, 0).
    /// </summary>
    void CircleAnimation(float value)
    {
        for (int i = TypeList.Count - 1; i >= 0; i--)
        {
            GameObject go = btnList[i].gameObject;
            go.transform.localPosition = (btnTarPos[i] + Distance) * value;
            go.transform.localScale = new Vector3(tarScale, tarScale, 1f) * value;
        }
        titleGroup.transform.localScale = new Vector3(value, 1, 1);
        bg.transform.localPosition = (recordBgPos + Distance) * value;
    }

    /// <summary>
    /// Snaps to the final layout so any overshoot is undone, then points the city camera at the
    /// button group.
    /// </summary>
    void OnAnimationComplete()
    {
        CircleAnimation(1);
        UIManager.inst.cityCamera.FocusTarget(btnGroup, CityCamera.FocusMode.Edge);
    }

    /// <summary>
    /// Does not close the menu directly; it calls the same handler as a click on the city map.
    /// </summary>
    public void CloseSelf()
    {
        CitadelSystem.inst.OnCityMapClicked();
    }

    /// <summary>
    /// Moves every pooled button to the origin at zero scale and collapses the title. It also puts
    /// the background back at the origin, drops the target positions and clears each entry's effect
    /// flag before emptying TypeList.
    /// </summary>
    private void Reset()
    {
        for (int i = 0; i < btnList.Count; i++)
        {
            btnList[i].transform.localPosition = Vector3.zero;
            btnList[i].transform.localScale = Vector3.zero;
            btnList[i].Reset();
        }
        titleGroup.transform.localScale = new Vector3(0, 1, 1);
        bg.transform.localPosition = Vector3.zero;
        if (btnTarPos != null)
        {
            btnTarPos.Clear();
        }
        foreach (CityCircleBtnPara item in TypeList)
        {
            item.Reset();
        }
        TypeList.Clear();
    }

    private bool HasAction()
    {
        CityTimerbar bar = transform.parent.GetComponentInChildren<CityTimerbar>();
        if (null == bar)
        {
            return false;
        }

        return true;
    }

    #region Func in callback
    private void OnSpeedUpBtnClicked()
    {
        CityTimerbar bar = GetCityTimerbar();
        if (bar != null)
            bar.OnSpeedUpBtnPressed();
    }

    /// <summary>
    /// Returns the first CityTimerbar under the parent that is not hatching a dragon, or null if
    /// there is none.
    /// </summary>
    private CityTimerbar GetCityTimerbar()
    {
        // find the active timerbar
        CityTimerbar[] bars = transform.parent.GetComponentsInChildren<CityTimerbar>();
        foreach (CityTimerbar bar in bars)
        {
            if (!bar.IsDragonHatching)
            {
                return bar;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the selected building's job in this order: the building job, then the training job,
    /// then the healing job for a hospital or the research job for a university.
    /// </summary>
    private void OnUseGoldSpeedUpBtnClicked()
    {
        CityTimerbar cityTimerBar = GetCityTimerbar();
        BuildingInfo curData = CitadelSystem.inst.GetCurSelectedBuildingInfo();
        JobHandle job = JobManager.Instance.GetUnfinishedJob(BuildingController.mSelectedBuildingItem.mBuildingJobID);
        if (job == null)
        {
            job = JobManager.Instance.GetUnfinishedJob(BuildingController.mSelectedBuildingItem.mTrainingJobID);
            if (BuildingController.mSelectedBuildingItem.mType == "hospital"
            && job == null)
            {
                job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_HEALING_TROOPS);
            }
            if (BuildingController.mSelectedBuildingItem.mType == "university"
            && job == null)
            {
                job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_RESEARCH);
            }
        }

        if (null != cityTimerBar && job != null)
        {
            // Only building-type timers use the city's free speedup time; heal, train, research,
            // both forge types and trap building count it as 0.
            int freeSpeedupTime = CityManager.inst.GetFreeSpeedUpTime();//VIP free speedup as free speedup
            if (cityTimerBar.timerType == TimerType.TIMER_HEAL || cityTimerBar.timerType == TimerType.TIMER_TRAIN || cityTimerBar.timerType == TimerType.TIMER_RESEARCH || cityTimerBar.timerType == TimerType.TIMER_FORGE || cityTimerBar.timerType == TimerType.TIMER_DK_FORGE || cityTimerBar.timerType == TimerType.TIMER_TRAP_BUILD)
                freeSpeedupTime = 0;
            long leftTime = job.LeftTime();
            // Time left to pay for. For example, 400 left with 300 free gives t = 100, which
            // CalculateCost turns into the gold shown in the confirm popup; a result of 0 or less
            // skips the popup.
            long t = leftTime - freeSpeedupTime;
            if (t <= 0)  //可以使用免费加速
            {
                ConFirmCallBack();
            }
            else//弹出二次确认
            {
                GoldConsumePopup.Parameter paramter = new GoldConsumePopup.Parameter();
                long goldNum = ItemBag.CalculateCost(t, 0);
                paramter.confirmButtonClickEvent = ConFirmCallBack;
                paramter.lefttime = leftTime;
                paramter.goldNum = goldNum;
                paramter.freetime = freeSpeedupTime;
                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("num", goldNum.ToString());
                paramter.description = ScriptLocalization.GetWithPara("confirm_gold_spend_upgrade_instant_desc", para);

                UIManager.inst.OpenPopup("GoldConsumePopup", paramter);
            }
        }
    }
    /// <summary>
    /// Runs either directly or from the popup's confirm button, so the job and cost are looked up
    /// again with the same rules at the moment of confirmation.
    /// </summary>
    private void ConFirmCallBack()
    {
        CityTimerbar cityTimerBar = GetCityTimerbar();
        BuildingController bc = cityTimerBar != null ? cityTimerBar.transform.parent.GetComponent<BuildingController>() : null;
        JobHandle job = JobManager.Instance.GetUnfinishedJob(BuildingController.mSelectedBuildingItem.mBuildingJobID);
        if (job == null)
        {
            job = JobManager.Instance.GetUnfinishedJob(BuildingController.mSelectedBuildingItem.mTrainingJobID);
            if (BuildingController.mSelectedBuildingItem.mType == "hospital"
            && job == null)
            {
                job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_HEALING_TROOPS);
            }
            if (BuildingController.mSelectedBuildingItem.mType == "university"
            && job == null)
            {
                job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_RESEARCH);
            }
        }
        if (null != cityTimerBar && job != null)
        {
            long leftTime = job.LeftTime();
            // Prefers the server job id and falls back to the local id when the server id is 0 or
            // negative.
            long jobId = job.ServerJobID;
            if (jobId <= 0)
            {
                jobId = job.GetJobID();
            }

            int freeSpeedupTime = CityManager.inst.GetFreeSpeedUpTime();  //VIP free speedup as free speedup
            if (cityTimerBar.timerType == TimerType.TIMER_HEAL || cityTimerBar.timerType == TimerType.TIMER_TRAIN || cityTimerBar.timerType == TimerType.TIMER_RESEARCH || cityTimerBar.timerType == TimerType.TIMER_FORGE || cityTimerBar.timerType == TimerType.TIMER_DK_FORGE || cityTimerBar.timerType == TimerType.TIMER_TRAP_BUILD)
                freeSpeedupTime = 0;

            // Charges gold only for the time beyond the free part. When nothing is left to pay,
            // the timer bar's free-speedup path is used instead.
            if (leftTime - freeSpeedupTime > 0)
            {
                long goldNum = ItemBag.CalculateCost(leftTime - freeSpeedupTime, 0);
                Hashtable postData = new Hashtable();
                postData.Add("job_id", jobId);
                postData.Add("gold", goldNum);
                RequestManager.inst.SendRequest("City:speedUpByGold", postData, (bool success, object rtn) =>
                  {
                      if (success && bc != null)
                      {
                          // On success, the building above the timer bar is told its upgrade
                          // finished; the bar's direct parent must carry the BuildingController.
                          bc.UpgradeFinished(true);
                      }
                  }, true);
            }
            else
            {
                cityTimerBar.OnFreeBtnPressed();
            }
        }
    }

    #endregion//Func in callback

    /// <summary>
    /// Moves the menu ten units along negative z, then binds the data, starts the opening tween and
    /// calls ChangeParentBCSts(false), which Close later reverses with true.
    /// </summary>
    public override void Open(Transform parent)
    {
        base.Open(parent);
        Vector3 CityTouchCirclePos = base.transform.localPosition;
        CityTouchCirclePos.z += -10.0f;
        base.transform.localPosition = CityTouchCirclePos;

        UpdateData();
        PlayBtnAnimation();
        ChangeParentBCSts(false);
    }
    /// <summary>
    /// Destroys the selected building's twinkler if there is one, clears the NeedGuide flag,
    /// restores the parent state and hides the buttons.
    /// </summary>
    public override void Close()
    {
        base.Close();

        // delete twinkler game object
        if (null != CitadelSystem.inst.TwinklerInst)
        {
            GameObject.Destroy(CitadelSystem.inst.TwinklerInst);
            CitadelSystem.inst.TwinklerInst = null;
        }
        LinkerHub.Instance.NeedGuide = false;

        ChangeParentBCSts(true);
        Reset();
    }
    /// <summary>
    /// After Close, the singleton is dropped, so the next Instance access loads a new prefab.
    /// </summary>
    public void Dispose()
    {
        Close();
        _instance = null;
    }

    void Start()
    {
 
    }

    void Update()
    {
        //定点摄像机
        ScaleInCity();
    }
}
