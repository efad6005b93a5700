/*
 * Builds one rally row of the alliance war dialog: an attacker list above, a defender list below,
 * the target tile between them and a timer bar for the rally's current phase. Setup needs the
 * rally in the local DB_Rally table and its counts from the alliance war manager; with either
 * missing, only the title may change. Both lists are filled through the single static
 * AllianceWar_MainDlg_RallyList.param, so each Setup*List method overwrites its fields before
 * calling the list's Setup. RefreshTime runs once from Setup and then every second via the
 * Oscillator subscription. It asks the manager to reload when the rally is gone or waiting to
 * attack.
 */
using System;
using DB;
using UI;
using UnityEngine;

public class AllianceWar_MainDlg_Rally_Slot : AllianceWar_MainDlg_Slot
{
    [SerializeField]
    protected Panel panel;

    protected Data data = new Data();

    /// <summary>
    /// Picks the mega rally text for super rallies and the normal rally text otherwise. param is
    /// dereferenced without a check, so callers pass only ids present in DB_Rally, as Setup does.
    /// </summary>
    protected virtual string GetTitle(long rallyId)
    {
        DB.RallyData param = DBManager.inst.DB_Rally.Get(rallyId);
        string titleText = string.Empty;
        if(param.subtype == DB.RallyData.RallySubType.TYPE_RALLY_SUPER)
        {
            titleText = Utils.XLAT("march_mega_rally_name");
        }
        else
        {
            titleText = Utils.XLAT("war_rally_uppercase_rally");
        }

        return titleText;
    }

    public override void Setup(long rallyId)
    {
        // Set by OnDestroy; stops a Setup that reaches a destroyed row from touching its widgets.
        if (IsDestroy)
            return;

        DB.RallyData rallyData = DBManager.inst.DB_Rally.Get(rallyId);

        // The title is only looked up when the rally is still in the local store.
        if(panel.title != null && rallyData != null)
        { 
            panel.title.text = GetTitle(rallyId);
        }

        AllianceWarManager.WarData param = PlayerData.inst.allianceWarManager.GetData(rallyId);
        // data.rallyId is only replaced here, so a failed lookup keeps the row tied to its
        // previous rally.
        if (rallyData != null && param != null)
        {
            data.rallyId = rallyId;

            // The owner side gets rallyCount members and the target side defenseCount, both from
            // the manager's WarData.
            SetupAboveList       (rallyData, rallyData.ownerUid,  rallyData.ownerAllianceId, param.rallyCount);
            SetupBelowList       (rallyData, rallyData.targetUid, rallyData.targetAllianceId, param.defenseCount);
            SetupTargetSlot(rallyData);

            if(null != panel.backGround)
            {
                // Super rallies get a background color distinct from ordinary rallies.
                if(rallyData.IsSuperRally())
                {
                    panel.backGround.color = Utils.GetColorFromHex(0x58000A);
                }
                else
                {
                    panel.backGround.color = Utils.GetColorFromHex(0x320000);
                }
            }

            RefreshTime();

            // The flag is placed on the target slot's transform.
            AllianceWarPayload.Instance.SetAcFlag(panel.targetSlot.transform, rallyData.IsAcRally);
        }
    }

    /// <summary>
    /// Fills the attacker list with the owner name (with alliance acronym when the alliance
    /// exists), portrait, custom icon and lord title. canJoin true leaves free slots as joinable
    /// placeholders, and isAttack true gives generic attacker icons.
    /// </summary>
    protected virtual void SetupAboveList(DB.RallyData rallyData, long uid, long allianceId, long memberCount)
    {
        DB.UserData userData = DBManager.inst.DB_User.Get(uid);
        DB.AllianceData alliance = DBManager.inst.DB_Alliance.Get(allianceId);

        // The shared param is reset field by field, so a missing user does not inherit the
        // previous row's values.
        AllianceWar_MainDlg_RallyList.param.ownerPortrait = 0;
        AllianceWar_MainDlg_RallyList.param.ownerName = string.Empty;
        AllianceWar_MainDlg_RallyList.param.ownerCustomIconUrl = string.Empty;
        AllianceWar_MainDlg_RallyList.param.ownerLordTitleId = 0;
        if (userData != null)
        {
            if (alliance != null)
            {
                AllianceWar_MainDlg_RallyList.param.ownerName = string.Format("[{0}]{1}",
                    alliance.allianceAcronym, userData.userName);
            }
            else
            {
                AllianceWar_MainDlg_RallyList.param.ownerName = userData.userName;
            }
            AllianceWar_MainDlg_RallyList.param.ownerPortrait = userData.portrait;
            AllianceWar_MainDlg_RallyList.param.ownerCustomIconUrl = userData.Icon;
            AllianceWar_MainDlg_RallyList.param.ownerLordTitleId = userData.LordTitle;
        }

        AllianceWar_MainDlg_RallyList.param.rallySubType = rallyData.subtype;
        AllianceWar_MainDlg_RallyList.param.memberCount = memberCount;
        AllianceWar_MainDlg_RallyList.param.canJoin = true;
        AllianceWar_MainDlg_RallyList.param.isAttack = true;
        AllianceWar_MainDlg_RallyList.param.rallyType = AllianceWar_MainDlg_RallyList.Params.RallyListType.MEMBER;
        panel.aboveList.Setup(AllianceWar_MainDlg_RallyList.param);
    }

