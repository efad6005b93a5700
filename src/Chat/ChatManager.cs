using System;
using System.Collections;
using System.Collections.Generic;
using UI;

namespace Chat
{
    /// <summary>
    /// The chat: the kingdom channel, the alliance channel, chat rooms and the player's own channel
    /// (private messages). The chat service (ChatService) carries a sent message to the listeners of
    /// its channel; the player listens to each channel it shows (joined when the channel is made), and
    /// what comes back from others lands in its channel as the "chat_message" push does. The player's
    /// own messages show at once. Channel ids: the kingdom's is KINGDOM_CHANNEL_BASE plus the kingdom id,
    /// the alliance's ALLIANCE_CHANNEL_BASE plus the alliance id, a player's is their user record's
    /// channel_id. Sending is held to one message per CHAT_CD_SECONDS.
    /// </summary>
    public class ChatManager
    {
        public const long KINGDOM_CHANNEL_BASE = 1000000000L;
        public const long ALLIANCE_CHANNEL_BASE = 2000000000L;
        public const float CHAT_CD_SECONDS = 3f;

        private readonly Dictionary<long, ChatChannel> _channels = new Dictionary<long, ChatChannel>();
        private float _lastSendTime = -CHAT_CD_SECONDS;
        private bool _constraintOn;

        /// <summary>Unread private messages changed (their new total).</summary>
        public event Action<int> onPrivateUnreadChanged;

        public ChatManager()
        {
            MessageHub.inst.GetPortByAction(PortType.PUSH_CHAT_MESSAGE).AddEvent(OnChatPush);
        }

        public long kingdomChannelId
        {
            get { return PlayerData.inst.userData != null ? KINGDOM_CHANNEL_BASE + PlayerData.inst.userData.world_id : 0; }
        }

        /// <summary>0 outside an alliance.</summary>
        public long allianceChannelId
        {
            get { return PlayerData.inst.allianceId > 0 ? ALLIANCE_CHANNEL_BASE + PlayerData.inst.allianceId : 0; }
        }

        public long userChannelId
        {
            get { return PlayerData.inst.userData != null ? PlayerData.inst.userData.channelId : 0; }
        }

        public ChatChannel allianceChannel
        {
            get { return allianceChannelId != 0 ? GetChatChannel(allianceChannelId) : null; }
        }

        /// <summary>
        /// The channel of that id, made on first use; null for 0. Private conversations all live in
        /// the player's own channel, so a contact's channel (targetChannelId) picks nothing apart.
        /// </summary>
        public ChatChannel GetChatChannel(long channelId, long targetChannelId = 0)
        {
            if (channelId == 0)
                return null;
            ChatChannel channel;
            if (!_channels.TryGetValue(channelId, out channel))
            {
                channel = new ChatChannel(this, channelId);
                _channels[channelId] = channel;
                ChatService.Instance.Join(channelId, OnServiceMessage);
            }
            return channel;
        }

        /// <summary>A message from the player to a channel, not sent yet.</summary>
        public ChatMessage ConstructMessage(long channelId, string text)
        {
            ChatMessage message = new ChatMessage();
            message.SetDefaultInfo();
            message.chatText = text;
            message.receiveChannelId = channelId;
            return message;
        }

        /// <summary>
        /// Sends a message to a group channel through the chat service; with showLocally it also goes
        /// into the channel here at once. highlight is the officers' flag, which changes nothing here.
        /// </summary>
        public void SendGroupMessage(long channelId, ChatMessage message, bool highlight = false, bool showLocally = true)
        {
            if (channelId == 0 || message == null)
                return;
            message.receiveChannelId = channelId;
            if (showLocally)
                SendSelfMessage(channelId, message);
            ChatService.Instance.Send(channelId, Utils.Object2Json(message.Encode()));
        }

        /// <summary>
        /// The chat screen's plain-text send that follows its message send (SendGroupMessage with
        /// the message, or MsgService's); that one already put the message in the channel, so
        /// this adds nothing.
        /// </summary>
        public void SendGroupMessage(long channelId, string text)
        {
        }

