using System;
using System.Collections;
using System.Collections.Generic;
using UI;

namespace Chat
{
    /// <summary>
    /// The chat: the kingdom channel, the alliance channel, chat rooms and the player's own channel
    /// (private messages). There is no chat service here to carry messages to other players: a sent
    /// message goes into its channel at once, and other players' messages arrive as the
    /// "chat_message" push. Channel ids: the kingdom's is KINGDOM_CHANNEL_BASE plus the kingdom id,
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
        /// Sends a message to a group channel: it goes into the channel (showLocally) once.
        /// highlight is the officers' flag of the chat service, which is not here.
        /// </summary>
        public void SendGroupMessage(long channelId, ChatMessage message, bool highlight = false, bool showLocally = true)
        {
            if (channelId == 0 || message == null)
                return;
            message.receiveChannelId = channelId;
            if (showLocally)
                SendSelfMessage(channelId, message);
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
        /// The officers' highlighted copy for the other members of the channel; with no chat
        /// service there is no one else to reach, and the message already shows here.
        /// </summary>
        public void PushGroupMessage(long channelId, ChatMessage message)
        {
        }

        /// <summary>
        /// Sends a private message to a player's channel: with showLocally it goes into the
        /// player's own channel; callback gets whether it went.
        /// </summary>
        public void SendPersonalMessage(long targetChannelId, string content, Action<bool> callback = null, bool showLocally = true)
        {
            if (targetChannelId == 0 || string.IsNullOrEmpty(content))
                return;
            if (showLocally)
            {
                ChatChannel own = GetChatChannel(userChannelId);
                if (own != null)
                    own.AddMessage(ConstructMessage(targetChannelId, content), true);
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
            _channels.Clear();
        }
    }
}