    /// <summary>
    /// Fills the defender list the same way but with joining off, defender icons, and special
    /// naming for wonder targets.
    /// </summary>
    protected virtual void SetupBelowList(DB.RallyData rallyData, long uid, long allianceId, long memberCount)
    {
        DB.UserData userData = DBManager.inst.DB_User.Get(uid);
        DB.AllianceData alliance = DBManager.inst.DB_Alliance.Get(allianceId);

        AllianceWar_MainDlg_RallyList.param.ownerPortrait = 0;
        AllianceWar_MainDlg_RallyList.param.ownerName = string.Empty;
        AllianceWar_MainDlg_RallyList.param.ownerCustomIconUrl = string.Empty;
        AllianceWar_MainDlg_RallyList.param.ownerLordTitleId = 0;
        if (userData != null)
        {
            if (alliance != null)
            {
                AllianceWar_MainDlg_RallyList.param.ownerName = string.Format("[{0}]{1}",
                    alliance.allianceAcronym, userData.userName);
            }
            else if (WonderUtils.IsWonderTower(rallyData.location) || WonderUtils.IsWonder(rallyData.location))
            {
                // A defender without an alliance record on a wonder or wonder tower is shown with
                // the viewing player's own alliance acronym.
                AllianceWar_MainDlg_RallyList.param.ownerName = string.Format("[{0}]{1}",
                    PlayerData.inst.allianceData.allianceAcronym, userData.userName);
            }
            else
            {
                AllianceWar_MainDlg_RallyList.param.ownerName = userData.userName;
            }
            AllianceWar_MainDlg_RallyList.param.ownerPortrait = userData.portrait;
            AllianceWar_MainDlg_RallyList.param.ownerCustomIconUrl = userData.Icon;
            AllianceWar_MainDlg_RallyList.param.ownerLordTitleId = userData.LordTitle;
        }

        // With no defending user (uid 0 or below) the name comes from the wonder tower or throne
        // instead; other targets keep the empty name set above.
        if (uid <= 0)
        {
            if (WonderUtils.IsWonderTower(rallyData.location))
            {
                AllianceWar_MainDlg_RallyList.param.ownerName = WonderUtils.GetWonderTowerName((int)WonderUtils.GetWonderTowerID(rallyData.location));
            }
            else if(WonderUtils.IsWonder(rallyData.location))
            {
                AllianceWar_MainDlg_RallyList.param.ownerName = Utils.XLAT("throne_wonder_name");
            }
        }

        AllianceWar_MainDlg_RallyList.param.rallySubType = rallyData.subtype;
        AllianceWar_MainDlg_RallyList.param.memberCount = memberCount;
        // canJoin false hides the unused defender slots, and isAttack false selects the defender
        // icon.
        AllianceWar_MainDlg_RallyList.param.canJoin = false;
        AllianceWar_MainDlg_RallyList.param.isAttack = false;
        AllianceWar_MainDlg_RallyList.param.rallyType = AllianceWar_MainDlg_RallyList.Params.RallyListType.MEMBER;
        panel.belowList.Setup(AllianceWar_MainDlg_RallyList.param);
    }

    protected virtual void SetupTargetSlot(DB.RallyData rallyData)
    {
        panel.targetSlot.Setup(rallyData.rallyId, 80.0f, true);
    }

