using System;
using UnityEngine;
using UI;

/// <summary>
/// Full-screen loading cover with a progress bar and a tip. Show puts it up with a progress
/// function; it comes down (and runs onFinished) once MarkHide was called, the progress reached 1
/// and at least minShowTime seconds passed.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// Progress between 0 and 1.
    /// </summary>
    public delegate float ProgressProviderFunction();

    public UIProgressBar progressBar;
    public UILabel tipLabel;

    private static LoadingScreen _instance;

    private ProgressProviderFunction _progress;
    private Action _onFinished;
    private float _shownAt;
    private float _minShowTime;
    private bool _hideMarked;
    private bool _showing;

    public static LoadingScreen Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject prefab = AssetManager.Instance.HandyLoad(UIManager.COMMON_PATH + "LoadingScreen", typeof(GameObject)) as GameObject;
                GameObject go = NGUITools.AddChild(UIManager.inst.ui2DOverlayCamera.gameObject, prefab);
                _instance = go.GetComponent<LoadingScreen>();
                go.SetActive(false);
            }
            return _instance;
        }
    }

    public bool IsShowing
    {
        get { return _showing; }
    }

    public void Show(float minShowTime, ProgressProviderFunction progress, Action onFinished)
    {
        _minShowTime = minShowTime;
        _progress = progress;
        _onFinished = onFinished;
        _shownAt = Time.realtimeSinceStartup;
        _hideMarked = false;
        _showing = true;
        tipLabel.text = string.Empty;
        progressBar.value = 0f;
        gameObject.SetActive(true);
    }

    public void SetTip(string tip)
    {
        tipLabel.text = tip;
    }

    /// <summary>
    /// Lets the screen come down as soon as the progress is complete.
    /// </summary>
    public void MarkHide()
    {
        _hideMarked = true;
    }

    void Update()
    {
        if (!_showing)
        {
            return;
        }
        float progress = _progress != null ? Mathf.Clamp01(_progress()) : 1f;
        progressBar.value = progress;
        if (_hideMarked && progress >= 1f && Time.realtimeSinceStartup - _shownAt >= _minShowTime)
        {
            _showing = false;
            gameObject.SetActive(false);
            Action finished = _onFinished;
            _onFinished = null;
            if (finished != null)
            {
                finished();
            }
        }
    }
}
