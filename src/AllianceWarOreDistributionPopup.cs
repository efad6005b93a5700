/*
 * Popup that lists the alliances in the war, ranked by ore, and shows each ore building of the
 * selected alliance. OnShow gathers static building info, sets up pools, subscribes to fortress
 * and temple changes and requests the score rank. The reply fills and sorts the alliance list,
 * then selects the alliance named in the parameter or the first one. Selecting an alliance
 * requests its group ore info, builds an AllianceWarOreModel and redraws the building rows, which
 * later data changes also redraw. A coordinate click either jumps to a tile in the player's
 * kingdom or offers a teleport confirmation.
 */
using DB;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceWarOreDistributionPopup : Popup
{
    /// <summary>
    /// The alliance whose buildings are shown; set by SelectAlliance and read when a teleport is
    /// confirmed.
    /// </summary>
    AllianceWarRankItemData currentAllianceData;
    /// <summary>
    /// Stays null until the first group ore reply arrives, so the data-change handlers skip redraws
    /// before then.
    /// </summary>
    AllianceWarOreModel oreDistData;

    GameObjectPool poolAllianceItem = new GameObjectPool();
    GameObjectPool poolBuildingItem = new GameObjectPool();

    List<AllianceWarOreAllianceItem> allianceItemList = new List<AllianceWarOreAllianceItem>();
    List<AllianceWarOreBuildingItem> buildingItemList = new List<AllianceWarOreBuildingItem>();

    List<AllianceWarRankItemData> allianceDataList = new List<AllianceWarRankItemData>();

    /// <summary>
    /// Building categories whose static info is appended to buildingInfoList in this order; the
    /// building rows follow the same order.
    /// </summary>
    List<int> BUILDING_CATEGORIES = new List<int>() { 0, 9, 1 };

    List<AllianceBuildingStaticInfo> buildingInfoList = new List<AllianceBuildingStaticInfo>();

    public class Parameter : Popup.PopupParameter
    {
        public long SelectAllianceID = 0;
    }

    [SerializeField]
    Panel panel;

    [Serializable]
    class Panel
    {
        public AllianceWarOreAllianceItem AllianceItemTemplate;
        public UIScrollView ScrollViewAlliance;
        public UIGrid GridAlliance;
        public AllianceWarOreBuildingItem BuildingItemTemplate;
        public UIScrollView ScrollViewBuilding;
        public UIGrid GridBuilding;
        /// <summary>
        /// Scale applied to each building row when it is taken from the pool.
        /// </summary>
        public float BuildingItemScaleFactor = 0.6f;
    }

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;

        foreach (var category in BUILDING_CATEGORIES)
        {
            var infoList = ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings(category);
            buildingInfoList.AddRange(infoList);
        }

        poolAllianceItem.Initialize(panel.AllianceItemTemplate.gameObject, panel.GridAlliance.gameObject);
        poolBuildingItem.Initialize(panel.BuildingItemTemplate.gameObject, panel.GridBuilding.gameObject);

        DBManager.inst.DB_AllianceFortress.onDataChanged += OnFortressDataChanged;
        DBManager.inst.DB_AllianceTemple.onDataChanged += OnTempleDataChanged;

        RequestManager.inst.SendRequest("AC:getScoreRank", new Hashtable(), (bool result, object orgData) => {

            // this == null is Unity's check for a destroyed popup; a failed request leaves the
            // list as it was.
            if (this == null || !result)
            {
                return;
            }
            allianceDataList.Clear();
            var hashtable = (orgData as Hashtable);
            var rankList = new ArrayList();
            DatabaseTools.UpdateData(hashtable, "rank", ref rankList);
            // Falls back to the first alliance when the parameter is absent or matches nothing.
            int selectIndex = 0;
            for (int i = 0; i < rankList.Count; ++i)
            {
                var rankData = rankList[i] as Hashtable;
                AllianceWarRankItemData itemData = new AllianceWarRankItemData();
                itemData.Decode(rankData);
                allianceDataList.Add(itemData);
            }

            // An empty rank returns before any row is built, which keeps SelectAlliance from
            // indexing an empty list.
            if (allianceDataList.Count <= 0)
                return;

            // Sorts by ore in descending order, with ties broken by descending score; for example,
            // ore 500 comes before ore 300.
            allianceDataList.Sort((rankA, rankB) => {
                if (rankA.Ore != rankB.Ore)
                    return (int)(rankB.Ore - rankA.Ore);
                return (int)(rankB.Score - rankA.Score);
            });

            // The match is searched after sorting, so the index points into the sorted order used
            // for the rows.
            for (int i = 0; i < allianceDataList.Count; ++i)
            {
                var item = allianceDataList[i];
                if(param != null && item.AllianceId == param.SelectAllianceID)
                {
                    selectIndex = i;
                }
            }

            UpdateAlliance();
            SelectAlliance(selectIndex);
        });
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        DBManager.inst.DB_AllianceFortress.onDataChanged -= OnFortressDataChanged;
        DBManager.inst.DB_AllianceTemple.onDataChanged -= OnTempleDataChanged;

        foreach (var item in allianceItemList)
        {
            UIEventListener.Get(item.gameObject).onClick = null;
            item.Dispose();
        }
        foreach (var item in buildingItemList)
        {
            UIEventListener.Get(item.gameObject).onClick = null;
            item.Dispose();
        }

        poolAllianceItem.Clear();
        poolBuildingItem.Clear();
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    void OnCoordClick(Coordinate coord)
    {
        // A target in the player's own kingdom closes the popup and navigates straight to the
        // tile.
        if (coord.K == PlayerData.inst.CityData.Location.K)
        {
            UIManager.inst.ClosePopup(ID);
            LPTile dest = new LPTile();
            dest.k = coord.K;
            dest.x = coord.X;
            dest.y = coord.Y;
            LinkerHub.Instance.LHGotoTile(dest);
        }
        else
        {
            // Targets in other kingdoms need the war to be open; otherwise only a toast is shown.
            var state = ActivityManager.Intance.allianceWar.GetAllianceWarState();
            if (state != AllianceWarActivityData.AllianceWarState.Opened)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_not_open"));
            }
            else
            {
                MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
                param.title = ScriptLocalization.Get("id_uppercase_warning", true);
                param.content = ScriptLocalization.Get("alliance_war_cannot_teleport_description", true);
                param.yes = ScriptLocalization.Get("id_uppercase_teleport", true);
                param.no = ScriptLocalization.Get("id_uppercase_no", true);
                param.yesCallback = () =>
                {
                    UIManager.inst.ClosePopup(ID);

                    // A target outside the user's world_id first fetches an invade position for
                    // this player and the selected alliance, then moves to the coordinate; a
                    // target in that world uses GotoBack instead.
                    if (coord.K != PlayerData.inst.userData.world_id)
                    {
                        AllianceWarPayload.Instance.GetInvadePosition(PlayerData.inst.userData.uid, currentAllianceData.AllianceId, (ret, position) =>
                         {
                             AllianceWarPayload.Instance.GotoTarget(coord);
                         });
                    }
                    else
                    {
                        AllianceWarPayload.Instance.GotoBack();
                    }
                };
                param.noCallback = () => { };
                param.style = MessageBoxWith2Buttons.Style.BlueGreen;
                UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
            }
        }
    }

    void OnFortressDataChanged(AllianceFortressData data)
    { 
        // Ignored until ore data exists, and for alliances outside the ranked list; any listed
        // alliance triggers a full redraw of the building rows.
        if (oreDistData == null || !CheckAlliance(data.allianceId))
            return;
        UpdateBuilding();
    }

    void OnTempleDataChanged(AllianceTempleData data)
    {
        if (oreDistData == null || !CheckAlliance(data.allianceId))
            return;
        UpdateBuilding();
    }

    void UpdateAlliance()
    {
        // Rows are released to the pool and rebuilt from allianceDataList in its sorted order.
        foreach (var item in allianceItemList)
        {
            poolAllianceItem.Release(item.gameObject);
        }
        allianceItemList.Clear();

        for (int i = 0; i < allianceDataList.Count; ++i)
        {
            var data = allianceDataList[i];
            var child = poolAllianceItem.AddChild(panel.GridAlliance.gameObject);
            var item = child.GetComponent<AllianceWarOreAllianceItem>();
            item.gameObject.SetActive(true);
            allianceItemList.Add(item);

            item.SetData(data);

            // The handler looks up the row's index at click time, so it follows the current row
            // list rather than a captured index.
            UIEventListener.Get(item.gameObject).onClick = (go) =>
            {
                var index = allianceItemList.IndexOf(go.GetComponent<AllianceWarOreAllianceItem>());
                SelectAlliance(index);
            };
        }

        // The template is hidden again after pooling so that only the data rows stay visible.
        panel.AllianceItemTemplate.gameObject.SetActive(false);
        panel.GridAlliance.Reposition();
    }

    void UpdateBuilding()
    {
        foreach (var item in buildingItemList)
        {
            poolBuildingItem.Release(item.gameObject);
        }
        buildingItemList.Clear();

        for (int i = 0; i < buildingInfoList.Count; ++i)
        {
            var child = poolBuildingItem.AddChild(panel.GridBuilding.gameObject);
            // Pooled rows are rescaled and reset to the origin each time, before Reposition places
            // them in the grid.
            child.transform.localScale = Vector3.one * panel.BuildingItemScaleFactor;
            child.transform.localPosition = Vector3.zero;
            var item = child.GetComponent<AllianceWarOreBuildingItem>();
            item.gameObject.SetActive(true);
            buildingItemList.Add(item);

            AllianceBuildingStaticInfo info = buildingInfoList[i];
            // When the model returns null for this config id, the row is greyed and its details
            // are hidden.
            object data = oreDistData.GetDataByConfigID(info.internalId);
            item.SetData(info, data, OnCoordClick);
        }

        panel.BuildingItemTemplate.gameObject.SetActive(false);
        panel.GridBuilding.Reposition();
    }

    void SelectAlliance(int index)
    {
        // index must be valid for allianceItemList; the row is highlighted before the request so
        // the selection shows at once.
        var item = allianceItemList[index];
        item.Select();
        currentAllianceData = item.Data;

        var param = Utils.Hash("alliance_id", currentAllianceData.AllianceId);
        RequestManager.inst.SendRequest("AC:loadGroupOreInfo", param, (bool result1, object orgData1) => {

            if (this == null || !result1)
            {
                return;
            }

            // Each reply replaces the model with a new one, and then the building rows are redrawn
            // for the selected alliance.
            oreDistData = new AllianceWarOreModel();
            oreDistData.Init(currentAllianceData.AllianceId, orgData1 as Hashtable);
            UpdateBuilding();
        });
    }

    /// <summary>
    /// Linear search over the ranked alliances; returns true when the ID appears among them.
    /// </summary>
    bool CheckAlliance(long allianceID)
    {
        for (int i = 0; i < allianceDataList.Count; ++i)
        {
            if (allianceID == allianceDataList[i].AllianceId)
                return true;
        }
        return false;
    }
}
