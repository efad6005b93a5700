// Stand-in for the channel SDK's chat-compliance service (SQChatService, part of the channel SDK behind
// TorlaZoHelper/RubyDLL): the content report is accepted; no check is made here, and a given callback
// hears that the content passed.
using System;

public class SQChatService
{
    private static readonly SQChatService _instance = new SQChatService();

    public static SQChatService Instance
    {
        get { return _instance; }
    }

    public void RemoteCheckChatContent(string content, int chatType, Action<bool> callback = null)
    {
        if (callback != null)
        {
            callback(true);
        }
    }
}
