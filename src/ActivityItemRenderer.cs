/*
 * Renders one activity entry in the activity list from an ActivityBaseUIData. FeedData sets the
 * stars and the new-flag, fills the time label once, then subscribes Process to the per-second
 * oscillator so the label keeps updating. Process picks the text by activity type, from countdowns
 * to fixed in-progress notices or type-specific descriptions, and colours it by whether the
 * activity has started. Alliance war entries also listen for a grouping-finished message and
 * reload their activity info. Dispose, and finished countdowns, remove the subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;

/// <summary>
/// 活动栏显示单个活动实体
/// </summary>
public class ActivityItemRenderer : Icon
{
    public UILabel timeLabel;
    public UILabel desc;
    public System.Action OnStartHandler;
    private int remainTime = 0;
    private ActivityBaseUIData basedata;
    /// <summary>
    /// Star objects; the first GetStar() of them are shown.
    /// </summary>
    public GameObject[] starts;
    public GameObject newFlag;


    /// <summary>
    /// Example: a GetStar() of 3 with five star objects hides all five and then shows the first
    /// three. A star count above the array length shows all of them.
    /// </summary>
    public override void FeedData(IComponentData data)
    {
        base.FeedData(data);

        IconData iconData = this.data as IconData;
        basedata = iconData.Data as ActivityBaseUIData;

        if (starts != null)
        {
            int star = basedata.GetStar();
            for (int i = 0; i < starts.Length; i++)
            {
                starts[i].SetActive(false);
            }

            for (int i = 0; i < star; i++)
            {
                if (i < starts.Length)
                {
                    starts[i].SetActive(true);
                }
            }
        }

        if (newFlag != null)
        {
            newFlag.SetActive(basedata.HadRedPoint());
        }

        // Filled now so the label is correct before the first tick.
        Process();
        // Removed first so that feeding the same renderer again leaves one subscription, not two.
        RemoveEventHandler();
        AddEventHandler();
       
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += Process;

        //联盟战，在二级页面，当后台计算联盟配置完成时，实时刷新ui显示
        if(basedata.Type == ActivityBaseUIData.ActivityType.AlianceWar) {
            MessageHub.inst.GetPortByAction("ac_grouping_finished").AddEvent(OnGroupingFinished);
        }
    }

    private void OnGroupingFinished(object data)
    {
        if(basedata.Type == ActivityBaseUIData.ActivityType.AlianceWar) {
            // Reloads activity info with blockScreen false and decodes it into the entry's
            // alliance war data.
            RequestData(OnRequestDataCallback, false);
        }
    }

     /// <summary>
     /// Wraps the request so the callback runs only on success.
     /// </summary>
     private void RequestData(Action<bool, object> callback, bool blockScreen = true)
    {
            MessageHub.inst.GetPortByAction("AC:getActivityInfo").SendRequest(null, (ret, data) => {
                if(ret && callback != null) {
                    callback(ret, data);
                }
            }, blockScreen);
    }

    private void OnRequestDataCallback(bool ret, object data)
    {
        if(ret) {
            AllianceWarActivityUIData warData =  basedata as AllianceWarActivityUIData;
            if(warData != null) {
                warData.AllianceWarData.Decode(data as Hashtable);
            }
        }
    }

    /// <summary>
    /// Called with the server time on each tick and with 0 from FeedData; the argument is not used.
    /// Green marks a started activity, and a fixed other colour marks one that has not started.
    /// </summary>
    private void Process(int time = 0)
    {
        long remainTime = 0;
        Color color = Color.green;
        if (!basedata.IsStart())
        {
            color = new Color(0xfd / 255f, 0x89 / 255f, 0x00 / 255f);
        }

        switch (basedata.Type)
        {
            case ActivityBaseUIData.ActivityType.Pit:
            {
                // While the activity runs, a fixed in-progress notice is shown; before the start
                // or after the finish, the remaining time goes into TimePre as parameter "0".
                if(basedata.IsStart() && !basedata.IsFinish())
                {
                    timeLabel.text = Utils.XLAT("event_fire_kingdom_in_progress");
                }
                else
                {
                    remainTime = basedata.GetRemainTime();
                    Dictionary<string, string> args = new Dictionary<string, string>();
                    args.Add("0", Utils.FormatTime(remainTime, true, false, true));
                    timeLabel.text = ScriptLocalization.GetWithPara(basedata.TimePre, args, true);
                }
                break;
            }

            case ActivityBaseUIData.ActivityType.Festival:
                timeLabel.text = Utils.XLAT("event_in_progress_notice");
                break;

            case ActivityBaseUIData.ActivityType.AllianceBoss:
                timeLabel.text = ActivityManager.Intance.GetPortalTimeStr();
                break;

            case ActivityBaseUIData.ActivityType.AlianceWar: {
                AllianceWarActivityUIData data = basedata as AllianceWarActivityUIData;
                if(data == null) {
                    // Returning here skips the colour and new-flag updates at the end.
                    return;
                }

                string desc = data.GetLocDescription();
                remainTime = basedata.GetRemainTime();
                // A negative remaining time shows the translated description key as plain text.
                // Otherwise the countdown goes in as parameter "0", and a failed registration gets
                // the not-started colour even while counting.
                if(remainTime < 0) {
                    timeLabel.text = Utils.XLAT(desc);
                }
                else {
                     Dictionary<string, string> args = new Dictionary<string, string>();
                     args.Add("0", Utils.FormatTime(remainTime, true, true, true));
                     timeLabel.text = ScriptLocalization.GetWithPara(desc, args, true);
                     if(data.AllianceWarData.GetAllianceWarState() == AllianceWarActivityData.AllianceWarState.RegisterFail) {
                        color = new Color(0xfd / 255f, 0x89 / 255f, 0x00 / 255f);
                     }
                }

                break;
            }

            case ActivityBaseUIData.ActivityType.PeakednessBattle: {
                var data = basedata as PeakednessBattleUIData;
                if (data != null) {
                    timeLabel.text = data.GetTimeDescription();
                }

                break;
            }

            case ActivityBaseUIData.ActivityType.OutRelocation: {
                var data = basedata as OutRelocationUIData;
                if (data != null) {
                    timeLabel.text = data.GetTimeDescription();
                }

                break;
            }

            case ActivityBaseUIData.ActivityType.InRelocation: {
                var data = basedata as InRelocationUIData;
                if (data != null) {
                    timeLabel.text = data.GetTimeDescription();
                }

                break;
            }

            // Round activities also refresh their description label. The countdown goes into
            // TimePre as parameter "1", not the "0" used above.
            default:
                remainTime = basedata.GetRemainTime();
                if(basedata is RoundActivityUIData) {
                    RoundActivityUIData data = basedata as RoundActivityUIData;
                    if(desc != null) {
                        desc.text = data.GetNormalDesc();
                    }
                }

                if (remainTime > 0)
                {
                    Dictionary<string, string> args = new Dictionary<string, string>();
                    args.Add("1", Utils.FormatTime(remainTime, true, true, true));
                    timeLabel.text = ScriptLocalization.GetWithPara(basedata.TimePre, args, true);
                }
                else
                {
                    // Stops ticking once the activity is finished, so the entry keeps its last
                    // text.
                    if (basedata.IsFinish())
                    {
                        RemoveEventHandler();
                    }
                }

                break;
        }

        timeLabel.color = color;
        if (newFlag != null)
        {
            newFlag.SetActive(basedata.HadRedPoint());
        }
    }

    /// <summary>
    /// Removes the subscriptions so a disposed renderer no longer receives ticks or messages.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        RemoveEventHandler();
    }

    public void OnClickHandler()
    {
        basedata.DisplayActivityDetail();
        // The red point is cleared after the details open; the new-flag catches up on the next
        // tick.
        basedata.ClearRedPont();
    }

    private void RemoveEventHandler()
    {
        // Both removals are skipped when Oscillator is not available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;

            //联盟战，在二级页面，当后台计算联盟配置完成时，实时刷新ui显示
            if(basedata.Type == ActivityBaseUIData.ActivityType.AlianceWar) {
                MessageHub.inst.GetPortByAction("ac_grouping_finished").RemoveEvent(OnGroupingFinished);
            }
        }
            
    }
}
