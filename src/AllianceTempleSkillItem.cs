/*
 * Displays one temple skill cell: its icon, its mana cost or its cooldown countdown, greyed and
 * showing a lock overlay while the player's temple level is below the skill's unlock level.
 * SetTempleSkillInfo stores the config and redraws, and the parent group calls UpdateUI again on
 * each refresh. Lock turns the cell into a permanent empty placeholder, and OnClicked opens the
 * skill's info popup unless the cell is locked.
 */
using UnityEngine;
using DB;
using UI;

public class AllianceTempleSkillItem : MonoBehaviour
{
    [SerializeField]
    protected Color m_colorEnabled;
    [SerializeField]
    protected Color m_colorDisabled;
    [SerializeField]
    protected Color m_colorCostNotEnough;
    [SerializeField]
    protected GameObject m_lockRoot;
    [SerializeField]
    protected UITexture m_textureIcon;
    [SerializeField]
    protected UILabel m_labelMonaCost;
    [SerializeField]
    protected GameObject m_cdRoot;
    [SerializeField]
    protected GameObject m_costRoot;
    [SerializeField]
    protected UILabel m_labelCdTime;
    [SerializeField]
    protected UISprite m_textureMana;
    [SerializeField]
    protected GameObject m_textureBorder;

    protected TempleSkillInfo m_templeSkillInfo;
    /// <summary>
    /// The icon is loaded only on the first UpdateUI, because updates repeat every second.
    /// </summary>
    protected bool m_spriteAlreadySetted = false;

    /// <summary>
    /// Set by Lock and never cleared; it makes later Lock calls do nothing and blocks OnClicked.
    /// </summary>
    private bool _isLock = false;

    protected long CurrentManaPoint
    {
        get
        {
            DB.AllianceData allianceData = PlayerData.inst.allianceData;
            if (allianceData != null)
            {
                return allianceData.manaPoint;
            }
            return 0;
        }
    }

    public void SetTempleSkillInfo(TempleSkillInfo templeSkillInfo)
    {
        m_templeSkillInfo = templeSkillInfo;
        UpdateUI();
    }

    public void UpdateUI()
    {
        // A cell without skill info hides itself and skips the rest.
        gameObject.SetActive(m_templeSkillInfo != null);
        if (m_templeSkillInfo != null)
        {
            if (!m_spriteAlreadySetted)
            {
                BuilderFactory.Instance.HandyBuild(m_textureIcon, m_templeSkillInfo.IconPath, null, true, false, string.Empty);
                m_spriteAlreadySetted = true;
            }
            m_labelMonaCost.text = m_templeSkillInfo.spend.ToString();
            // Example: a skill that unlocks at 4 stays greyed with the lock overlay while the
            // temple is at level 3.
            bool enabled = Utils.GetPlayerAllianceTempleLevel() >= m_templeSkillInfo.UnlockLevel;
            m_lockRoot.SetActive(!enabled);
            if (enabled)
            {
                GreyUtility.Normal(m_textureIcon.gameObject);
                GreyUtility.Normal(m_textureMana.gameObject);
            }
            else
            {
                GreyUtility.Grey(m_textureIcon.gameObject);
                GreyUtility.Grey(m_textureMana.gameObject);
            }

            // A cooldown of zero or less shows the cost; a positive value hides the cost and shows
            // the formatted countdown instead.
            int cdTime = DBManager.inst.DB_AllianceMagic.GetSkillCdTime(PlayerData.inst.allianceId, m_templeSkillInfo.internalId);
            if (cdTime <= 0)
            {
                m_cdRoot.SetActive(false);
                m_costRoot.SetActive(true);
                if (enabled)
                {
                    // Example: spend 50 with 40 mana uses the not-enough colour; locked skills use
                    // the disabled colour whatever the mana is.
                    bool isEnough = m_templeSkillInfo.spend <= CurrentManaPoint;
                    m_labelMonaCost.color = isEnough ? m_colorEnabled : m_colorCostNotEnough;
                }
                else
                {
                    m_labelMonaCost.color = m_colorDisabled;
                }
            }
            else
            {
                m_cdRoot.SetActive(true);
                m_costRoot.SetActive(false);
                m_labelCdTime.text = Utils.FormatTime(cdTime, false, false, true);
            }
        }
    }

    /// <summary>
    /// Hides every part of the cell, then forces the cell active and shows only the icon, greyed
    /// and loaded with the empty-slot texture.
    /// </summary>
    public void Lock()
    {
        if (!_isLock)
        {
            this._isLock = true;

            m_lockRoot.gameObject.SetActive(false);
            m_labelMonaCost.gameObject.SetActive(false);
            m_textureIcon.gameObject.SetActive(false);
            this.m_cdRoot.gameObject.SetActive(false);
            this.m_costRoot.gameObject.SetActive(false);
            this.m_labelCdTime.gameObject.SetActive(false);
            this.m_textureMana.gameObject.SetActive(false);
            if (this.m_textureBorder != null)
            {
                this.m_textureBorder.SetActive(false);
            }

            this.gameObject.SetActive(true);

            if (this.m_textureIcon != null)
            {
                this.m_textureIcon.gameObject.SetActive(true);
                GreyUtility.Grey(this.m_textureIcon.gameObject);
                BuilderFactory.Instance.Build(this.m_textureIcon, "Texture/DragonAltarSkills/alliance_altar_spell_null", null, true, true, true, string.Empty);
            }
        }
    }

    /// <summary>
    /// Opens the info popup with this skill's internalId.
    /// </summary>
    public void OnClicked()
    {
        if (this._isLock)
        {
            return;
        }
        SkillInfoPopup.Parameter param = new SkillInfoPopup.Parameter();
        param.itemId = m_templeSkillInfo.internalId;
        UIManager.inst.OpenPopup("Alliance/DragonAltarSkillInfoPopup", param);
    }
}
