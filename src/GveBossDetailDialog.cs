/*
 * Dialog listing a camp's bosses. On open it builds one GveBossItemRenderer row per boss from the
 * passed camp data, focuses the PVP map on the camp tile, and closes the kingdom touch circle. A
 * once-per-second Oscillator callback, added in OnOpen and removed in OnClose, drives a progress
 * bar and countdown between the camp's start and end times. Expanding or collapsing a row calls
 * OnItemChanged, which repositions the table now and again on the next Update. A row's rally
 * button reaches OnRally, which checks spirit, the rally building and the alliance before opening
 * the march dialog or a warning popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class GveBossDetailDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        public TileData tileData;
        public DB.GveCampData gveCampData;
    }

    public UIWidget m_FocusTarget;

    public GameObject m_NoBossKilled;
    public GameObject m_RefreshCD;

    public UISlider m_Slider;
    public UILabel m_Duration;

    public UIScrollView m_ScrollView;
    public UITable m_Table;
    public GameObject m_ItemPrefab;
    public GameObject m_NoBoss;

    private Parameter m_Parameter;
    private bool m_Reposition;
    private List<GveBossItemRenderer> m_ItemList = new List<GveBossItemRenderer>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // The cast yields null for any other parameter type, and every later step dereferences
        // m_Parameter, so the caller must pass this Parameter with both tile and camp data.
        m_Parameter = orgParam as GveBossDetailDialog.Parameter;
        UpdateUI();

        Vector3 worldPosition = PVPMapData.MapData.ConvertTileKXYToWorldPosition(m_Parameter.tileData.Location);
        PVPSystem.Instance.Map.FocusTile(worldPosition, m_FocusTarget, 0f);

        UIManager.inst.CloseKingdomTouchCircle();

        // Called once right away so the slider and label are correct before the first tick.
        OnSecond(NetServerTime.inst.ServerTimestamp);
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        // Unsubscribing is skipped when the Oscillator is not available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    /// <summary>
    /// Example: start 1000, end 1600 and serverTime 1300 give 300 left and 300 elapsed, so the
    /// slider shows 0.5. Once the end is reached, the slider is full and the label shows the
    /// fallen-knight text if knightAmount is positive, otherwise a zero time.
    /// </summary>
    private void OnSecond(int serverTime)
    {
        DB.GveCampData campData = m_Parameter.gveCampData;

        long progressDuration = campData.endTime - campData.startTime;
        long leftDuration = campData.endTime - serverTime;
        long currentDuration = progressDuration - leftDuration;
        if (leftDuration > 0)
        {
            m_Slider.value = (float)currentDuration / progressDuration;
            m_Duration.text = Utils.FormatTime(leftDuration, false, false, true);
        }
        else
        {
            m_Slider.value = 1f;
            if (campData.knightAmount > 0)
            {
                m_Duration.text = Utils.XLAT("event_fallen_knight_title");
            }
            else
            {
                m_Duration.text = Utils.FormatTime(0, false, false, true);
            }
        }
    }

    void UpdateUI()
    {
        // Clearing first keeps a repeated UpdateUI from duplicating rows.
        ClearData();

        DB.GveCampData campData = m_Parameter.gveCampData;
        for (int i = 0; i < campData.bossList.Count; ++i)
        {
            GameObject go = Utils.DuplicateGOB(m_ItemPrefab, m_Table.transform);
            go.SetActive(true);

            var data = ConfigManager.inst.DB_GveBoss.GetData(campData.bossList[i].bossId);
            var component = go.GetComponent<GveBossItemRenderer>();
            // Each row gets its boss config, the boss's index within the camp, and the relayout
            // and rally callbacks.
            component.SetData(data, campData.bossList[i].index, OnItemChanged, OnRally);
            m_ItemList.Add(component);
        }

        m_Table.Reposition();
        m_ScrollView.ResetPosition();

        // A jobId of 0 shows the no-boss-killed view and a positive jobId the refresh-cooldown
        // view; a negative jobId shows neither.
        m_NoBossKilled.SetActive(campData.jobId == 0);
        m_RefreshCD.SetActive(campData.jobId > 0);
        m_NoBoss.SetActive(m_ItemList.Count == 0);
    }

    private void ClearData()
    {
        foreach (var item in m_ItemList)
        {
            // Destroy takes effect at the end of the frame, so the row is detached first to stop
            // it counting as a child of the table for the rest of this frame.
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }

    private void OnItemChanged()
    {
        m_Table.repositionNow = true;
        // This hook runs once: it invalidates the scroll panel, removes itself, and sets
        // m_Reposition so Update requests a second layout on the next frame.
        m_Table.onReposition = () =>
        {
            m_ScrollView.panel.Invalidate(true);
            m_Table.onReposition = null;
            m_Reposition = true;
        };
    }

    private void OnRally(int bossIndex)
    {
        GameConfigInfo energyConfig = ConfigManager.inst._DB_GameConfig.GetData("gve_boss_spirit_cost");

        // Without the config entry no spirit check is made, and the energy cost passed on becomes
        // 0.
        if (energyConfig != null && PlayerData.inst.heroData.spirit < energyConfig.ValueInt)
        {
            Utils.ShowException(1200050);
            return;
        }
        // A rally needs a rally building above level 0 and a non-zero alliance id; otherwise the
        // march system is asked for the reason, and its message is shown.
        if (CityManager.inst.GetHighestBuildingLevelFor("war_rally") > 0 && PlayerData.inst.allianceId != 0)
        {
            UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter
            {
                location = m_Parameter.tileData.Location,
                marchType = MarchAllocDlg.MarchType.startGveRally,
                bossIndex = bossIndex,
                energyCost = energyConfig != null ? energyConfig.ValueInt : 0
            }, true, true, true);
        }
        else
        {
            var checkType = GameEngine.Instance.marchSystem.CanRally(m_Parameter.tileData.Location, false);
            UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter
            {
                title = Utils.XLAT("id_uppercase_warning"),
                description = GameEngine.Instance.marchSystem.GetCheckTypeMsg(checkType)
            });
        }
    }

    void Update()
    {
        if (m_Reposition)
        {
            // Cleared before requesting the layout so the second reposition happens only once.
            m_Reposition = false;
            m_Table.repositionNow = true;
        }
    }
}
