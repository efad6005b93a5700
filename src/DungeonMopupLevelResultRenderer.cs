/*
 * Renders the result of one mop-up floor in one table: a floor label, a grid of reward icons and,
 * when a saved battle history exists for the raid's pvp time, a battle entry. Layout happens in
 * two stages. The reward grid's reposition only sets NeedReposition, and Update repositions the
 * outer table in a later frame. Each table reposition invokes the caller's callback.
 */
using UnityEngine;
using DB;
using System.Collections.Generic;
using I2.Loc;

public class DungeonMopupLevelResultRenderer : MonoBehaviour
{
    public UILabel _level;
    public UITable _overallTable;
    public UIGrid _rewardGrid;
    public UIWidget _background;
    public UIWidget _placeHolder;
    public GameObject _itemPrefab;
    public GameObject _pvpPrefab;

    public bool NeedReposition;

    public void SetData(DB.DragonKnightDungeonData.RaidInfo raidInfo, System.Action callback)
    {
        // Both handlers are set before the grid is filled and repositioned below, so the first
        // grid reposition already flags the table for a new layout.
        _rewardGrid.onReposition = delegate{
            NeedReposition = true;
        };
        _overallTable.onReposition = delegate{
            if(callback != null)
            {
                callback();
            }
        };
        _level.text = ScriptLocalization.GetWithPara("dragon_knight_dungeon_floor_num", new Dictionary<string, string>() { { "0", raidInfo.level.ToString() } }, true);
        Dictionary<long, int>.Enumerator enumerator = raidInfo.reward.GetEnumerator();
        while(enumerator.MoveNext())
        {
            GameObject itemGO = Utils.DuplicateGOB(_itemPrefab, _rewardGrid.transform);
            itemGO.SetActive(true);
            DungeonMopupRewardRenderer itemR = itemGO.GetComponent<DungeonMopupRewardRenderer>();
            itemR.SetData(enumerator.Current.Key, enumerator.Current.Value);
        }

        _rewardGrid.Reposition();

        DragonKnightPVPResultPopup.Parameter p = DragonKnightUtils.LoadMopupHistory(raidInfo.pvp_time);
        if(p != null)
        {
            GameObject pvpGO = Utils.DuplicateGOB(_pvpPrefab, _overallTable.transform);
            pvpGO.SetActive(true);
            DungeonMopupPVPRenderer pvpR = pvpGO.GetComponent<DungeonMopupPVPRenderer>();
            pvpR.SetData(p);
        }

        // Detaching and then reattaching the placeholder makes it the last child of the table,
        // after the rewards and any battle entry.
        _placeHolder.transform.parent = null;
        _placeHolder.transform.parent = _overallTable.transform;
        _overallTable.Reposition();
    }

    void Update()
    {
        // The flag is cleared before repositioning, so each grid reposition leads to a single
        // table reposition in Update.
        if(NeedReposition)
        {
            NeedReposition = false;
            _overallTable.Reposition();
        }
    }
}
