/*
 * Lists the configured celebration score conditions in internalId order and shows the player's
 * personal points against the personal maximum. Show rebuilds the list and the status text; Hide
 * returns the rows to the pool. Rows are pooled prefab instances under the table, tracked by
 * position in _itemDict.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;

public class ValhallaCelebrationConditionView : MonoBehaviour
{
    [SerializeField]
    UILabel _labelCurrentCondition;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UITable _table;
    [SerializeField]
    GameObject _itemPrefab;

    Dictionary<int, ValhallaCelebrationConditionSlot> _itemDict = new Dictionary<int, ValhallaCelebrationConditionSlot>();
    GameObjectPool _itemPool = new GameObjectPool();

    public void Show()
    {
        UpdateUI();
    }

    public void Hide()
    {
        ClearData();
    }

    void AddEventHandler()
    {
        // Removing before adding keeps at most one subscription, however often this runs.
        DBManager.inst.DB_UserAllianceCelebration.onDataChanged -= OnUserAllianceCelebrationDataChanged;
        DBManager.inst.DB_UserAllianceCelebration.onDataChanged += OnUserAllianceCelebrationDataChanged;
    }

    void RemoveEventHandler()
    {
        DBManager.inst.DB_UserAllianceCelebration.onDataChanged -= OnUserAllianceCelebrationDataChanged;
    }

    void OnUserAllianceCelebrationDataChanged(UserAllianceCelebrationData celebrationData)
    {
        // Only records for the player's current alliance trigger a rebuild.
        if (celebrationData.AllianceId == PlayerData.inst.allianceId)
        {
            UpdateUI();
        }
    }

    void UpdateUI()
    {
        ClearData();
        var list = ConfigManager.inst.DB_AllianceCelebrationScore.GetInfoList();
        if (list != null)
        {
            // The sort works in place on the list GetInfoList returns, ascending by internalId.
            list.Sort(delegate(ValhallaAllianceCelebrationScoreInfo a, ValhallaAllianceCelebrationScoreInfo b)
            {
                return a.internalId.CompareTo(b.internalId);
            }
                      );
            for (int i = 0; i < list.Count; i++)
            {
                var item = GenerateSlot();
                // Every row but the last keeps its separator line; for example, four conditions
                // give lines on rows 0 to 2.
                item.SetData(list[i].Description, i != (list.Count - 1));
                _itemDict.Add(i, item);
            }
        }
        Reposition();

        // Points default to 0 when the player has no celebration record for this alliance.
        long currentPoint = 0;
        var celebrationContribution = DBManager.inst.DB_UserAllianceCelebration.Get(PlayerData.inst.uid, PlayerData.inst.allianceId);
        if (celebrationContribution != null)
        {
            currentPoint = celebrationContribution.Point;
        }

        // Placeholder 0 takes the player's points and placeholder 1 takes the personal maximum
        // from ValhallaPayload.
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("0", currentPoint.ToString());
        p.Add("1", ValhallaPayload.Instance.MaxPersonalCelebrationContribution.ToString());
        _labelCurrentCondition.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_hero_hall_points_received_status", p, true);
    }

    void ClearData()
    {
        foreach (var pair in _itemDict)
        {
            GameObject go = pair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    ValhallaCelebrationConditionSlot GenerateSlot()
    {
        // The pool is initialised on every call, then a row is added under the table and
        // activated.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        var go = _itemPool.AddChild(_table.gameObject);
        go.SetActive(true);
        var item = go.GetComponent<ValhallaCelebrationConditionSlot>();
        return item;
    }
}
