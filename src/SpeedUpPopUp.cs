/*
 * A Unity/NGUI popup for speeding up a timed job with consumable speed-up items or an equipped
 * artifact. OnShow copies the Parameter into fields, subscribes per-second and item-data events,
 * and calls UpdateUI, which rebuilds the item icons and selects the first one. The selected item,
 * the use count (_useCount), the slider, the text input and the time label are kept in step by
 * CalcItem and by the slider, input and button handlers, all bounded by MaxCount. Remaining time
 * comes from the job with id m_JobId, or, when that id is -1, from dungeon cooldown data. UseItem
 * posts the chosen count and rebuilds the list when the reply arrives.
 */
using UnityEngine;
using System.Collections;
using UI;
using System.Collections.Generic;
using Game.Logins;
using System;

public class SpeedUpPopUp : Popup {
    /// <summary>
    /// Options that OnShow copies into the popup; a jobId of -1 means the timer has no job and
    /// speedupType alone decides the remaining time and item type.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public long jobId;
        public long marchId;
        public ItemBag.ItemType speedupType;
        public TimerType timerType;
        public BuildingController tarBC;
        /// <summary>
        /// Together with the equip check, decides whether the artifact view can be opened.
        /// </summary>
        public bool canUseSpeedupArtifact = true;
        /// <summary>
        /// When false, GetIconDatas drops the common speed-up items and keeps only the
        /// type-specific ones.
        /// </summary>
        public bool canUseCommonSpeedup = true;
    }

    public IconGroup group;
    public UIScrollView scroll;
    public UILabel normalatip;
    public UIProgressBar timeProgress;
    public UILabel timeprogressLabel;
	public UISlider countProgress;
    public UIInput inputLabel;
    public UILabel normalTime;
    public UILabel timeTip;
    public UIButton useButton;
    public UILabel buttonLabel;
    public UILabel freetimeLabel;
    public UISprite left;
    public UISprite right;
    public GameObject countContent;

    public Animation speedupViewChangeAnim;
    // Left view
    public UITexture artifactTexture;
    public UILabel artifactName;
    public UILabel artifactProtectedTime;
    public UILabel artifactEffectDesc;
    public UILabel artifactCdTime;
    public UIButton artifactUsedButton;
    public UIButton artifactChangeButton;
    public GameObject artifactProtectedTimeNode;

    [System.NonSerialized]
    public ItemBag.ItemType speedupType;

    [NonSerialized]
    public TimerType mTimerType;
    /// <summary>
    /// Key for JobManager lookups; -1 is the sentinel for timers without a job handle.
    /// </summary>
    private long m_JobId = 0;
    private bool canUseSpeedupArtifact;
    private bool canUseCommonSpeedup;

    [System.NonSerialized]
    public BuildingController mTarBC;

    /// <summary>
    /// Icons by item internal id, so OnDataChangeHandler can update one icon's count label without
    /// rebuilding the list.
    /// </summary>
    Dictionary<long, SpeedUpItem> speedUpItems = new Dictionary<long, SpeedUpItem>();

    /// <summary>
    /// Internal id of the selected item; 0 or below means nothing is selected, and the input and
    /// slider handlers then do nothing.
    /// </summary>
    private long selectedItem = 0;
    /// <summary>
    /// While true, the per-second handler recomputes the use count from the remaining time; manual
    /// slider, input or button use turns it off until another item is clicked.
    /// </summary>
    private bool autoCalc = true;
    private long _useCount = 0;
    //progressbar动画

    ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();
    /// <summary>
    /// Cleared while an add or remove button is held, so the tween proxy drives the slider and the
    /// change handlers do not snap it back.
    /// </summary>
    private bool autoFixProgressBar = true;

    /// <summary>
    /// The setter accepts only values from 1 to MaxCount that differ from the current one and then
    /// redraws through CalcItem. Out-of-range values are ignored, so pressing remove at 1 or add at
    /// MaxCount changes nothing.
    /// </summary>
    private long UseCount
    {
        get
        {
            return _useCount;
        }
        set
        {
            if (_useCount != value
                && value > 0
                && value <= MaxCount
                && value != 0)
            {
                _useCount = value;
                CalcItem();
            }
        }
    }

    public long JobId
    {
        get
        {
            return m_JobId;
        }

        set
        {
            m_JobId = value;
        }
    }

    /// <summary>
    /// While the button is held, the proxy moves the slider toward MaxCount; OnProgressBarChange
    /// turns the slider position into a count.
    /// </summary>
    public void OnAddButtonDown()
    {
        autoFixProgressBar = false;
        proxy.Slider = countProgress;
        proxy.MaxSize = MaxCount;
        proxy.Play(1);
    }

    public void OnAddButtonUp()
    {
        autoFixProgressBar = true;
        proxy.Stop();
    }

    public void OnRemoveButtonDown()
    {
        autoFixProgressBar = false;
        proxy.Slider = countProgress;
        proxy.MaxSize = MaxCount;
        // One slider step is one item; with MaxCount 4 the step is 0.25.
        float progReduce = 1.0f / MaxCount;
        proxy.Play(-1, progReduce);
    }

    public void OnRemoveButtonUp()
    {
        autoFixProgressBar = true;
        proxy.Stop();
    }

    /// <summary>
    /// A single press steps the count through the UseCount setter, so it stays within 1..MaxCount.
    /// </summary>
    public void OnAddButtonPress()
    {
        autoCalc = false;
        UseCount += 1;
    }
    public void OnRemoveButtonPress()
    {
        autoCalc = false;
        UseCount -= 1;
    }

    /// <summary>
    /// Only construct, upgrade and destruct timers get the city's free speed-up time, which
    /// GetRemainTime subtracts and RefreshTimeBar shows.
    /// </summary>
    public bool CanFreeSpeedup()
    {
        return mTimerType != default(TimerType)
            && (mTimerType == TimerType.TIMER_CONSTRUCT || mTimerType == TimerType.TIMER_UPGRADE || mTimerType == TimerType.TIMER_DESTRUCT);
    }

    public void OnNormalSpeedupBtnPressed()
    {
        speedupViewChangeAnim.Play("SpeedupNormalView");
    }

    public void OnArtifactSpeedupBtnPressed()
    {
        ShowArtifactDetails();
        speedupViewChangeAnim.Play("SpeedupArtifactView");
    }

    /// <summary>
    /// Sends the cast request for the artifact found in OnShow. The reply callback ignores the
    /// result and only re-checks whether the use button stays enabled.
    /// </summary>
    public void OnArtifactActiveBtnPressed()
    {
        Hashtable postData = new Hashtable();
        postData["world_id"] = PlayerData.inst.userData.world_id;
        postData["uid"] = PlayerData.inst.uid;
        postData["artifact_id"] = _artifactId;
        postData["job_id"] = m_JobId;
        RequestManager.inst.SendRequest("Artifact:castSkill", postData, (bool ret, object orgData) =>
        {
            this.UpdateArtifactActiveBtnStatus(_artifactId);
        }, true);
    }

    /// <summary>
    /// Must run before any other handler, because it sets the job id, the types, the artifact id
    /// and the name label's base Y that later methods read.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        AddEventHandler();
        Parameter _param = orgParam as Parameter;
        m_JobId = _param.jobId;
        speedupType = _param.speedupType;
        mTimerType = _param.timerType;
        mTarBC = _param.tarBC;
        this.canUseSpeedupArtifact = _param.canUseSpeedupArtifact;
        this.canUseCommonSpeedup = _param.canUseCommonSpeedup;
        _artifactInfo = ConfigManager.inst.DB_Artifact.GetArtifactByActiveEffect("time_hammer");
        _artifactId = _artifactInfo != null ? _artifactInfo.internalId : 0;
        // Kept so UpdateArtifactInfo can lower the name by 50 from this fixed base each second
        // instead of moving it further every call.
        this._artifactNamePositionY = this.artifactName.transform.localPosition.y;
        this.artifactChangeButton.isEnabled = _artifactId > 0 ? true : false;
        if (this.artifactChangeButton.isEnabled)
        {
            GreyUtility.Normal(this.artifactChangeButton.gameObject);
        }
        else
        {
            GreyUtility.Grey(this.artifactChangeButton.gameObject);
        }
        // The change button shows only when artifacts are allowed here and the hero has this
        // artifact equipped.
        NGUITools.SetActive(this.artifactChangeButton.gameObject, canUseSpeedupArtifact && IsArtifactEquiped(_artifactId));
        RefreshTimeBar();
        UpdateUI();
    }

    /// <summary>
    /// Drops the icons and unsubscribes every handler, so a hidden popup no longer reacts to ticks
    /// or item changes.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
        RemoveEventHandler();
    }

    void Clear()
    {
        group.Clear();
        speedUpItems.Clear();
        scroll.ResetPosition();
    }

    long _artifactId;
    ArtifactInfo _artifactInfo;
    /// <summary>
    /// Fills the artifact view from config, then runs the same status refresh that the per-second
    /// handler repeats.
    /// </summary>
    void ShowArtifactDetails()
    {
        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactId);
        if (artifactInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null);
            artifactName.text = artifactInfo.Name;
            artifactEffectDesc.text = artifactInfo.Description;
        }

        UpdateArtifactInfo();
        UpdateArtifactActiveBtnStatus(_artifactId);
    }
    /// <summary>
    /// Both optional nodes are hidden first and re-shown only when their data applies, so stale
    /// protection or cooldown text never remains. Without protection time, the name is moved 50
    /// units down from its base Y.
    /// </summary>
    void UpdateArtifactInfo()
    {
        NGUITools.SetActive(artifactCdTime.gameObject, false);
        NGUITools.SetActive(artifactProtectedTimeNode, false);

        DB.ArtifactData artifactData = DB.DBManager.inst.DB_Artifact.GetArtifactData(PlayerData.inst.userData.world_id, _artifactId);
        if (artifactData != null)
        {
            if (artifactData.ProtectedLeftTime > 0)
            {
                artifactProtectedTime.text = Utils.FormatTime(artifactData.ProtectedLeftTime, true, false, true);
                NGUITools.SetActive(artifactProtectedTimeNode, true);
            }
            else
            {
                this.artifactName.transform.localPosition = new Vector3(this.artifactName.transform.localPosition.x, this._artifactNamePositionY - 50, 0);
            }

            if (artifactData.IsCooldown)
            {
                artifactCdTime.text = Utils.XLAT("id_cooldown") + Utils.FormatTime(artifactData.CooldownLeftTime, true, false, true);
                NGUITools.SetActive(artifactCdTime.gameObject, true);
            }
        }
        else
        {
            this.artifactName.transform.localPosition = new Vector3(this.artifactName.transform.localPosition.x, this._artifactNamePositionY - 50, 0);
        }
    }
    /// <summary>
    /// Usable means equipped on the hero and also reported available by the city data;
    /// IsArtifactEquiped below checks only the first part.
    /// </summary>
    bool HasArtifactSpeedup(long artifact)
    {
        DB.HeroData heroData = DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        if (heroData != null)
        {
            return heroData.IsArtifactEquiped(artifact) && PlayerData.inst.playerCityData.HasAvailableArtifact(artifact);
        }
        return false;
    }
    bool IsArtifactEquiped(long artifact)
    {
        DB.HeroData heroData = DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        if (heroData != null)
        {
            return heroData.IsArtifactEquiped(artifact);
        }
        return false;
    }
    void UpdateArtifactActiveBtnStatus(long artifact)
    {
        this.artifactUsedButton.isEnabled = HasArtifactSpeedup(artifact);
    }
    float _artifactNamePositionY;

    /// <summary>
    /// Rebuilds the icon list sorted by item value and selects the first icon. The scroll view is
    /// inactive while icons are created, and its position is reset after a short delay once it is
    /// active again. With no items, the count and use controls are hidden and only the time-bar
    /// tick stays subscribed.
    /// </summary>
    void FirstInsterItems() {
        List<IconData> iconData = GetIconDatas();
        NGUITools.SetActive(normalatip.gameObject, false);
        if (iconData.Count > 0)
        {
            NGUITools.SetActive(scroll.gameObject, false);
            group.CreateIcon(iconData);
            var icons = group.TotalIcons;
            for (int i = 0; i < icons.Count; i++)
            {
                SpeedUpItem speedUpItem = icons[i] as SpeedUpItem;
                IconData itemData = icons[i].data as IconData;
                speedUpItem.Item_Id = (long)(itemData.Data);
                speedUpItem.Selected = i == 0;
                if (i == 0)
                {
                    selectedItem = speedUpItem.Item_Id;
                }
                speedUpItem.OnSelectedDelegate = OnItemClickHandler;
                // Icons with an id already in the map are skipped, so the first icon keeps its
                // entry.
                if (!speedUpItems.ContainsKey(speedUpItem.Item_Id))
                {
                    speedUpItems.Add(speedUpItem.Item_Id, speedUpItem);
                }
            }
            // Runs the normal click path on the first item, which resets the count to MaxCount and
            // sets autoCalc.
            OnItemClickHandler(selectedItem);
            NGUITools.SetActive(scroll.gameObject, true);
            Utils.ExecuteInSecs(0.002f, () =>
            {
                scroll.ResetPosition();
            });
            onDragFinished();
        }
        else
        {
            string tip = I2.Loc.ScriptLocalization.Get("speedup_no_one_itemtip", true);
            NGUITools.SetActive(normalatip.gameObject, true);
            NGUITools.SetActive(countContent, false);
            NGUITools.SetActive(useButton.gameObject, false);
            // Replaces OnSecondeHandler with SecondHanlder, so with no items the popup neither
            // recalculates counts nor closes itself when time runs out.
            RemoveEventHandler();
            Oscillator.Instance.secondEvent += SecondHanlder;
        }

    }
    void SecondHanlder(int time)
    {
        RefreshTimeBar();
    }

    /// <summary>
    /// Re-marks every icon against the clicked id, then sets the count to the full MaxCount for the
    /// new item.
    /// </summary>
    void OnItemClickHandler(long item_id)
    {
        var icons = group.TotalIcons;
        this.selectedItem = item_id;
        for (int i = 0; i < icons.Count; i++)
        {
            SpeedUpItem speedUpItem = icons[i] as SpeedUpItem;
            IconData itemData = icons[i].data as IconData;
            speedUpItem.Item_Id = (long)(itemData.Data);
            speedUpItem.Selected = speedUpItem.Item_Id == item_id;
        }
        RefreshTimeBar();
        CalcItem(true, true);
        autoCalc = true;
    }

    /// <summary>
    /// Shown once no time remains: the count controls are hidden and the button reads as free.
    /// </summary>
    void OnFree()
    {
        NGUITools.SetActive(countContent, false);
        buttonLabel.text = I2.Loc.ScriptLocalization.Get("id_upcase_free", true);
    }

    /// <summary>
    /// Progress is the elapsed fraction: with a duration of 600 and 150 left, 150/600 = 0.25, and
    /// the bar shows 0.75.
    /// </summary>
    void RefreshTimeBar()
    {
        JobHandle jobHandle = JobManager.Instance.GetJob(m_JobId);
        if (jobHandle != null)
        {
            float progress = jobHandle.LeftTime() / (float)jobHandle.Duration();
            progress = 1.0f - progress;
            timeProgress.value = progress;
            timeprogressLabel.text = Utils.FormatTime1(jobHandle.LeftTime());
        }
        else if (m_JobId == -1)
        {
            long destructTime = 0;
            long totalTime = 0;
            switch (speedupType)
            {
                case ItemBag.ItemType.dungeon_cd_speedup:                    
                    DB.DragonKnightData _d = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
                    // Remaining and total time come from the dungeon end time, the server
                    // timestamp and the last dungeon opening.
                    if (_d != null && _d.CurrentDungeonEndTime > NetServerTime.inst.ServerTimestamp)
                    {
                        destructTime = _d.CurrentDungeonEndTime - NetServerTime.inst.ServerTimestamp;
                        totalTime = _d.CurrentDungeonEndTime - _d.LastOpenDungeonTime;
                    }
                    break;
            }
            timeProgress.value = 1.0f - destructTime / (float)totalTime;
            timeprogressLabel.text = Utils.FormatTime1(destructTime);
        }
        NGUITools.SetActive(freetimeLabel.gameObject, GetFreeTime() > 0);
        freetimeLabel.text = Utils.FormatTime1(GetFreeTime());
    }

    int GetFreeTime()
    {
        if (CanFreeSpeedup())
        {
            return CityManager.inst.GetFreeSpeedUpTime();
        }
        return 0;
    }

    /// <summary>
    /// Time that items still have to cover. For construct, upgrade or destruct timers the free time
    /// is subtracted, so 400 left with 300 free gives 100, and a result of 0 or less means the free
    /// button alone finishes it. With no job and no dungeon cooldown, 0 is returned.
    /// </summary>
    long GetRemainTime()
    {
        JobHandle jobHandle = JobManager.Instance.GetJob(m_JobId);
        if (jobHandle != null)
        {
            if (CanFreeSpeedup())
            {
                long virtualTime = jobHandle.LeftTime() - GetFreeTime();
                return virtualTime;
            } else
            {
                return jobHandle.LeftTime();
            }
        }
        else if (m_JobId == -1)
        {
            switch (speedupType)
            {
                case ItemBag.ItemType.dungeon_cd_speedup:
                    DB.DragonKnightData _d = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
                    if (_d != null && _d.CurrentDungeonEndTime > NetServerTime.inst.ServerTimestamp)
                    {
                        return _d.CurrentDungeonEndTime - NetServerTime.inst.ServerTimestamp;
                    }
                    break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Triggers the building's own free action only when free time covers all the time left,
    /// through the CityTimerbar under the target building. The popup closes in every case.
    /// </summary>
    public void UseFree()
    {
        JobHandle jobHandle = JobManager.Instance.GetJob(m_JobId);
        if (jobHandle != null && CanFreeSpeedup())
        {
            long virtualTime = jobHandle.LeftTime() - GetFreeTime();
            if (virtualTime <= 0)
            {
                CityTimerbar timer = mTarBC.GetComponentInChildren<CityTimerbar>();
                if (null != timer)
                {
                    timer.OnFreeBtnPressed();
                }
            }
        }
        OnCloseHandler();
    }

    /// <summary>
    /// The list is ordered by ascending item Value. Each IconData carries the item internal id in
    /// Data, which later becomes the icon's Item_Id.
    /// </summary>
    List<IconData> GetIconDatas()
    {
        List<IconData> datas = new List<IconData>();
        List<DB.ConsumableItemData> items = ItemBag.Instance.GetSpeedUpItems();
        List<DB.ConsumableItemData> typeItems = ItemBag.Instance.GetSpeedUpItemsByType(ItemType);
        if (!canUseCommonSpeedup)
        {
            items.Clear();
        }
        if (typeItems != null)
        {
            items.AddRange(typeItems);
        }
        items.Sort(CompareItem);
        for (int j = 0; j < items.Count; j++)
        {
            datas.Add(GetIconData(items[j]));
        }
        return datas;
    }

    /// <summary>
    /// Picks the item category that fits the job's event. Troop training and upgrading check the
    /// "troop_class" entry in the job data and use trap items when the unit type is "trap". The
    /// result stays Invalid for other events or a missing class. For the -1 sentinel the type
    /// passed in by the caller is used.
    /// </summary>
    private ItemBag.ItemType ItemType
    {
        get
        {
            ItemBag.ItemType itemType = ItemBag.ItemType.Invalid;
            JobHandle jobHandle = JobManager.Instance.GetJob(m_JobId);
            if (jobHandle != null)
            {
                switch (jobHandle.GetJobEvent())
                {
                    case JobEvent.JOB_HEALING_TROOPS:
                        itemType = ItemBag.ItemType.healing_speedup;
                        break;
                    case JobEvent.JOB_RESEARCH:
                        itemType = ItemBag.ItemType.research_speedup;
                        break;
                    case JobEvent.JOB_TRAIN_TROOP:
                    case JobEvent.JOB_UPGRADE_TROOPS:
                        Hashtable jobData = jobHandle.Data as Hashtable;
                        if (jobData != null)
                        {
                            string troopClass = string.Empty;
                            if (jobData.ContainsKey("troop_class"))
                            {
                                troopClass = jobData["troop_class"].ToString();
                            }
                            if (!string.IsNullOrEmpty(troopClass))
                            {
                                Unit_StatisticsInfo unitInfo = ConfigManager.inst.DB_Unit_Statistics.GetData(troopClass);
                                if (unitInfo != null && unitInfo.Type == "trap")
                                {
                                    itemType = ItemBag.ItemType.trap_speedup;
                                }
                                else
                                {
                                    itemType = ItemBag.ItemType.training_speedup;
                                }
                            }
                        }
                        break;
                    case JobEvent.JOB_BUILDING_CONSTRUCTION:
                        itemType = ItemBag.ItemType.building_speedup;
                        break;
                    case JobEvent.JOB_FORGE:
                    case JobEvent.JOB_DK_FORGE:
                        itemType = ItemBag.ItemType.forge_speedup;
                        break;
                }
            }
            else if (m_JobId == -1)
            {
                itemType = speedupType;
            }
            return itemType;
        }
    }

    private IconData GetIconData(DB.ConsumableItemData item)
    {
        ItemStaticInfo itemInfor = ConfigManager.inst.DB_Items.GetItem(item.internalId);
        return new IconData(
            itemInfor.ImagePath,
            new string[] { itemInfor.LocName, item.quantity.ToString() })
        { Data = item.internalId };
    }

    /// <summary>
    /// Sorts by the static Value of each item, so items with less value come first.
    /// </summary>
    int CompareItem(DB.ConsumableItemData a, DB.ConsumableItemData b)
    {
        ItemStaticInfo itemA = ConfigManager.inst.DB_Items.GetItem(a.internalId);
        ItemStaticInfo itemB = ConfigManager.inst.DB_Items.GetItem(b.internalId);
        return itemA.Value.CompareTo(itemB.Value);
    }

    /// <summary>
    /// Sends nothing when no time remains, only switching the view to the free state, or when the
    /// count is 0. The server job id is preferred, with the local id as fallback when the server id
    /// is 0. The count sent is capped at the amount owned, and the reply rebuilds or closes the
    /// popup through UpdateUI.
    /// </summary>
    public void UseItem()
    {
        if (GetRemainTime() > 0)
        {
            if (UseCount == 0)
            {
                return;
            }
            Hashtable postData = new Hashtable();
            long jobId = 0;
            JobHandle jobHandle = JobManager.Instance.GetJob(m_JobId);
            if (jobHandle != null)
            {
                jobId = jobHandle.ServerJobID;
                if (jobId == 0)
                {
                    jobId = m_JobId;
                }
            }
            else if (m_JobId == -1)
            {
                jobId = m_JobId;
            }
            postData["job_id"] = jobId;
            postData["type"] = speedupType.ToString();
            long item_count = ItemBag.Instance.GetItemCount(selectedItem);
            if (item_count >= UseCount)
            {
                ItemBag.Instance.UseItem(
                    selectedItem,
                    UseCount,
                    postData,
                    (bool ret, object data) =>
                {
                    UpdateUI();
                });
            }
            else
            {
                ItemBag.Instance.UseItem(
                    selectedItem,
                    item_count,
                    postData,
                    (bool ret, object data) =>
                {
                    UpdateUI();
                });
            }
        }
        else
        {
            OnFree();
        }
    }

    /// <summary>
    /// Set when the object is destroyed, so a late UseItem reply closes the popup instead of
    /// rebuilding the list.
    /// </summary>
    bool _destroy = false;
    void OnDestroy()
    {
        _destroy = true;
    }

    void UpdateUI()
    {
        if (_destroy || !IsCurrentJobValid())
        {
            OnCloseHandler();
            return;
        }
        Clear();
        FirstInsterItems();
    }

    /// <summary>
    /// A missing job handle is valid only for the -1 sentinel; otherwise the job has ended and
    /// UpdateUI closes the popup.
    /// </summary>
    bool IsCurrentJobValid()
    {
        JobHandle jobHandle = JobManager.Instance.GetJob(m_JobId);
        if (jobHandle == null && m_JobId != -1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Updates the count label of an icon already in the list; items that are not in the map are
    /// left for a full rebuild.
    /// </summary>
    void OnDataChangeHandler(long item_id)
    {
        DB.ConsumableItemData data = DB.DBManager.inst.DB_Item.Get(item_id);
        long item_count = ItemBag.Instance.GetItemCount(item_id);
        if (data != null && item_count > 0)
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(item_id);
            if (speedUpItems.ContainsKey(item_id))
            {
                speedUpItems[item_id].SetData(item.ImagePath, new string[] { item.LocName, ItemBag.Instance.GetItemCount(item_id).ToString() });
            }

            RefreshTimeBar();
        }
    }

    /// <summary>
    /// Per-second tick: keeps the bar, the automatic count and the artifact status current, and
    /// closes the popup once GetRemainTime reaches 0.
    /// </summary>
    void OnSecondeHandler(int time)
    {
        RefreshTimeBar();
        if (autoCalc)
        {
            UseCount = GetUseCount();
        }
        long jobRemain = GetRemainTime();
        if (jobRemain <= 0)
        {
            OnCloseHandler();
        }
        UpdateArtifactInfo();
    }

    public void OnTextInputChange()
    {

        if (this.selectedItem <= 0)
        {
            return;
        }

        // Empty or non-numeric input falls back to 1. Larger values are clamped to MaxCount, so
        // typing 50 with MaxCount 3 shows 3 and a full slider.
        long input_count = 1;

        if (inputLabel.value != string.Empty && !long.TryParse(inputLabel.value, out input_count))
        {
            input_count = 1;
        }

        autoCalc = false;

        long jobRemain = GetRemainTime();
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(selectedItem);
        int require = this.Require;
        long max_count = MaxCount;
        input_count = System.Math.Min(input_count, max_count);
        float progress = input_count / (float)max_count;
        if (progress > 1)
        {
            progress = 1;
        }

        if (autoFixProgressBar)
        {
            countProgress.value = progress;
        }

        inputLabel.value = input_count.ToString();
        // Written to the field directly, skipping the setter's range check and the CalcItem
        // redraw.
        _useCount = input_count;

        long need_time = (long)(item.Value * input_count);
        normalTime.text = Utils.FormatTime1(need_time);
    }

    /// <summary>
    /// Items needed to cover the remaining time. With 3600 left and Value 1500, the integer part is
    /// 2; with remainder 600 and Param1 "0" one more is added, giving 3. When the remaining time is
    /// less than one item's Value, the result is 1.
    /// </summary>
    int Require
    {
        get
        {
            long jobRemain = GetRemainTime();
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(selectedItem);
            int maxNumber = (int)(jobRemain / item.Value);
            if (maxNumber == 0)
            {
                return 1;
            }
            bool needMoreResources = false;
            if (jobRemain % item.Value > 0 && item.Param1 == "0")
            {
                needMoreResources = true;
            }
            if (needMoreResources)
            {
                maxNumber += 1;
            }
            return maxNumber;
        }
    }

    /// <summary>
    /// Snaps the slider to whole items. With MaxCount 4, a slider value of 0.6 gives
    /// Math.Round(2.4) = 2 and a slider value of 0.5. Math.Round rounds halves to even, so 2.5
    /// becomes 2.
    /// </summary>
    public void OnProgressBarChange()
    {

        if (this.selectedItem <= 0)
        {
            return;
        }

        autoCalc = false;
        float progress = countProgress.value;
        long useItemCount = ItemBag.Instance.GetItemCount(selectedItem);
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(selectedItem);
        long jobRemain = GetRemainTime();
        long maxCount = MaxCount;
        long refreshCount = (long)System.Math.Round(progress * maxCount);
        long needTime = (long)(item.Value * refreshCount);

        if (autoFixProgressBar)
        {
            countProgress.value = refreshCount / (float)maxCount;
        }

        normalTime.text = Utils.FormatTime1(needTime);
        inputLabel.value = refreshCount.ToString();
        _useCount = refreshCount;
    }

    /// <summary>
    /// Count for automatic mode: the number required, capped at the number owned, or 0 when nothing
    /// is selected.
    /// </summary>
    long GetUseCount()
    {
        if (selectedItem <= 0)
        {
            return 0;
        }
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(selectedItem);
        long item_count = ItemBag.Instance.GetItemCount(selectedItem);
        long jobRemain = GetRemainTime();
        int require = Require;
        require = (int)System.Math.Min(item_count, require);
        return require;
    }

    /// <summary>
    /// Upper bound for every count control: the items required, but no more than owned. With
    /// Require 3 and 2 owned, it is 2.
    /// </summary>
    long MaxCount
    {
        get
        {
            long jobRemain = GetRemainTime();
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(selectedItem);
            int require = Require;
            long item_count = ItemBag.Instance.GetItemCount(selectedItem);
            return System.Math.Min(require, item_count);
        }
    }

    /// <summary>
    /// Redraws the count controls for the current item. needClear resets the count to MaxCount. The
    /// slider shows the count divided by MaxCount, capped at 1, and the time label shows count
    /// times the item's Value.
    /// </summary>
    void CalcItem(bool needClear = false, bool playAnimation = false)
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(selectedItem);
        long jobRemain = GetRemainTime();
        if (jobRemain <= 0)
        {
            OnFree();
            return;
        }
        buttonLabel.text = I2.Loc.ScriptLocalization.Get("id_uppercase_use", true);
        long item_count = ItemBag.Instance.GetItemCount(selectedItem);
        long maxCount = MaxCount;
        if (needClear)
        {
            _useCount = maxCount;
        }
        maxCount = _useCount;
        if (_useCount > item_count)
        {
            _useCount = item_count;
        }
        float progress = maxCount / (float)MaxCount;
        if (progress > 1)
        {
            progress = 1;
        }

        if (autoFixProgressBar)
        {
            countProgress.value = progress;
        }

        inputLabel.value = maxCount.ToString();

        long need_time = (long)(item.Value * maxCount);
        normalTime.text = Utils.FormatTime1(need_time);

        // For the -1 sentinel, items whose Param1 is "1" hide the time label and tip.
        if (m_JobId == -1)
        {
            NGUITools.SetActive(normalTime.gameObject, item.Param1 != "1");
            NGUITools.SetActive(timeTip.gameObject, item.Param1 != "1");
        }

        if (playAnimation || autoCalc)
        {
            PlayAnimation();
        }

    }

    /// <summary>
    /// Makes the first PlayAnimation call only set the flag, so the animation plays from the second
    /// call on.
    /// </summary>
    bool init = false;
    void PlayAnimation()
    {
        if (!init)
        {
            init = true;
            return;
        }
        animation.Play();
    }

    /// <summary>
    /// Removes both per-second handlers, since FirstInsterItems may have left either one
    /// subscribed. The Oscillator is checked for availability first.
    /// </summary>
    void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondeHandler;
            Oscillator.Instance.secondEvent -= SecondHanlder;
            
        }
        DB.DBManager.inst.DB_Item.onDataUpdated -= OnDataChangeHandler;
        DB.DBManager.inst.DB_Item.onDataRemoved -= OnRemoveItemHandler;
        scroll.onDragFinished -= onDragFinished;
    }

    /// <summary>
    /// Arrows show only when the content is wider than the view. Each arrow depends on a component
    /// of the offset returned by Utils.GetScrollViewCurrentContentSize being above 0.001.
    /// </summary>
    void onDragFinished()
    {
        Vector2 offset = Utils.GetScrollViewCurrentContentSize(scroll);
        Bounds b = scroll.bounds;
        float maxX = b.max.x;
        float minX = b.min.x;

        float total = maxX - minX;
        NGUITools.SetActive(left.gameObject, false);
        NGUITools.SetActive(right.gameObject, false);
        float size = Utils.GetScrollViewSize(scroll);
        if (total > size)
        {
            if(offset.x > 0.001f)
            {
                NGUITools.SetActive(left.gameObject, true);
            }
            if (offset.y > 0.001f)
            {
                NGUITools.SetActive(right.gameObject, true);
            }
        }
    }

    /// <summary>
    /// A removed item may be the selected or only one, so the whole list is rebuilt, or the popup
    /// closes if the job has ended.
    /// </summary>
    void OnRemoveItemHandler(long item_id)
    {
        UpdateUI();
    }

    /// <summary>
    /// Each subscription here has a matching removal in RemoveEventHandler, which OnHide calls.
    /// </summary>
    void AddEventHandler()
    {
        scroll.onDragFinished += onDragFinished;
        Oscillator.Instance.secondEvent += OnSecondeHandler;
        DB.DBManager.inst.DB_Item.onDataUpdated += OnDataChangeHandler;
        DB.DBManager.inst.DB_Item.onDataRemoved += OnRemoveItemHandler;
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    #region Animation
    /// <summary>
    /// Played by PlayAnimation when the selection or automatic count changes, except on the first
    /// call.
    /// </summary>
    public Animation animation;
    #endregion
}
