using System;
using System.Collections;
using System.Text;
using Chat;
using UnityEngine;

/// <summary>
/// The chat message service. With RTMFilter on, chat messages go out through SendGroupMessage and
/// SendMessage, which check the text at the service's check address (RTMCheckUrl) first when the
/// server named one; otherwise RemoteCheckChatContent checks a text at MsgCheckUrl (when
/// MsgCheckFilter is on) before the caller sends it. A check posts {"content", "type", "uid"} as
/// JSON and reads {"ok": 1 or 0, "content": the checked text}.
/// </summary>
public class MsgService
{
    /// <summary>
    /// Chat type of the check for group messages.
    /// </summary>
    public const int CHECK_TYPE_GROUP = 2;
    public const int CHECK_TYPE_PERSONAL = 1;
    public const double CHECK_TIME_OUT = 10;

    private static MsgService _instance;

    public static MsgService Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MsgService();
            }
            return _instance;
        }
    }

    public bool RTMFilter { get; set; }

    public bool MsgCheckFilter { get; set; }

    public string MsgCheckUrl { get; set; }

    public string RTMCheckUrl { get; set; }

    /// <summary>
    /// Sends message to a group channel; with highlight a copy "name:text" is also pushed to the
    /// channel, as officers' alliance messages are.
    /// </summary>
    public void SendGroupMessage(long channelId, ChatMessage message, bool highlight = false)
    {
        Check(RTMCheckUrl, message.chatText, CHECK_TYPE_GROUP, (bool canSend, string content) =>
        {
            ChatManager chat = ChatManagerOrNull();
            if (!canSend || chat == null)
            {
                return;
            }
            message.chatText = content;
            chat.SendGroupMessage(channelId, message);
            if (highlight && PlayerData.inst != null && PlayerData.inst.userData != null)
            {
                message.chatText = string.Format("{0}:{1}", PlayerData.inst.userData.userName, content);
                chat.PushGroupMessage(channelId, message);
            }
        });
    }

    /// <summary>
    /// Sends message to one player's channel.
    /// </summary>
    public void SendMessage(long channelId, ChatMessage message)
    {
        Check(RTMCheckUrl, message.chatText, CHECK_TYPE_PERSONAL, (bool canSend, string content) =>
        {
            ChatManager chat = ChatManagerOrNull();
            if (!canSend || chat == null)
            {
                return;
            }
            chat.SendPersonalMessage(channelId, content, null, false);
        });
    }

    /// <summary>
    /// Tells callback whether text may be sent and in which (checked) form.
    /// </summary>
    public void RemoteCheckChatContent(string text, int type, Action<bool, string> callback)
    {
        Check(MsgCheckFilter ? MsgCheckUrl : null, text, type, callback);
    }

    private static ChatManager ChatManagerOrNull()
    {
        return GameEngine.Instance != null ? GameEngine.Instance.ChatManager : null;
    }

    /// <summary>
    /// Without a check address the text passes as it is.
    /// </summary>
    private void Check(string url, string text, int type, Action<bool, string> callback)
    {
        if (callback == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(url) || RequestManager.inst == null)
        {
            callback(true, text);
            return;
        }
        RequestManager.inst.BeginCoroutine(PostCheck(url, text, type, callback));
    }

    private IEnumerator PostCheck(string url, string text, int type, Action<bool, string> callback)
    {
        Hashtable body = new Hashtable();
        body["content"] = text;
        body["type"] = type;
        body["uid"] = PlayerData.inst != null ? PlayerData.inst.uid : 0;
        WWW www = new WWW(url, Encoding.UTF8.GetBytes(Utils.Object2Json(body)), NetApi.inst.Headers);
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        while (!www.isDone && clock.Elapsed.TotalSeconds < CHECK_TIME_OUT)
        {
            yield return null;
        }
        Hashtable reply = null;
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            reply = Utils.Json2Object(www.text, true) as Hashtable;
        }
        if (reply == null || reply["ok"] == null)
        {
            D.error("[MsgService] chat check at {0} gave no answer", url);
            callback(false, text);
            yield break;
        }
        bool canSend = reply["ok"].ToString() == "1";
        string content = reply["content"] != null ? reply["content"].ToString() : text;
        callback(canSend, content);
    }
}
