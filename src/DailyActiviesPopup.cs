using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The tavern's daily activities ("DailyActivy/DailyActiviesPopup", opened after
/// "Quest:refreshDailyQuest"): today's points against the top score, one row per daily activity
/// with the points it has given (details in "DailyActivy/DailyActiveDetailPopup"), and one row per
/// reward chest with its required points and state (rewards and claim in
/// "DailyActivy/DailyActiveRewardListPopup").
/// </summary>
public class DailyActiviesPopup : Popup
{
    public UILabel pointLabel;
    public UISlider pointSlider;
    public UIScrollView activityScrollView;
    public UIGrid activityGrid;
    /// <summary>Activity row template: "name  points/max"; a tap opens its details.</summary>
    public UILabel activityTemplate;
    public UIGrid chestGrid;
    /// <summary>Chest row template: "points  state"; a tap opens its rewards.</summary>
    public UILabel chestTemplate;

    private readonly Dictionary<GameObject, long> _activityRows = new Dictionary<GameObject, long>();
    private readonly Dictionary<GameObject, long> _chestRows = new Dictionary<GameObject, long>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        activityTemplate.gameObject.SetActive(false);
        chestTemplate.gameObject.SetActive(false);
        DBManager.inst.DB_DailyActives.onPointChanged += Refresh;
        Refresh();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_DailyActives.onPointChanged -= Refresh;
        Clear(_activityRows);
        Clear(_chestRows);
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void Refresh()
    {
        if (this == null || !IsShown)
            return;
        int point = DBManager.inst.DB_DailyActives.CurrentPoint;
        int maxPoint = ConfigManager.inst.DB_DailyActivies.MaxPoint;
        pointLabel.text = string.Format("{0}/{1}", point, maxPoint);
        pointSlider.value = maxPoint > 0 ? Mathf.Clamp01((float)point / maxPoint) : 0f;
        ShowActivities();
        ShowChests(point);
    }

    private void ShowActivities()
    {
        Clear(_activityRows);
        long strongholdLevel = CityManager.inst.mStronghold != null ? CityManager.inst.mStronghold.mLevel : 0;
        List<DailyActivyInfo> infos = ConfigManager.inst.DB_DailyActivies.GetTotalActivyInfos();
        infos.Sort((a, b) => a.internalId.CompareTo(b.internalId));
        for (int i = 0; i < infos.Count; i++)
        {
            DailyActivyInfo info = infos[i];
            if (info.UnlockLevel > strongholdLevel)
                continue;
            GameObject go = AddRow(activityGrid, activityTemplate, string.Format("{0}  {1}/{2}", info.Name, Points(info), info.MaxScore));
            UIEventListener.Get(go).onClick = OnActivityRowClick;
            _activityRows.Add(go, info.internalId);
        }
        activityGrid.Reposition();
        activityScrollView.ResetPosition();
    }

    private void ShowChests(int point)
    {
        Clear(_chestRows);
        List<DailyActiveRewardInfo> chests = ConfigManager.inst.DB_DailyActivies.GetTotalRewardList();
        for (int i = 0; i < chests.Count; i++)
        {
            DailyActiveRewardInfo chest = chests[i];
            string state;
            if (DBManager.inst.DB_DailyActives.IsHadOpen(chest.internalId))
                state = Utils.XLAT("id_claimed");
            else if (chest.RequrieScore <= point)
                state = Utils.XLAT("quest_claim_reward");
            else
                state = string.Empty;
            GameObject go = AddRow(chestGrid, chestTemplate, string.Format("{0}  {1}", chest.RequrieScore, state));
            UIEventListener.Get(go).onClick = OnChestRowClick;
            _chestRows.Add(go, chest.internalId);
        }
        chestGrid.Reposition();
    }

    /// <summary>
    /// Points an activity has given today: its progress scaled to Score per Value, floored and
    /// capped at MaxScore (e.g. progress 3 of 5 with score 10 gives 6).
    /// </summary>
    private static int Points(DailyActivyInfo info)
    {
        DailyActivyData data = DBManager.inst.DB_DailyActives.Get(info.internalId);
        if (data == null || info.Value <= 0)
            return 0;
        float points = (float)data.Progress / info.Value * info.Score;
        return (int)Mathf.Floor(Mathf.Min(points, info.MaxScore));
    }

    private void OnActivityRowClick(GameObject go)
    {
        long activyId;
        if (_activityRows.TryGetValue(go, out activyId))
        {
            UIManager.inst.OpenPopup("DailyActivy/DailyActiveDetailPopup", new DailyActiveDetailPopup.Parameter { activy_id = activyId });
        }
    }

    /// <summary>
    /// The chest rows are redrawn when the reward popup closes, as a claim opens the chest.
    /// </summary>
    private void OnChestRowClick(GameObject go)
    {
        long rewardId;
        if (_chestRows.TryGetValue(go, out rewardId))
        {
            UIManager.inst.OpenPopup("DailyActivy/DailyActiveRewardListPopup", new DailyActiveRewardListPopup.Parameter
            {
                reward_id = rewardId,
                onCloseHandler = Refresh
            });
        }
    }

    private static GameObject AddRow(UIGrid grid, UILabel template, string text)
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, template.gameObject);
        go.SetActive(true);
        go.GetComponent<UILabel>().text = text;
        return go;
    }

    private static void Clear(Dictionary<GameObject, long> rows)
    {
        foreach (GameObject go in rows.Keys)
        {
            go.SetActive(false);
            Object.Destroy(go);
        }
        rows.Clear();
    }
}
