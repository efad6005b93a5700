/*
 * Lists the alliances the player tracks on the mini map and shows which one is currently tracked.
 * Init keeps a reference to the caller's id list, which UpdateUI later sorts in place, and starts
 * the view collapsed. Expanding builds one pooled slot for each alliance found in the database.
 * Collapsing, or a slot raising its track event, clears those slots again. UpdateMainUI picks the
 * shown alliance, which is the payload's tracked id if it is in the list and otherwise the first
 * id. It writes that alliance's label and asks the payload to load its track; on success the mini
 * map shows the enemy and that alliance becomes the tracked one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AllianceWarMiniMapTrackView : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelTrackingDescription;
    [SerializeField]
    private UISprite _spriteFrame;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private GameObject _itemPrefab;
    /// <summary>
    /// Slots are keyed by their index in the sorted id list, so ids missing from the database leave
    /// gaps in the keys.
    /// </summary>
    private Dictionary<int, AllianceWarMiniMapTrackSlot> _itemDict = new Dictionary<int, AllianceWarMiniMapTrackSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();
    private List<long> _trackedAllianceIdList;
    /// <summary>
    /// Drives the arrow rotation and is read by callers through the property below.
    /// </summary>
    private bool _isAllianceWarMiniMapTrackViewExplanded;

    public bool IsAllianceWarMiniMapTrackViewExplanded
    {
        get { return _isAllianceWarMiniMapTrackViewExplanded; }
    }
    
    public void Init(List<long> trackedAllianceIdList)
    {
        _trackedAllianceIdList = trackedAllianceIdList;
        NGUITools.SetActive(_spriteFrame.gameObject, false);
        NGUITools.SetActive(gameObject, true);
        // UpdateMainUI reads the list's Count without a null check, so Init needs a non-null list.
        UpdateMainUI();
        ClearData();
    }

    public void Show()
    {
        OnExpanded();
    }

    public void Hide()
    {
        OnCollapsed();
    }

    public void OnExpanded()
    {
        NGUITools.SetActive(_spriteFrame.gameObject, true);
        _isAllianceWarMiniMapTrackViewExplanded = true;
        UpdateArrow();
        UpdateUI();
        UpdateMainUI();
    }

    public void OnCollapsed()
    {
        NGUITools.SetActive(_spriteFrame.gameObject, false);
        _isAllianceWarMiniMapTrackViewExplanded = false;
        UpdateArrow();
        UpdateMainUI();
        ClearData();
    }

    private void ClearData()
    {
        foreach (var item in _itemDict)
        {
            // Handlers are detached before a slot goes back to the pool, because UpdateUI
            // subscribes again on every slot it hands out.
            item.Value.OnAllianceTracked -= OnAllianceTracked;
            GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }

        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _grid.repositionNow = true;
        _grid.Reposition();
        _scrollView.ResetPosition();
    }

    private AllianceWarMiniMapTrackSlot GenerateSlot()
    {
        // The pool is set up on each call with the prefab and the grid as parent. The prefab
        // itself stays inactive while each instance is switched on.
        _itemPool.Initialize(_itemPrefab, _grid.gameObject);
        _itemPrefab.SetActive(false);
        GameObject go = _itemPool.AddChild(_grid.gameObject);
        go.SetActive(true);
        AllianceWarMiniMapTrackSlot obj = go.GetComponent<AllianceWarMiniMapTrackSlot>();
        return obj;
    }

    /// <summary>
    /// A null alliance is ignored. Otherwise collapsing refreshes the label, reloads the track
    /// through UpdateMainUI and returns all slots to the pool.
    /// </summary>
    private void OnAllianceTracked(DB.AllianceData oppAllianceData)
    {
        if (oppAllianceData == null)
            return;

        OnCollapsed();
    }

    private void UpdateUI()
    {
        ClearData();
        if (_trackedAllianceIdList != null && _trackedAllianceIdList.Count > 0)
        {
            // Sorts by kingdom, so ids in worlds 12 and 3 end up as 3 then 12. A pair where either
            // alliance is missing from the database compares equal. Because the sort is in place,
            // it also changes which id is the caller's first entry.
            _trackedAllianceIdList.Sort(delegate(long a, long b)
            { 
                DB.AllianceData allianceDataA = DB.DBManager.inst.DB_Alliance.Get(a);
                DB.AllianceData allianceDataB = DB.DBManager.inst.DB_Alliance.Get(b);
                if (allianceDataA != null && allianceDataB != null)
                {
                    return allianceDataA.worldId.CompareTo(allianceDataB.worldId);
                }

                return 0;
            });

            long shownAllianceId = AllianceWarPayload.Instance.GetTrackedAllianceId();
            // If the payload tracks id 7 and 7 is in the list, 7 is shown; otherwise the first id
            // after sorting is shown.
            long defaultShowAllianceId = _trackedAllianceIdList.Contains(shownAllianceId) ? shownAllianceId : _trackedAllianceIdList[0];
            for (int i = 0; i < _trackedAllianceIdList.Count; i++)
            {
                DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(_trackedAllianceIdList[i]);
                if (allianceData != null)
                {
                    AllianceWarMiniMapTrackSlot slot = GenerateSlot();
                    // The second argument marks the slot whose alliance is the shown one.
                    slot.SetData(allianceData, defaultShowAllianceId == allianceData.allianceId);
                    slot.OnAllianceTracked += OnAllianceTracked;
                    _itemDict.Add(i, slot);
                }
            }
        }
        
        Reposition();
    }

    private void UpdateMainUI()
    {
        if (_trackedAllianceIdList.Count <= 0)
        {
            _labelTrackingDescription.text = Utils.XLAT("alliance_warfare_no_tracking_yet_description");
        }
        else
        {
            long shownAllianceId = AllianceWarPayload.Instance.GetTrackedAllianceId();
            long defaultShowAllianceId = _trackedAllianceIdList.Contains(shownAllianceId) ? shownAllianceId : _trackedAllianceIdList[0];
            DB.AllianceData tracedAllianceData = DB.DBManager.inst.DB_Alliance.Get(defaultShowAllianceId);
            if (tracedAllianceData != null)
            {
                // For world 5, acronym ABC and name Foo, this produces "K5.(ABC)Foo".
                _labelTrackingDescription.text = string.Format("K{0}.({1}){2}", tracedAllianceData.worldId, tracedAllianceData.allianceAcronym, tracedAllianceData.allianceName);
            }
            else
            {
                _labelTrackingDescription.text = Utils.XLAT("alliance_warfare_no_tracking_yet_description");
            }

            // LoadTrack is requested once for every entry equal to the shown id.
            foreach(long allianceId in _trackedAllianceIdList)
            {
                if (allianceId == defaultShowAllianceId)
                {
                    AllianceWarPayload.Instance.LoadTrack(defaultShowAllianceId, (bool ret, object data) => {
                        // Unity's overloaded null check makes the callback do nothing once this
                        // view's object has been destroyed.
                        if (ret && this != null)
                        {
                            MiniMapSystem.Instance.ShowAllianceWarEnemy();
                            AllianceWarPayload.Instance.SetTrackedAlliance(defaultShowAllianceId);
                        } 
                    });
                }
            }
        }
    }

    private void UpdateArrow()
    {
        // The arrow child is turned -90 degrees about z when expanded and back to 0 when
        // collapsed. If the child is absent, nothing happens.
        Transform trans = transform.FindChild("Tracking/arrow");
        if ((bool)trans)
            trans.localRotation = Quaternion.Euler(0f, 0f, (_isAllianceWarMiniMapTrackViewExplanded ? -90f : 0f));
    }
}