        /// <summary>
        /// The officers' highlighted copy for the other members of the channel (the chat service
        /// carries it to them; the message already shows here).
        /// </summary>
        public void PushGroupMessage(long channelId, ChatMessage message)
        {
            if (channelId != 0 && message != null)
                ChatService.Instance.Send(channelId, Utils.Object2Json(message.Encode()));
        }

        /// <summary>
        /// A private message to a player's channel. The chat screen makes two calls: the checked
        /// text (showLocally false), which the chat service carries to that channel, then the
        /// player's own copy (showLocally), which goes into the player's own channel. callback gets
        /// whether it went.
        /// </summary>
        public void SendPersonalMessage(long targetChannelId, string content, Action<bool> callback = null, bool showLocally = true)
        {
            if (targetChannelId == 0 || string.IsNullOrEmpty(content))
                return;
            ChatMessage message = ConstructMessage(targetChannelId, content);
            if (showLocally)
            {
                ChatChannel own = GetChatChannel(userChannelId);
                if (own != null)
                    own.AddMessage(message, true);
            }
            else
            {
                ChatService.Instance.Send(targetChannelId, Utils.Object2Json(message.Encode()));
            }
            if (callback != null)
                callback(true);
        }

        /// <summary>Shows the player's own message in a channel without sending it.</summary>
        public void SendSelfMessage(long channelId, ChatMessage message)
        {
            ChatChannel channel = GetChatChannel(channelId);
            if (channel != null && !channel.Messages.Contains(message))
                channel.AddMessage(message, true);
        }

        /// <summary>Unread private messages from one contact (by their channel).</summary>
        public int GetChannelUnreadCount(long contactChannelId)
        {
            ChatChannel own = userChannelId != 0 ? GetChatChannel(userChannelId) : null;
            return own != null ? own.GetUnreadCount(contactChannelId) : 0;
        }

        public int GetPrivateChannelUnreadCount()
        {
            ChatChannel own = userChannelId != 0 ? GetChatChannel(userChannelId) : null;
            return own != null ? own.UnreadCount : 0;
        }

        /// <summary>Whether the send cool-down is over.</summary>
        public bool CanChat
        {
            get { return !_constraintOn || UnityEngine.Time.realtimeSinceStartup - _lastSendTime >= CHAT_CD_SECONDS; }
        }

        /// <summary>A message went out: the cool-down starts.</summary>
        public void BeginChatConstraint()
        {
            _constraintOn = true;
            _lastSendTime = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>Lifts the cool-down (on changing channel).</summary>
        public void ResetChatConstraint()
        {
            _constraintOn = false;
        }

        public void ShowChatCDToast()
        {
            float left = CHAT_CD_SECONDS - (UnityEngine.Time.realtimeSinceStartup - _lastSendTime);
            UIManager.inst.toast.Show(Utils.XLAT("toast_chat_cd", "0", Math.Max(1, (int)Math.Ceiling(left))));
        }

        internal void OnChannelUnreadChanged(ChatChannel channel)
        {
            if (channel.IsPersonal && onPrivateUnreadChanged != null)
                onPrivateUnreadChanged(channel.UnreadCount);
        }

        /// <summary>A message the chat service brings to a channel the player listens to.</summary>
        void OnServiceMessage(string text)
        {
            OnChatPush(Utils.Json2Object(text, true));
        }

        /// <summary>Another player's message: group messages go to their channel, private ones to the player's own.</summary>
        void OnChatPush(object data)
        {
            Hashtable table = data as Hashtable;
            if (table == null)
                return;
            ChatMessage message = ChatMessage.Decode(table["message"] as Hashtable ?? table);
            if (message.senderUid == PlayerData.inst.uid)
                return;
            long channelId = message.receiveChannelId == userChannelId ? userChannelId : message.receiveChannelId;
            ChatChannel channel = GetChatChannel(channelId);
            if (channel != null)
                channel.AddMessage(message, false);
        }

        public void Dispose()
        {
            MessageHub.inst.GetPortByAction(PortType.PUSH_CHAT_MESSAGE).RemoveEvent(OnChatPush);
            foreach (long channelId in _channels.Keys)
                ChatService.Instance.Leave(channelId, OnServiceMessage);
            _channels.Clear();
        }
    }
}
