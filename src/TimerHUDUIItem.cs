using System;
using UnityEngine;

/// <summary>
/// Timer bar of a running job inside a screen (training, research, healing, forging): the job's
/// name, the time left and a progress bar, with a speed-up button. SetDetails starts it; OnUpdate
/// (every second) reads the time left from the job mJobID, or counts down from the given time when
/// the job is unknown; onFinish runs once the time is up.
/// </summary>
public class TimerHUDUIItem : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel timeLabel;
    public UIProgressBar progressBar;
    public UIButton speedUpBt;

    public long mJobID;

    public double mFreeTimeSecs;

    private TimerType _type;
    private double _duration;
    private double _endTime;
    private Action _onFinish;
    private bool _finished;

    public TimerType Type
    {
        get { return _type; }
    }

    /// <summary>
    /// timeKey names the text shown before the time (e.g. "time_bar_training"); name, when given,
    /// replaces it. showSpeedUp 0 hides the speed-up button; onSpeedUp, when given, is what it does.
    /// </summary>
    public void SetDetails(string timeKey, string name, TimerType type, double leftSecs, double duration,
        int showSpeedUp = 1, Action onSpeedUp = null, Action onFinish = null)
    {
        _type = type;
        _duration = duration;
        _endTime = NetServerTime.inst.ServerTimestamp + leftSecs;
        _onFinish = onFinish;
        _finished = false;
        nameLabel.text = string.IsNullOrEmpty(name) ? Utils.XLAT(timeKey) : name;
        NGUITools.SetActive(speedUpBt.gameObject, showSpeedUp != 0);
        if (onSpeedUp != null)
        {
            speedUpBt.onClick.Clear();
            EventDelegate.Add(speedUpBt.onClick, delegate { onSpeedUp(); });
        }
        Draw(leftSecs);
    }

    public void OnUpdate(int serverTime)
    {
        double left;
        JobHandle job = mJobID > 0 ? JobManager.Instance.GetJob(mJobID) : null;
        if (job != null)
        {
            left = job.LeftTime();
        }
        else
        {
            left = _endTime - NetServerTime.inst.ServerTimestamp;
        }
        Draw(left);
        if (left <= 0 && !_finished)
        {
            _finished = true;
            if (_onFinish != null)
            {
                _onFinish();
            }
        }
    }

    private void Draw(double left)
    {
        left = Math.Max(0, left);
        timeLabel.text = Utils.FormatTime((int)Math.Ceiling(left), false, false, true);
        progressBar.value = _duration > 0 ? (float)(1.0 - left / _duration) : 1f;
    }
}
