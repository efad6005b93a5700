/*
 * Shows one boost line with a countdown that ticks down each frame from the seconds left given by
 * SetData, measured against Unity's Time.time; a negative time means no timer.
 */
using UnityEngine;
using System;

public class BoostItem : MonoBehaviour
{
    public UILabel titleLb;
    public UILabel descriptionLb;
    public UILabel basicEffectLb;
    public UILabel tempEffectLb;
    public UILabel timeLb;

    private long time = 0;
    private float _startTime;

    public void SetData(BoostItemData data)
    {
        titleLb.text = data.title;
        descriptionLb.text = string.Empty;
        tempEffectLb.text = string.Empty;
        time = data.leftTime;
        _startTime = data.startTime;
        BoostsConst.SetupEffectStr(basicEffectLb, data.basicEffect);
        if (time >= 0)
        {
            timeLb.text = Utils.FormatTime(time, false, false, true);
        }
        else
        {
            timeLb.text = string.Empty;
        }
    }

    public void Release()
    {

    }

    /// <summary>
    /// Elapsed seconds are truncated before subtraction. For example, 100 seconds left and a start
    /// 3.6 s ago show 97. The value is clamped so it never goes below 0.
    /// </summary>
    private void Update()
    {
        if (time >= 0)
        {
            long leftTime = time - (long)(Time.time - _startTime);
            timeLb.text = Utils.FormatTime(Math.Max(0, leftTime), false, false, true);
        }
    }
}
