using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;
using I2.Loc;
namespace Chat
{
	public class ChatDlg : Dialog
	{
		public const int CHAT_CHANNEL_TYPE_KINGDOM = 0;
		public const int CHAT_CHANNEL_TYPE_ALLIANCE = 1;
		public const int CHAT_CHANNEL_TYPE_PRIVATE = 2;

		#region Label
		public class Parameter : Dialog.DialogParameter
		{
			public enum ChannelType
			{
				kingdom = 0,
				alliance = 1,
				personal = 2
			}
			
			public ChannelType channelType;
			public long privateUid;
            public bool isOpenMegaphone;
            public bool isOpenFriend;
        }
        #endregion

        public enum OpenType
		{
			kingdom=0,
            alliance=1,
            room=2,
            personal=3
		}

		public static OpenType openType = OpenType.kingdom;

		[Serializable]
		protected class Panel
		{
		 
			public ChatScrollView chatScrollView;
			public Transform msgContainer;
            public UIScrollView msgScrollView;
            public UITable msgTable;
			public ChatBar orgChatBar;
			
			public UILabel channelTitle;
			
			public Transform tagContainer;
			public PageTabsMonitor tabs;
			
			public Transform privateNotifyContainer;
			public UILabel privateNotifyText;
			
			public Transform inputConatiner;
			
			public UISprite sendSprite;
            public UISprite sendSprite_alliance;
            public UIButton BT_Send;
            public UIButton BT_Send_Alliance;

            public UIInput input;
            public UILabel defaultText;
            public UILabel defaultText2;
            public UIButton BT_Contact;
			public UIButton BT_Contact_List;
			public UIButton BT_Close;
            public UIButton BT_Hypelink;
            public UIButton BT_ToBottom;

            
            /// <summary>
            /// Whether new unseen messages exist is kept only as the visibility of the
            /// jump-to-bottom button, not as a separate flag.
            /// </summary>
            public bool isNewMessageReceived
			{
				get{return BT_ToBottom.gameObject.activeSelf;}
				set{BT_ToBottom.gameObject.SetActive( value);}
			}
			
			/// <summary>
			/// The badge is hidden for zero or negative counts and capped in its text: 5 shows "5",
			/// 99 shows "99", and 100 or more shows "99+".
			/// </summary>
			public int privateNotifyCount
			{
				set
				{
					if (value <= 0)
					{
						privateNotifyContainer.gameObject.SetActive(false);
						return;
					}
					privateNotifyContainer.gameObject.SetActive(true);
					
					if(value>=100)
					{
						privateNotifyText.text = "99+";
						return;
					}
					
					privateNotifyText.text = value.ToString();
				}
			}
		}
		
		public ChatContactList contactList;
		public ChatInputContainer input;
        public UIButton ModButton;
        public UISprite modeOpenSprite;
		bool _init;
        public ChatRoomViewController chatRoomListView;
        #region init
        private void InitDlg()
		{
			// Can run both from OnCreate and from OnOpen on the personal path. The guard keeps the
			// unread handler from being subscribed twice.
			if(_init)
				return;
			_init = true;
			panel.chatScrollView.onPortaitClick = OnChatPortaitClick;
			_chatManager = GameEngine.Instance.ChatManager;

			_chatManager.onPrivateUnreadChanged     += OnPrivateChannelUnreadChanged;
            panel.msgTable.onReposition             = OnMsgTableReset;
            panel.defaultText.text                  = Utils.XLAT("chat_message_character_limit");
            panel.defaultText2.text                 = Utils.XLAT("chat_message_character_limit");

            // _channel is still null here, so this only resets the send buttons and icons.
            CheckSilence();

            openType = OpenType.kingdom;

            panel.privateNotifyCount = _chatManager.GetPrivateChannelUnreadCount();
		}
		#endregion

