/*
 * One expandable row in the boss list. SetData fills the header and applies the current expand
 * state. OnExpandOrCollapse toggles the icon, frame and detail objects, builds the reward and
 * troop entries the first time the row is expanded, and then notifies the owner through the
 * onchanged callback so the list can lay out again. OnRally passes the stored boss index to the
 * rally callback.
 */
using UnityEngine;

public class GveBossItemRenderer : MonoBehaviour
{
    public UITexture m_BossIcon;
    public UILabel m_LevelAndName;
    public UILabel m_TroopCount;
    public UIButton m_RallyButton;
    public UISprite m_Banner;

    public GameObject m_CollapsedIcon;
    public GameObject m_CollapsedFrame;
    public GameObject m_ExpandIcon;
    public GameObject m_ExpandFrame;

    public GameObject m_ExpandRoot;
    public UITable m_Table;
    public UIGrid m_RewardGrid;
    public GameObject m_RewardPrefab;
    public UIGrid m_TroopGrid;
    public GameObject m_TroopPrefab;

    public UILabel m_RefreshTime;

    private ConfigGveBossData m_BossData;
    private int m_Index;
    private System.Action m_OnChanged;
    private System.Action<int> m_OnRally;

    private bool m_Initialized = false;
    /// <summary>
    /// SetData resets neither this flag nor m_Initialized, so calling it again on a used row keeps
    /// the earlier expand state and does not rebuild the details.
    /// </summary>
    private bool m_Expand = false;

    public void SetData(ConfigGveBossData bossData, int index, System.Action onchanged, System.Action<int> onrally)
    {
        // The inner table stays disabled until InitOnce has filled it.
        m_Table.enabled = false;
        m_Index = index;
        m_BossData = bossData;
        m_OnChanged = onchanged;
        m_OnRally = onrally;
        UpdateInfo();
        UpdateDetails();
    }

    public void OnExpandOrCollapse()
    {
        m_Expand = !m_Expand;
        UpdateDetails();
        if (m_OnChanged != null)
        {
            m_OnChanged();
        }
    }

    private void UpdateInfo()
    {
        BuilderFactory.Instance.HandyBuild(m_BossIcon, m_BossData.ImagePath, null, true, false, string.Empty);
        // Produces text in the form "Lv.<level> <localized name>".
        m_LevelAndName.text = string.Format("Lv.{0} {1}", m_BossData.boss_level, I2.Loc.ScriptLocalization.Get(m_BossData.name, true));
        m_TroopCount.text = Utils.FormatThousands(m_BossData.TroopCount.ToString());
        m_RefreshTime.text = Utils.FormatTime(m_BossData.refresh_time, false, false, true);
        m_Banner.spriteName = m_BossData.banner;
    }

    private void UpdateDetails()
    {
        m_CollapsedIcon.SetActive(!m_Expand);
        m_CollapsedFrame.SetActive(!m_Expand);
        m_ExpandIcon.SetActive(m_Expand);
        m_ExpandFrame.SetActive(m_Expand);

        m_ExpandRoot.SetActive(m_Expand);
        if (m_Expand)
        {
            InitOnce();
        }
    }

    public void OnRally()
    {
        if (m_OnRally != null)
        {
            m_OnRally(m_Index);
        }
    }

    /// <summary>
    /// Built only on the first expansion; later toggles reuse the children already created. Base,
    /// kill and advance rewards go into one grid in that order, and the grid is repositioned after
    /// each group.
    /// </summary>
    private void InitOnce()
    {
        if (!m_Initialized)
        {
            m_Initialized = true;
            UpdateRewards(m_BossData.BaseRewards);
            UpdateRewards(m_BossData.KillRewards);
            UpdateRewards(m_BossData.AdvanceRewards);
            UpdateTroops();

            // The table is enabled only now, after the reward and troop grids have their children,
            // and repositions at once.
            m_Table.enabled = true;
            m_Table.repositionNow = true;
        }
    }

    void UpdateTroops()
    {
        var unitList = m_BossData.Units.GetUnitList();
        for (int i = 0; i < unitList.Count; ++i)
        {
            GameObject go = Utils.DuplicateGOB(m_TroopPrefab, m_TroopGrid.transform);
            go.SetActive(true);

            var record = unitList[i];
            var component = go.GetComponent<GveBossTroopRenderer>();
            // Each troop entry resolves its own icon, name and count from the record.
            component.SetData(record);
        }
        m_TroopGrid.Reposition();
    }

    void UpdateRewards(Reward rewards)
    {
        var rewardList = rewards.GetRewards();
        for (int i = 0; i < rewardList.Count; ++i)
        {
            GameObject go = Utils.DuplicateGOB(m_RewardPrefab, m_RewardGrid.transform);
            go.SetActive(true);

            var item = rewardList[i];
            var component = go.GetComponent<GveBossRewardRenderer>();
            // An item id missing from the item table leaves this entry with the prefab's content.
            component.SetData(item);
        }
        m_RewardGrid.Reposition();
    }
}
