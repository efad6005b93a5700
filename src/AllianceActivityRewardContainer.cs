/*
 * Builds the three-step reward list of an alliance activity inside a UITable. Refresh looks up the
 * reward config for the current round and the alliance level. For each step, SetData adds a header
 * label, a status row that compares the current score with the step's required score, and one icon
 * for each reward item found in the item database. Icons show item tips on click or press and hide
 * them on release. Clear disposes only the icons it has recorded.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class AllianceActivityRewardContainer : MonoBehaviour
{
    public UILabel label;
    public UILabel title;
    public GameObject normal;
    public GameObject achieved;
    public GameObject normalItem;
    public GameObject backBgItem;
    public UIScrollView scroll;
    public UITable table;
    public GameObject header;
    public AllianceActivityStepStatus status;
    List<Icon> icons = new System.Collections.Generic.List<Icon>();
    /// <summary>
    /// Clones the header template under the table and returns the UILabel on its first child, so
    /// the template needs a label as its first child.
    /// </summary>
    private UILabel GetHeader()
    {
        GameObject tempObj = NGUITools.AddChild(table.gameObject, header);
        tempObj.SetActive(true);
        tempObj = tempObj.transform.GetChild(0).gameObject;
        UILabel label = tempObj.GetComponent<UILabel>();
        return label;
    }

    /// <summary>
    /// The template used here is the serialized status component's own GameObject, cloned under the
    /// table.
    /// </summary>
    private AllianceActivityStepStatus GetStatus()
    {
        GameObject tempObj = NGUITools.AddChild(table.gameObject, status.gameObject);
        tempObj.SetActive(true);
        AllianceActivityStepStatus result = tempObj.GetComponent<AllianceActivityStepStatus>(); ;
        return result;
    }

    private GameObject GetStatus(string name)
    {
        GameObject tempObj = NGUITools.AddChild(table.gameObject, status.gameObject);
        tempObj.SetActive(true);
        return tempObj;
    }

    /// <summary>
    /// index is the position in the flat id/count array, so it is 0, 2, 4, 6 or 8. Index 0 uses
    /// backBgItem and every other index uses normalItem, so only the first reward of each step gets
    /// the back background.
    /// </summary>
    private Icon GetIcon(int index)
    {
        Icon t = null;
        GameObject tempObj = null;
        if(index!=0&&(index % 2 == 0))
        {
            //normal
            tempObj = NGUITools.AddChild(table.gameObject, normalItem);
        }
        else
        {
            //back
            tempObj = NGUITools.AddChild(table.gameObject, backBgItem);
        }
        t = tempObj.GetComponent<Icon>();
        // Connects the tip handlers and records the icon so that Clear can dispose it.
        t.OnIconClickDelegate = OnIconClick;
        t.OnIconPressDelegate = OnIconPress;
        t.OnIconRelaseDelegate = OnIconRelease;
        tempObj.SetActive(true);
        icons.Add(t);
        return t;
    }

    private void OnIconClick(Icon icon)
    {
        IconData tempData = icon.data as IconData;
        if (tempData != null)
        {
            // SetData stores item.internalId in Data, and here it is cast back to long.
            long itemID = (long)tempData.Data;
            Utils.ShowItemTip(itemID, icon.mBorder,0,0,0);
        }
    }

    private void OnIconPress(Icon icon)
    {
        IconData tempData = icon.data as IconData;
        if (tempData != null)
        {
            long itemID =(long)tempData.Data;
            // A press schedules a delayed tip, and OnIconRelease stops it.
            Utils.DelayShowTip(itemID, icon.mBorder, 0, 0, 0);
        }
    }

    private void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    public void Refresh(ActivityBaseData data)
    {
        // data must be both RoundActivityData and AllianceActivityData, because both cast results
        // are used without a check.
        RoundActivityData castData = data as RoundActivityData;
        AllianceActivityData activityData = data as AllianceActivityData;
        AllianceActivityReward rewards = ConfigManager.inst.DB_AllianceActivityReward.GetCurrentStepReward(castData.CurrentRound.configId,activityData.AllianceLevel);
        // Each step passes its required score and then five id/value pairs, so SetData receives
        // ten longs per step.
        SetData(1, castData.CurrentRoundScore, rewards.RequireScore1_1, rewards.ItemRewardID1_1, rewards.ItemRewardValue1_1, rewards.ItemRewardID1_2, rewards.ItemRewardValue1_2, rewards.ItemRewardID1_3, rewards.ItemRewardValue1_3, rewards.ItemRewardID1_4, rewards.ItemRewardValue1_4, rewards.ItemRewardID1_5, rewards.ItemRewardValue1_5);
        SetData(2, castData.CurrentRoundScore, rewards.RequireScore2_1, rewards.ItemRewardID2_1, rewards.ItemRewardValue2_1, rewards.ItemRewardID2_2, rewards.ItemRewardValue2_2, rewards.ItemRewardID2_3, rewards.ItemRewardValue2_3, rewards.ItemRewardID2_4, rewards.ItemRewardValue2_4, rewards.ItemRewardID2_5, rewards.ItemRewardValue2_5);
        SetData(3, castData.CurrentRoundScore, rewards.RequireScore3_1, rewards.ItemRewardID3_1, rewards.ItemRewardValue3_1, rewards.ItemRewardID3_2, rewards.ItemRewardValue3_2, rewards.ItemRewardID3_3, rewards.ItemRewardValue3_3, rewards.ItemRewardID3_4, rewards.ItemRewardValue3_4, rewards.ItemRewardID3_5, rewards.ItemRewardValue3_5);
        // The table is laid out only after all steps have added their rows, and then the scroll
        // position is reset.
        table.repositionNow = true;
        table.Reposition();
        scroll.ResetPosition();
    }

    public void Clear()
    {
        for(int i = 0; i < icons.Count; ++i)
        {
            icons[i].Dispose();
        }
        icons.Clear();
    }

    private void SetData(int index,long currentScore, int targetScore, params long[] items)
    {
        UILabel tempLabel = GetHeader();
        // The header key is the base key with the step number appended, for example
        // event_alliance_step_reward1 for step 1; the status line uses the base key plus the
        // target score.
        tempLabel.text = ScriptLocalization.Get("event_alliance_step_reward" + index, true);
        AllianceActivityStepStatus tempStatus = GetStatus();
        string content = ScriptLocalization.Get("event_alliance_step_reward",true) + " " + targetScore;
        tempStatus.SetData(targetScore, currentScore,content);
        // Walks the array in pairs: items[i] is an item id and items[i + 1] its count. Pairs whose
        // id is not found in DB_Items get no icon.
        for(int i = 0; i < items.Length;i+=2)
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(items[i]);
            if (item != null)
            {
                IconData tempData = new IconData();
                tempData.image = item.ImagePath;
                tempData.contents = new string[2];
                tempData.contents[0] = item.LocName;
                tempData.contents[1] = items[i + 1].ToString();
                tempData.Data = item.internalId;
                Icon t = GetIcon(i);
                t.FeedData(tempData);
            }
        }
    }
}