		#region panel events
		public void OnTagRoomButtonClick()
        {
            // When rooms are restricted for this player the click does nothing, and the current
            // channel and tab stay as they were.
            if (ChatAndMailConstraint.Instance.IsRoomLimited) return;
            openType = OpenType.room;
            CloseModMode();
            _chatManager.ResetChatConstraint();

            MessageHub.inst.GetPortByAction("Chat:getInitChatRooms").SendRequest(null, null, true);

            input.SelectedIndex = 1;
            panel.tabs.SetCurrentTab(2,true);
			panel.isNewMessageReceived = false;
            panel.inputConatiner.gameObject.SetActive(false);
            panel.msgContainer.gameObject.SetActive(false);
            input.Clear();
            // The room list handles its own channels, so the current channel's callbacks are
            // detached and the channel is dropped. Its messages then no longer reach this dialog.
            if (_channel != null)
            {
                _channel.onMessageSended = null;
                _channel.onMessageReceived = null;
                _channel.onHistoryLoaded = null;
                _channel = null;
            }

            contactList.Hide();
			panel.BT_Contact_List.gameObject.SetActive(false);
            // _channel is always null at this point.
            chatRoomListView.Show(_chatManager, _channel,this);
        }

		public void OnTagKingdomButtonClick()
		{
            chatRoomListView.Hide();
            openType = OpenType.kingdom;

            _chatManager.ResetChatConstraint();

			panel.tabs.SetCurrentTab(0,true);
			input.SelectedIndex = 0;
			input.Clear();

            UIManager.inst.publicHUD.chatMiniDlg.isKingdomChannel = true;
            SelectChannel(_chatManager.kingdomChannelId);
			
			panel.msgScrollView.ResetPosition();
			panel.isNewMessageReceived = false;
			panel.inputConatiner.gameObject.SetActive(true);
            CheckSilence();
            panel.channelTitle.text = Utils.XLAT("chat_kingdom_chat_subtitle");
			panel.msgContainer.gameObject.SetActive(true);
            
            contactList.Hide();
			panel.BT_Contact_List.gameObject.SetActive(false);

            // Moderators get the mod toggle and a short input field in kingdom chat. Everyone else
            // gets the long input field and no toggle.
            ModButton.gameObject.SetActive(false);
            input.UseLongInput(true);
            if (PlayerData.inst.moderatorInfo.IsModerator)
            {
                ModButton.gameObject.SetActive(true);
                input.UseLongInput(false);
            }
        }

        public void OnTagAllianceButtonClick()
		{
            CloseModMode();
            _chatManager.ResetChatConstraint();
            chatRoomListView.Hide();
            openType = OpenType.alliance;

            contactList.Hide();

			panel.isNewMessageReceived = false;
			panel.BT_Contact_List.gameObject.SetActive(false);
			
			
			// Zero means the player has no alliance channel. In that case the join dialog opens
			// instead, and the tabs, title and channel stay unchanged.
			if(_chatManager.allianceChannelId!=0)
			{
                UIManager. inst.publicHUD.chatMiniDlg.isKingdomChannel = false;

                panel.tabs.SetCurrentTab(1,true);
				input.SelectedIndex = 1;

				SelectChannel(_chatManager.allianceChannelId);

				panel.msgScrollView.ResetPosition();
				
				panel.inputConatiner.gameObject.SetActive(true);
                CheckSilence();
                panel.channelTitle.text = Utils.XLAT("chat_alliance_chat_subtitle");
                input.Clear();
                panel.msgContainer.gameObject.SetActive(true);
            }
			else
			{
				UIManager.inst.OpenDlg("Alliance/AllianceJoinDlg", null, true, true, true);
			}
		}

		public void OnTagPrivateButtonClick()
		{
			CloseModMode();
            _chatManager.ResetChatConstraint();
            chatRoomListView.Hide();
            openType = OpenType.personal;

            panel.isNewMessageReceived = false;
			panel.tabs.SetCurrentTab(3,true);
			input.SelectedIndex = 1;
			
			panel.inputConatiner.gameObject.SetActive(false);
			panel.channelTitle.text = Utils.XLAT("chat_alliance_private_title");
			
			input.Clear();

            panel.msgContainer.gameObject.SetActive(false);
            // The private tab starts on the contact list with no conversation open. A channel is
            // chosen later through OnContactBarClick or ShowPersonalChannel.
            if (_channel != null)
			{
				_channel.onMessageSended = null;
				_channel.onMessageReceived = null;
				_channel.onHistoryLoaded = null;
                _channel = null;
			}
			
			panel.BT_Contact_List.gameObject.SetActive(true);
			contactList.Show();
		}
		
