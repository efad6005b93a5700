/*
 * Popup listing the kingdoms of a kingdom war activity with a countdown. OnOpen takes the data
 * from Parameter, adds one row per kingdom under the grid and subscribes to the per-second
 * heartbeat. The countdown stops updating once the remaining time reaches zero or the popup
 * closes, and closing also clears the rows and releases the banner.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class KingdomWarPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public KingdomWarActivityData data;
    }

    public UILabel title;
    public UIGrid grid;
    public UIScrollView scroll;
    public UILabel remainTime;
    public KingdomItemRenderer itemPrefab;
    public UILabel timeLabel;
    public UITexture bg;

    private KingdomWarActivityData _data;

    private List<KingdomItemRenderer> _items = new List<KingdomItemRenderer>();

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter parameter = orgParam as Parameter;
        _data = parameter.data;
        BuilderFactory.Instance.HandyBuild(bg, "Texture/GUI_Textures/avalon_state_top_banner");
        title.text = I2.Loc.ScriptLocalization.Get("throne_invasion_title");
        UpdateUI();
        // Removing before adding keeps a single subscription even if OnOpen runs again.
        Oscillator.Instance.secondEvent -= Process;
        Oscillator.Instance.secondEvent += Process;
        // Refreshes at once, so the label is filled before the first tick.
        RefreshTime();
    }

    private void UpdateUI()
    {
        string labelKey = "throne_invasion_kingdoms_change_time";
        // The label key depends on whether the war is in progress or yet to start.
        if (!_data.IsInWar)
        {
            labelKey = "throne_invasion_starts_in_time";
        }
        timeLabel.text = I2.Loc.ScriptLocalization.Get(labelKey);
        List<KingdomWarActivityData.KingdomInfo> datas = _data.Datas;
        for (int i = 0; i < datas.Count; i++)
        {
            KingdomWarActivityData.KingdomInfo info = datas[i];
            KingdomItemRenderer item = GetItem();
            item.SetData(info);
            _items.Add(item);
        }
        grid.Reposition();
        scroll.ResetPosition();
    }

    private KingdomItemRenderer GetItem()
    {
        // Each row is a fresh prefab clone under the grid, activated before it is returned.
        GameObject row = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
        KingdomItemRenderer itemRenderer = row.GetComponent<KingdomItemRenderer>();
        NGUITools.SetActive(row, true);
        return itemRenderer;
    }

    private void RefreshTime()
    {
        long remainTime = _data.RemainTime;
        this.remainTime.text = Utils.FormatTime(remainTime, true, false, true);
        // Once no time remains, the handler unsubscribes itself; the label keeps the last
        // formatted value.
        if (remainTime <= 0 && Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
    }

    private void Process(int time)
    {
        RefreshTime();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
        for (int i = 0; i < _items.Count; i++)
        {
            // Each row's Clear runs before the list is emptied.
            _items[i].Clear();
        }
        BuilderFactory.Instance.Release(bg);
        _items.Clear();
    }
}
