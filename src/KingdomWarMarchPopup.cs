/*
 * Shows the troops at a tile, or in a given set of marches, as one row per march, with a troop
 * total against capacity and, for tiles that are not cities, a super-defense panel. OnShow copies
 * the Parameter fields, decides whether super-defense applies, subscribes to march, wonder and
 * tower database events, and calls UpdateUI. UpdateUI redraws the title, rebuilds every row from a
 * pooled prefab and shows or hides the super-defense panel. Database events and
 * SuperDefendPayload's refresh handler call back into UpdateUI or Refresh, and a per-second
 * Oscillator tick updates the remaining defense time until it reaches zero. OnHide unsubscribes
 * everything and returns the rows to the pool.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class KingdomWarMarchPopup : Popup
{
    public UILabel panelTitle;
    public UILabel totalTroopsCount;
    public MarchTroopContainer troopPrefab;
    public UIScrollView scrollView;
    public UITable table;
    public GameObject superDefense;
    public GameObject defenseNotActive;
    public GameObject defenseActive;
    public UILabel remainTime;
    public GameObject replaceBtn;

    /// <summary>
    /// Input to OnShow. When tileData is set, the troop map and captain are read from the tile, and
    /// troops and marchCaptainId are ignored. An empty titleKey falls back to a default title.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public TileData tileData;
        public long troopCapacity;
        public long troopCount;
        public long marchCaptainId;
        /// <summary>
        /// Maps a key to a march id that is looked up in DB_March; the entry whose key equals
        /// marchCaptainId is drawn first.
        /// </summary>
        public Dictionary<long, long> troops;
        public string titleKey = string.Empty;
    }

    private string titleKey;
    private TileData tileData;
    private long troopCapacity;
    private long troopCount;
    private Dictionary<long, long> _troops = null;
    private long _marchCaptainId = 0;
    private bool isSuperDefend = false;

    /// <summary>
    /// The rows on screen, keyed like the troop map. ClearData returns each row to itemPool and
    /// empties the dictionary, so a rebuild never hits a duplicate key.
    /// </summary>
    private Dictionary<long, MarchTroopContainer> itemDict = new Dictionary<long, MarchTroopContainer>();
    private GameObjectPool itemPool = new GameObjectPool();

    private Coroutine repositionCoroutine = null;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // If the parameter is of another type, the fields keep their values from the previous
        // show.
        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            titleKey = param.titleKey;
            tileData = param.tileData;
            troopCapacity = param.troopCapacity;
            troopCount = param.troopCount;
            _troops = param.troops;
            _marchCaptainId = param.marchCaptainId;
        }

        // The pool must be initialized before UpdateUI, because CreateItemRenderer draws its rows
        // from it.
        itemPool.Initialize(troopPrefab.gameObject, table.gameObject);
        // Only throne and tower tiles get super-defense; isSuperDefend is reset on every show so
        // it does not carry over from an earlier show of this instance.
        isSuperDefend = false;
        if (tileData != null && tileData.TileType != TileType.City)
        {
            isSuperDefend = true;
        }

        // These subscriptions are removed in OnHide through RemoveEventHandler.
        AddEventHandler();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
        ClearData();
        if(repositionCoroutine != null) Utils.StopCoroutine(repositionCoroutine);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// This runs on show and on every relevant data event, and each call tears down and recreates
    /// all rows.
    /// </summary>
    private void UpdateUI()
    {
        ShowTitleInfo();
        ShowTroopsDetail();
        if(isSuperDefend)
        {
            ShowSuperDefend();
        }
        else
        {
            NGUITools.SetActive(superDefense, false);
        }
    }

    /// <summary>
    /// Passed to each SuperDefendPayload action as its callback; all it does is close this popup.
    /// </summary>
    void OnNotEnoughGoldCallback()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// The three button actions each forward to SuperDefendPayload with false as the first argument
    /// and the close-popup callback.
    /// </summary>
    public void StartSuperDefense()
    {
        SuperDefendPayload.Instance.StartDefense(false, OnNotEnoughGoldCallback);
    }

    public void ReplaceDefenseLeader()
    {
        SuperDefendPayload.Instance.ReplaceDefenseLeader(false, OnNotEnoughGoldCallback);
    }

    public void IncreaseDefenseTime()
    {
        SuperDefendPayload.Instance.IncreaseDefenseTime(false, OnNotEnoughGoldCallback);
    }

    /// <summary>
    /// Refresh calls this repeatedly. Removing OnProcess before adding it keeps at most one
    /// per-second subscription, and the tick is only added while time is left.
    /// </summary>
    private void ShowSuperDefend()
    {
        int left = 0;
        NGUITools.SetActive(superDefense, true);
        left = SuperDefendPayload.Instance.LeftTime;
        RefreshDefenseTime();

        //Add Onsecond
        if (left > 0)
        {
            Oscillator.Instance.secondEvent -= OnProcess;
            Oscillator.Instance.secondEvent += OnProcess;
        }
    }

    /// <summary>
    /// SuperDefendPayload.OnRefreshHandler keeps a reference to Refresh after this object is
    /// destroyed, so this flag turns such a late call into a no-op.
    /// </summary>
    bool _destroy = false;
    void OnDestroy()
    {
        _destroy = true;
    }

    void Refresh()
    {
        if(_destroy)
        {
            return;
        }
        if (isSuperDefend)
        {
            ShowSuperDefend();
        }
        else
        {
            NGUITools.SetActive(superDefense, false);
        }
        foreach (var item in itemDict)
        {
            item.Value.CheckLeader();
        }
    }

    private void OnProcess(int timeStamp)
    {
        RefreshDefenseTime();
    }

    /// <summary>
    /// While time remains, the active panel is shown and the replace button appears only when the
    /// local player is not the payload's owner. At zero, the per-second tick is dropped, the
    /// inactive panel is shown and every row rechecks its leader mark.
    /// </summary>
    private void RefreshDefenseTime()
    {
        int left = SuperDefendPayload.Instance.LeftTime;
        if (left > 0)
        {
            defenseNotActive.gameObject.SetActive(false);
            defenseActive.gameObject.SetActive(true);
            if(SuperDefendPayload.Instance.OwnerId == PlayerData.inst.uid)
            {
                replaceBtn.SetActive(false);
            }
            else
            {
                replaceBtn.SetActive(true);
            }
            remainTime.text = Utils.XLAT("march_mega_rally_time_remaining_status", 0,Utils.FormatTime(left, false, false, true));
        }
        else
        {
            Oscillator.Instance.secondEvent -= OnProcess;

            defenseNotActive.gameObject.SetActive(true);
            defenseActive.gameObject.SetActive(false);
            foreach (var item in itemDict)
            {
                item.Value.CheckLeader();
            }
        }
    }

    private void ShowTitleInfo()
    {
        // An empty or null titleKey falls back to the default troop-details key.
        panelTitle.text = Utils.XLAT(!string.IsNullOrEmpty(titleKey) ? titleKey : "id_uppercase_troop_details");

        // Wonder and tower tiles take CurrentTroopsCount, or 0 when their data is missing, and a
        // city takes the passed troopCount. With no tile, the code sums totalCount over every
        // march in _troops that DB_March still holds; for example, marches of 300 and 500 give
        // 800.
        long currentTroopCount = 0;
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.Wonder:
                    DB.WonderData wonderData = tileData.WonderData;
                    currentTroopCount = wonderData != null ? wonderData.CurrentTroopsCount : 0;
                    break;
                case TileType.WonderTower:
                    DB.WonderTowerData data = tileData.WonderTowerData;
                    currentTroopCount = data != null ? data.CurrentTroopsCount : 0;
                    break;
                case TileType.City:
                    currentTroopCount = troopCount;
                    break;
            }
        }
        else if(_troops != null && _troops.Count > 0)
        {
            var enums = _troops.Values.GetEnumerator();
            while(enums.MoveNext())
            {
                var data = DBManager.inst.DB_March.Get(enums.Current);
                if(data != null)
                {
                    currentTroopCount += data.troopsInfo.totalCount;
                }
            }
        }

        // The displayed count never exceeds capacity. For example, 1500 troops with a capacity of
        // 1200 shows 1200 over 1200.
        currentTroopCount = (long)Mathf.Min(currentTroopCount, troopCapacity);
        totalTroopsCount.text = $"{Utils.FormatThousands(currentTroopCount.ToString())}/{Utils.FormatThousands(troopCapacity.ToString())}";
    }

    private void ShowTroopsDetail()
    {
        // Clearing first keeps itemDict.Add from throwing on keys left over from the previous
        // draw.
        ClearData();

        // This map starts empty for the city case. The wonder and tower cases replace it with
        // their Troops map, or with null when their data is missing.
        Dictionary<long, long> troops = new Dictionary<long, long>();
        long MarchOwnerUid = 0;

        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.Wonder:
                    DB.WonderData wonderData = tileData.WonderData;
                    troops = wonderData != null ? wonderData.Troops : null;
                    MarchOwnerUid = wonderData != null ? wonderData.OWNER_UID : 0;
                    break;
                case TileType.WonderTower:
                    DB.WonderTowerData towerData = tileData.WonderTowerData;
                    troops = towerData != null ? towerData.Troops : null;
                    MarchOwnerUid = towerData != null ? towerData.OWNER_UID : 0;
                    break;
                case TileType.City:
                    // A city lists the reinforcing marches of the tile owner, keyed by ownerUid.
                    // Only the first march from each owner is kept, and MarchOwnerUid stays 0 in
                    // this case.
                    List<MarchData> reinforces = DBManager.inst.DB_March.GetReinforceByUid(tileData.OwnerID);
                    if (reinforces != null)
                    {
                        for (int i = 0; i < reinforces.Count; i++)
                        {
                            if (!troops.ContainsKey(reinforces[i].ownerUid))
                            {
                                troops.Add(reinforces[i].ownerUid, reinforces[i].marchId);
                            }
                        }
                    }
                    break;
            }
        }
        else
        {
            troops = _troops;
            MarchOwnerUid = _marchCaptainId;
        }

        if (troops != null)
        {
            // The captain's row is created first, and the loop below skips the captain's key, so
            // that march appears once and ahead of the others in creation order.
            if(troops.ContainsKey(MarchOwnerUid))
            {
                MarchData data = DBManager.inst.DB_March.Get(troops[MarchOwnerUid]);
                if(data != null)
                {
                    MarchTroopContainer item = CreateItemRenderer(data);
                    itemDict.Add(MarchOwnerUid, item);
                }
            }
            // The loop variable holds a key of the troops map, which in the city case is an owner
            // uid, and the march id is the value.
            foreach (var marchId in troops.Keys)
            {
                if(MarchOwnerUid != marchId)
                {
                    MarchData data = DBManager.inst.DB_March.Get(troops[marchId]);
                    if (data != null)
                    {
                        MarchTroopContainer item = CreateItemRenderer(data);
                        itemDict.Add(marchId, item);
                    }
                }

            }
        }

        // The payload receives the same map, possibly null, together with the tile, and it will
        // call Refresh when it changes.
        SuperDefendPayload.Instance.SetData(troops, tileData);
        SuperDefendPayload.Instance.OnRefreshHandler = Refresh;
        // Repositioning waits until the end of the frame so the new rows are laid out. "this !=
        // null" uses Unity's destroyed-object check, so the call is skipped if the popup has been
        // destroyed by then.
        Utils.ExecuteAtTheEndOfFrame(() =>
        {
            if(this != null) Reposition();
        });
    }

    /// <summary>
    /// Builds the same troop map as ShowTroopsDetail without touching any rows. OnMarchDataChanged
    /// uses it to decide whether a changed march belongs to this popup.
    /// </summary>
    private Dictionary<long, long> GetTroops()
    {
        Dictionary<long, long> troops = new Dictionary<long, long>();
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.Wonder:
                    DB.WonderData wonderData = tileData.WonderData;
                    troops = wonderData != null ? wonderData.Troops : null;
                    break;
                case TileType.WonderTower:
                    DB.WonderTowerData towerData = tileData.WonderTowerData;
                    troops = towerData != null ? towerData.Troops : null;
                    break;
                case TileType.City:
                    List<MarchData> reinforces = DBManager.inst.DB_March.GetReinforceByUid(tileData.OwnerID);
                    if (reinforces != null)
                    {
                        for (int i = 0; i < reinforces.Count; i++)
                        {
                            if (!troops.ContainsKey(reinforces[i].ownerUid))
                            {
                                troops.Add(reinforces[i].ownerUid, reinforces[i].marchId);
                            }
                        }
                    }
                    break;
            }
        }
        else
        {
            troops = _troops;
        }

        return troops;
    }

    /// <summary>
    /// Returns the same captain key as ShowTroopsDetail: the owner uid for a wonder or tower, 0 for
    /// a city, and marchCaptainId when there is no tile.
    /// </summary>
    private long GetMarchCaptainID()
    {
        long MarchOwnerUid = 0;
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.Wonder:
                    DB.WonderData wonderData = tileData.WonderData;
                    MarchOwnerUid = wonderData != null ? wonderData.OWNER_UID : 0;
                    break;
                case TileType.WonderTower:
                    DB.WonderTowerData towerData = tileData.WonderTowerData;
                    MarchOwnerUid = towerData != null ? towerData.OWNER_UID : 0;
                    break;
                case TileType.City:
                    break;
            }
        }
        else
        {
            MarchOwnerUid = _marchCaptainId;
        }

        return MarchOwnerUid;
    }

    /// <summary>
    /// Takes a pooled row under the table, toggles its dragon or no-dragon parts, applies a dragon
    /// skin chosen by march type, and binds the row to the march id.
    /// </summary>
    private MarchTroopContainer CreateItemRenderer(MarchData marchData)
    {
        GameObject child = itemPool.AddChild(table.gameObject);
        child.SetActive(true);
        MarchTroopContainer item = child.GetComponent<MarchTroopContainer>();

        DragonUIInfo dui = child.GetComponentInChildren<DragonUIInfo>();
        // The NoDragon child and the DragonUIInfo are shown in opposite states, depending on
        // withDragon.
        Transform noDragon = child.transform.Find("Table/NoDragon");
        if (noDragon != null)
        {
            NGUITools.SetActive(noDragon.gameObject, !marchData.withDragon);

        }
        if (dui != null)
        {
            NGUITools.SetActive(dui.gameObject, marchData.withDragon);
        }

        if (marchData.withDragon)
        {
            string skinKey = string.Empty;
            // For example, reinforce gives "defend", gve_rally gives "attack_monster", and gather
            // gives "gather". Any type not listed falls back to "attack".
            switch (marchData.type)
            {
                case MarchData.MarchType.gather:
                    skinKey = "gather";
                    break;
                case MarchData.MarchType.rally:
                case MarchData.MarchType.encamp:
				case MarchData.MarchType.city_attack:
                case MarchData.MarchType.encamp_attack:
                case MarchData.MarchType.gather_attack:
                case MarchData.MarchType.wonder_attack:
                case MarchData.MarchType.rally_attack:
                    skinKey = "attack";
                    break;
                case MarchData.MarchType.gve_rally:
                case MarchData.MarchType.monster_attack:
                case MarchData.MarchType.gve_rally_attack:
                case MarchData.MarchType.world_boss_attack:
                    skinKey = "attack_monster";
                    break;
                case MarchData.MarchType.reinforce:
                    skinKey = "defend";
                    break;
                default:
                    skinKey = "attack";
                    break;
            }

            if (dui != null)
            {
                dui.SetDragonOwnerData(marchData.marchId, marchData.dragon.phantomEndTime);
                dui.SetDragon(marchData.dragonId, skinKey, (int)marchData.dragon.tendency, marchData.dragon.level, marchData.dragon.phantomEndTime);
            }
        }

        // The row subscribes to recall events here, and ClearData unsubscribes it before releasing
        // it to the pool.
        item.useTileData = tileData != null;
        item.SetData(TroopType.invalid, marchData.marchId, !marchData.withDragon, true);
        item.onMarchRecalled += OnMarchRecalled;
        item.CheckLeader();

        return item;
    }

    /// <summary>
    /// Each row is cleared and unhooked before it goes back to the pool, so a pooled row cannot
    /// call OnMarchRecalled on this popup.
    /// </summary>
    private void ClearData()
    {
        foreach (var item in itemDict)
        {
            item.Value.Clear();
            item.Value.onMarchRecalled -= OnMarchRecalled;
            var go = item.Value.gameObject;
            go.SetActive(false);
            itemPool.Release(go);
        }
        itemDict.Clear();
        itemPool.Clear();
    }

    private void Reposition()
    {
        scrollView.ResetPosition();
        table.Reposition();
    }

    /// <summary>
    /// Recalling any march type except wonder_reinforce closes the popup.
    /// </summary>
    private void OnMarchRecalled(MarchData.MarchType marchType)
    {
        if (marchType != MarchData.MarchType.wonder_reinforce)
        {
            OnCloseBtnPressed();
        }
    }

    /// <summary>
    /// The removal of any march triggers a full redraw, whether or not that march is shown here.
    /// </summary>
    private void OnMarchDataRemoved()
    {
        UpdateUI();
    }

    /// <summary>
    /// Only a march id present among the map's values triggers a redraw. For example, if the map
    /// holds march ids 7 and 9, a change to march 12 is ignored.
    /// </summary>
    private void OnMarchDataChanged(long marchID)
    {
        Dictionary<long, long> troops = GetTroops();
        if (troops != null && troops.ContainsValue(marchID))
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Any wonder update reacts while the tile is a wonder: zero or fewer troops closes the popup,
    /// and otherwise the popup redraws.
    /// </summary>
    private void OnWonderDataUpdated(DB.WonderData wonderData)
    {
        if (tileData != null && wonderData != null && tileData.TileType == TileType.Wonder)
        {
            if (wonderData.CurrentTroopsCount <= 0)
            {
                OnCloseBtnPressed();
            }
            else
            {
                UpdateUI();
            }
        }
    }

    /// <summary>
    /// This mirrors OnWonderDataUpdated for tower tiles.
    /// </summary>
    private void OnWonderTowerDataUpdated(WonderTowerData wonderTowerData)
    {
        if (tileData != null && wonderTowerData != null && tileData.TileType == TileType.WonderTower)
        {
            if (wonderTowerData.CurrentTroopsCount <= 0)
            {
                OnCloseBtnPressed();
            }
            else
            {
                UpdateUI();
            }
        }
    }

    /// <summary>
    /// Redraws, then asks the payload to show its super-defense toast.
    /// </summary>
    private void OnTileDataUpdate(object data)
    {
        UpdateUI();
		SuperDefendPayload.Instance.ShowSuperDefendToast();
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_March.onDataChanged += OnMarchDataChanged;
        DBManager.inst.DB_March.onDataRemoved += OnMarchDataRemoved;
        DBManager.inst.DB_Wonder.onDataUpdate += OnWonderDataUpdated;
        DBManager.inst.DB_WonderTower.onDataUpdate += OnWonderTowerDataUpdated;

    }

    /// <summary>
    /// This also drops the per-second tick that ShowSuperDefend may have added.
    /// </summary>
    private void RemoveEventHandler()
    {
        DBManager.inst.DB_March.onDataChanged -= OnMarchDataChanged;
        DBManager.inst.DB_March.onDataRemoved -= OnMarchDataRemoved;
        DBManager.inst.DB_Wonder.onDataUpdate -= OnWonderDataUpdated;
        DBManager.inst.DB_WonderTower.onDataUpdate -= OnWonderTowerDataUpdated;

        Oscillator.Instance.secondEvent -= OnProcess;
    }
}
