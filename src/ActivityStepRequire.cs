/*
 * Lists the requirement descriptions for the current time-limit round's sub config as text-only
 * icons in a grid, building them only once. Later UpdatUI calls return without rebuilding.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActivityStepRequire : MonoBehaviour
{
    public Icon requireRender;
    public UIGrid grid;
    public UIScrollView scrollView;
    private bool inited = false;
    public void UpdatUI(long mainInternalID)
    {
        if (inited)
        {
            return;
        }
        ClearGrid();
        // The requirements come from the manager's current time-limit round.
        List<ActivityRequirementInfo> list = ConfigManager.inst.DB_ActivityRequirement.GetCurrentRequirementInfo(ActivityManager.Intance.CurrentTimeLimitActivity.CurrentRound.ActivitySubConfigID);
        for (int i = 0; i < list.Count; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, requireRender.gameObject);
            go.SetActive(true);
            // A null image and an empty second line, so only the description text is shown.
            go.GetComponent<Icon>().FeedData(new IconData(null, new string[2] { list[i].Description,string.Empty}));
        }
        grid.Reposition();
        Utils.ExecuteInSecs(0.01f, () =>
        {
            this.scrollView.ResetPosition();
        });
        inited = true;
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }

}
