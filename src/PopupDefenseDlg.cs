/*
 * Shows a rally's owner and target cities, a countdown to the rally start, and a list of reinforce
 * marches heading to or stationed with the rally target. OnShow stores the rally id, fills in
 * names and coordinates through SetupStaticInfo, asks the server for the reinforce list, and
 * builds the march slots in SetupDynamicInfo. Both setup methods run again whenever the march or
 * rally database reports a relevant change. secondFlag tracks the per-second Oscillator
 * subscription so that SetupStaticInfo, OnSecond, OnEnable and OnDisable add and remove the
 * handler consistently. Any step that finds the rally gone closes the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public class PopupDefenseDlg : UI.Dialog
{
    public class Parameter : UI.Dialog.DialogParameter
    {
        public long rallyId;
    }

    [System.Serializable]
    protected class Panel
    {
        public UITexture ownerIcon;
        public UILabel ownerAllianceName;
        public UILabel ownerCityName;
        public UILabel ownerCityK;
        public UILabel ownerCityX;
        public UILabel ownerCityY;
        public UITexture targetIcon;
        public UILabel targetAllianceName;
        public UILabel targetCityName;
        public UILabel targetCityK;
        public UILabel targetCityX;
        public UILabel targetCityY;
        public UILabel reinforceTroopsCount;
        public UISlider rallyLeftTimeSlider;
        public UILabel rallyLeftTimeText;
        public UIButton BT_Reinforce;
        public UIScrollView scrolView;
        public UITable defenseSlotTable;
        public DefenseSlotBar orgDefenseSlot;
    }

    protected struct Data
    {
        public long rallyId;
    }

    private int _rallyWaitStartTime = 0;
    private int _rallyWaitEndTime = 0;

    /// <summary>
    /// True while OnSecond should be subscribed. It stays true across a disable, so OnEnable can
    /// resubscribe what OnDisable removed.
    /// </summary>
    private bool secondFlag;

    private Data data;

    [SerializeField]
    private Panel panel;

    [HideInInspector]
    public List<DefenseSlotBar> slots = new List<DefenseSlotBar>();

    /// <summary>
    /// One Hashtable shared by all instances; each request overwrites its "uid" and "opp_uid"
    /// entries.
    /// </summary>
    private static Hashtable reinforceParam = new Hashtable();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter param = orgParam as Parameter;
        if (param == null)
        {
            return;
        }

        this.data.rallyId = param.rallyId;

        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        // SetupStaticInfo runs before the null check because it closes the dialog itself when the
        // rally is missing. The return that follows then skips the request.
        SetupStaticInfo();
        if (rallyData == null)
        {
            return;
        }

        // 向服务器请求援军信息
        reinforceParam["uid"] = PlayerData.inst.uid;
        reinforceParam["opp_uid"] = rallyData.targetUid;
        MessageHub.inst.GetPortByAction("PVP:getReinforceList").SendRequest(reinforceParam, null, true);

        SetupDynamicInfo();
    }

    public void SetupStaticInfo()
    {
        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        if (rallyData == null)
        {
            UIManager.inst.CloseDlg();
            return;
        }

        AllianceData ownerAlliance = DBManager.inst.DB_Alliance.Get(rallyData.ownerAllianceId);
        if (ownerAlliance != null)
        {
            panel.ownerAllianceName.text = ownerAlliance.allianceFullName;
        }
        CityData ownerCity = DBManager.inst.DB_City.Get(rallyData.ownerCityId);
        if (ownerCity != null)
        {
            panel.ownerCityName.text = ownerCity.cityName;
            panel.ownerCityK.text = ownerCity.cityLocation.K.ToString();
            panel.ownerCityX.text = ownerCity.cityLocation.X.ToString();
            panel.ownerCityY.text = ownerCity.cityLocation.Y.ToString();
        }

        AllianceData targetAlliance = DBManager.inst.DB_Alliance.Get(rallyData.targetAllianceId);
        if (targetAlliance != null)
        {
            panel.targetAllianceName.text = targetAlliance.allianceFullName;
        }
        CityData targetCity = DBManager.inst.DB_City.Get(rallyData.targetCityId);
        if (targetCity != null)
        {
            panel.targetCityName.text = targetCity.cityName;
            panel.targetCityK.text = targetCity.cityLocation.K.ToString();
            panel.targetCityX.text = targetCity.cityLocation.X.ToString();
            panel.targetCityY.text = targetCity.cityLocation.Y.ToString();
        }

        // Subscribes only once. Later calls from the change handlers find secondFlag set and add
        // nothing.
        if (!secondFlag)
        {
            Oscillator.Instance.secondEvent += OnSecond;
            secondFlag = true;
        }
    }

    public void SetupDynamicInfo()
    {
        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        if (rallyData == null)
        {
            UIManager.inst.CloseDlg();
            return;
        }

        List<long> marchIds;

        // 设置按钮是否可用
        if (rallyData.targetUid == PlayerData.inst.uid)
        {
            // When the player is the rally target, they cannot reinforce themselves. The list is
            // then every reinforce march targeting the player.
            panel.BT_Reinforce.isEnabled = false;
            marchIds = DBManager.inst.DB_March.GetTargetListByType(MarchData.MarchType.reinforce);
        }
        else
        {
            // Otherwise the list combines the player's own reinforce marches already reinforcing
            // the target with other listed reinforce marches aimed at the target. If any of those
            // other marches belongs to the player, the button is disabled.
            bool canReinforce = true;
            marchIds = new List<long>();
            List<long> marchIdSet = DBManager.inst.DB_March.GetOwnerListByType(MarchData.MarchType.reinforce);
            for (int i = 0; i < marchIdSet.Count; ++i)
            {
                MarchData march = DBManager.inst.DB_March.Get(marchIdSet[i]);
                if (march != null && march.targetUid == rallyData.targetUid && march.state == MarchData.MarchState.reinforcing)
                {
                    marchIds.Add(march.marchId);
                }
            }
            for (int i = 0; i < DBManager.inst.DB_March.othersMarch.Count; ++i)
            {
                MarchData march = DBManager.inst.DB_March.Get(DBManager.inst.DB_March.othersMarch[i]);
                if (march != null && march.type == MarchData.MarchType.reinforce && march.targetUid == rallyData.targetUid)
                {
                    marchIds.Add(march.marchId);
                    if (march.ownerUid == PlayerData.inst.uid)
                    {
                        canReinforce = false;
                    }
                }
            }

            panel.BT_Reinforce.isEnabled = canReinforce;
        }

        if (marchIds == null)
        {
            return;
        }

        // New bars are created only for the shortfall. With 2 bars and 4 marches, bars "102" and
        // "103" are added, hidden, at y = -700 and -1050.
        for (int i = slots.Count; i < marchIds.Count; ++i)
        {
            GameObject go = NGUITools.AddChild(panel.defenseSlotTable.gameObject, panel.orgDefenseSlot.gameObject);
            go.name = string.Format("{0}", 100 + i);
            go.SetActive(false);
            go.transform.localPosition = new Vector3(0, -350 * i, 0);

            DefenseSlotBar bar = go.GetComponent<DefenseSlotBar>();
            bar.Setup(i + 1, data.rallyId);
            slots.Add(bar);
        }

        long troopsCount = 0;
        int index = 0;
        // Only marching or reinforcing marches get a bar, filled from slot 0 upward, so a skipped
        // march leaves no gap. troopsCount adds up only the reinforcing ones.
        for (int i = 0; i < marchIds.Count; ++i)
        {
            MarchData march = DBManager.inst.DB_March.Get(marchIds[i]);
            if (march.state == MarchData.MarchState.marching || march.state == MarchData.MarchState.reinforcing)
            {
                slots[index].gameObject.SetActive(true);
                slots[index].Setup(i, marchIds[i]);
                index++;

                if (march.state == MarchData.MarchState.reinforcing)
                {
                    troopsCount += march.troopsInfo.totalCount;
                }
            }
        }

        // Bars past the last filled one are hidden, not destroyed.
        for (int i = index; i < slots.Count; ++i)
        {
            slots[i].gameObject.SetActive(false);
        }

        panel.scrolView.ResetPosition();

        CityData ownerCity = DBManager.inst.DB_City.Get(rallyData.ownerCityId);
        if (ownerCity != null)
        {
            BuildingInfo buildingInfo = ConfigManager.inst.DB_Building.GetData("embassy", ownerCity.buildings.level_embassy);
            // Shows stationed troops over the Benefit_Value_1 of the owner city's embassy at its
            // current level.
            panel.reinforceTroopsCount.text = string.Format("{0}/{1}", Utils.ConvertNumberToNormalString(troopsCount), Utils.ConvertNumberToNormalString((int)buildingInfo.Benefit_Value_1));
        }

        this.panel.defenseSlotTable.repositionNow = true;
    }

    public void OnSecond(int serverTime)
    {
        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        if (rallyData == null)
        {
            UIManager.inst.CloseDlg();
            return;
        }

        // While the rally is still waiting, the text shows the remaining time and the slider fills
        // as time passes. For example, 15 seconds left with a factor of 1/60 gives 1 - 0.25 =
        // 0.75. A wait whose start equals its end skips the slider update.
        if (rallyData.waitTimeDuration.endTime > serverTime)
        {
            panel.rallyLeftTimeText.text = Utils.FormatTime(rallyData.waitTimeDuration.endTime - serverTime);
            if (rallyData.waitTimeDuration.endTime != rallyData.waitTimeDuration.startTime)
            {
                panel.rallyLeftTimeSlider.value = 1 - Mathf.Clamp01((rallyData.waitTimeDuration.endTime - serverTime) * rallyData.waitTimeDuration.oneOverTimeDuration);
            }

            if (!secondFlag)
            {
                Oscillator.Instance.secondEvent += OnSecond;
                secondFlag = true;
            }
        }
        else
        {
            // Once the end time is reached the countdown can no longer change, so the handler
            // unsubscribes itself and clears secondFlag.
            panel.rallyLeftTimeText.text = "Rally Started!";
            panel.rallyLeftTimeSlider.value = 1.0f;

            if (secondFlag)
            {
                if (Oscillator.IsAvailable)
                    Oscillator.Instance.secondEvent -= OnSecond;
                secondFlag = false;
            }
        }
    }

    public void OnFreshMarch(long marchId)
    {
        MarchData march = DBManager.inst.DB_March.Get(marchId);

        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        // Only reinforce marches aimed at this rally's target trigger a full refresh.
        if (march != null && rallyData != null && march.type == MarchData.MarchType.reinforce && march.targetUid == rallyData.targetUid)
        {
            SetupStaticInfo();
            SetupDynamicInfo();
        }
    }

    public void OnFreshRally(long rallyId)
    {
        if (rallyId == data.rallyId)
        {
            SetupStaticInfo();
            SetupDynamicInfo();
        }
    }

    public void OnEnable()
    {
        DBManager.inst.DB_March.onDataChanged += OnFreshMarch;
        DBManager.inst.DB_Rally.onRallyDataChanged += OnFreshRally;

        // Resubscribes only if the handler was subscribed before the disable.
        if (secondFlag)
        {
            Oscillator.Instance.secondEvent += OnSecond;
        }
    }

    public void OnDisable()
    {

        DBManager.inst.DB_March.onDataChanged -= OnFreshMarch;
        DBManager.inst.DB_Rally.onRallyDataChanged -= OnFreshRally;

        if (secondFlag)
        {
            // The flag stays set so OnEnable knows to resubscribe.
            if (Oscillator.IsAvailable)
                Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    public void OnReinforceButtonClick()
    {
        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        if (rallyData == null)
        {
            UIManager.inst.CloseDlg();
            return;
        }
        CityData targetCity = DBManager.inst.DB_City.Get(rallyData.targetCityId);
        if (targetCity == null)
        {
            UIManager.inst.CloseDlg();
            return;
        }

        // Opens the reinforce march dialog aimed at the rally target's city.
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter()
            {
                marchType = MarchAllocDlg.MarchType.reinforce,
                location = targetCity.cityLocation,
            },
            true, true, true);
    }

    public void OnOwnerCityGotoButtonClick()
    {
        // The dialog closes before any navigation, even when the checks below stop the jump.
        UIManager.inst.CloseDlg();

        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        if (rallyData != null)
        {
            CityData ownerCity = DBManager.inst.DB_City.Get(rallyData.ownerCityId);
            if (ownerCity == null)
            {
                return;
            }
            // For a city in a kingdom the player cannot reach, a toast is shown instead of moving.
            if (!MapUtils.CanGotoTarget(ownerCity.cityLocation.K))
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f, true);
                return;
            }

            // In PVP mode the map moves at once. From city mode, the city camera is hidden, the
            // mode switches, and the location is stored in PVPMap.PendingGotoRequest instead of
            // being visited immediately.
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
            {
                PVPSystem.Instance.Map.GotoLocation(DBManager.inst.DB_City.Get(rallyData.ownerCityId).cityLocation, false);
            }
            else
            {
                UIManager.inst.cityCamera.gameObject.SetActive(false);
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPMap.PendingGotoRequest = DBManager.inst.DB_City.Get(rallyData.ownerCityId).cityLocation;
            }
        }
    }
    public void OnTargetCityGotoButtonClick()
    {
        // Same flow as the owner-city button, but for the rally target's city.
        UIManager.inst.CloseDlg();

        RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        if (rallyData != null)
        {
            CityData targetCity = DBManager.inst.DB_City.Get(rallyData.targetCityId);
            if (targetCity == null)
            {
                return;
            }
            if (!MapUtils.CanGotoTarget(targetCity.cityLocation.K))
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f, true);
                return;
            }

            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
            {
                PVPSystem.Instance.Map.GotoLocation(DBManager.inst.DB_City.Get(rallyData.targetCityId).cityLocation, false);
            }
            else
            {
                UIManager.inst.cityCamera.gameObject.SetActive(false);
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPMap.PendingGotoRequest = DBManager.inst.DB_City.Get(rallyData.targetCityId).cityLocation;
            }
        }
    }

    public void OnBackButtonClick()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnCloseButtonClick()
    {
        UIManager.inst.CloseDlg();
    }
}
