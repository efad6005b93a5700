/*
 * Animates a progress bar from its current value to a new fill along an animation curve and labels
 * it with a percentage; Setup starts each animation and Update advances it every frame.
 */
using UnityEngine;

public class ParadeGroundTroopsPercentProgress : MonoBehaviour
{
    public UIProgressBar progress;
    public UILabel percentText;

    private float _startPercent;
    private float _targetPercent;
    private float _deltaPercent;

    private float _startTime;
    public float _ANIM_DURING_TIME = 1f;
    private bool _startAnim = false;

    public AnimationCurve curve;

    public void Setup(float maxPercent, float troopPercent, bool isTrap = false)
    {
        _startPercent = progress.value;
        // The bar shows troopPercent as a share of maxPercent; a zero maximum gives an empty bar.
        _targetPercent = maxPercent != 0f ? troopPercent / maxPercent : 0f;
        _deltaPercent = _targetPercent - _startPercent;

        _startTime = Time.time;
        _startAnim = true;

        // The small epsilon stops float error from truncating a value stored just under its
        // decimal one percent low; the trap form keeps one decimal, 0.1234 giving 12.3%.
        if(!isTrap)
            percentText.text = string.Format("{0}%", (int)(troopPercent * 100 + 0.0001f));
        else
            percentText.text = string.Format("{0}%", (int)(troopPercent * 1000 + 0.0001f) / 10f);
    }

    public void Update()
    {
        if (_startAnim)
        {
            if (Time.time - _startTime > _ANIM_DURING_TIME)
            {//Anim complete
                progress.value = _targetPercent;
                _startAnim = false;
            }
            else
            {
                progress.value = _startPercent + _deltaPercent * curve.Evaluate((Time.time - _startTime) / _ANIM_DURING_TIME);
            }
        }
    }
}
