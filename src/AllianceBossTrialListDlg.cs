/*
 * On show, both templates are hidden, the boss list is filled from the config table with the first
 * boss selected, and the history is requested. On hide, all cloned rows are destroyed. Each boss
 * row maps to its config info, and the selection drives the label and the summon button. Both
 * server replies first check that the dialog still exists and is shown before touching the UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The bosses the alliance portal can summon ("Alliance/AllianceBossTrialListDlg"), opened once the
/// portal's energy is full: pick a boss and summon it ("Alliance:summonBoss"). Below, the portal's
/// summon history ("alliance:loadAllianceBossHistory": a list of {"time", "user_name", "boss_id"}).
/// </summary>
public class AllianceBossTrialListDlg : Dialog
{
    public UIScrollView bossScrollView;
    public UIGrid bossGrid;
    /// <summary>Boss row template: "Lv.N name"; a tap selects the boss.</summary>
    public UILabel bossTemplate;
    public UILabel selectedBossLabel;
    public UIButton summonButton;
    public UIScrollView historyScrollView;
    public UIGrid historyGrid;
    public AllianceBossHistoryItemRenderer historyTemplate;

    /// <summary>
    /// Keyed by the cloned row, so a click finds its boss through the clicked object; ClearBosses
    /// destroys exactly these keys.
    /// </summary>
    private readonly Dictionary<GameObject, AllianceBossInfo> _bossRows = new Dictionary<GameObject, AllianceBossInfo>();
    private readonly List<GameObject> _historyRows = new List<GameObject>();
    private AllianceBossInfo _selected;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The templates stay hidden inside their grids; each clone is switched on explicitly after
        // AddChild.
        bossTemplate.gameObject.SetActive(false);
        historyTemplate.gameObject.SetActive(false);
        ShowBosses();
        LoadHistory();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearBosses();
        ClearHistory();
    }

    private void ShowBosses()
    {
        ClearBosses();
        List<AllianceBossInfo> bosses = ConfigManager.inst.DB_AllianceBoss.GetAllianceBossInfoList();
        for (int i = 0; i < bosses.Count; i++)
        {
            GameObject go = NGUITools.AddChild(bossGrid.gameObject, bossTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<UILabel>().text = string.Format("Lv.{0} {1}", bosses[i].bossLevel, Utils.XLAT(bosses[i].name));
            UIEventListener.Get(go).onClick = OnBossRowClick;
            _bossRows.Add(go, bosses[i]);
        }
        // The first boss is preselected. With an empty table the selection is null, the label is
        // empty and summoning is off.
        Select(bosses.Count > 0 ? bosses[0] : null);
        bossGrid.Reposition();
        bossScrollView.ResetPosition();
    }

    private void OnBossRowClick(GameObject go)
    {
        AllianceBossInfo info;
        if (_bossRows.TryGetValue(go, out info))
        {
            Select(info);
        }
    }

    private void Select(AllianceBossInfo info)
    {
        _selected = info;
        selectedBossLabel.text = info != null ? string.Format("Lv.{0} {1}", info.bossLevel, Utils.XLAT(info.name)) : string.Empty;
        // Summoning needs both a boss and the CAN_ACTIVATE portal state. The state is read only
        // here, at selection time.
        summonButton.isEnabled = info != null
            && AllianceBuildUtils.GetAlliancePortalBossSummonState() == AlliancePortalData.BossSummonState.CAN_ACTIVATE;
    }

    /// <summary>
    /// After the summon the portal is open for rallies, which the portal dialog below shows.
    /// </summary>
    public void OnSummonClick()
    {
        if (_selected == null)
            return;
        // The button is off while the request runs, so a second tap cannot send another summon.
        summonButton.isEnabled = false;
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        postData["boss_id"] = _selected.internalId;
        MessageHub.inst.GetPortByAction("Alliance:summonBoss").SendRequest(postData, (bool ret, object data) =>
        {
            // The reply can arrive after the dialog was hidden or destroyed; Unity's null check
            // covers the destroyed case.
            if (this == null || !IsShown)
                return;
            if (ret)
            {
                UIManager.inst.BackToPreDlg(null, null);
            }
            else
            {
                // On failure, selecting the same boss again re-reads the portal state and restores
                // the button if summoning is still possible.
                Select(_selected);
            }
        }, true);
    }

    private void LoadHistory()
    {
        // Old rows go before the request, and the reply clears again, so it always builds on an
        // empty grid.
        ClearHistory();
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        MessageHub.inst.GetPortByAction("alliance:loadAllianceBossHistory").SendRequest(postData, (bool ret, object data) =>
        {
            // A failed reply leaves the history empty.
            if (!ret || this == null || !IsShown)
                return;
            ClearHistory();
            ArrayList list = data as ArrayList;
            if (list != null)
            {
                foreach (object entry in list)
                {
                    Hashtable row = entry as Hashtable;
                    if (row == null)
                        continue;
                    long time = 0;
                    long bossId = 0;
                    string userName = string.Empty;
                    DatabaseTools.UpdateData(row, "time", ref time);
                    DatabaseTools.UpdateData(row, "user_name", ref userName);
                    DatabaseTools.UpdateData(row, "boss_id", ref bossId);
                    // An unknown boss id still gets a row, shown with an empty name.
                    AllianceBossInfo info = ConfigManager.inst.DB_AllianceBoss.Get(bossId);
                    GameObject go = NGUITools.AddChild(historyGrid.gameObject, historyTemplate.gameObject);
                    go.SetActive(true);
                    go.GetComponent<AllianceBossHistoryItemRenderer>().SetData(time, userName, info != null ? info.name : string.Empty);
                    _historyRows.Add(go);
                }
            }
            historyGrid.Reposition();
            historyScrollView.ResetPosition();
        }, true);
    }

    private void ClearBosses()
    {
        foreach (GameObject go in _bossRows.Keys)
        {
            go.SetActive(false);
            // Destroy takes effect at the end of the frame, so the row is hidden first to vanish
            // at once.
            Object.Destroy(go);
        }
        _bossRows.Clear();
        // Clearing the boss rows also drops the selection, so a stale boss cannot be summoned.
        _selected = null;
    }

    private void ClearHistory()
    {
        for (int i = 0; i < _historyRows.Count; i++)
        {
            _historyRows[i].SetActive(false);
            Object.Destroy(_historyRows[i]);
        }
        _historyRows.Clear();
    }
}
