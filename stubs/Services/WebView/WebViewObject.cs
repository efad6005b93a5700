// Stand-in for the unity-webview WebViewObject component. It draws nothing: it keeps the view's margins,
// visibility and the history of addresses, and reports each page as loaded (the "ld" callback of Init)
// on the next frame; back and forward move through the history. It has no script engine, so EvaluateJS
// runs nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    private Action<string> _onLoaded;
    private readonly List<string> _history = new List<string>();
    private int _current = -1;
    private string _pendingLoad;
    private bool _visible;
    private int _left, _top, _right, _bottom;

    public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false)
    {
        _onLoaded = ld;
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        _left = left;
        _top = top;
        _right = right;
        _bottom = bottom;
    }

    public void SetVisibility(bool visible)
    {
        _visible = visible;
    }

    public void LoadURL(string url)
    {
        _history.RemoveRange(_current + 1, _history.Count - _current - 1);
        _history.Add(url);
        _current = _history.Count - 1;
        _pendingLoad = url;
    }

    public bool CanGoBack()
    {
        return _current > 0;
    }

    public bool CanGoForward()
    {
        return _current < _history.Count - 1;
    }

    public void GoBack()
    {
        if (CanGoBack())
        {
            _current--;
            _pendingLoad = _history[_current];
        }
    }

    public void GoForward()
    {
        if (CanGoForward())
        {
            _current++;
            _pendingLoad = _history[_current];
        }
    }

    public void EvaluateJS(string js)
    {
    }

    private void Update()
    {
        if (_pendingLoad == null)
        {
            return;
        }
        string url = _pendingLoad;
        _pendingLoad = null;
        if (_onLoaded != null)
        {
            _onLoaded(url);
        }
    }
}
