/*
 * Tweens a sprite mesh's width toward a fraction of a maximum width. SetProgress clamps the value
 * and marks the bar dirty. The next Update captures the current width, waits a delay, interpolates
 * linearly to the target and then raises OnTweenFinished.
 */
using UnityEngine;

public class DragonKnightScrollBar : MonoBehaviour
{
    [SerializeField]
    private UISpriteMesh _spriteMesh = null;

    [SerializeField]
    private int _maxWidth = 100;

    [SerializeField]
    private int _minWidth = 0;

    [SerializeField]
    private int _threshold = 0;

    [SerializeField]
    private float _duration = 0.1f;

    [SerializeField]
    private float _delay = 0.5f;

    private bool _dirty = false;

    private bool _tween = false;

    private float _start = 0;

    private int _sourceWidth = 0;

    private int _targetWidth = 0;

    private float _progress = 1f;

    public System.Action OnTweenFinished;

    // Use this for initialization
    private void Start()
    {
        // Marks the bar dirty so the first frame tweens to the starting progress of 1, which is
        // the max width.
        _dirty = true;
    }

    // Update is called once per frame
    private void Update()
    {
        if(_spriteMesh == null)
        {
            return;
        }

        float now = Time.realtimeSinceStartup;

        // start tween if dirty
        if (_dirty)
        {
            _dirty = false;

            _sourceWidth = _spriteMesh.width;
            // The target is progress times max, floored at the minimum: with max 100 and min 10,
            // progress 0.25 gives 25 and 0.05 gives 10. A change during a tween restarts it from
            // the current width, delay included.
            _targetWidth = Mathf.Max((int)(_progress * _maxWidth), _minWidth);
            _tween = true;
            _start = now;
        }

        // tweening
        if (_tween)
        {
            // Elapsed real time is scaled by the current timeScale, so a timeScale of 0 freezes
            // the tween. With delay 0.5 and duration 0.1, at 0.55 s lerp is 0.5, and halfway from
            // 100 to 25 gives 62.
            float diff = (now - _start) * Time.timeScale;

            if (diff > _delay)
            {
                diff -= _delay;

                // A duration of zero or less jumps straight to the target.
                float lerp = _duration <= 0.0f ? 1.0f : diff / _duration;

                if (lerp >= 1.0)
                {
                    _tween = false;

                    SetWidth(_targetWidth);

                    if(OnTweenFinished != null)
                    {
                        OnTweenFinished();
                    }
                }
                else
                {
                    float width = _sourceWidth + lerp * (_targetWidth - _sourceWidth);
                    SetWidth((int)width);
                }
            }
        }
    }

    private void SetWidth(int width)
    {
        if (_spriteMesh != null)
        {
            _spriteMesh.width = width;

            // At or below the threshold the mesh draws as Simple; above it, as Sliced.
            if (_spriteMesh.width <= _threshold)
            {
                _spriteMesh.fillType = UISpriteMesh.FillType.Simple;
            }
            else
            {
                _spriteMesh.fillType = UISpriteMesh.FillType.Sliced;
            }
        }
    }
        
    public void SetProgress(float progress)
    {
        progress = Mathf.Clamp(progress, 0.0f, 1.0f);

        // Only an actual change restarts the tween.
        if (_progress != progress)
        {
            _progress = progress;
            _dirty = true;
        }
    }

    public float GetProgress()
    {
        return _progress;
    }

    public void Reset()
    {
        // Sets the max width at once, without touching the stored progress.
        SetWidth(_maxWidth);
    }
}
