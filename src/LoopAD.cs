using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Rotating banner of the event centre: shows one banner at a time (indexes minIndex..maxIndex),
/// lets its owner fill each shown banner through OnItemInHandler, and moves on to the next one
/// every few seconds. SetSelected jumps to a banner and holds it until Resume.
/// </summary>
public class LoopAD : MonoBehaviour
{
    public GameObject itemTemplate;
    public float interval = 5f;
    public UILabel pageLabel;

    public int minIndex;
    public int maxIndex = -1;

    public event Action<GameObject, int> OnItemInHandler;

    private GameObject _item;
    private int _current;
    private bool _playing;
    private bool _paused;
    private Coroutine _loop;

    public int CurrentIndex
    {
        get { return _current; }
    }

    public void StartPlay()
    {
        Stop();
        if (maxIndex < minIndex)
            return;
        _playing = true;
        _paused = false;
        _current = minIndex;
        ShowCurrent();
        _loop = StartCoroutine(Loop());
    }

    public void Stop()
    {
        _playing = false;
        if (_loop != null)
        {
            StopCoroutine(_loop);
            _loop = null;
        }
    }

    /// <summary>
    /// Shows the banner of the index and holds it (an index outside the banners is ignored).
    /// </summary>
    public void SetSelected(int index)
    {
        if (index < minIndex || index > maxIndex)
            return;
        _current = index;
        _paused = true;
        ShowCurrent();
    }

    public void Resume()
    {
        _paused = false;
        if (!_playing && maxIndex >= minIndex)
        {
            _playing = true;
            _loop = StartCoroutine(Loop());
        }
    }

    public void Next()
    {
        if (maxIndex < minIndex)
            return;
        _current = _current >= maxIndex ? minIndex : _current + 1;
        ShowCurrent();
    }

    public void Previous()
    {
        if (maxIndex < minIndex)
            return;
        _current = _current <= minIndex ? maxIndex : _current - 1;
        ShowCurrent();
    }

    private IEnumerator Loop()
    {
        while (_playing)
        {
            yield return new WaitForSeconds(interval);
            if (_playing && !_paused && maxIndex > minIndex)
                Next();
        }
    }

    private void ShowCurrent()
    {
        if (_item == null)
        {
            if (itemTemplate == null)
                return;
            _item = NGUITools.AddChild(gameObject, itemTemplate);
            itemTemplate.SetActive(false);
        }
        _item.SetActive(true);
        if (pageLabel != null)
            pageLabel.text = string.Format("{0}/{1}", _current - minIndex + 1, maxIndex - minIndex + 1);
        if (OnItemInHandler != null)
            OnItemInHandler(_item, _current);
    }

    private void OnDisable()
    {
        Stop();
    }
}
