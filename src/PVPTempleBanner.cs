/*
 * Draws an alliance temple banner and redraws it every second from the last tile given. UpdateUI
 * sets the name from the acronym and building name, plus a status line. It shows a power-up panel
 * while the temple's alliance has a current power-up skill. It then updates a mega-defense label
 * and may blank the status for an alliance in the same war group. Sprites come from
 * m_spriteCreator and are destroyed on disable.
 */
using UnityEngine;
using System;

public class PVPTempleBanner : SpriteBanner
{
    protected TileData m_tileData;
    /// <summary>
    /// Holds at most the current skill icon sprite, because UpdateUI destroys all created sprites
    /// before making a new one.
    /// </summary>
    protected SpriteCreator m_spriteCreator = new SpriteCreator();

    public TextMesh m_Status;

    public GameObject m_RootPowerUp;
    public SpriteRenderer m_SkillIcon;
    public UISpriteMeshProgressBar m_TimeProgress;
    public UISpriteMeshProgressBar m_PowerProgress;

    public TextMesh m_TimeText;
    public TextMesh m_PowerText;

    [SerializeField] protected GameObject m_super;
    [SerializeField] protected TextMesh m_superLabel;

    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += new Action<int>(SecondTick);
    }

    public void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= new Action<int>(SecondTick);
        }

        // The renderer drops the sprite before DestroyAllCreated frees it.
        if (m_SkillIcon)
        {
            m_SkillIcon.sprite = null;
        }

        m_spriteCreator.DestroyAllCreated();
    }

    protected void SecondTick(int delta)
    {
        UpdateUI(m_tileData);
    }

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);
        m_tileData = tile;

        string nameText = string.Empty;
        string statusText = string.Empty;

        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(tile.AllianceID);
        if (allianceData != null)
        {
            nameText += string.Format("({0})", allianceData.allianceAcronym);
        }

        DB.AllianceTempleData templeData = tile.TempleData;
        if (templeData != null)
        {
            nameText += AllianceBuildUtils.GetBuildName(templeData.ConfigId);
            statusText = string.Format("({0})", GetStateString(templeData.State));
        }
        Name = nameText;
        m_Status.text = statusText;

        bool active = false;
        // Looked up by the temple's own alliance, not the tile's. With no temple data or no skill,
        // active stays false and the panel hides.
        DB.AllianceMagicData allianceMagicData = templeData != null ? DB.DBManager.inst.DB_AllianceMagic.GetCurrentPowerUpSkillByAllianceId(templeData.allianceId) : null;

        if (allianceMagicData != null)
        {
            TempleSkillInfo skillInfo = ConfigManager.inst.DB_TempleSkill.GetById(allianceMagicData.ConfigId);
            if (skillInfo != null)
            {
                active = true;

                // Comparing the sprite name with IconPath means the sprite is rebuilt only when
                // the skill icon changes, not on every one-second redraw.
                if (m_SkillIcon.sprite == null || m_SkillIcon.sprite.name != skillInfo.IconPath)
                {
                    m_SkillIcon.sprite = null;
                    m_spriteCreator.DestroyAllCreated();
                    m_SkillIcon.sprite = m_spriteCreator.CreateSprite(skillInfo.IconPath);
                }

                long remainTime = allianceMagicData.TimerEnd - NetServerTime.inst.ServerTimestamp;
                m_TimeText.text = Utils.FormatTime(remainTime, false, false, true);
                // Progress is remaining time over the skill's DonationTime; 300 left of 600 puts
                // the bar at 0.5.
                m_TimeProgress.SetProgress(remainTime / (float)skillInfo.DonationTime);

                // Donation over MaxDonation, e.g. 450 of 600 shows 75.00% after the charge label.
                float powerpercent = (float)allianceMagicData.Donation / skillInfo.MaxDonation;
                m_PowerText.text = string.Format("{0} {1:0.00%}", I2.Loc.ScriptLocalization.Get("id_charge", true), powerpercent);
                m_PowerProgress.SetProgress(powerpercent);
            }
        }
        m_RootPowerUp.SetActive(active);

        UpdateSuper(tile);
        // For another alliance's temple, while the allianceWar activity is not empty, the status
        // line is cleared if that alliance has joined and shares a group with the player's
        // alliance.
        if (tile.BuildingAllianceID != PlayerData.inst.allianceId)
        {
            if (!ActivityManager.Intance.allianceWar.IsEmpty())
            {
                if (AllianceWarPayload.Instance.IsAllianceCurrentJoined(tile.BuildingAllianceID) &&
                    AllianceWarPayload.Instance.IsAllianceInSameGroup(tile.BuildingAllianceID, PlayerData.inst.allianceId))
                {
                    m_Status.text = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Makes the mega-defense marker visible, then hides it again when no remaining time applies.
    /// In a running alliance war, this applies to a temple held by another alliance that has
    /// AcTroops. If the troops belong to the side holding it (the player's alliance when it is
    /// AcOwner, else the building alliance), the war-mode remaining time is used. Otherwise, and
    /// outside a war, the normal time is shown only for a tile in the player's own kingdom.
    /// </summary>
    private void UpdateSuper(TileData tile)
    {
        if (tile == null)
            return;

        if (m_super != null)
        {
            m_super.gameObject.SetActive(true);
            int remain = SuperDefendPayload.Instance.GetRemainTime(tile, false);
            DB.AllianceTempleData templeData = tile.TempleData;
            if (AllianceWarPayload.Instance.IsAllianceCurrentJoined(tile.BuildingAllianceID) && !AllianceWarPayload.Instance.IsFightStateEnd &&
                templeData != null && templeData.AcTroops != null && templeData.AcTroops.Count > 0 && templeData.allianceId != PlayerData.inst.allianceId)
            {
                if ((templeData.AcOwnerAllianceID == PlayerData.inst.allianceId && AllianceBuildUtils.IsSomeAllianceTroop(tile, PlayerData.inst.allianceId))
                    || (templeData.AcOwnerAllianceID != PlayerData.inst.allianceId && AllianceBuildUtils.IsSomeAllianceTroop(tile, tile.BuildingAllianceID)))
                {
                    remain = SuperDefendPayload.Instance.GetRemainTime(tile, true);
                    if (remain > 0)
                        m_superLabel.text = Utils.XLAT("alliance_warfare_mega_defense_in_progress_name");
                    else
                        m_super.gameObject.SetActive(false);
                }
                else
                {
                    if (remain > 0 && tile.Location.K == PlayerData.inst.userData.world_id)
                        m_superLabel.text = Utils.XLAT("march_mega_defense_in_progress_name");
                    else
                        m_super.gameObject.SetActive(false);
                }
            }
            else
            {
                if (remain > 0 && tile.Location.K == PlayerData.inst.userData.world_id)
                    m_superLabel.text = Utils.XLAT("march_mega_defense_in_progress_name");
                else
                    m_super.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps the server's state strings to labels by exact, case-sensitive match; any other string,
    /// including null, returns empty.
    /// </summary>
    private static string GetStateString(string state)
    {
        // 表示未完成
        if (state == "unComplete")
        {
            return Utils.XLAT("alliance_fort_status_unfinished");
        }

        // 表示建造中
        if (state == "building")
        {
            return Utils.XLAT("alliance_fort_status_under_construction");
        }

        // 表示未驻防
        if (state == "unDefend")
        {
            return Utils.XLAT("alliance_fort_status_not_garrisoned");
        }

        // 表示正在驻防
        if (state == "defending")
        {
            return Utils.XLAT("alliance_fort_status_garrisoned");
        }

        // 表示损坏状态
        if (state == "broken")
        {
            return Utils.XLAT("alliance_fort_status_damaged");
        }
        // 表示修理状态
        if (state == "repairing")
        {
            return Utils.XLAT("alliance_fort_status_repair");
        }

        if (state == "demolishing")
        {
            return Utils.XLAT("alliance_fort_status_demolishing");
        }

        return string.Empty;
    }
}
