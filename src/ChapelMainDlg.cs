/*
 * Shows the chapel screen: troops held against chapel capacity, blessing against its soft limit,
 * hourly gathering rates and the chapel and hospital multipliers, all read from ChapelPayload.
 * OnOpen subscribes to a per-tick event and to payload and city data events. OnShow and every
 * refresh run InitData, then UpdateStaticUI, then UpdateUI, so the static text uses the rate
 * InitData has just computed. Between refreshes, SecondUpdate advances a local blessing estimate
 * on each tick and publishes it to the display every sixtieth tick. OnClose unsubscribes and
 * resets the tick counter.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class ChapelMainDlg : UI.Dialog
{
    #region Public Property
    public UILabel title;
    public UILabel magicDes;
    public UISlider blessSlider;
    public UISlider soldierSoulSlider;
    public UILabel resurgence;
    public UILabel soldierSoulValue;
    public UILabel blessValue;
    public UITexture blessImage;
    public UITexture soldierSoulImage;
    public UIButton resurGenceBtn;
    public UILabel totalSpeed;
    public UILabel baseSpeed;
    public UILabel des;

    public UITexture chapelBuffImage;
    public UILabel chapelBuffName;
    public UILabel chapelBuffValue;
    public UILabel chapelBuffDes;

    public UITexture hosBuffImage;
    public UILabel hosBuffName;
    public UILabel hosBuffValue;
    public UILabel hosBuffDes;

    public UILabel blessName;

    public UITexture baseTexture;
    public UITexture swordTexture;
    public Animator swordAnimator;
    public Transform thumb;

    public UILabel tip1;
    public UILabel tip2;
    public UILabel tip3;
    public UILabel tip4;
    public UILabel tip5;
    public UILabel tip6;

    private const string TITLE = "sanctum_title";
    private const string RESURGENCE = "sanctum_resurrect_button";
    private const string PLOT_DES = "sanctum_story_description";
    private const string CHURCH = "sanctum_monastry_name";
    private const string HOSPITAL = "id_hospital";
    private const string BLESS_SPEED = "sanctum_grace_collected_status";
    private const string SPEED_DES = "sanctum_collect_grace_description";
    private const string CHAPEL_BUFF_DES = "sanctum_blessing_gathering_speed_description";
    private const string HOS_BUFF_DES = "sanctum_hospital_blessing_gathering_speed_description";
    private const string SPEED = "sanctum_minutes_counter_status";
    private const string SOLDIER_IMAGE = "Texture/ItemIcons/item_sanctuary_ghost";
    private const string BLESSING_IMAGE = "Texture/ItemIcons/item_sanctuary_blessing";
    private const string CHAPEL_BUFF_IMAGE = "Texture/Benefits/ui_benefits_chapel";
    private const string HOS_BUFF_IMANGE = "Texture/Benefits/ui_benefits_hospital";
    private const string BASE_VFX_PATH = "Prefab/VFX/fx_chapel_stage";
    private const string SORDE_VFX_PATH = "Prefab/VFX/fx_chapel_scabbard";
    private const string THUMB_VFX_PATH = "Prefab/VFX/fx_item_sanctuary_blessing";
    #endregion

    #region Veriable
    /// <summary>
    /// Ticks since the last per-minute sync; UpdateBlessingValue increments it and resets it to 0
    /// on the 60th tick.
    /// </summary>
    private int timeCount;
    /// <summary>
    /// The displaying* values feed the labels and slider and change only at the minute sync or on a
    /// refresh; the updating* values advance on each tick and are copied into them at the sync.
    /// </summary>
    private double displayingBlessing;
    private double updatingBlessing;
    private double displayingSpeed;
    private double updatingSpeed;
    /// <summary>
    /// Copy of ChapelPayload.BlessingSoftLimit that only InitData refreshes; the tick estimate is
    /// capped against it and the slider is drawn against it.
    /// </summary>
    private long softLimit;

    /// <summary>
    /// Effect instances spawned by SetVFX; null means no effect is live, so SetVFX creates one and
    /// DeleteVFX skips that field.
    /// </summary>
    private GameObject baseVFXObj;
    private GameObject swordVFXObj;
    private GameObject thumbVFXObj;

    /// <summary>
    /// Last troop total seen; UpdateChapelProgress writes it and HandleOnDataChanged compares
    /// against it, so a city update refreshes only when the total has changed.
    /// </summary>
    private long chapelCount;
    #endregion

    #region Init
    /// <summary>
    /// Subscribing here and unsubscribing in OnClose gives one subscription per open; the data work
    /// is left to OnShow.
    /// </summary>
    public override void OnOpen(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        AddEventHandler();
    }

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        InitData();
        UpdateStaticUI();
        UpdateUI();
    }

    /// <summary>
    /// Resets both the shown and the advancing blessing to the payload's projected value and takes
    /// the rate of the band that the remaining gap falls in. Example: soft limit 1000 and blessing
    /// 700 leave a gap of 300; CalSectionNum picks the band holding 300, and CalVelocity gives that
    /// band's per-second rate.
    /// </summary>
    private void InitData()
    {
        softLimit = ChapelPayload.Instance.BlessingSoftLimit;
        // Updating Blessing
        displayingBlessing = updatingBlessing = ChapelPayload.Instance.CurrentBlessing;
        // Updating calc Speed
        int section = ChapelPayload.Instance.CalSectionNum(softLimit - displayingBlessing);
        double speed = ChapelPayload.Instance.CalVelocity(section);
        this.updatingSpeed = this.displayingSpeed = speed;
    }

    private void AddEventHandler()
    {
        // SecondUpdate runs from this event; RemoveEventHandler removes it only when Oscillator
        // reports itself available.
        Oscillator.Instance.secondEvent += SecondUpdate;

        ChapelPayload.Instance.AllHospitalDemolishedEvent += OnAllHospitalDemolishedHandler;
        ChapelPayload.Instance.DismissTroopEvent += OnRefreshDataHandler;
        ChapelPayload.Instance.HospitalCapacityChangeEvent += OnRefreshDataHandler;
        ChapelPayload.Instance.StrongholdLevelChangedEvent += OnRefreshDataHandler;
        // City updates and removals both go to HandleOnDataChanged, which filters on the chapel
        // troop total.
        DBManager.inst.DB_City.onDataUpdate += HandleOnDataChanged;
        DBManager.inst.DB_City.onDataRemove += HandleOnDataChanged;
    }

    private void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= SecondUpdate;
        }

        ChapelPayload.Instance.AllHospitalDemolishedEvent -= OnAllHospitalDemolishedHandler;
        ChapelPayload.Instance.DismissTroopEvent -= OnRefreshDataHandler;
        ChapelPayload.Instance.HospitalCapacityChangeEvent -= OnRefreshDataHandler;
        ChapelPayload.Instance.StrongholdLevelChangedEvent -= OnRefreshDataHandler;
        DBManager.inst.DB_City.onDataUpdate -= HandleOnDataChanged;
        DBManager.inst.DB_City.onDataRemove -= HandleOnDataChanged;
    }
    #endregion

    #region Callback
    /// <summary>
    /// The cityId argument is ignored and the player's own city is read. A full refresh happens
    /// only when the chapel holds troops and the total differs from chapelCount, so a drop to zero
    /// does not trigger it here.
    /// </summary>
    private void HandleOnDataChanged(long cityId)
    {
        CityTroopsInfo chapleData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops;
        if (chapleData.totalTroopsCount > 0 && chapelCount != chapleData.totalTroopsCount)
        {
            chapelCount = chapleData.totalTroopsCount;
            OnRefreshDataHandler();
        }
    }

    /// <summary>
    /// Only clears the local flag; this event does not redraw the dialog.
    /// </summary>
    private void OnAllHospitalDemolishedHandler()
    {
        hasHospital = false;
    }

    /// <summary>
    /// Same order as OnShow: InitData must run first so that UpdateStaticUI and UpdateUI see the
    /// new soft limit, blessing and rate.
    /// </summary>
    private void OnRefreshDataHandler()
    {
        InitData();
        UpdateStaticUI();
        UpdateUI();
    }
    #endregion

    #region Update
    /// <summary>
    /// The time argument is ignored; each call counts as one second.
    /// </summary>
    private void SecondUpdate(int time)
    {
        this.UpdateBlessingValue();
        this.UpdateBlessingProgress();
    }

    /// <summary>
    /// On ticks 1 to 59, the advancing blessing grows by the rate of its current band, recomputed
    /// on each tick as the gap shrinks. On the 60th tick, that value (capped at softLimit) and its
    /// rate become the displayed ones. Example: 700.0 at 0.5 per second within one band reaches
    /// 729.5 after 59 ticks and is shown at the 60th.
    /// </summary>
    private void UpdateBlessingValue()
    {
        timeCount++;
        // Every Minite Adjust Value
        if (timeCount % 60 == 0)
        {
            // The last increment can overshoot the limit, so the cap is applied before the value
            // is published.
            if (updatingBlessing > softLimit)
            {
                updatingBlessing = softLimit;
            }
            displayingBlessing = updatingBlessing;
            displayingSpeed = updatingSpeed;
            timeCount = 0;
        }
        else
        {
            if (updatingBlessing <= softLimit)
            {
                int section = ChapelPayload.Instance.CalSectionNum(softLimit - updatingBlessing);
                double speed = ChapelPayload.Instance.CalVelocity(section);
                updatingBlessing += speed;
                updatingSpeed = speed;
            }
            else
            {
                // Once the estimate passes the limit, both values are pinned to it at once instead
                // of at the next minute sync.
                displayingBlessing = updatingBlessing = softLimit;
            }
        }
    }

    /// <summary>
    /// UpdateBlessingValue runs after the blessing is drawn, so each refresh also counts as one
    /// tick of the minute counter.
    /// </summary>
    private void UpdateUI()
    {
        UpdateChapelProgress();
        UpdateBlessingProgress();
        UpdateBlessingValue();
        if (HasSoldierSoul)
        {
            // ActivateVFX destroys and recreates all three effects, so each refresh with troops
            // present respawns them.
            ActivateVFX();
            resurGenceBtn.isEnabled = true;
        }
        else
        {
            DeleteVFX();
            resurGenceBtn.isEnabled = false;
        }
    }

    /// <summary>
    /// This only loads and instantiates when vfxObj is null, so an existing effect is kept. The
    /// effect is parented with zero local offset and unit scale.
    /// </summary>
    void SetVFX(ref GameObject vfxObj, Transform parent, string vfxPath)
    {
        if (null == vfxObj)
        {
            // If the load yields no GameObject, vfxObj stays null and nothing is spawned;
            // otherwise the field is replaced by the new instance.
            vfxObj = AssetManager.Instance.HandyLoad(vfxPath, typeof(GameObject)) as GameObject;
            if (vfxObj)
            {
                vfxObj = Instantiate(vfxObj);
                vfxObj.transform.parent = parent;
                vfxObj.transform.localPosition = Vector3.zero;
                vfxObj.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Destroys each live effect and nulls its field, so the next SetVFX call creates a fresh one.
    /// </summary>
    void DeleteVFX()
    {
        if (baseVFXObj != null)
        {
            GameObject.Destroy(baseVFXObj);
            baseVFXObj = null;
        }
        if (null != swordVFXObj)
        {
            GameObject.Destroy(swordVFXObj);
            swordVFXObj = null;
        }
        if (null != thumbVFXObj)
        {
            GameObject.Destroy(thumbVFXObj);
            thumbVFXObj = null;
        }
    }

    /// <summary>
    /// Builds the rate and multiplier text from displayingSpeed and displayingBlessing, so it must
    /// run after InitData. The payload's per-second rates are multiplied by 3600 for display.
    /// </summary>
    private void UpdateStaticUI()
    {
        title.text = Utils.XLAT(TITLE);
        resurgence.text = Utils.XLAT(RESURGENCE);
        blessName.text = Utils.XLAT("id_grace");
        // totalSpeed: -> speedText(decide)
        long soldierSoulCount = ChapelPayload.Instance.CurrentChapelCount;
        Dictionary<string, string> para = new Dictionary<string, string>();
        long status = 0;
        string speedText = "0";
        string prefix = string.Empty;
        // The total rate is shown only while the chapel holds troops and the soft limit does not
        // exceed the hard limit; otherwise it reads "0". Example: 0.0125 per second gives
        // floor(45) = 45.
        if (soldierSoulCount > 0 && !ChapelPayload.Instance.SoftLimitBiggerThanHardLimit)
        {
            para.Add("0", Utils.FloorToLong(this.displayingSpeed * 3600).ToString());
            speedText = ScriptLocalization.GetWithPara(SPEED, para, true);
        }
        totalSpeed.text = Utils.XLAT(BLESS_SPEED) + speedText;
        des.text = Utils.XLAT(SPEED_DES);
        // baseSpeed:
        para.Clear();
        // The base rate is rounded up while the total is rounded down. It is zeroed under the same
        // limit condition, but regardless of troop count.
        string baseSpeedString = !ChapelPayload.Instance.SoftLimitBiggerThanHardLimit ? Utils.CeilToLong(ChapelPayload.Instance.BaseSpeed * 3600).ToString() : "0";
        para.Add("0", baseSpeedString);
        baseSpeed.text = Utils.XLAT("boost_type_grace") + ": " + ScriptLocalization.GetWithPara(SPEED, para, true);

        // Church Des:
        chapelBuffName.text = Utils.XLAT(CHURCH);
        chapelBuffDes.text = Utils.XLAT(CHAPEL_BUFF_DES);
        // Church Value(decide)
        long buff = 0;
        // The buff icons are dimmed to 0.4 alpha while the chapel is empty.
        float chapelAlpha = 0.4f;
        string buffText = "0";
        prefix = string.Empty;
        if (soldierSoulCount > 0)
        {
            prefix = "x";
            chapelAlpha = 1.0f * byte.MaxValue;
            int section = ChapelPayload.Instance.CalSectionNum(softLimit - this.displayingBlessing);
            // The chapel multiplier is the band's speed rate as a floored percentage; a rate of
            // 1.5 shows as x150%.
            buff = Utils.FloorToLong(ChapelPayload.Instance.CalChapelBaseSpeed(section) * 100);
            buffText = string.Format("{0}%", buff);
        }
        chapelBuffValue.text = prefix + buffText;

        // Hospital Des:
        hosBuffName.text = Utils.XLAT(HOSPITAL);
        hosBuffDes.text = Utils.XLAT(HOS_BUFF_DES);
        // Hospital Value(decide)
        long hosBuff = 0;
        float hosAlpha = 0.4f;
        prefix = string.Empty;
        buffText = "0";
        if (soldierSoulCount > 0)
        {
            prefix = "x";
            hosAlpha = 1.0f * byte.MaxValue;
            // The hospital multiplier is 1 / (injured / capacity + 1); 500 injured in a capacity
            // of 1000 gives 0.667, shown as x66%.
            hosBuff = Utils.FloorToLong(ChapelPayload.Instance.CalHospitalAffectedSpeed() * 100);
            buffText = string.Format("{0}%", hosBuff);
        }
        hosBuffValue.text = prefix + buffText;

        // Texture
        BuilderFactory.Instance.HandyBuild(soldierSoulImage, SOLDIER_IMAGE, null, true);
        BuilderFactory.Instance.HandyBuild(blessImage, BLESSING_IMAGE, null, true);
        BuilderFactory.Instance.HandyBuild(chapelBuffImage, CHAPEL_BUFF_IMAGE, null, true);
        BuilderFactory.Instance.HandyBuild(hosBuffImage, HOS_BUFF_IMANGE, null, true);
        chapelBuffImage.alpha = chapelAlpha;
        hosBuffImage.alpha = hosAlpha;
    }

    /// <summary>
    /// Also stores the count in the field that HandleOnDataChanged compares against. When capacity
    /// is 0, the slider keeps its previous value to avoid dividing by zero.
    /// </summary>
    private void UpdateChapelProgress()
    {
        long chapelCount = ChapelPayload.Instance.CurrentChapelCount;
        long chapelCapacity = ChapelPayload.Instance.ChapelCapacity;
        this.chapelCount = chapelCount;

        soldierSoulValue.text = string.Format("{0}/{1}", chapelCount.ToString(), chapelCapacity.ToString());
        if (chapelCapacity != 0)
        {
            soldierSoulSlider.value = chapelCount / ((float)chapelCapacity);
        }
    }

    /// <summary>
    /// Shows the floored displayed blessing over softLimit; 729.5 of 1000 reads 729/1000 with a
    /// fill of 0.729. A limit of 0 leaves the slider unchanged.
    /// </summary>
    private void UpdateBlessingProgress()
    {
        long blessing = Utils.FloorToLong(displayingBlessing);
        long blessingSoftLimit = softLimit;
        blessValue.text = string.Format("{0}/{1}", blessing.ToString(), blessingSoftLimit.ToString());
        if (blessingSoftLimit != 0)
        {
            blessSlider.value = blessing / ((float)blessingSoftLimit);
        }
    }
    #endregion

    #region Button Callback
    /// <summary>
    /// Opens the sanctum story popup with its title, description and banner texture.
    /// </summary>
    public void OnSpotViewBtnClicked()
    {
        GeneralPlotInstructionPopup.Parameter param = new GeneralPlotInstructionPopup.Parameter();
        param.tile = Utils.XLAT("sanctum_story_title");
        param.description = Utils.XLAT(PLOT_DES);
        param.bgPath = "Texture/GUI_Textures/chapel_plot_banner";
        UIManager.inst.OpenPopup("General/GeneralPlotInstructionPopup", param);
    }

    /// <summary>
    /// DeleteVFX nulls every field first, so all three SetVFX calls load and instantiate new
    /// effects.
    /// </summary>
    void ActivateVFX()
    {
        DeleteVFX();
        SetVFX(ref swordVFXObj, swordTexture.transform, SORDE_VFX_PATH);
        SetVFX(ref baseVFXObj, baseTexture.transform, BASE_VFX_PATH);
        SetVFX(ref thumbVFXObj, thumb, THUMB_VFX_PATH);
    }

    public void OnResurgenceBtnClicked()
    {
        UIManager.inst.OpenDlg("Chapel/ChapelHospitalHealDlg", null, true, true, true);
    }
    #endregion

    #region Test
    /// <summary>
    /// Redraws progress, blessing and effects once the request returns, whatever its result.
    /// </summary>
    private void OnRequestCallback(bool ret, object data)
    {
        UpdateUI();
    }
    /// <summary>
    /// This requests the server's blessing values and builds a debug string from the reply. Each
    /// matching key overwrites debugText, so only the last key present is kept.
    /// </summary>
    public static void OnTestBtnClicked()
    {
        MessageHub.inst.GetPortByAction("city:chapelCurrentBlessing").SendRequest(null, (bool bSuccess, object data) =>
        {
            if (bSuccess)
            {
                if (data != null)
                {
                    Hashtable param = data as Hashtable;
                    string debugText = string.Empty;
                    if (param.ContainsKey("hardBlessing"))
                    {
                        debugText = "hardBlessing: " + Utils.TryParseLong(param, "hardBlessing").ToString();
                    }
                    if (param.ContainsKey("softBlessing"))
                    {
                        debugText = "softBlessing: " + Utils.TryParseLong(param, "softBlessing").ToString();
                    }
                    if (param.ContainsKey("blessing"))
                    {
                        debugText = "blessing: " + param["blessing"].ToString();
                    }
                    if (param.ContainsKey("spiritMax"))
                    {
                        debugText = "spiritMax: " + Utils.TryParseLong(param, "spiritMax").ToString();
                    }
                }
            }
        }, true);
    }
    #endregion

    #region Property
    /// <summary>
    /// Read live from the payload on each access, not from the cached chapelCount.
    /// </summary>
    private bool HasSoldierSoul
    {
        get
        {
            return ChapelPayload.Instance.CurrentChapelCount > 0;
        }
    }
    #endregion

    #region Command
    /// <summary>
    /// Resetting timeCount makes the next show start a fresh 60-tick cycle.
    /// </summary>
    public override void OnClose(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        RemoveEventHandler();
        timeCount = 0;
    }
    #endregion

    #region Data member
    /// <summary>
    /// Starts true and is only cleared by OnAllHospitalDemolishedHandler.
    /// </summary>
    private bool hasHospital = true;
    #endregion

}
