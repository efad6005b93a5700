/*
 * Runs the dragon knight chamber. It keeps two floating collection buttons over the building. One
 * collects finished forged equipment and is refreshed on init, on re-enable, and on forge
 * job_complete messages. The other opens the knight profile once the dragon is above level 9 and
 * no knight exists, and it closes when the player's knight data changes. AddActionButton builds
 * the touch circle from the shared button table, adding speed-ups while a forge job runs; a gold
 * speed-up goes through a confirm popup and then a speedUpByGold request.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class BuildingControllerDragonKnight : BuildingControllerNew
{
    /// <summary>
    /// Button for collecting forged equipment; null while none is open.
    /// </summary>
    private CollectionUI m_CollectionUI;
    /// <summary>
    /// Set in Start, so the first OnEnable, which Unity runs before Start, skips the refresh that
    /// Start does anyway.
    /// </summary>
    private bool m_Start;

    /// <summary>
    /// Knight profile button shown while the dragon qualifies and no knight exists.
    /// </summary>
    private CollectionUI mCollectionDragonKnight;

    private void Start()
    {
        m_Start = true;
        UpdateCollectionUI(PlayerData.inst.dragonKnightData);
    }

    private void OnEnable()
    {
        // The job_complete handler is attached on every enable and removed in OnDisable, so forge
        // completions are heard only while the building is enabled.
        MessageHub.inst.GetPortByAction("job_complete").AddEvent(OnJobCompleted);
        if (m_Start)
            UpdateCollectionUI(PlayerData.inst.dragonKnightData);
    }

    private void OnDisable()
    {
        // Removal is skipped while the engine is unavailable, not ready or shutting down, so
        // teardown does not touch MessageHub.
        if (GameEngine.IsAvailable && GameEngine.IsReady() && !GameEngine.IsShuttingDown)
            MessageHub.inst.GetPortByAction("job_complete").RemoveEvent(OnJobCompleted);
    }

    public override void InitBuilding()
    {
        base.InitBuilding();
        onBuildingSelected += OnBuildingSelected;
        UpdateCollectionUI(PlayerData.inst.dragonKnightData);
        DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;
        DBManager.inst.DB_DragonKnight.onDataChanged += OnDragonKnightDataChanged;
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
        MessageHub.inst.GetPortByAction("job_complete").RemoveEvent(OnJobCompleted);
        DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;
        DBManager.inst.DB_DragonKnight.onDataChanged -= OnDragonKnightDataChanged;
    }

    void OnDragonKnightDataChanged(DragonKnightData data)
    {
        // New knight data for this player means the knight exists, so the profile button is
        // closed.
        if (data.UserId == PlayerData.inst.uid && mCollectionDragonKnight != null)
            mCollectionDragonKnight.Close();
    }
    /// <summary>
    /// Returns early if the button is already shown, a knight already exists, or the change is for
    /// another player. The level must exceed 9: 10 shows the button and 9 does not. closeAfterClick
    /// is false, so the button stays after being tapped.
    /// </summary>
    void OnDragonDataChanged(long id)
    {
        if (mCollectionDragonKnight != null)
            return;
        if (PlayerData.inst.dragonKnightData != null)
            return;
        if (PlayerData.inst.uid != id)
            return;
        if (PlayerData.inst.dragonData.Level > 9)
        {
            CityCircleBtnPara para = new CityCircleBtnPara(
                AtlasType.Gui_2,
                "btn_dragon_knight_summon",
                "id_build",
                new EventDelegate(() =>
                {
                    UI.UIManager.inst.OpenDlg("DragonKnight/DragonKnightProfileDlg", null);
                })
            );
            para.closeAfterClick = false;

            mCollectionDragonKnight = CollectionUIManager.Instance.OpenCollectionUI(transform, para, CollectionUI.CollectionType.TrainSoldier);
        }
    }

    private void OnJobCompleted(object orgData)
    {
        Hashtable data = orgData as Hashtable;
        if(data != null)
        {
            long eventType = 0;
            // eventType starts at 0, and only forge completions refresh the collect button.
            DatabaseTools.UpdateData(data, "event_type", ref eventType);
            if (eventType == (long)JobEvent.JOB_DK_FORGE)
            {
                UpdateCollectionUI(PlayerData.inst.dragonKnightData);
            }
        }
    }

    /// <summary>
    /// Ignores null data and other players' data. It opens a button when uncollected dragon knight
    /// equipment exists and none is shown, and it closes and clears the button when nothing
    /// remains. A successful collect shows the forge success popup with the item_id from the
    /// response.
    /// </summary>
    private void UpdateCollectionUI(DragonKnightData dragonKnightData)
    {
        if (dragonKnightData == null || dragonKnightData.UserId != PlayerData.inst.uid)
            return;

        if (EquipmentManager.Instance.HasUnCollectedEquipment(BagType.DragonKnight))
        {
            if (!m_CollectionUI)
            {
                CityCircleBtnPara para = new CityCircleBtnPara(
                    AtlasType.Gui_2,
                    "btn_finish_forging",
                    "id_build",
                    new EventDelegate(() =>
                    {
                        EquipmentManager.Instance.CollectEquipment(BagType.DragonKnight, (ret, orgData) =>
                        {
                            if(ret)
                            {
                                Hashtable data = orgData as Hashtable;
                                UIManager.inst.OpenPopup("Equipment/EquipmentForgeSuccessfullyPopup", 
                                    new EquipmentForgeSuccessfullyPopup.Parameter { bagType = BagType.DragonKnight, equipmenItemID = Utils.TryParseLong(data, "item_id") });
                            }
                        });
                    })
                );
                m_CollectionUI = CollectionUIManager.Instance.OpenCollectionUI(transform, para, CollectionUI.CollectionType.TrainSoldier);
            }
        }
        else
        {
            if (m_CollectionUI)
            {
                m_CollectionUI.Close();
                m_CollectionUI = null;
            }
        }
    }

    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        // The table comes from the shared collection each time. The detail button is always first,
        // and forge, enhance and armory are always last.
        CCBPair = CityCircleBtnCollection.Instance.CircleBtnPair;

        ftl.Add(CCBPair["dk_detail"]);

        var dragonKnightData = PlayerData.inst.dragonKnightData;
        // Speed-up buttons appear only while a forge job id is set.
        if (dragonKnightData != null && dragonKnightData.ForgeJobId > 0)
        {
            ftl.Add(CCBPair["actionSpeedup"]);
            JobHandle forgeJob = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_DK_FORGE);
            // The gold speed-up is added only if the forge job is found with time left. Its
            // attachment shows that remaining time.
            if (forgeJob && forgeJob.LeftTime() > 0)
            {
                GameObject gbrRes = AssetManager.Instance.HandyLoad("Prefab/City/GoldBoostResAttachment") as GameObject;
                GoldBoostResAttachment.GBRAData gbraDate = new GoldBoostResAttachment.GBRAData();
                gbraDate.remainTime = forgeJob.LeftTime();
                CityCircleBtnPara para = new CityCircleBtnPara(
                    AtlasType.Gui_2,
                    "gold_speed_up",
                    "id_gold_speedup",
                    new EventDelegate(this, "OnUseGoldSpeedUpBtnClicked"));

                para.attachment = gbrRes;
                para.attachmentpara = gbraDate;

                ftl.Add(para);
            }
        }
        ftl.Add(CCBPair["dk_forge"]);
        ftl.Add(CCBPair["dk_enhance"]);
        ftl.Add(CCBPair["dk_armory"]);
    }

    /// <summary>
    /// With free at 0, the gold cost comes from the full remaining time. The popup shows that cost
    /// and calls ConFirmCallBack on confirm.
    /// </summary>
    void OnUseGoldSpeedUpBtnClicked()
    {
        var dragonKnightData = PlayerData.inst.dragonKnightData;
        if (dragonKnightData != null)
        {
            JobHandle forgeJob = JobManager.Instance.GetUnfinishedJob(dragonKnightData.ForgeJobId);
            if (forgeJob)
            {
                int free = 0;
                long instantTime = forgeJob.LeftTime();
                long leftTime = instantTime - free;

                GoldConsumePopup.Parameter confirmData = new GoldConsumePopup.Parameter();
                long gold = ItemBag.CalculateCost(leftTime);
                confirmData.confirmButtonClickEvent = ConFirmCallBack;
                confirmData.lefttime = instantTime;
                confirmData.goldNum = gold;
                confirmData.freetime = free;
                var str = new Dictionary<string, string>();
                str.Add("num", gold.ToString());
                confirmData.description = I2.Loc.ScriptLocalization.GetWithPara("confirm_gold_spend_upgrade_instant_desc", str, true);
                UIManager.inst.OpenPopup("GoldConsumePopup", confirmData);
            }
        }
    }

    /// <summary>
    /// Re-reads the job and recomputes the cost at confirm time, so the gold sent matches the time
    /// left then. The request is sent only while time remains.
    /// </summary>
    void ConFirmCallBack()
    {
        var dragonKnightData = PlayerData.inst.dragonKnightData;
        if (dragonKnightData != null)
        {
            JobHandle forgeJob = JobManager.Instance.GetUnfinishedJob(dragonKnightData.ForgeJobId);
            if (forgeJob)
            {
                int free = 0;
                long instantTime = forgeJob.LeftTime();
                long leftTime = instantTime - free;
                if (instantTime - free > 0)
                {
                    long gold = ItemBag.CalculateCost(instantTime - free);
                    Hashtable param = new Hashtable();
                    param.Add("job_id", dragonKnightData.ForgeJobId);
                    param.Add("gold", gold);
                    MessageHub.inst.GetPortByAction("City:speedUpByGold").SendRequest(param);
                }
            }
        }
    }

    public override bool IsIdleState()
    {
        // Always reports not idle, whatever the job state.
        return false;
    }

    private void OnBuildingSelected()
    {
        CitadelSystem.inst.OpenTouchCircle();
        // The title is set after the circle opens.
        CityTouchCircle.Instance.Title = Utils.XLAT("dragon_knight_chamber");
        AudioManager.Instance.StopAndPlaySound("sfx_city_click_dragon_knight_chamber");
    }
}
