using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The message list of the chat screen: one ChatBar per message of the channel shown, rebuilt
/// when the channel or its message count changes, kept at the newest message unless the player
/// scrolled up.
/// </summary>
public class ChatScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
    public UITable table;
    public ChatBar barTemplate;

    /// <summary>A sender's portrait was tapped.</summary>
    public Action<ChatMessage> onPortaitClick;

    private ChatChannel _channel;
    private int _shownCount = -1;
    private readonly List<ChatBar> _bars = new List<ChatBar>();

    public ChatChannel channel
    {
        get { return _channel; }
        set
        {
            if (_channel == value)
                return;
            _channel = value;
            Rebuild();
        }
    }

    /// <summary>Whether the newest message is in view.</summary>
    public bool atBottom
    {
        get
        {
            if (scrollView == null || scrollView.panel == null)
                return true;
            Vector4 clip = scrollView.panel.finalClipRegion;
            Bounds b = scrollView.bounds;
            return b.min.y >= clip.y - clip.w * 0.5f - 1f;
        }
    }

    /// <summary>Scrolls to the newest message (index -1), or to the message of that index.</summary>
    public void SetMessageBottom(int index)
    {
        if (_channel != null && _shownCount != _channel.Messages.Count)
            Rebuild();
        if (scrollView == null)
            return;
        if (index < 0 || index >= _bars.Count)
            scrollView.SetDragAmount(0f, 1f, false);
        else
            scrollView.SetDragAmount(0f, _bars.Count > 1 ? (float)index / (_bars.Count - 1) : 1f, false);
    }

    void Update()
    {
        if (_channel != null && _shownCount != _channel.Messages.Count)
        {
            bool follow = atBottom;
            Rebuild();
            if (follow)
                SetMessageBottom(-1);
        }
    }

    void Rebuild()
    {
        Release();
        if (_channel == null || barTemplate == null || table == null)
            return;
        barTemplate.gameObject.SetActive(false);
        foreach (ChatMessage message in _channel.Messages)
        {
            GameObject go = Utils.DuplicateGOB(barTemplate.gameObject, table.transform);
            ChatBar bar = go.GetComponent<ChatBar>();
            bar.index = _bars.Count;
            bar.onPortaitClick = OnPortrait;
            bar.SetInfo(message);
            _bars.Add(bar);
        }
        _shownCount = _channel.Messages.Count;
        table.Reposition();
    }

    void OnPortrait(ChatMessage message)
    {
        if (onPortaitClick != null)
            onPortaitClick(message);
    }

    /// <summary>Removes the rows (the screen closes or the channel changes).</summary>
    public void Release()
    {
        foreach (ChatBar bar in _bars)
        {
            if (bar == null)
                continue;
            bar.Reset();
            Destroy(bar.gameObject);
        }
        _bars.Clear();
        _shownCount = -1;
    }
}
