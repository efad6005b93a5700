/*
 * Shows one watched march or rally in an Icon: the player's portrait, name, level, purpose, owner
 * and destination coordinates, and arrival text. A progress bar and time label are refreshed each
 * second. SetData must run before Init, because Init and the second handler read m_Entity and the
 * march or rally record it loads. Init subscribes OnSecondHandler to the Oscillator's second
 * event, and Dispose removes it. Timing detail needs watchtower level 3 or more; below that, a
 * requirement text is shown. The goto handlers set a pending map coordinate, load the world map
 * outside PVP mode and close open dialogs.
 */
using UnityEngine;
using DB;
using UI;

public class PlayerWithMarchInfoComponent : ComponentRenderBase {
    public Icon icon;

    public UIButton actionBtn;
    public UIButton detailBtn;

    public string lv = string.Empty;
    public string purpose;
    public UILabel m_LeftTimeLabel;

    public UISprite m_ProgressForeground;
    public UISlider m_ProgressBar;

    public UISprite m_rallyIcon;
    /// <summary>
    /// SetData loads only one of marchData and rallyData, chosen by the entity type; the other
    /// keeps its previous value.
    /// </summary>
    public DB.MarchData marchData { get; protected set; }
    public DB.RallyData rallyData { get; protected set; }

    public WatchEntity m_Entity;
    private PlayerWithMarchInfoComponentData d;
    private Color32 COORDS_COLOR = new Color32(0x00, 0x00, 0xe1, 0xff);

