/*
 * Builds the scrolling list of reinforcement rows for an alliance fortress and drives its
 * super-defense panel. SetData destroys the old rows, then creates one row per march id that
 * AllianceBuildUtils returns for the fortress. It may also add one trailing empty row for joining.
 * The super-defense state is read from the shared SuperDefendPayload singleton. That singleton
 * calls back into Refresh through OnRefreshHandler. While defense time remains, OnProcess is
 * subscribed to Oscillator's per-second event and updates the countdown until it reaches zero.
 * Clear removes the rows, the tick subscription and the payload callback, so a rebuild or teardown
 * leaves no stale handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AllianceFortressSlotContainer : MonoBehaviour
{
    public AllianceFortressSlotItem itemPrefab;
    public UIScrollView scroll;
    public UITable tabel;

    /// <summary>
    /// Fortress record from the last SetData call. IsMyFortress and the super-defense code read it,
    /// so they need SetData to have run first.
    /// </summary>
    private DB.AllianceFortressData afd;

    public GameObject superDefense;
    public GameObject defenseNotActive;
    public GameObject defenseActive;

    public UILabel remainTime;

    public GameObject leaderBtn;

    private TileData _tileData;

    private List<AllianceFortressSlotItem> items = new List<AllianceFortressSlotItem>();
    /// <summary>
    /// Receives only the trailing join row that SetData adds. GetEmptyItem takes rows from here in
    /// first-in, first-out order.
    /// </summary>
    private Queue<AllianceFortressSlotItem> emptyItems = new Queue<AllianceFortressSlotItem>();

    /// <summary>
    /// Set in OnDestroy so a payload callback that arrives after this object is destroyed does not
    /// touch its UI.
    /// </summary>
    private bool _destroy;

    /// <summary>
    /// Rows are numbered from 1. For example, two marches where the first belongs to the player's
    /// alliance give rows 1 and 2, plus an empty join row 3. If the fortress belongs to another
    /// alliance, rows appear only when the first march is from the player's alliance, and no join
    /// row is added.
    /// </summary>
    public void SetData(DB.AllianceFortressData afd, TileData titleData)
    {
        this.afd = afd;
        _tileData = titleData;

        // Must run before any row is built, otherwise the old rows would remain next to the new
        // ones.
        Clear();
        UpdateSuperDefend();

        if (IsMyFortress())
        {
            List<long> slot = AllianceBuildUtils.GetSlotData(afd);
            int index = 0;

            for (int i = 0; i < slot.Count; i++)
            {
                index++;
                AllianceFortressSlotItem item = GetItem();

                // Has to be assigned before item.SetData, because SetData copies this delegate
                // into the joined sub-item at that moment.
                item.OnOpenCallBackDelegate = OnOpenHandler;

                item.SetData(index, slot[i], afd.State);
                items.Add(item);
            }

            // A join row is offered when the slot list is empty or when its first march belongs to
            // the player's alliance.
            bool isCanEmpty = false;
            if (slot.Count > 0)
            {
                var first = DB.DBManager.inst.DB_March.Get(slot[0]);
                if(first.ownerAllianceId == PlayerData.inst.allianceId)
                {
                    isCanEmpty = true;
                }
            }
            else
            {
                isCanEmpty = true;
            }

            if(isCanEmpty)
            {
                index++;
                AllianceFortressSlotItem empItem = GetItem();
                empItem.Empty(index, 0);
                items.Add(empItem);
                emptyItems.Enqueue(empItem);
            }
        }
        else
        {
            List<long> slot = AllianceBuildUtils.GetSlotData(afd);
            if (slot.Count == 0)
                return;

            DB.MarchData marchData = DB.DBManager.inst.DB_March.Get(slot[0]);
            int index = 0;

            if (marchData.ownerAllianceId == PlayerData.inst.allianceId)
            {
                for (int i = 0; i < slot.Count; i++)
                {
                    index++;
                    AllianceFortressSlotItem item = GetItem();

                    item.OnOpenCallBackDelegate = OnOpenHandler;

                    item.SetData(index, slot[i], afd.State);
                    items.Add(item);
                }
            }
        }

        tabel.Reposition();
        // Resets the scroll view after a short delay instead of right away, so it runs after the
        // table has been repositioned.
        Utils.ExecuteInSecs(0.01f, () =>
         {
             scroll.ResetPosition();
         });

    }



    /// <summary>
    /// Does nothing when there is no tile data. Otherwise it loads the payload and shows the
    /// countdown. Removing OnProcess before adding it keeps at most one subscription. For another
    /// alliance's fortress it hides both state panels, overriding what RefreshDefenseTime just set.
    /// </summary>
    private void UpdateSuperDefend()
    {
        int leftTime = 0;
        if (_tileData != null)
        {
            NGUITools.SetActive(superDefense, true);

            SuperDefendPayload.Instance.SetData(afd, _tileData, false);

            leftTime = SuperDefendPayload.Instance.LeftTime;

            SuperDefendPayload.Instance.OnRefreshHandler = Refresh;

            RefreshDefenseTime();

            if (leftTime > 0)
            {
                if (afd.OwnerAllianceID == PlayerData.inst.allianceId)
                {
                    Oscillator.Instance.secondEvent -= OnProcess;
                    Oscillator.Instance.secondEvent += OnProcess;
                }
                else
                {
                    defenseNotActive.gameObject.SetActive(false);
                    defenseActive.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs every second while defense is active. When time runs out it stops ticking, shows the
    /// inactive panel and has every row recheck its leader. The leader button is hidden only for
    /// the player who owns the defense.
    /// </summary>
    private void RefreshDefenseTime()
    {
        int leftTime = SuperDefendPayload.Instance.LeftTime;
        if (leftTime > 0)
        {
            defenseNotActive.gameObject.SetActive(false);
            defenseActive.gameObject.SetActive(true);

            if (SuperDefendPayload.Instance.OwnerId == PlayerData.inst.uid)
            {
                leaderBtn.SetActive(false);
            }
            else
            {
                leaderBtn.SetActive(true);
            }

            remainTime.text = Utils.XLAT("march_mega_rally_time_remaining_status", 0, Utils.FormatTime(leftTime, false, false, true));
        }
        else
        {
            Oscillator.Instance.secondEvent -= OnProcess;

            defenseNotActive.gameObject.SetActive(true);
            defenseActive.gameObject.SetActive(false);

            for (int i = 0; i < items.Count; i++)
            {
                AllianceFortressSlotItem item = items[i];
                item.CheckLeader();
            }
        }
    }

    private void OnProcess(int timeStamp)
    {
        RefreshDefenseTime();
    }

    private void OnDestroy()
    {
        _destroy = true;
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnProcess;
        }
    }

    /// <summary>
    /// Called by SuperDefendPayload. Unlike UpdateSuperDefend, it subscribes to the tick for any
    /// alliance and hides the panel when there is no tile data.
    /// </summary>
    private void Refresh()
    {
        if (_destroy)
            return;

        int leftTime = 0;
        if (_tileData != null)
        {
            NGUITools.SetActive(superDefense, true);
            leftTime = SuperDefendPayload.Instance.LeftTime;
            RefreshDefenseTime();

            if (leftTime > 0)
            {
                Oscillator.Instance.secondEvent -= OnProcess;
                Oscillator.Instance.secondEvent += OnProcess;
            }
        }
        else
        {
            NGUITools.SetActive(superDefense, false);
        }

        for (int i = 0; i < items.Count; i++)
        {
            AllianceFortressSlotItem item = items[i];
            item.CheckLeader();
        }
    }

    public void StartSuperDefense()
    {
        SuperDefendPayload.Instance.StartDefense(false, null);
    }

    public void ReplaceDefenseLeader()
    {
        SuperDefendPayload.Instance.ReplaceDefenseLeader(false, null);
    }

    public void IncreaseDefenseTime()
    {
        SuperDefendPayload.Instance.IncreaseDefenseTime(false, null);
    }

    private bool IsMyFortress()
    {
        if (PlayerData.inst.allianceId == afd.allianceId)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// An OwnerAllianceID of 0 falls back to comparing the fortress's allianceId with the player's
    /// alliance.
    /// </summary>
    private bool IsMyOwnedFortress()
    {
        if(afd.OwnerAllianceID == 0)
        {
            return IsMyFortress();
        }

        if(PlayerData.inst.allianceId == afd.OwnerAllianceID)
        {
            return true;
        }

        return false;
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += RefreshUI;
    }

    private void OnMarchDataChanged(long rally_id)
    {
    }

    /// <summary>
    /// Refreshes each row once per second, but only after AddEventHandler has subscribed it.
    /// </summary>
    private void RefreshUI(int time)
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].Refresh();
        }
    }

    private void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= RefreshUI;
        }
        
    }

    /// <summary>
    /// Given to every joined row so the table lays out again when a row opens or changes size.
    /// </summary>
    void OnOpenHandler()
    {
        tabel.repositionNow = true;
        tabel.Reposition();
    }

    private AllianceFortressSlotItem GetEmptyItem()
    {
        if(emptyItems.Count > 0)
        {
            return emptyItems.Dequeue();
        }

        return null;
    }

    /// <summary>
    /// The template is deactivated before it is copied, so the copy starts inactive. The copy is
    /// activated after its component has been fetched, and the template itself stays hidden.
    /// </summary>
    private AllianceFortressSlotItem GetItem()
    {
        NGUITools.SetActive(itemPrefab.gameObject, false);

        GameObject item = Utils.DuplicateGOB(itemPrefab.gameObject, tabel.transform);

        AllianceFortressSlotItem slotItem = item.GetComponent<AllianceFortressSlotItem>();
        NGUITools.SetActive(item, true);

        return slotItem;
    }

    public void Clear()
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].Clear();

            NGUITools.SetActive(items[i].gameObject, false);
            // Unity's Destroy is deferred to the end of the frame. Detaching the row first stops a
            // Reposition in the same frame from still laying it out.
            items[i].transform.parent = null;
            UnityEngine.Object.Destroy(items[i].gameObject);
        }

        Oscillator.Instance.secondEvent -= OnProcess;

        SuperDefendPayload.Instance.OnRefreshHandler = null;
        items.Clear();
    }
}
