/*
 * Lists each level result from the last raid, highest level first, one renderer per entry.
 * Renderers ask for a relayout through OnReposition, which only sets a flag. LateUpdate turns that
 * flag into a single table reposition per frame, however many entries asked for one. Closing
 * clears the local raid history and tells the server the raid info has been read.
 */
using DB;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class DungeonMopupCompletePopup : Popup
{
    public GameObject _levelPrefab;
    public UITable _levelTable;
    public UIScrollView _levelScrollView;
    public bool NeedReposition;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        DragonKnightUtils.ClearMopupHistory();
        MessageHub.inst.GetPortByAction("DragonKnight:tagReadRaidInfo").SendRequest(null, null, true);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void UpdateUI()
    {
        DragonKnightDungeonData data = DragonKnightUtils.GetDungeonData();
        List<DragonKnightDungeonData.RaidInfo> mopupInfoList = data.RaidInfoList;
        // Sorts the dungeon data's own list in place, highest level first. Example: levels 3, 5, 4
        // become 5, 4, 3.
        mopupInfoList.Sort((x, y) => y.level - x.level);
        for (int i = 0; i < mopupInfoList.Count; i++)
        {
            GameObject obj = Utils.DuplicateGOB(_levelPrefab, _levelTable.transform);
            obj.SetActive(true);
            DungeonMopupLevelResultRenderer renderer = obj.GetComponent<DungeonMopupLevelResultRenderer>();
            renderer.SetData(mopupInfoList[i], OnReposition);
        }
        _levelTable.Reposition();
        _levelScrollView.ResetPosition();
    }

    private void OnReposition()
    {
        NeedReposition = true;
    }

    /// <summary>
    /// Any number of requests in the same frame lead to only one repositionNow.
    /// </summary>
    private void LateUpdate()
    {
        if (NeedReposition)
        {
            NeedReposition = false;
            _levelTable.repositionNow = true;
        }
    }
}
