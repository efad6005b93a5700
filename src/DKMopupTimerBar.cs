using UnityEngine;

/// <summary>
/// The timer over the dragon knight cave while the dungeon auto-clear (raid) runs: the time left and
/// the progress of its job.
/// </summary>
public class DKMopupTimerBar : MonoBehaviour
{
    public UILabel timeLabel;
    public UIProgressBar progressBar;
    public UISprite barSprite;
    public float fullWidth = 200f;

    private JobHandle _job;

    public void SetJob(JobHandle job)
    {
        _job = job;
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        if (_job == null)
            return;
        long left = _job.LeftTime();
        long duration = _job.Duration();
        float progress = duration > 0 ? 1f - Mathf.Clamp01((float)left / duration) : 1f;
        if (timeLabel != null)
            timeLabel.text = Utils.FormatTime1(left > 0 ? left : 0);
        if (progressBar != null)
            progressBar.value = progress;
        if (barSprite != null)
            barSprite.width = Mathf.Max(1, (int)(fullWidth * progress));
    }
}
