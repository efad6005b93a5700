/*
 * Draws the map banner for an alliance portal tile and redraws it every second from the last tile
 * it was given. UpdateUI always builds the name line from the alliance acronym, the building name
 * and any construction note. For a portal of the player's own alliance it also reads the boss
 * summon state. While a boss is active, the name is swapped for a boss panel with troop and time
 * bars, whose sprites come from m_spriteCreator and are released in OnDisable.
 */
using System;
using UnityEngine;

public class PVPPortalBanner : SpriteBanner
{
    protected TileData m_tileData;
    /// <summary>
    /// Owns the boss frame and icon sprites; OnDisable clears the renderers first and then calls
    /// DestroyAllCreated to free them.
    /// </summary>
    protected SpriteCreator m_spriteCreator = new SpriteCreator();

    [SerializeField] protected GameObject m_rootTrail;
    [SerializeField] protected TextMesh m_bossName;
    [SerializeField] protected SpriteRenderer m_bossStageFrame;
    [SerializeField] protected SpriteRenderer m_bossIcon;
    [SerializeField] protected TextMesh m_remainTime;
    [SerializeField] protected TextMesh m_progressDesc;
    [SerializeField] protected TextMesh m_remainTimeDesc;
    [SerializeField] protected UISpriteMeshProgressBar m_timeProgressBar;
    [SerializeField] protected UISpriteMeshProgressBar m_troopProgressBar;

    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += new Action<int>(SecondTick);
    }

    public void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            // A new delegate over the same method and target compares equal, so this removes the
            // handler that OnEnable added.
            Oscillator.Instance.secondEvent -= new Action<int>(SecondTick);
        }

        if (m_bossStageFrame)
        {
            m_bossStageFrame.sprite = null;
        }

        if (m_bossIcon)
        {
            m_bossIcon.sprite = null;
        }

        m_spriteCreator.DestroyAllCreated();
    }

    protected void SecondTick(int delta)
    {
        // Redraws from the cached tile so the remaining-time text and bar count down between data
        // updates.
        UpdateUI(m_tileData);
    }

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);
        m_tileData = tile;

        var portalData = m_tileData.PortalData;
        if (portalData == null) return;

        // Hidden first, so a portal of another alliance, or one with no boss data, never keeps a
        // boss panel from an earlier redraw.
        m_rootTrail.SetActive(false);
        m_NameLabel.text = GetAllianceName(portalData) + GetPortalName(portalData) + GetPortalState(portalData);
        // Other alliances' portals show only the name; boss data is read only for the player's own
        // alliance.
        if (portalData.AllianceId != PlayerData.inst.allianceId)
        {
            m_NameLabel.gameObject.SetActive(true);
            return;
        }

        var bossState = AllianceBuildUtils.GetAlliancePortalBossSummonState();
        var bossData = DB.DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
        if (bossData == null) return;

        // Both ACTIVATED and ACTIVATED_TO_RALLY count as an active boss; the trail panel and the
        // name label are then shown as opposites.
        var bossActriveState = (bossState == DB.AlliancePortalData.BossSummonState.ACTIVATED || bossState == DB.AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY);

        m_rootTrail.SetActive(bossActriveState);
        m_NameLabel.gameObject.SetActive(!bossActriveState);

        if (bossActriveState)
        {
            var bossInfo = ConfigManager.inst.DB_AllianceBoss.Get(portalData.BossId);
            if (bossInfo == null) return;

            m_bossName.text = string.Format("Lv.{0} {1}", bossInfo.bossLevel, I2.Loc.ScriptLocalization.Get(bossInfo.name, true));
            m_remainTime.text = I2.Loc.ScriptLocalization.Get("alliance_fort_time_remaining", true);
            // Troops left over starting troops, e.g. 2500 of 10000 gives the text 25.00% and a bar
            // at 0.25.
            m_progressDesc.text = string.Format("{0:0.00%}", (float)bossData.troopsCount / bossData.startTroopsCount);
            m_troopProgressBar.SetProgress((float)bossData.troopsCount / bossData.startTroopsCount);

            var bossDuration = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_duration").ValueInt;
            // The config value times 60 is the boss lifetime; with a value of 30 that is 1800, so
            // a boss created 600 ago has 1200 left and the bar sits near 0.67.
            var remainTime = bossData.CTime + (bossDuration * 60) - NetServerTime.inst.ServerTimestamp;
            m_timeProgressBar.SetProgress((float)remainTime / (bossDuration * 60));
            m_remainTimeDesc.text = Utils.FormatTime(remainTime, true, false, true);

            m_bossStageFrame.sprite = m_spriteCreator.CreateSprite(bossInfo.StageImagePath);
            m_bossIcon.sprite = m_spriteCreator.CreateSprite(bossInfo.ImagePath);
        }
    }

    protected string GetAllianceName(DB.AlliancePortalData portalData)
    {
        var name = string.Empty;

        var allianceData = DB.DBManager.inst.DB_Alliance.Get(portalData.AllianceId);
        if (allianceData != null)
        {
            name = string.Format("({0})", allianceData.allianceAcronym);
        }

        return name;
    }

    protected string GetPortalName(DB.AlliancePortalData portalData)
    {
        return AllianceBuildUtils.GetBuildName(portalData.ConfigId);
    }

    protected string GetPortalState(DB.AlliancePortalData portalData)
    {
        string state = string.Empty;
        switch (portalData.CurrentState)
        {
            case DB.AlliancePortalData.State.UNCOMPLETE:
                state = Utils.XLAT("alliance_fort_status_unfinished");
                break;
            case DB.AlliancePortalData.State.BUILDING:
                state = Utils.XLAT("alliance_fort_status_under_construction");
                break;
        }
        // Only the two unfinished states add text, placed on its own line in parentheses; any
        // other state adds nothing.
        if (!string.IsNullOrEmpty(state))
        {
           state = string.Format("\r\n({0})", state);
        }
        return state;
    }
}