    public override void Init() {
        base.Init();
        d = data as PlayerWithMarchInfoComponentData;

        // A missing acronym gives a null prefix, and concatenating null leaves the bare name;
        // "ABC" gives "(ABC)" before the name.
        string acronym_str = null == d.acronym ? null : "(" + d.acronym + ")";
        string name = acronym_str + d.user_name;
        uint cooRdsColor = Utils.GetRGBFromColor32(COORDS_COLOR);
        // NGUI colour markup; each coloured part ends with "[-]" to restore the previous colour.
        string cooColor = "[0000ff]";
        int towerLevel = WatchtowerUtilities.GetWatchtowerLevel();
        string coord = string.Empty;
        // k is parsed leniently and stays 0 when it is not a number; pit-world kingdoms show the
        // XLAT text in place of "K:" and the number.
        if (!string.IsNullOrEmpty(d.x)) {
            long k = 0;
            long.TryParse(d.k, out k);
            if (MapUtils.IsPitWorld(k))
            {
                coord = string.Format("{0}{1}{2} X:{3}{4}{5} Y:{6}{7}{8}", cooColor, Utils.XLAT("id_fire_kingdom"),
                    "[-]", cooColor, d.x, "[-]", cooColor, d.y, "[-]");
            }
            else
            {
                coord = string.Format("K:{0}{1}{2} X:{3}{4}{5} Y:{6}{7}{8}", cooColor, d.k,
                    "[-]", cooColor, d.x, "[-]", cooColor, d.y, "[-]");
            }
        }
        else if (null != icon.labels[3]) { //no owner, don't show coord
            icon.labels[3].gameObject.SetActive(false);
        }

        string destCoord = string.Empty;
        // The destination uses the owner's kingdom field d.k; an empty end_x leaves destCoord
        // empty.
        if (!string.IsNullOrEmpty(d.end_x)) {
            long k = 0;
            long.TryParse(d.k, out k);
            if (MapUtils.IsPitWorld(k))
            {
                destCoord = string.Format("{0}{1}{2} X:{3}{4}{5} Y:{6}{7}{8}", cooColor, Utils.XLAT("id_fire_kingdom"),
                "[-]", cooColor, d.end_x, "[-]", cooColor, d.end_y, "[-]");
            }
            else
            {
                destCoord = string.Format("K:{0}{1}{2} X:{3}{4}{5} Y:{6}{7}{8}", cooColor, d.k,
                "[-]", cooColor, d.end_x, "[-]", cooColor, d.end_y, "[-]");
            }
        }
        int end_time = 0;
        // end_time arrives as a string and is converted into the int through
        // DatabaseTools.UpdateData before being compared with the server clock.
        DatabaseTools.UpdateData(d.end_time, ref end_time);
        string timeReminder = (towerLevel >= 3) ? Utils.XLAT("watchtower_march_arriving_in") + Utils.FormatTime(end_time - NetServerTime.inst.ServerTimestamp, false, false, true)
            : Utils.XLAT("watchtower_march_unlock_level3_requirement");

        // Runs before the IconData is built, so purpose already holds this entity's text when it
        // is placed in the third slot.
        UpdateMarchType(towerLevel);

        string playerIcon = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + d.portrait;
        // An NPC replaces both the portrait path and the name with values from its config record.
        if (d.npc_uid > 0) {
            NPC_Info npc = ConfigManager.inst.DB_NPC.GetDataByUid(d.npc_uid);
            playerIcon = "Texture/Hero/Portrait_Icon/" + npc.iconPath;
            name = npc.LOC_Name;
        }

        // The six strings map by position onto the icon's labels; Icon ignores entries that have
        // no label.
        icon.FeedData(new IconData(playerIcon, new string[] { name, lv, purpose, coord, destCoord, timeReminder }));

        // Passes the portrait path with the custom icon field, then applies the lord title to the
        // same texture.
        CustomIconLoader.Instance.requestCustomIcon(icon.texture, playerIcon, d.icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(icon.texture, d.lord_title, 1);

        // Draws the bar immediately instead of waiting for the first second event.
        OnSecondHandler(NetServerTime.inst.ServerTimestamp);
        Oscillator.Instance.secondEvent += OnSecondHandler;
    }

    private void OnSecondHandler(int timeStamp) {
        if (m_Entity.m_Type == WatchEntity.EntityType.March) {
            int towerLevel = WatchtowerUtilities.GetWatchtowerLevel();
            if (towerLevel >= 3) {
                long March_start = marchData.startTime;
                long March_end = marchData.endTime;
                // Elapsed fraction, clamped: start 100, end 200 and now 150 give 0.5; any time
                // past the end gives 1.
                float d = (timeStamp - March_start) / (float)(March_end - March_start);
                m_ProgressBar.value = Mathf.Clamp01(d);

                long diff_time = March_end - timeStamp;
                string label = Utils.XLAT("watchtower_march_arriving_in");
                // A negative remaining time is shown as zero.
                m_LeftTimeLabel.text = label + Utils.FormatTime(diff_time > 0 ? diff_time : 0, false, false, true);
            }
            else {
                m_ProgressBar.value = 0;
                m_LeftTimeLabel.text = Utils.XLAT("watchtower_march_unlock_level3_requirement");
            }
        }
        else {
            int towerLevel = WatchtowerUtilities.GetWatchtowerLevel();
            if (towerLevel >= 3) {
                long rally_start = rallyData.waitTimeDuration.startTime;
                long rally_end = rallyData.waitTimeDuration.endTime;
                // Rally progress uses the rally's waiting window rather than a travel time.
                float rd = (timeStamp - rally_start) / (float)(rally_end - rally_start);
                m_ProgressBar.value = Mathf.Clamp01(rd);

                long diff_time = rally_end - timeStamp;
                string reminder = string.Empty;
                if (rallyData.IsSuperRally())
                {
                    reminder = "march_mega_rally_remaining_time_status";
                }
                else
                {
                    reminder = "watchtower_march_rallying_time_remaining";
                }
                string label = Utils.XLAT(reminder);
                m_LeftTimeLabel.text = label + Utils.FormatTime(diff_time > 0 ? diff_time : 0, false, false, true);
            }
            else {
                m_ProgressBar.value = 0;
                m_LeftTimeLabel.text = Utils.XLAT("watchtower_march_unlock_level3_requirement");
            }
        }
    }

    public override void Dispose() {
        base.Dispose();
        // Removes the handler only when Oscillator.IsAvailable is true, so Instance is not touched
        // otherwise.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        icon.Dispose();
    }

    public void OnGotoTargetClick() {
        // Without destination coordinates the button does nothing.
        if (string.IsNullOrEmpty(d.end_x)) {
            return;
        }
        long k = 0;
        DatabaseTools.UpdateData(d.k, ref k);
        // A kingdom that MapUtils.CanGotoTarget rejects shows a toast for 3 seconds and the map is
        // left alone.
        if (!MapUtils.CanGotoTarget(k))
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f, true);
            return;
        }
        else
        {
            long k_int = 0;
            long x = 0, y = 0;
            DatabaseTools.UpdateData(d.k, ref k_int);
            DatabaseTools.UpdateData(d.end_x, ref x);
            DatabaseTools.UpdateData(d.end_y, ref y);

            // The pending request is set before the map is loaded and the dialogs are closed.
            PVPMap.PendingGotoRequest = new Coordinate(k_int, x, y);
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
                CitadelSystem.inst.OnLoadWorldMap();

            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }
    }

    public void OnGotoOwnerClick() {
        if (string.IsNullOrEmpty(d.x)) {
            return;
        }
        long k = 0;
        DatabaseTools.UpdateData(d.k, ref k);
        if (!MapUtils.CanGotoTarget(k))
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f, true);
            return;
        }
        else
        {
            long k_int = 0;
            long x = 0, y = 0;
            DatabaseTools.UpdateData(d.k, ref k_int);
            DatabaseTools.UpdateData(d.x, ref x);
            DatabaseTools.UpdateData(d.y, ref y);

            PVPMap.PendingGotoRequest = new Coordinate(k_int, x, y);
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
                CitadelSystem.inst.OnLoadWorldMap();

            // Only the owner jump starts the tile camera's auto zoom, and only when that camera
            // exists.
            if (UIManager.inst.tileCamera) {
                UIManager.inst.tileCamera.StartAutoZoom();
            }

            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }
    }

    /// <summary>
    /// Must be called before Init: it sets m_Entity, loads the matching record and colours the bar.
    /// </summary>
    public void SetData(WatchEntity entity) {
        m_Entity = entity;
        if (m_Entity.m_Type == WatchEntity.EntityType.March) {
            marchData = DBManager.inst.DB_March.Get(m_Entity.m_Id);
        }
        else {
            rallyData = DBManager.inst.DB_Rally.Get(m_Entity.m_Id);
        }
        int towerLevel = WatchtowerUtilities.GetWatchtowerLevel();
        UpdateProgressBar(towerLevel);
    }

    private void UpdateProgressBar(int towerLevel) {
        if (towerLevel >= 3) {
            // Below level 3 the bar keeps its colour and the time label shows the unlock
            // requirement.
            m_ProgressForeground.color = m_Entity.GetColor();
        }
        else {
            m_LeftTimeLabel.text = Utils.XLAT("watchtower_march_unlock_level3_requirement");
        }
    }

    private void UpdateMarchType(int towerLevel) {
        // A negative tower level labels the entry "Activity" without looking at the entity.
        if (towerLevel < 0) {
            purpose = "Activity";
            return;
        }

        // Checked in order, so the first match wins: trade, the three reinforce types, scout, then
        // isNormalAttack ahead of rally_attack and fortress_attack; any other type reads as an
        // attack.
        if (m_Entity.m_Type == WatchEntity.EntityType.March) {
            if (marchData.type == MarchData.MarchType.trade) {
                purpose = Utils.XLAT("watchtower_march_trade");
            }
            else if (marchData.type == MarchData.MarchType.reinforce) {
                purpose = Utils.XLAT("watchtower_march_reinforce");
            }
            else if (marchData.type == MarchData.MarchType.fortress_reinforce) {
                purpose = Utils.XLAT("watchtower_march_reinforce");
            }
            else if (marchData.type == MarchData.MarchType.wonder_reinforce) {
                purpose = Utils.XLAT("watchtower_march_reinforce");
            }
            else if (marchData.type == MarchData.MarchType.scout) {
                purpose = Utils.XLAT("watchtower_march_scout");
            }
            else if (marchData.isNormalAttack) {
                purpose = Utils.XLAT("watchtower_march_attack");
            }
            else if (marchData.type == MarchData.MarchType.rally_attack) {
                // The rally icon is shown only for super rallies and hidden otherwise, here and in
                // the rally branch below.
                if (null != marchData && marchData.IsSuperRally())
                {
                    NGUITools.SetActive(m_rallyIcon.gameObject, true);
                    purpose = Utils.XLAT("march_mega_rally_name");
                }
                else
                {
                    NGUITools.SetActive(m_rallyIcon.gameObject, false);
                    purpose = Utils.XLAT("watchtower_march_rally");
                }
                
            }
            else if (marchData.type == MarchData.MarchType.fortress_attack) {
                purpose = Utils.XLAT("watchtower_march_attack");
            }
            else {
                purpose = Utils.XLAT("watchtower_march_attack");
            }
        }
        else //rally has no march data.
        {

            if (null != rallyData && rallyData.IsSuperRally())
            {
                NGUITools.SetActive(m_rallyIcon.gameObject, true);
                purpose = Utils.XLAT("march_mega_rally_in_progress_name");
            }
            else
            {
                NGUITools.SetActive(m_rallyIcon.gameObject, false);
                purpose = Utils.XLAT("watchtower_march_rallying");
            }

        }
    }
}
