/*
 * Shows a temple skill panel for a tile: one charging skill with its countdown, plus the releasing
 * skills as a buff icon that rotates every few seconds. Each one-second tick and each new tile
 * rebuilds the charging and releasing lists from the tile's MagicIds, then redraws the buff and
 * the skill. The skill and buff icons each use their own SpriteCreator, so replacing one never
 * destroys the other.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PVPTempleSkillBannerPart : MonoBehaviour
{
    protected TileData m_tileData;
    /// <summary>
    /// Index into m_allEffectMagicData of the buff now shown. It can point past the list after the
    /// list shrinks, which hides the buff until the index wraps.
    /// </summary>
    protected int m_currentBuffIndex;
    protected SpriteCreator m_spriteCreator = new SpriteCreator();
    protected SpriteCreator m_buffSpriteCreator = new SpriteCreator();

    [SerializeField] protected UISpriteMeshProgressBar m_leftTimeProgressBar;
    [SerializeField] protected TextMesh m_leftTimeText;
    [SerializeField] protected SpriteRenderer m_skillIcon;
    [SerializeField] protected SpriteRenderer m_buffIcon;

    [SerializeField] protected GameObject m_rootSkill;
    [SerializeField] protected GameObject m_rootBuff;

    /// <summary>
    /// Seconds each buff icon stays before the next one is shown; m_buffIconTime counts down from
    /// it.
    /// </summary>
    private static int BUFF_ICON_TIME = 5;
    protected int m_buffIconTime = BUFF_ICON_TIME;

    protected BetterList<long> TempleSkillEffected
    {
        get
        {
            return m_tileData.MagicIds;
        }
    }

    protected List<DB.AllianceMagicData> m_allPowerUpMagicData = new List<DB.AllianceMagicData>();
    protected List<DB.AllianceMagicData> m_allEffectMagicData = new List<DB.AllianceMagicData>();
    /// <summary>
    /// Picks the charging magic with the earliest TimerEnd; on a tie the first in list order wins
    /// because the comparison is strict. Returns null when nothing is charging.
    /// </summary>
    protected DB.AllianceMagicData CurrentPowerUpMagicData
    {
        get
        {
            if (m_allPowerUpMagicData.Count <= 0)
            {
                return null;
            }

            DB.AllianceMagicData current = m_allPowerUpMagicData[0];
            DB.AllianceMagicData other = null;
            for (int i = 1; i < m_allPowerUpMagicData.Count; i++)
            {
                other = m_allPowerUpMagicData[i];
                if (other.TimerEnd < current.TimerEnd)
                {
                    current = other;
                }
            }

            return current;
        }
    }

    protected void UpdateMagicData()
    {
        m_allPowerUpMagicData.Clear();
        m_allEffectMagicData.Clear();

        // Ids missing from the database are skipped; states other than charging and releasing fall
        // into neither list.
        foreach (var magicId in m_tileData.MagicIds)
        {
            DB.AllianceMagicData magicData = DB.DBManager.inst.DB_AllianceMagic.Get(magicId);
            if (magicData != null && magicData.CurrentState == "charging")
            {
                m_allPowerUpMagicData.Add(magicData);
            }
            if (magicData != null && magicData.CurrentState == "releasing")
            {
                m_allEffectMagicData.Add(magicData);
            }
        }
    }

    void OnEnable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent += new Action<int>(SecondTick);
        }

        // Re-enabling restarts the rotation at the first buff with a full interval.
        m_buffIconTime = BUFF_ICON_TIME;
        m_currentBuffIndex = 0;
    }

    void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= new Action<int>(SecondTick);
        }

        if (m_skillIcon)
        {
            m_skillIcon.sprite = null;
        }

        m_spriteCreator.DestroyAllCreated();
        m_buffSpriteCreator.DestroyAllCreated();
    }

    protected void SecondTick(int delta)
    {
        if (m_tileData != null)
        {
            // With three releasing buffs, the index moves 0, 1, 2, 0, changing at every fifth
            // tick.
            if (--m_buffIconTime <= 0)
            {
                m_buffIconTime = BUFF_ICON_TIME;
                if (++m_currentBuffIndex >= m_allEffectMagicData.Count)
                {
                    m_currentBuffIndex = 0;
                }
            }
            UpdateUI(m_tileData);
        }
    }

    public void SetTileData(TileData tile)
    {
        // Only a different object refreshes at once; changes inside the same tile appear on the
        // next tick.
        if (!object.ReferenceEquals(tile, m_tileData))
        {
            m_tileData = tile;
            UpdateUI(m_tileData);
        }
    }

    private void UpdateUI(TileData tileData)
    {
        // The lists must be rebuilt first, since both draw steps read them.
        UpdateMagicData();
        UpdateBuff();
        UpdateTempleSkill();
    }

    protected void UpdateTempleSkill()
    {
        bool active = false;

        if (CurrentPowerUpMagicData != null)
        {
            TempleSkillInfo skillInfo = ConfigManager.inst.DB_TempleSkill.GetById(CurrentPowerUpMagicData.ConfigId);

            if (skillInfo != null)
            {
                active = true;

                // A sprite is made only when the icon changes; the one it replaces is destroyed.
                if (m_skillIcon.sprite == null || m_skillIcon.sprite.name != skillInfo.IconPath)
                {
                    m_skillIcon.sprite = null;
                    m_spriteCreator.DestroyAllCreated();
                    m_skillIcon.sprite = m_spriteCreator.CreateSprite(skillInfo.IconPath);
                }

                long leftTime = CurrentPowerUpMagicData.TimerEnd - NetServerTime.inst.ServerTimestamp;

                m_leftTimeText.text = Utils.FormatTime(leftTime, false, false, true);
                // The bar is time left over DonationTime, e.g. 150 left of 600 gives 0.25.
                m_leftTimeProgressBar.SetProgress(leftTime / (float)skillInfo.DonationTime);
            }
        }

        m_rootSkill.SetActive(active);
    }

    protected void UpdateBuff()
    {
        bool active = false;

        // No buff panel when the index is past the list or the skill config is missing.
        if (m_currentBuffIndex < m_allEffectMagicData.Count)
        {
            DB.AllianceMagicData magicData = m_allEffectMagicData[m_currentBuffIndex];
            TempleSkillInfo skillInfo = ConfigManager.inst.DB_TempleSkill.GetById(magicData.ConfigId);

            if (skillInfo != null)
            {
                if (m_buffIcon.sprite == null || m_buffIcon.sprite.name != skillInfo.IconPath)
                {
                    m_buffIcon.sprite = null;
                    m_buffSpriteCreator.DestroyAllCreated();
                    m_buffIcon.sprite = m_buffSpriteCreator.CreateSprite(skillInfo.IconPath);
                }

                active = true;
            }
        }

        m_rootBuff.SetActive(active);
    }
}
