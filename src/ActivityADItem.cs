/*
 * Shows an activity banner with its icon and a status or countdown label that is refreshed on
 * every per-second tick. SetData binds the activity data and starts the tick. RefreshTime picks
 * the label text and color by activity type, and the click handler opens the activity's detail
 * view.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class ActivityADItem : MonoBehaviour
{
    public UILabel timeLabel;
    public Icon icon;
    private string pre;
    private ActivityBaseUIData _basedata;
    public GameObject timeContent;
    private string timePre = string.Empty;
    public void SetData(ActivityBaseUIData basedata)
    {
        // The same object again only refreshes the label; a new one reloads the time prefix and
        // icon and subscribes again.
        if (basedata == _basedata)
        {
            this._basedata = basedata;
            RefreshTime();
            return;
        }
        _basedata = basedata;
        
        timePre = _basedata.TimePre;
        icon.FeedData(_basedata.GetADIconData());
        // Removing before adding keeps rebinding from leaving Process subscribed twice.
        RemoveEventHandler();
        AddEventHandler();
        RefreshTime();
        
    }

    long GetRemainTime()
    {
        return _basedata.GetRemainTime();
    }

    void RefreshTime()
    {
            // With ShowADTime off, the time area is hidden and the label cleared, while ticking
            // continues.
            if(!_basedata.ShowADTime)
            {
                NGUITools.SetActive(timeContent, false);
                timeLabel.text = string.Empty;
                return;
            }

            NGUITools.SetActive(timeContent, true);

            // Green marks a started activity; one not yet started, or an alliance war whose
            // registration failed, gets the alternate color.
            var color = Color.green;
            if (!_basedata.IsStart())
            {
                color = new Color(0.99215686f, 0.5372549f, 0f);
            }
     
            long time = GetRemainTime();
            if (_basedata.Type == ActivityBaseUIData.ActivityType.AllianceBoss)
            {
                timeLabel.text = ActivityManager.Intance.GetPortalTimeStr();
            }
            else
            {
                if (_basedata.Type == ActivityBaseUIData.ActivityType.AlianceWar)
                {
                    AllianceWarActivityUIData data = _basedata as AllianceWarActivityUIData;
                    // If the cast fails, the method returns before the color is applied.
                    if(data == null)
                    {
                        return;
                    }
                    string key = data.GetLocDescription();
                    long remain = data.GetRemainTime();
                    // A negative remaining time shows the key's plain text; otherwise the
                    // formatted time fills parameter "0".
                    if (remain < 0)
                    {
                        timeLabel.text = Utils.XLAT(key);
                    }
                    else
                    {
                        var paramsDic = new Dictionary<string, string>();
                        paramsDic.Add("0", Utils.FormatTime(remain,true,true,true));
                        timeLabel.text = I2.Loc.ScriptLocalization.GetWithPara(key, paramsDic, true);

                        if (data.AllianceWarData.GetAllianceWarState() == AllianceWarActivityData.AllianceWarState.RegisterFail)
                        {
                            color = new Color(0.99215686f, 0.5372549f, 0f);
                        }
                    }
                }
                else if(_basedata.Type == ActivityBaseUIData.ActivityType.PeakednessBattle)
                {
                    timeLabel.text = ActivityManager.Intance.PeakednessBattle.StatusDescription;
                }
                else if (time > 0)
                {
                    // Round activities show the time left across all rounds instead of the current
                    // one.
                    if (_basedata is RoundActivityUIData)
                    {
                        RoundActivityUIData roundData = (_basedata as RoundActivityUIData);
                        time = roundData.GetTotalRemainTime();
                    }
                    var paramsDic = new Dictionary<string, string>();
                    paramsDic.Add("1", Utils.FormatTime(time, true, true, true));
                    timeLabel.text = I2.Loc.ScriptLocalization.GetWithPara(timePre, paramsDic, true);
                }
                else
                {
                    // When other activities run out, the tick stops and the label keeps its last
                    // text; alliance boss, alliance war and peakedness battle banners keep
                    // ticking.
                    RemoveEventHandler();
                }
            }
            timeLabel.color = color;
    }

    public void OnClickHandler()
    {
        _basedata.DisplayActivityDetail();
    }

    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += Process;
    }


    void Process(int time)
    {
        RefreshTime();
    }

    void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
    }

    public void Clear()
    {
        icon.Dispose();
        RemoveEventHandler();
    }
}
