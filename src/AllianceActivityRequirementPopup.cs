/*
 * Popup that lists how to earn points. OnOpen stores the activity data from its parameter. UpdatUI
 * runs once: it asks that data, used as IRankUIRewardData, for its requirement strings and adds
 * one grid row per string, alternating between two row templates.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;

public class AllianceActivityRequirementPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public ActivityBaseData data;
    }

    public UIGrid grid;
    public UILabel title;
    public UIScrollView scrollView;
    public GameObject normtalItem;
    public GameObject backItem;
    private bool inited;
    private ActivityBaseData data;
    
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        AllianceActivityRequirementPopup.Parameter a = orgParam as AllianceActivityRequirementPopup.Parameter;
        data = a.data;
        UpdatUI();
    }

    public void OnCloaseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }
    
    public void UpdatUI()
    {
        if (inited)
            return;
        title.text = ScriptLocalization.Get("event_how_to_get_points_button", true);
        // The data passed in must implement IRankUIRewardData, because the result of this cast is
        // used without a check.
        IRankUIRewardData detail = data as IRankUIRewardData;
        ClearGrid();
        List<string> context = detail.GetRequirementDesc();
        for (int i = 0; i < context.Count; ++i)
        {
            AllianceRequirementItem item = GetItem(i);
            item.SetData(context[i]);
        }

        grid.Reposition();
        Utils.ExecuteInSecs(0.01f, () =>
        {
            scrollView.ResetPosition();
        });

        inited = true;
    }

    private AllianceRequirementItem GetItem(int index)
    {
        GameObject go = null;
        // Index 0 gets backItem and index 1 gets normtalItem, then the two take turns.
        if ((index + 1) % 2 == 0)
        {
            go = normtalItem;
        }
        else
        {
            go = backItem;
        }
        GameObject item = NGUITools.AddChild(grid.gameObject, go);
        item.SetActive(true);
        AllianceRequirementItem ins = item.GetComponent<AllianceRequirementItem>();
        return ins;
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }
}