		public void OnAllianceQuit()
		{
			// Closes the dialog only if the group channel being shown has been removed from the
			// chat manager, as happens after leaving the alliance. Private chats stay open.
			if(isPrivateChannel==false && _channel != null)
			{
				if(_chatManager.GetChatChannel(_channel.channelId) == null)
				{
					UIManager.inst.CloseDlg();
				}
			}
		}

		public void OnCloseButtonClick()
		{
			UIManager.inst.CloseDlg();
		}

		public void OnContactButtonClick()
		{
            if (!ChatAndMailConstraint.Instance.IsContactLimited)
            {
                UIManager.inst.OpenPopup("Chat/ChatContactPopup", 
                    new ChatContactPopup.Parameter(){lshowPendingInvited = false});
            }
		}


        public void OnHypelinkButtonClick()
        {
        }

        public void OnCreateAllianceClick()
        {
        }

        public void OnJoinAllianceClick()
        {
        }

        public void OnSendButtonClick()
        {
            if (ChatAndMailConstraint.Instance.IsChatLimited) return;
            // Silenced players get a popup with the time left, and nothing is sent.
            if (PlayerData.inst.userData.IsShutUp)
            {
                MessageBoxWith1Button.Parameter para = new MessageBoxWith1Button.Parameter();
                para.Title = Utils.XLAT("chat_silenced_title");
                para.Content = ScriptLocalization.GetWithMultyContents("chat_silenced_description", true, Utils.FormatTime(PlayerData.inst.userData.ShutUpLeftTime, false, false, true));
                para.Okay = Utils.XLAT("id_uppercase_okay");
                para.OkayCallback = null;
                UIManager.inst.OpenPopup("MessageBoxWith1Button", para);
            }
            else
            {
                string content = input.InputText;
                // Messages that are empty or only whitespace are dropped without any feedback.
                if (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(content.Trim()))
                {
                    if (isPrivateChannel == false)
                    {
                        if (input.IsUseMegahone())
                        {
                            ShowMegahoneUse();
                        }
                        else
                            SendContent();
                    }
                    else
                    {
                        // Private messages go out only when the target user is known and is in the
                        // friends list. If the user can't be found, nothing happens and no toast
                        // is shown.
                        UserData privateUser = DBManager.inst.DB_User.GetUserByChannelId(privateTargetChannelId);
                        if (privateUser != null)
                        {
                            if (DBManager.inst.DB_Contacts.friends.Contains(privateUser.uid))
                            {
                                SendPrivateMsg();
                            }
                            else
                            {
                                UIManager.inst.toast.Show(Utils.XLAT("toast_chat_private_must_be_contact"));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region control

        /// <summary>
        /// Maps the open tab to the chat type code that SQChatService expects. Kingdom is 1,
        /// alliance 2, room 3 and personal 5. Any other value falls back to 1.
        /// </summary>
        int GetSQChatType()
        {
            int sqChatType = 1;
            switch (openType)
            {
                case OpenType.kingdom:
                    sqChatType = 1;
                    break;
                case OpenType.personal:
                    sqChatType = 5;
                    break;
                case OpenType.alliance:
                    sqChatType = 2;
                    break;
                case OpenType.room:
                    sqChatType = 3;
                    break;     
            }
            return sqChatType;
        }

        /// <summary>
        /// With RTMFilter on, the confirm popup opens right away. Otherwise the text must pass the
        /// remote check with type 2 before the item popup is shown.
        /// </summary>
        void ShowMegahoneUse()
        {
            if (MsgService.Instance.RTMFilter)
            {
                ConfirmMegahoneUse();
            }
            else
            {
                MsgService.Instance.RemoteCheckChatContent(input.InputText, 2, (bool canSend, string content) =>
                {
                    if (canSend == false)
                    {
                        UIManager.inst.toast.Show(Utils.XLAT("toast_all_name_failure"));
                        return;
                    }

                    ConfirmMegahoneUse();
                });
            }
        }

        private void ConfirmMegahoneUse()
        {
            string itemId = "item_megaphone";

            UseItemConfirmPopUp.Parameter para = new UseItemConfirmPopUp.Parameter();
            para.itemID = itemId;
            para.buttonLabel = ScriptLocalization.Get("chat_uppercase_send_button", true);

            // The text is passed in the "content" entry for the confirm popup. It is read again
            // from the input when the send callback runs.
            Hashtable table = new Hashtable();
            table.Add("content", input.InputText);
            para.param = table;

            para.onUseCallBack = SendMegahoneContent;
            UIManager.inst.OpenPopup("UseItemConfirmPopUp", para);
        }

        private void SendMegahoneContent()
        {
            if (CustomDefine.IsTorlaZoPackage())
            {
                SQChatService.Instance.RemoteCheckChatContent(input.InputText, GetSQChatType());
            }

            // The megaphone bypasses CanChat and the cooldown.
            ChatMessageManager.SendSpeakerMessage(IllegalWordsUtils.Filter(input.InputText));
            input.Clear();
        }

        private void SendContent()
        {
            // The cooldown starts only after a message is actually sent. A rejected attempt only
            // shows the cooldown toast.
            if(_chatManager.CanChat)
            {
                SendConfirmContent();
                _chatManager.BeginChatConstraint();
            }
            else
            {
                _chatManager.ShowChatCDToast();
            }
        }

        private void SendConfirmContent()
        {
            if (CustomDefine.IsTorlaZoPackage())
            {
                SQChatService.Instance.RemoteCheckChatContent(input.InputText, GetSQChatType());
            }
            // Ids are copied into locals so the async callback still uses the channel the message
            // was written for, even if the player switches tabs before the check returns.
            long channleId = _channel.channelId;
            long allianceChannelId = _chatManager.allianceChannelId;

            ChatMessage message = _chatManager.ConstructMessage(channleId, input.InputText);
            if (MsgService.Instance.RTMFilter)
            {
                // Alliance members whose title is 4 or higher have their alliance message sent
                // with the extra flag set to true.
                if (channleId == allianceChannelId && PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.members != null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid) != null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title >= AllianceTitle.Duke)
                {
                    MsgService.Instance.SendGroupMessage(channleId, message, true);
                }
                else
                {
                    MsgService.Instance.SendGroupMessage(channleId, message);
                }
            }
            else
            {
                MsgService.Instance.RemoteCheckChatContent(input.InputText, 2, (bool canSend, string content) =>
                {
                    // The remote check can return after the dialog is gone, so the callback stops
                    // early in that case.
                    if (gameObject == null)
                    {
                        return;
                    }
                    if (canSend == false)
                        return;

                    // The checked text returned by the server replaces the raw input before the
                    // message is sent.
                    message.chatText = content;
                    _chatManager.SendGroupMessage(channleId, message, false, true);

                    if(channleId == allianceChannelId && PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.members != null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid)!=null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title >= AllianceTitle.Duke)
                    {  
                        // For members with title 4 or higher, a copy with the text in the form
                        // "name:content" is also pushed to the channel.
                        message.chatText = string.Format("{0}:{1}", PlayerData.inst.userData.userName, content);
                        _chatManager.PushGroupMessage(channleId, message);
                    }
                });
            }

            _chatManager.SendGroupMessage(_channel.channelId,IllegalWordsUtils.Filter(input.InputText));
            input.Clear();
        }

        private void SendPrivateMsg()
        {


            if (_chatManager.CanChat)
            {
                SendConfirmPrivateMsg();
                _chatManager.BeginChatConstraint();
            }
            else
            {
                _chatManager.ShowChatCDToast();
            }

        }

        void SendConfirmPrivateMsg()
        {
            if (CustomDefine.IsTorlaZoPackage())
            {
                SQChatService.Instance.RemoteCheckChatContent(input.InputText, GetSQChatType());
            }

            if (MsgService.Instance.RTMFilter)
            {
                ChatMessage message = _chatManager.ConstructMessage(privateTargetChannelId, input.InputText);
                MsgService.Instance.SendMessage(privateTargetChannelId, message);
            }
            else
            {
                // The target channel is copied before the async check so a later SelectChannel
                // can't redirect the reply.
                long privateChannel = privateTargetChannelId;
                MsgService.Instance.RemoteCheckChatContent(input.InputText, 2, (bool canSend, string content) =>
                {
                    if (canSend == false)
                        return;

                    _chatManager.SendPersonalMessage(privateChannel, content, null, false);
                });
            }


            _chatManager.SendPersonalMessage(privateTargetChannelId, IllegalWordsUtils.Filter(input.InputText));
            input.Clear();
        }

        public void SelectChannel(long channelId, long targetChannelId = 0)
        {
            // Callbacks on the previous channel are detached first. Otherwise a channel that is no
            // longer shown would keep pushing messages into this dialog.
            if (_channel != null)
            {
                _channel.onMessageSended = null;
                _channel.onMessageReceived = null;
                _channel.onHistoryLoaded = null;
            }

            // The private channel is the player's own user channel, and the other party is
            // identified only by targetChannelId. This flag must be set before the callbacks below
            // fire, because OnChannelMessageReceived uses it to filter messages.
            isPrivateChannel = channelId == _chatManager.userChannelId;
            _channel = _chatManager.GetChatChannel(channelId, targetChannelId);
            privateTargetChannelId = targetChannelId;

            if (_channel!=null)
            {
                _channel.onMessageSended = OnChannelMessageReceived;
                _channel.onMessageReceived = OnChannelMessageReceived;
                _channel.onHistoryLoaded = OnChannelHistoryLoaded;
                if (isPrivateChannel)
                {
                    _channel.LoadPersonalHistory();
                }
                else
                {
                    _channel.LoadGroupMessage();
                }
                // Reading happens after the history load is requested, so the unread count
                // reflects the channel the player is now looking at.
                _channel.ReadMessages();
            }

            RefreshMsgPanel();
        }
        
        private void OpenPrivateChannel(long targetChannelId, long targetUserId, string channelName)
        {
            CloseModMode();
            panel.tabs.SetCurrentTab(3,true);
            panel.channelTitle.text = channelName;
            panel.msgContainer.gameObject.SetActive(true);
			panel.inputConatiner.gameObject.SetActive(true);
            
            SelectChannel(_chatManager.userChannelId, targetChannelId);
            CheckSilence();
        }
        
        private void RefreshMsgPanel(bool needResetPosition = true)
        {
            GoBottom();
        }
        
        /// <summary>
        /// The 0.05 second wait gives the table a frame to lay out new rows before Reposition, so
        /// the scroll to the bottom uses the final sizes.
        /// </summary>
        private IEnumerator RepositionDelay(bool needResetPosition=true)
        {
            yield return new WaitForSeconds(0.05f);
            panel.msgTable.Reposition();
            panel.isNewMessageReceived = false;

            GoBottom();

            yield break;
        }

		public void GoBottom(bool intance = true)
		{
            // -1 is passed to SetMessageBottom here and in the other call sites.
            panel.chatScrollView.SetMessageBottom(-1);
            panel.isNewMessageReceived = false;
        }

		private void OnChannelMessageReceived(ChatMessage message, bool needResetPosition)
		{
			if(isPrivateChannel==false)
			{
				AddMessage(message);
			}
			else
			{
				// The user channel carries every private conversation, so only messages sent to or
				// from the selected contact are added. Messages from other contacts stay unread
				// for the contact list.
				if(message.senderChannelId== privateTargetChannelId || message.receiveChannelId== privateTargetChannelId)
				{
					AddMessage(message);
				}
			}
			
			// Anything that arrives while the channel is open counts as read straight away, which
			// keeps the unread badge at zero for the visible channel.
			if(_channel!=null)
				_channel.ReadMessages();
		}
		
		private void OnChannelMessageReceived(ChatMessage message)
		{
			OnChannelMessageReceived(message, true);
		}
		
		private void AddMessage(ChatMessage message)
		{
			// The view always scrolls to the bottom for the player's own messages. For other
			// senders it scrolls only if the player was already at the bottom, otherwise it shows
			// the new-message button instead of taking over the scroll position.
			if(message.senderUid==PlayerData.inst.uid)
			{
				GoBottom(true);
			}
            else if(panel.chatScrollView.atBottom)
			{
                GoBottom(true);
			}
			else
			{
                panel.isNewMessageReceived = true;
			}
		}

        public void OnMsgStopMoving()
        {
        }
        
        public void OnMsgTableReset()
        {
			// needGoBottom always starts as false and nothing shown here sets it, so this handler
			// doesn't scroll.
			if(needGoBottom)
				GoBottom();
		}
		
		private void OnChatPortaitClick(ChatMessage message)
		{
			// Clicking on one's own portrait does nothing. isMod is passed to the popup as an
			// integer, 1 or 0.
			if(message.senderUid!=PlayerData.inst.uid)
			{
				int isModFlag = 0;
				if (message.isMod)
					isModFlag = 1;
				UIManager.inst.OpenPopup("Chat/ChatMenuPopup", new ChatMenuPopup.Paramer()
				{
					personalChannelId = message.senderChannelId,
					personalName = message.senderName,
                        senderCustomIcon = message.senderCustomIconUrl,
					personalUid = message.senderUid,
					personMuteAdmin = isModFlag,
				    personIcon = message.senderIcon,
				    content = message.chatText
				});
			}
		}
        
        private void OnChatBarClick(ChatMessage message)
        {
        }

		public void ShowPersonalChannel(long uid)
		{
			ShowPersonalChannel(DBManager.inst.DB_User.Get(uid));	
        }

        public void ShowPersonalChannel(UserData userData)
        {

            if (userData != null)
            {
                OpenPrivateChannel(userData.channelId, userData.uid, userData.userName_Kingdom_Alliance_Name);
            }
        }
        
        public struct Params
        {
            public const string CHANNLE_TYPE = "chatChannel";
            public const string PRIVATE_CHANNEL_ID = "privateChannelId";
            public const string PRIVATE_CHANNEL_NAME = "privateChannelName";
        }
			
		public void OnPrivateChannelUnreadChanged(int count)
		{
			panel.privateNotifyCount = count;
		}
		
		public void OnChannelHistoryLoaded(long channelId)
		{
			if(_channel!=null && _channel.channelId==channelId)
				GoBottom();
		}
        
        public void OnTextChanged()
		{
            String text = input.InputText;
            // Square brackets are turned into full-width brackets, most likely so NGUI's bracket
            // markup in the label can't be triggered from input. The text is then trimmed to 140
            // characters using Utils.GetLimitStr.
            text = text.Replace("[", "【");
            text = text.Replace("]", "】");
		    input.InputText = Utils.GetLimitStr(text, 140);

		    input.CheckBt(); 

		    CheckSilence();
        }
		
		private bool CheckAtBottom()
		{
			// Checks the position of the top bar only when there is more than one bar and
			// _chatBarTop is a valid 1-based index. In every other case this counts as being at
			// the bottom.
			if(_chatBars != null && _chatBars.Count > 1 && _chatBars.Count>=_chatBarTop && _chatBarTop>0)
			{
                return _chatBars[_chatBarTop-1].transform.position.y> -1;
			}
			else
			{
				return true;
			}
		}
		#endregion

		public void OnContactBarClick(long uid)
		{
			ShowPersonalChannel(DBManager.inst.DB_User.Get(uid));
		}
		
		public void OnContactListShowClick()
		{
			contactList.Show();
		}
		
		public void OnGoBottomClick()
		{
			GoBottom();
			panel.isNewMessageReceived = false;
		}

		#region monobehaviour events
		public void OnEnable()
		{
			if(_channel!=null)
			{
				_channel.onMessageSended = OnChannelMessageReceived;
				_channel.onMessageReceived = OnChannelMessageReceived;
				_channel.onHistoryLoaded = OnChannelHistoryLoaded;
				_channel.onHistoryLoaded = null;
			}
				
			contactList.onContactBarClick = OnContactBarClick;
			AllianceManager.Instance.onLeave += OnAllianceQuit;
		}
		
		public void OnDisable()
		{
			if (_channel != null)
			{
				_channel.onMessageSended = null;
				_channel.onMessageReceived = null;
				_channel.onHistoryLoaded = null;
			}
			
			// The onLeave handler is removed only while GameEngine is ready, so the check keeps
			// AllianceManager.Instance from being touched during shutdown.
			if(GameEngine.IsReady())
				AllianceManager.Instance.onLeave -= OnAllianceQuit;
		}
		private ChatChannel __channel;
		#endregion
	
		private ChatChannel _channel
		{
			get{return __channel;}
			set
			{
				// Reassigning the same channel skips the rebind, so the scroll view keeps its
				// position instead of jumping back to the bottom.
				if(__channel!=value)
				{
					if(value == null)
					{
						panel.chatScrollView.enabled = false;
						panel.chatScrollView.channel = null;
					}
					else
					{
						panel.chatScrollView.enabled = true;
						panel.chatScrollView.channel = value;
						panel.chatScrollView.SetMessageBottom(-1);
					}

					__channel = value;
				}
				
				if(_channel == null)
				{
					panel.chatScrollView.enabled = false;
					panel.chatScrollView.channel = null;
				}
			}
		}

		public void Update()
		{
			if(panel.chatScrollView.atBottom)
				panel.isNewMessageReceived = false;
		}
		#region non-panel method
		private int _chatBarTop;
        private List<ChatBar> _chatBars = new List<ChatBar>();
        private ChatManager _chatManager;
		public bool isPrivateChannel;
		private long privateTargetChannelId;

        [SerializeField]
        private Panel panel;

		
		float chatCDTime = 0;
		int configedCDTime = 0;
		bool canChatNow = true;
		const float FIXED_CHAT_CD_TIME = 3f;

		Coroutine chatCoroutine = null;

		private bool needGoBottom=false;

        public void CheckSilence()
		{
			if(_channel != null)
			{
                // Only members of chat rooms can be silenced here. Kingdom, alliance and private
                // channels with no room record just fall through and get the normal send icons.
                ChatRoomData room = DBManager.inst.DB_room.GetRoomByChannelId(_channel.channelId);
                if (room != null)
                {
                    if (room.members.ContainsKey(PlayerData.inst.uid))
                    {
                        ChatRoomMember member = room.members[PlayerData.inst.uid];
                        if (member != null && member.status == ChatRoomMember.Status.silence)
                        {
                            panel.BT_Send.isEnabled = false;
                            panel.BT_Send_Alliance.isEnabled = false;
                            panel.sendSprite.spriteName = "red_cross";
                            panel.sendSprite_alliance.spriteName = "red_cross";

                            // This toast shows on every call while the player is silenced,
                            // including on each text change.
                            UIManager.inst.toast.Show(Utils.XLAT("toast_chat_admin_silenced"));
                            return;
                        }
                    }
                }
            }

            input.CheckBt();

            panel.sendSprite.spriteName = "icon_send";
            panel.sendSprite_alliance.spriteName = "icon_send";



        }

		#endregion

        public override void OnCreate(UIControler.UIParameter orgParam = null)
        {
            base.OnCreate(orgParam);
            InitDlg();
        }

        private void updateModMode()
        {
            bool visible = PlayerData.inst.moderatorInfo.IsModerator && PlayerData.inst.moderatorInfo.OpenModMode;
                
            modeOpenSprite.gameObject.SetActive(visible);
        }

        private void OnModBtn()
        {
            bool openMode = PlayerData.inst.moderatorInfo.OpenModMode;
            if (openMode)
            {
                PlayerData.inst.moderatorInfo.OpenModMode = false;
            }
            else
            {
                PlayerData.inst.moderatorInfo.OpenModMode = true;
            }
            updateModMode();
        }

        /// <summary>
        /// Every switch to a tab other than kingdom turns mod mode off, so it can never stay active
        /// outside kingdom chat.
        /// </summary>
        private void CloseModMode()
        {
            PlayerData.inst.moderatorInfo.OpenModMode = false;
            updateModMode();
        }

        public override void OnShow(UIControler.UIParameter orgParam = null)
        {
            base.OnShow(orgParam);
			

			panel.chatScrollView.SetMessageBottom(-1);
			
            chatRoomListView.UpdateRoomTabSymbol();
            updateModMode();
            // Added on show and removed on hide, so that repeated show calls don't register the
            // mod button handler more than once.
            EventDelegate.Add(ModButton.onClick, OnModBtn);
        }

        public override void OnHide(UIControler.UIParameter orgParam = null)
        {
			panel.chatScrollView.Release();
            base.OnHide(orgParam);
            EventDelegate.Remove(ModButton.onClick, OnModBtn);
            // Leaving the dialog resets the chat constraint, as every tab switch does.
            _chatManager.ResetChatConstraint();
        }

        public override void OnOpen(UIControler.UIParameter orgParam = null)
        {
            base.OnOpen(orgParam);
            var param = orgParam as Parameter;
            if (param != null)
            {
                if (param.isOpenFriend)
                {
                    UIManager.inst.OpenPopup("Chat/ChatContactPopup",
                        new ChatContactPopup.Parameter() { lshowPendingInvited = true });
                }
                switch (param.channelType)
                {
                    case Parameter.ChannelType.kingdom:
                        OnTagKingdomButtonClick();
                        break;
                            
                    case Parameter.ChannelType.alliance:
                        OnTagAllianceButtonClick();
                        break;

                    case Parameter.ChannelType.personal:
                        // The object is activated and InitDlg runs before SelectChannel because
                        // the personal path skips the tab handler. It relies on _chatManager being
                        // set up at this point.
                        gameObject.SetActive(true);
                        InitDlg();

                        openType = OpenType.personal;

                        CloseModMode();

                        panel.tabs.SetCurrentTab(3,true);
                        
                        // Expects the user to already be in DB_User. A uid that isn't there would
                        // fail when privateUserData is read.
                        UserData privateUserData = DBManager.inst.DB_User.Get(param.privateUid);
                        SelectChannel(_chatManager.userChannelId,privateUserData.channelId);
                        
                        panel.channelTitle.text = privateUserData.userName;
                        panel.msgContainer.gameObject.SetActive(true);
                        panel.msgScrollView.ResetPosition();
                        panel.inputConatiner.gameObject.SetActive(true);
                        CheckSilence();

                        chatRoomListView.Hide();
                        break;
                }

                if (param.isOpenMegaphone)
                {
                    input.OpenMegaphone();
                }
            }
            else
            {
                // If no parameter is given, the dialog reopens on the last tab used. The alliance
                // tab falls back to kingdom when allianceId is 0, and personal falls back to
                // kingdom as well because there is no contact to restore.
                switch (openType)
                {
                    case OpenType.kingdom:
                        OnTagKingdomButtonClick();
                        break;

                    case OpenType.alliance:
                        if(PlayerData.inst.allianceId != 0)
                            OnTagAllianceButtonClick();
                        else
                            OnTagKingdomButtonClick();
                        break;
                    case OpenType.room:
                        OnTagRoomButtonClick();
                        break;

                    default:
                        OnTagKingdomButtonClick();
                        break;
                }
            }
        }
	}
}
