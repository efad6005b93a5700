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
    private ChatMessage _shownLast;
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

    /// <summary>
    /// Scrolls so the message of that index sits at the bottom of the view; -1 (what the chat
    /// screen passes) the newest. Content shorter than the view stays at its start.
    /// </summary>
    public void SetMessageBottom(int index)
    {
        if (ChannelChanged())
            Rebuild();
        if (scrollView == null || scrollView.panel == null)
            return;
        scrollView.InvalidateBounds();
        Bounds content = scrollView.bounds;
        Vector4 clip = scrollView.panel.finalClipRegion;
        if (content.size.y <= clip.w)
        {
            scrollView.ResetPosition();
            return;
        }
        float bottom = index >= 0 && index < _bars.Count
            ? NGUIMath.CalculateRelativeWidgetBounds(scrollView.transform, _bars[index].transform).min.y
            : content.min.y;
        scrollView.MoveRelative(new Vector3(0f, clip.y - clip.w * 0.5f - bottom, 0f));
        scrollView.InvalidateBounds();
    }

    void Update()
    {
        if (ChannelChanged())
        {
            bool follow = atBottom;
            Rebuild();
            if (follow)
                SetMessageBottom(-1);
        }
    }

    /// <summary>New messages since the rows were built (the channel keeps a fixed number, so the last one tells).</summary>
    bool ChannelChanged()
    {
        if (_channel == null)
            return false;
        List<ChatMessage> messages = _channel.Messages;
        return _shownCount != messages.Count || (messages.Count > 0 && _shownLast != messages[messages.Count - 1]);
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
        _shownLast = _shownCount > 0 ? _channel.Messages[_shownCount - 1] : null;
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
        _shownLast = null;
    }
}