    /// <summary>
    /// Sets the bar for the rally's phase. While rallying it tracks waitTimeDuration, and while
    /// attacking it tracks the rally's march record. When waiting to attack, it hides the bar and
    /// asks the manager to reload. Other states leave the bar as it was.
    /// </summary>
    protected virtual void RefreshTime()
    {
        DB.RallyData rallyData = DBManager.inst.DB_Rally.Get(data.rallyId);
        if (rallyData != null)
        {
            if (rallyData.state == DB.RallyData.RallyState.waitRallying)
            {
                string txt = string.Empty;
                if(rallyData.IsSuperRally())
                {
                    txt = "march_mega_rallying_name";
                }
                else
                {
                    txt = "war_rally_rallying";
                }

                panel.rallyProgress.gameObject.SetActive(true);
                // Seconds elapsed since the wait started, scaled by oneOverTimeDuration: started
                // at 1000, now 1045, factor 1/180 gives 0.25. The label shows
                // waitTimeDuration.endTime minus now.
                panel.rallyProgress.value = (NetServerTime.inst.ServerTimestamp - rallyData.waitTimeDuration.startTime) * rallyData.waitTimeDuration.oneOverTimeDuration;
                panel.rallyProgressText.text = String.Format("{0} {1}", Utils.XLAT(txt),
                    Utils.FormatTime1(rallyData.waitTimeDuration.endTime - NetServerTime.inst.ServerTimestamp));
            }
            else if (rallyData.state == DB.RallyData.RallyState.attacking)
            {
                panel.rallyProgress.gameObject.SetActive(true);
                DB.MarchData marchData = DBManager.inst.DB_March.Get(rallyData.rallyMarchId);
                // If the march record is absent, the bar stays visible with its previous value and
                // text.
                if (marchData != null)
                {
                    panel.rallyProgress.value = (NetServerTime.inst.ServerTimestamp - marchData.startTime) * marchData.timeDuration.oneOverTimeDuration;
                    panel.rallyProgressText.text = String.Format("{0} {1}", Utils.XLAT("war_rally_marching"),
                        Utils.FormatTime1(marchData.endTime - NetServerTime.inst.ServerTimestamp));
                }
            }
            else if(rallyData.state == DB.RallyData.RallyState.waitAttacking)
            {
                panel.rallyProgress.gameObject.SetActive(false);

                // LoadDatas is called on every tick for as long as the rally stays in this state.
                PlayerData.inst.allianceWarManager.LoadDatas();
            }
        }
        else
        {
            // A rally no longer in DB_Rally triggers a reload on each tick as well.
            PlayerData.inst.allianceWarManager.LoadDatas();
        }
    }

    public virtual void OnDetailClick()
    {
        // Opens the rally detail dialog for data.rallyId, and does nothing if the rally is gone.
        DB.RallyData rallyData = DBManager.inst.DB_Rally.Get(this.data.rallyId);
        if (rallyData != null)
        {
            Coordinate location = rallyData.location;
            // Rallies whose kingdom K differs from the player's current world only show a toast.
            if (location.K != PlayerData.inst.userData.current_world_id)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_rally_in_other_kingdom"));
                return;
            }
            UIManager.inst.OpenDlg("Alliance/AllianceRallyDetialDlg",
                new AllianceRallyDetailPopUp.Parameter()
                {
                    data_id = this.data.rallyId
                }, true, true, true);
        }
    }

    public void OnSecond(int timeStamp)
    {
        // The timestamp argument is ignored; RefreshTime reads NetServerTime itself.
        RefreshTime();
    }

    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public void OnDisable()
    {
        // Unsubscribes only while Oscillator.IsAvailable is true, so Oscillator.Instance is not
        // touched otherwise.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    protected bool IsDestroy { get; set; }

    void OnDestroy()
    {
        IsDestroy = true;
    }

    /// <summary>
    /// Binds the target slot, both lists, the bar, its label and the detail click by child path. It
    /// calls each child's own Reset first so their panels are wired. Clear before Add prevents
    /// duplicate detail handlers.
    /// </summary>
    public void Reset()
    {
        GameObject go = transform.Find("TargetSlot").gameObject;
        panel.targetSlot = go.GetComponent<AllianceWar_TargetSlot>();
        panel.targetSlot.Reset();

        go = transform.Find("AboveContainer").gameObject;
        panel.aboveList = go.GetComponent<AllianceWar_MainDlg_RallyList>();
        panel.aboveList.Reset();

        go = transform.Find("BelowContainer").gameObject;
        panel.belowList = go.GetComponent<AllianceWar_MainDlg_RallyList>();
        panel.belowList.Reset();

        go = transform.Find("Background/MarchTimer").gameObject;
        panel.rallyProgress = go.GetComponent<UISlider>();

        go = transform.Find("Background/MarchTimer/Exp").gameObject;
        panel.rallyProgressText = go.GetComponent<UILabel>();

        go = transform.Find("Background/ClickIcon").gameObject;
        UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
        trigger.onClick.Clear();
        trigger.onClick.Add(new EventDelegate(OnDetailClick));
    }

    [Serializable]
    protected class Panel
    {
        public AllianceWar_TargetSlot targetSlot;

        public AllianceWar_MainDlg_RallyList aboveList;
        public AllianceWar_MainDlg_RallyList belowList;

        public UISlider rallyProgress;
        public UILabel rallyProgressText;

        public UILabel title;
        public UISprite backGround;
    }

    protected class Data
    {
        public long rallyId;
        public long marchId;
    }
}
