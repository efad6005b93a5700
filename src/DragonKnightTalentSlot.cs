/*
 * Draws one talent-tree node when talentTreeId is set. The setter reads the tree's max-level and
 * current-level talents, loads the icon only when the id changes, and picks the normal or advanced
 * frame and name by tier. It then writes the tier mark and current/max level, and greys the icon
 * and tints the labels while requirements are unmet. A tap passes the tree id to
 * onTalentSlotClick.
 */
using System;
using UnityEngine;

/// <summary>
/// One dragon-knight talent node of a talent tree: icon, name, tier rank and current/max level,
/// greyed while its requirements are not met.
/// </summary>
public class DragonKnightTalentSlot : MonoBehaviour
{
    [Serializable]
    public class Panel
    {
        /// <summary>
        /// Colors for the level and tier labels when requirements are met and when they are not.
        /// </summary>
        public Color CL_enable = Color.white;
        public Color CL_disable = Color.grey;
        public UITexture icon;
        public UILabel talentName;
        public UILabel talentAdvanceName;
        public Transform talentFrame;
        public Transform talentAdvanceFrame;
        public Transform talentLevelContainer;
        public UILabel talentLevel;
        public Transform talentAdvanceLevelContainer;
        public UILabel telentAdvanceLevel;
        public UIDragScrollView dragScrollView;
    }

    /// <summary>
    /// Index 0 is empty, so tier n maps straight to TierMarks[n]; tier 2 shows "II".
    /// </summary>
    static readonly string[] TierMarks = { string.Empty, "I", "II", "III" };

    public Action<long> onTalentSlotClick;

    [SerializeField]
    public Panel panel = new Panel();

    /// <summary>
    /// Zero until a valid id is set. Setting 0, or an id with no max-level talent, keeps the
    /// previous id and display.
    /// </summary>
    private long _talentTreeId;

    public bool hideTitle
    {
        set
        {
            SetActive(panel.talentName, !value);
            SetActive(panel.talentAdvanceName, !value);
        }
    }

    public bool hideLevel
    {
        set
        {
            SetActive(panel.talentLevelContainer, !value);
        }
    }

    public long talentTreeId
    {
        get
        {
            return _talentTreeId;
        }
        set
        {
            if (value == 0)
            {
                return;
            }
            ConfigDragonKnightTalent conf = ConfigManager.inst.DB_DragonKnightTalent;
            DragonKnightTalentInfo maxInfo = conf.GetMaxLevelTalentByTalentTreeId(value);
            if (maxInfo == null)
            {
                return;
            }
            DragonKnightTalentInfo currentInfo = conf.GetCurrentLevelTalentByTalentTreeId(value);
            // Compared before the assignment below, so the icon loads only for a new tree id, and
            // setting the same id again keeps it.
            if (_talentTreeId != value)
            {
                BuilderFactory.Instance.HandyBuild(panel.icon, maxInfo.imagePath, null, true, false, string.Empty);
            }
            _talentTreeId = value;

            // Tier -1 is an advanced talent: its own frame and no level; tiers 1..3 show a rank.
            bool advanced = maxInfo.tier == -1;
            SetActive(panel.talentFrame, !advanced);
            SetActive(panel.talentAdvanceFrame, advanced);
            SetActive(panel.talentLevelContainer, !advanced);
            // Tiers outside 1 to 3, including -1, hide the rank mark.
            bool ranked = maxInfo.tier >= 1 && maxInfo.tier < TierMarks.Length;
            SetActive(panel.talentAdvanceLevelContainer, ranked);
            if (ranked && panel.telentAdvanceLevel != null)
            {
                panel.telentAdvanceLevel.text = TierMarks[maxInfo.tier];
            }
            UILabel nameLabel = advanced ? panel.talentAdvanceName : panel.talentName;
            if (nameLabel != null)
            {
                nameLabel.text = maxInfo.LocName;
            }

            // _talentTreeId equals value at this point.
            bool enabled = conf.IsTalentTreeRequirementsComplete(_talentTreeId);
            if (enabled)
            {
                GreyUtility.Normal(panel.icon.gameObject);
            }
            else
            {
                GreyUtility.Grey(panel.icon.gameObject);
            }
            Color color = enabled ? panel.CL_enable : panel.CL_disable;
            if (panel.talentLevel != null)
            {
                panel.talentLevel.color = color;
                // A missing current-level talent reads as 0; for example, 0/5 before the talent is
                // learned.
                panel.talentLevel.text = string.Format("{0}/{1}", currentInfo != null ? currentInfo.level : 0, maxInfo.maxLevel);
            }
            if (panel.telentAdvanceLevel != null)
            {
                panel.telentAdvanceLevel.color = color;
            }
            // The title is always shown again, undoing an earlier hideTitle. The level container
            // comes back only for normal talents, so an advanced slot stays without it.
            hideTitle = false;
            if (!advanced)
            {
                hideLevel = false;
            }
        }
    }

    public void OnSlotClick()
    {
        if (onTalentSlotClick != null)
        {
            onTalentSlotClick(_talentTreeId);
        }
    }

    public void ToggleBoxcollider(bool enable)
    {
        // Only the icon's collider is toggled; if it has none, the call does nothing.
        BoxCollider box = panel.icon.GetComponent<BoxCollider>();
        if (box != null)
        {
            box.enabled = enable;
        }
    }

    static void SetActive(Component c, bool active)
    {
        if (c != null)
        {
            c.gameObject.SetActive(active);
        }
    }
}
