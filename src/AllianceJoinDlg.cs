/*
 * Lists alliances for a player without one. OnShow clears the search and requests the recommended
 * list; a search replaces it with the results. Both replies go through OnListLoaded, which
 * rebuilds at most MAX_ROWS rows and maps each row to its alliance. The selection is a row object,
 * resolved through that map, and the join and view buttons follow it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// Finding an alliance for a player without one ("Alliance/AllianceJoinDlg"): the alliances the
/// server recommends ("Alliance:recommendAllianceList") or those matching a search
/// ("Alliance:searchAllianceByUser", three characters or more). A tapped row is selected; the
/// player may join it, look at its details or create an alliance instead.
/// </summary>
public class AllianceJoinDlg : Dialog
{
    /// <summary>
    /// Example: a reply of 35 usable entries shows the first 20. Skipped entries do not count
    /// toward the limit.
    /// </summary>
    private const int MAX_ROWS = 20;

    public UIInput searchInput;
    public UIButton searchButton;
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>Row template: "[tag]name  members/limit"; a tap selects the alliance.</summary>
    public UILabel rowTemplate;
    public UILabel emptyTip;
    public UIButton joinButton;
    public UIButton viewButton;

    private readonly Dictionary<GameObject, AllianceSearchItemData> _rows = new Dictionary<GameObject, AllianceSearchItemData>();
    private GameObject _selectedRow;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        rowTemplate.gameObject.SetActive(false);
        searchInput.value = string.Empty;
        searchButton.isEnabled = false;
        LoadRecommended();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    public void OnSearchInputChanged()
    {
        // Fewer than three characters keeps the button disabled; OnSearchClick itself does not
        // check the length.
        searchButton.isEnabled = searchInput.value.Length >= 3;
    }

    public void OnSearchClick()
    {
        Hashtable postData = new Hashtable();
        postData["context"] = searchInput.value;
        MessageHub.inst.GetPortByAction("Alliance:searchAllianceByUser").SendRequest(postData, OnListLoaded, true);
    }

    private void LoadRecommended()
    {
        ClearRows();
        Hashtable postData = new Hashtable();
        // The recommendation request carries the player's alliance language.
        postData["lang"] = Language.Instance.GetAllianceLanguage();
        MessageHub.inst.GetPortByAction("Alliance:recommendAllianceList").SendRequest(postData, OnListLoaded, true);
    }

    private void OnListLoaded(bool ret, object data)
    {
        // A reply that comes after the dialog was hidden is ignored.
        if (this == null || !IsShown)
            return;
        // A failed reply still clears the rows, so the empty tip shows.
        ClearRows();
        ArrayList list = data as ArrayList;
        if (ret && list != null)
        {
            for (int i = 0; i < list.Count && _rows.Count < MAX_ROWS; i++)
            {
                Hashtable entry = list[i] as Hashtable;
                if (entry == null)
                    continue;
                AllianceSearchItemData item = new AllianceSearchItemData();
                item.Decode(entry);
                // Entries that decode to alliance id 0 are skipped.
                if (item.allianceID == 0)
                    continue;
                GameObject go = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
                go.SetActive(true);
                go.GetComponent<UILabel>().text = string.Format("[{0}]{1}  {2}/{3}", item.tag, item.name, item.memberCount, item.memberLimit);
                UIEventListener.Get(go).onClick = OnRowClick;
                _rows.Add(go, item);
            }
        }
        emptyTip.gameObject.SetActive(_rows.Count == 0);
        grid.Reposition();
        scrollView.ResetPosition();
        UpdateButtons();
    }

    private void OnRowClick(GameObject go)
    {
        _selectedRow = go;
        foreach (KeyValuePair<GameObject, AllianceSearchItemData> pair in _rows)
        {
            // The selected row turns green and all others white.
            pair.Key.GetComponent<UILabel>().color = pair.Key == go ? Color.green : Color.white;
        }
        UpdateButtons();
    }

    private AllianceSearchItemData Selected
    {
        get
        {
            AllianceSearchItemData item;
            // ClearRows resets _selectedRow, so after a reload nothing stays selected until the
            // next tap.
            return _selectedRow != null && _rows.TryGetValue(_selectedRow, out item) ? item : null;
        }
    }

    private void UpdateButtons()
    {
        joinButton.isEnabled = Selected != null;
        viewButton.isEnabled = Selected != null;
    }

    /// <summary>
    /// After joining, the dialogs close and a toast names the new alliance.
    /// </summary>
    public void OnJoinClick()
    {
        AllianceSearchItemData item = Selected;
        if (item == null)
            return;
        // The button is off while the request runs; on failure UpdateButtons turns it back on if a
        // row is still selected.
        joinButton.isEnabled = false;
        AllianceManager.Instance.JoinAlliance(item.allianceID, (bool ret, object data) =>
        {
            if (ret)
            {
                AllianceData allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
                Dictionary<string, string> para = new Dictionary<string, string>();
                // The name comes from the alliance table after the join, or the searched name when
                // the table has no entry.
                para["Alliance_Name"] = allianceData != null ? allianceData.allianceName : item.name;
                ToastManager.Instance.AddToast("BASIC_TOAST", new ToastArgs(ConfigManager.inst.DB_Toast.GetData("toast_alliance_join"), para));
                UIManager.inst.CloseDlg(null);
            }
            else if (this != null && IsShown)
            {
                UpdateButtons();
            }
        });
    }

    /// <summary>
    /// Loads the alliance's details, then opens its page with the apply/join choice.
    /// </summary>
    public void OnViewClick()
    {
        AllianceSearchItemData item = Selected;
        if (item == null)
            return;
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = item.allianceID;
        MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                AllianceJoinAndApplyDialog.Parameter param = new AllianceJoinAndApplyDialog.Parameter();
                // The alliance is read from the table after the detail request. View mode is set
                // when the player is already in an alliance.
                param.allianceData = DBManager.inst.DB_Alliance.Get(item.allianceID);
                param.justView = PlayerData.inst.allianceId > 0;
                UIManager.inst.OpenDlg("Alliance/AllianceJoinAndApplyDialog", param, true, true, true);
            }
        }, true);
    }

    public void OnCreateClick()
    {
        UIManager.inst.OpenPopup("Alliance/AllianceCreatePopup", null);
    }

    private void ClearRows()
    {
        foreach (GameObject go in _rows.Keys)
        {
            go.SetActive(false);
            // Hidden first because Destroy takes effect only at the end of the frame.
            Object.Destroy(go);
        }
        _rows.Clear();
        _selectedRow = null;
    }
}
