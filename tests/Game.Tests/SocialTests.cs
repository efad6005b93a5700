using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DB;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Mail, reports, chat, contacts, moderation, leaderboards, quests and the seven-day event.</summary>
    [Collection("Game")]
    public class SocialTests
    {
        private readonly GameFixture game;

        public SocialTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        private static long Num(JsonNode node)
        {
            return long.Parse(node.ToJsonString().Trim('"'));
        }

        /// <summary>The mail screen from the HUD's mail button, on the tab of the category.</summary>
        private MailMainDlg OpenMail(MailCategory category)
        {
            UIManager.inst.publicHUD.OnMailBtnPressed();
            MailMainDlg dlg = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
            dlg.toggles.First(t => t.name == category.ToString()).SendMessage("OnClick");
            Assert.True(game.Until(() => PlayerData.inst.mail.GetMailListOfType(category).LoadedCount > 0));
            game.Frames(2);
            return dlg;
        }

        /// <summary>The row of the mail screen's list that shows the mail.</summary>
        private static MailListRender Row(MailMainDlg dlg, long mailId)
        {
            return dlg.wc.GetComponentsInChildren<MailListRender>().Single(r => r.mail != null && r.mail.mailID == mailId);
        }

        [Fact]
        public void MailIsListedReadAnsweredComposedAndDeleted()
        {
            MailController mail = PlayerData.inst.mail;
            MailMainDlg dlg = OpenMail(MailCategory.Message);
            Assert.Contains(game.Received("Mail:getList"), a => Num(a["category"]) == 0 && Num(a["last_mail_id"]) == 0);
            MailList list = mail.GetMailListOfType(MailCategory.Message);
            Assert.False(list.Get(9001).isRead);
            Assert.NotNull(mail.Storage.RetrieveMail(9001));

            // Tapping the row opens the conversation and marks the mail read, on the server and on the device.
            int before = game.Received("Mail:tagRead").Count;
            Row(dlg, 9001).OnClick();
            MailHistrotyDlg history = UIManager.inst.GetDlg<MailHistrotyDlg>("Mail/MailHistroryDlg");
            Assert.Equal("Guild Leader", history.titleLabel.text);
            Assert.Equal(9001, Num(game.Sent("Mail:tagRead", before)["mail_ids"][0]));
            Assert.True(list.Get(9001).isRead);
            Assert.True(mail.Storage.RetrieveMail(9001).isRead);

            // The answer goes to the other player's uid and shows in the list.
            before = game.Received("Mail:sendMail").Count;
            history.replyInput.value = "On my way";
            history.OnSendClicked();
            JsonObject sent = game.Sent("Mail:sendMail", before);
            Assert.Equal(1002, Num(sent["to_uids"][0]));
            Assert.Contains(list.GetMail(), m => m is PlayerMessage p && p.content == "On my way");
            UIManager.inst.BackToPreDlg();

            // Compose: the names are looked up, the mail goes to their uids, and the screen goes back.
            dlg.composeBtn.SendMessage("OnClick");
            MailComposeDlg compose = UIManager.inst.GetDlg<MailComposeDlg>("Mail/MailComposeDlg");
            compose.recipientsInput.value = "Guild Leader";
            compose.contentInput.value = "Hello";
            compose.OnSendClicked();
            sent = game.Sent("Mail:sendMail", before + 1);
            Assert.Equal("Guild Leader", (string)game.Received("Mail:validateRecipient").Last()["user_names"][0]);
            Assert.Equal(1002, Num(sent["to_uids"][0]));
            Assert.Equal("Hello", (string)sent["text"]);
            Assert.True(UIManager.inst.IsTheCurrentDialog("Mail/MailMainDlg"));

            // Delete: select the row, press delete, confirm.
            before = game.Received("Mail:deleteMail").Count;
            Row(dlg, 9002).OnEditorClick();
            dlg.OnDeleteBtnClicked();
            UnityEngine.Object.FindObjectOfType<DoubleButtonPopup>().OnRightButtonPressed();
            JsonObject deleted = game.Sent("Mail:deleteMail", before);
            Assert.Equal(new long[] { 9002 }, deleted["mail_ids"].AsArray().Select(Num).ToArray());
            Assert.Null(list.Get(9002));
            Assert.Null(mail.Storage.RetrieveMail(9002));
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }

        /// <summary>Deleting keeps mails whose attachments are still to collect (and says so), which
        /// "receive all" collects; in the favourites tab, delete only takes the favourite mark off.</summary>
        [Fact]
        public void DeleteKeepsUncollectedAttachmentsAndFavouritesAreUntagged()
        {
            MailMainDlg dlg = OpenMail(MailCategory.System);
            int before = game.Received("Mail:deleteMail").Count;
            Row(dlg, 9102).OnEditorClick();
            Row(dlg, 9103).OnEditorClick();
            dlg.OnDeleteBtnClicked();
            UnityEngine.Object.FindObjectOfType<DoubleButtonPopup>().OnRightButtonPressed();
            Assert.Equal(new long[] { 9103 }, game.Sent("Mail:deleteMail", before)["mail_ids"].AsArray().Select(Num).ToArray());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<MessageBoxWith1Button>());
            Assert.NotNull(PlayerData.inst.mail.GetMailListOfType(MailCategory.System).Get(9102));
            UIManager.inst.CloseAllPopup();

            // "Receive all" collects the kept mail's attachment.
            long bag = DBManager.inst.DB_Item.GetQuantity(20001);
            before = game.Received("Mail:batchGainAttachment").Count;
            Row(dlg, 9102).OnEditorClick();
            dlg.OnReceiveAllBtnClicked();
            Assert.Equal(9102, Num(game.Sent("Mail:batchGainAttachment", before)["mail_ids"][0]));
            Assert.Equal(bag + 2, DBManager.inst.DB_Item.GetQuantity(20001));
            UIManager.inst.CloseDlg();

            dlg = OpenMail(MailCategory.Favorite);
            before = game.Received("Mail:batchUnTagFavorite").Count;
            Row(dlg, 9102).OnEditorClick();
            dlg.OnDeleteBtnClicked();
            Assert.Equal(3, Num(game.Sent("Mail:batchUnTagFavorite", before)["mails"]["9102"]));
            Assert.Null(PlayerData.inst.mail.GetMailListOfType(MailCategory.Favorite).Get(9102));
            Assert.False(PlayerData.inst.mail.Storage.RetrieveMail(9102).isFavorite);
            UIManager.inst.CloseDlg();
        }

        /// <summary>A system mail opens its popup; with a link, the link has to be opened
        /// before the attachment can be claimed, and the claimed items land in the bag.</summary>
        [Fact]
        public void SystemMailAttachmentIsClaimedAfterItsLink()
        {
            MailMainDlg dlg = OpenMail(MailCategory.System);
            long bagBefore = DBManager.inst.DB_Item.GetQuantity(20002);
            Row(dlg, 9101).OnClick();
            SystemMailPopup popup = UnityEngine.Object.FindObjectOfType<SystemMailPopup>();
            Assert.True(game.Until(() => popup.btnLabel.text == Utils.XLAT("mail_access_link_button")));
            int before = game.Received("Mail:gainAttachment").Count;
            popup.receiveBtn.SendMessage("OnClick");
            Assert.True(game.Until(() => popup.btnLabel.text == Utils.XLAT("mail_notice_uppercase_receive_button") && popup.receiveBtn.isEnabled));
            Assert.Equal(before, game.Received("Mail:gainAttachment").Count);

            popup.receiveBtn.SendMessage("OnClick");
            JsonObject claim = game.Sent("Mail:gainAttachment", before);
            Assert.Equal(9101, Num(claim["mail_id"]));
            Assert.Equal(3, Num(claim["category"]));
            Assert.Equal(bagBefore + 3, DBManager.inst.DB_Item.GetQuantity(20002));
            Assert.True(game.Until(() => popup.receiveTimeLabel.text == Utils.XLAT("mail_notice_reward_received")));
            Assert.False(popup.receiveBtn.isEnabled);
            Assert.False(PlayerData.inst.mail.GetMailListOfType(MailCategory.System).Get(9101).CanReceiveAttachment());
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }

        /// <summary>Reward mails open their reward popup, whose collect button brings the items once:
        /// the last event's rank rewards in the system tab, and the reward of the player's first alliance,
        /// which comes to the alliance tab by mail once the player joins one.</summary>
        [Fact]
        public void RewardMailsAreCollectedFromTheirRewardPopups()
        {
            Row(OpenMail(MailCategory.System), 9106).OnClick();
            ActivityRewardsPopup popup = UnityEngine.Object.FindObjectOfType<ActivityRewardsPopup>();
            UIButton collect = popup.btnCollection.GetComponent<UIButton>();
            Assert.True(collect.isEnabled);
            long food = DBManager.inst.DB_Item.GetQuantity(20011);
            int before = game.Received("Mail:gainAttachment").Count;
            popup.OnClaimRewardClicked();
            Assert.Equal(9106, Num(game.Sent("Mail:gainAttachment", before)["mail_id"]));
            Assert.Equal(food + 5, DBManager.inst.DB_Item.GetQuantity(20011));
            Assert.False(collect.isEnabled);
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();

            bool joined = PlayerData.inst.allianceId == 0;
            if (joined)
            {
                AllianceTests.JoinStg(game);
                UIManager.inst.CloseDlg();
            }
            try
            {
                MailMainDlg dlg = OpenMail(MailCategory.Alliance);
                AbstractMailEntry first = PlayerData.inst.mail.GetMailListOfType(MailCategory.Alliance).GetMail().Single(m => m.type == MailType.MAIL_TYPE_ALLIANCE_FIRST_JOIN);
                Row(dlg, first.mailID).OnClick();
                popup = UnityEngine.Object.FindObjectOfType<ActivityRewardsPopup>();
                long speedups = DBManager.inst.DB_Item.GetQuantity(20003);
                before = game.Received("Mail:gainAttachment").Count;
                popup.OnClaimRewardClicked();
                Assert.Equal(first.mailID, Num(game.Sent("Mail:gainAttachment", before)["mail_id"]));
                Assert.Equal(speedups + 1, DBManager.inst.DB_Item.GetQuantity(20003));
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                if (joined)
                {
                    AllianceTests.LeaveThroughHome(game);
                    UIManager.inst.CloseAllPopup();
                    UIManager.inst.CloseDlg();
                }
            }
        }

        /// <summary>A battle report opens the war report with both sides and their losses, and its troop details.</summary>
        [Fact]
        public void BattleReportShowsBothSidesAndTheTroopDetail()
        {
            Row(OpenMail(MailCategory.BattleReport), 9201).OnClick();
            WarReportPopup report = UnityEngine.Object.FindObjectOfType<WarReportPopup>();
            Assert.Contains("Stand-in Lord", report.mywaroverview.playername.text);
            Assert.Contains("Rival Lord", report.otherwaroverview.playername.text);
            Assert.Equal("40", report.mytroopoverview.kill.text);
            Assert.Equal("4", report.mytroopoverview.killed.text);
            Assert.Equal("40", report.othertroopoverview.killed.text);

            report.OnLoadTroopDetail();
            string[] owners = UnityEngine.Object.FindObjectsOfType<TroopDetailItem>().Select(i => i.owner.text).ToArray();
            Assert.Contains("Stand-in Lord", owners);
            Assert.Contains("Rival Lord", owners);
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }

        /// <summary>In an alliance (its join list): the home's mail button writes to every member, the
        /// player's own copy landing in the alliance tab and the Guild Leader's waiting in his; a battle
        /// report shared to the alliance chat opens again from the chat's link, as a shared report.</summary>
        [Fact]
        public void AllianceMailReachesTheMembersAndASharedReportOpensFromTheChat()
        {
            bool joined = PlayerData.inst.allianceId == 0;
            if (joined)
            {
                AllianceTests.JoinStg(game);
                UIManager.inst.CloseDlg();
            }
            try
            {
                int members = game.Received("Alliance:getAllianceMemberInfo").Count;
                AllianceTests.OpenHome(game).OnMailPressed();
                game.Sent("Alliance:getAllianceMemberInfo", members);
                MailComposeDlg compose = UIManager.inst.GetDlg<MailComposeDlg>("Mail/MailComposeDlg");
                Assert.Contains("Guild Leader", compose.recipientsInput.value);
                compose.contentInput.value = "Muster at the keep";
                int before = game.Received("Mail:sendAllianceMail").Count;
                compose.OnSendClicked();
                Assert.Equal(PlayerData.inst.allianceId, Num(game.Sent("Mail:sendAllianceMail", before)["alliance_id"]));
                UIManager.inst.CloseDlg();
                OpenMail(MailCategory.Alliance);
                Assert.Contains(PlayerData.inst.mail.GetMailListOfType(MailCategory.Alliance).GetMail(), m => m is PlayerMessage p && p.content == "Muster at the keep");
                Assert.Contains(game.Server.Handlers.State.Section("mails")["list"].AsArray(), m => (string)m["uid"] == "1002" && (string)m["category"] == "2" && (string)m["data"]["text"] == "Muster at the keep");
                UIManager.inst.CloseDlg();

                Row(OpenMail(MailCategory.BattleReport), 9201).OnClick();
                UnityEngine.Object.FindObjectOfType<WarReportPopup>().OnShareBtnClicked();
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                UIManager.inst.publicHUD.chatMiniDlg.OnClick();
                UIManager.inst.CloseAllPopup();
                Chat.ChatDlg chat = UIManager.inst.GetDlg<Chat.ChatDlg>("Chat/ChatDlg");
                chat.OnTagAllianceButtonClick();
                game.Frames(2);
                before = game.Received("Mail:getSharedMail").Count;
                chat.GetComponentsInChildren<UILabel>().Last(l => l.text == Utils.XLAT("chat_view_battle_report")).GetComponentInParent<ChatBar>().OnFunctionClick();
                JsonObject asked = game.Sent("Mail:getSharedMail", before);
                Assert.Equal(new[] { 9201, PlayerData.inst.uid }, new[] { Num(asked["mail_id"]), Num(asked["mail_uid"]) });
                WarReportPopup shared = UnityEngine.Object.FindObjectOfType<WarReportPopup>();
                Assert.Contains("Rival Lord", shared.otherwaroverview.playername.text);
                Assert.False(shared.shareIcon.activeSelf);
                UIManager.inst.CloseAllPopup();
                chat.OnTagKingdomButtonClick();
            }
            finally
            {
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
                if (joined)
                {
                    AllianceTests.LeaveThroughHome(game);
                    UIManager.inst.CloseAllPopup();
                    UIManager.inst.CloseDlg();
                }
            }
        }

        /// <summary>Another player's message, as the chat service carries it to a channel.</summary>
        private static void MessageFrom(long uid, long channelId, string text)
        {
            UserData user = DBManager.inst.DB_User.Get(uid);
            ChatService.Instance.Send(channelId, Utils.Object2Json(Utils.Hash("uid", uid, "name", user.userName, "from_channel", user.channelId, "to_channel", channelId, "text", text)));
        }

        /// <summary>The menu over the sender of a message shown in the chat (its portrait tapped).</summary>
        private static ChatMenuPopup SenderMenu(Chat.ChatDlg dlg, string text)
        {
            dlg.GetComponentsInChildren<UILabel>().First(l => l.text == text).GetComponentInParent<ChatBar>().OnPortaitClick();
            return UnityEngine.Object.FindObjectOfType<ChatMenuPopup>();
        }

        /// <summary>Chat from the HUD's chat bar. Kingdom messages go out through the chat service
        /// (held to one per cool-down) and others' come in; the alliance tab (the join screen without an
        /// alliance); a kingdom speaker, added as a contact from their message's menu, is written to
        /// privately (only contacts can be) and their answer comes back, counted on their contact bar
        /// until the conversation is opened; chat rooms.</summary>
        [Fact]
        public void ChatCarriesMessagesBothWaysUnderItsRules()
        {
            Chat.ChatManager chat = GameEngine.Instance.ChatManager;
            List<string> kingdomHears = new List<string>(), knightHears = new List<string>();
            Action<string> kingdomListener = kingdomHears.Add, knight = knightHears.Add;
            ChatService.Instance.Join(chat.kingdomChannelId, kingdomListener);
            ChatService.Instance.Join(30010, knight);
            try
            {
                UIManager.inst.publicHUD.chatMiniDlg.OnClick();
                UIManager.inst.CloseAllPopup();
                Chat.ChatDlg dlg = UIManager.inst.GetDlg<Chat.ChatDlg>("Chat/ChatDlg");
                ChatChannel kingdom = chat.GetChatChannel(chat.kingdomChannelId);
                dlg.input.InputText = "Hello kingdom";
                dlg.OnSendButtonClick();
                Assert.True(game.Until(() => kingdom.Messages.Any(m => m.chatText == "Hello kingdom" && m.senderUid == PlayerData.inst.uid)));
                Assert.Single(kingdomHears, t => t.Contains("Hello kingdom"));
                dlg.input.InputText = "Again";
                dlg.OnSendButtonClick();
                game.Frames(5);
                Assert.DoesNotContain(kingdom.Messages, m => m.chatText == "Again");
                MessageFrom(1010, chat.kingdomChannelId, "Well met");
                Assert.Contains(kingdom.Messages, m => m.chatText == "Well met" && m.senderUid == 1010);
                game.Frames(2);

                dlg.OnTagAllianceButtonClick();
                if (PlayerData.inst.allianceId == 0)
                {
                    Assert.True(UIManager.inst.IsTheCurrentDialog("Alliance/AllianceJoinDlg"));
                    UIManager.inst.BackToPreDlg();
                }
                else
                {
                    dlg.input.InputText = "Hello alliance";
                    dlg.OnSendButtonClick();
                    Assert.True(game.Until(() => chat.allianceChannel.Messages.Any(m => m.chatText == "Hello alliance")));
                }

                // Private messages go to contacts only.
                dlg.OnTagKingdomButtonClick();
                game.Frames(2);
                ChatChannel own = chat.GetChatChannel(chat.userChannelId);
                SenderMenu(dlg, "Well met").OnPrivateChatClick();
                dlg = UIManager.inst.GetDlg<Chat.ChatDlg>("Chat/ChatDlg");
                dlg.input.InputText = "Psst";
                dlg.OnSendButtonClick();
                game.Frames(5);
                Assert.DoesNotContain(own.Messages, m => m.chatText == "Psst");
                Assert.Empty(knightHears);
                dlg.OnTagKingdomButtonClick();
                game.Frames(2);
                int before = game.Received("Player:addOrRemoveContacts").Count;
                SenderMenu(dlg, "Well met").OnAddContactClick();
                game.Sent("Player:addOrRemoveContacts", before);
                SenderMenu(dlg, "Well met").OnPrivateChatClick();
                dlg = UIManager.inst.GetDlg<Chat.ChatDlg>("Chat/ChatDlg");
                dlg.input.InputText = "Psst";
                dlg.OnSendButtonClick();
                Assert.True(game.Until(() => own.Messages.Any(m => m.chatText == "Psst" && m.receiveChannelId == 30010)));
                Assert.Single(knightHears, t => t.Contains("Psst"));

                // The answer comes while the kingdom is shown: the contact list counts it, opening the conversation reads it.
                dlg.OnTagKingdomButtonClick();
                MessageFrom(1010, chat.userChannelId, "Psst back");
                Assert.Contains(own.Messages, m => m.chatText == "Psst back" && m.senderUid == 1010);
                dlg.OnTagPrivateButtonClick();
                ChatContactBar knightBar = dlg.contactList.GetComponentsInChildren<ChatContactBar>().Single(b => b.uid == 1010);
                Assert.Equal(1, knightBar.unreadMsg);
                knightBar.OnBarClick();
                Assert.True(dlg.isPrivateChannel);
                Assert.Equal(0, chat.GetChannelUnreadCount(30010));

                before = game.Received("Chat:getInitChatRooms").Count;
                dlg.OnTagRoomButtonClick();
                game.Sent("Chat:getInitChatRooms", before);
                Assert.Equal("Night Watch", DBManager.inst.DB_room.GetRoomByChannelId(3000000701).name);

                // The knight stops being a contact (from their profile).
                dlg.OnTagKingdomButtonClick();
                game.Frames(2);
                SenderMenu(dlg, "Well met").OnProfileClick();
                before = game.Received("Player:addOrRemoveContacts").Count;
                UIManager.inst.GetDlg<PlayerProfileDlgDetail>("PlayerProfile/PlayerProfileDlgDetail").OnRemoveContactClicked();
                Assert.Equal("remove", (string)game.Sent("Player:addOrRemoveContacts", before)["operate"]);
                Assert.DoesNotContain(1010L, DBManager.inst.DB_Contacts.friends);
            }
            finally
            {
                ChatService.Instance.Leave(chat.kingdomChannelId, kingdomListener);
                ChatService.Instance.Leave(30010, knight);
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
            }
        }

        /// <summary>The Guild Leader's message in the conversation screen of mail 9001 (the mail screen below it).</summary>
        private MailEntryView GuildLeaderMessage()
        {
            Row(OpenMail(MailCategory.Message), 9001).OnClick();
            game.Frames(1);
            return UnityEngine.Object.FindObjectsOfType<MailEntryView>().Single(r => r.contentLabel.text == "Welcome to the guild");
        }

        /// <summary>The menu over the sender of a message of a conversation (its portrait tapped).</summary>
        private static MailContactFunctionPopUp Menu(MailEntryView row)
        {
            row.SendMessage("OnPortraitClick");
            return UnityEngine.Object.FindObjectOfType<MailContactFunctionPopUp>();
        }

        /// <summary>Contacts from a mail sender's menu and a pending request: add (refused for a
        /// friend and for oneself), block (the friend goes); the invitation shown over the chat is
        /// accepted, and the new contact removed from their profile.</summary>
        [Fact]
        public void ContactsAreAddedBlockedAndAccepted()
        {
            ContactsDB contacts = DBManager.inst.DB_Contacts;
            MailEntryView row = GuildLeaderMessage();
            int before = game.Received("Player:addOrRemoveContacts").Count;
            Menu(row).addContactBtn.SendMessage("OnClick");
            JsonObject add = game.Sent("Player:addOrRemoveContacts", before);
            Assert.Equal(1002, Num(add["contact_uid"]));
            Assert.Equal("add", (string)add["operate"]);
            Assert.Contains(1002L, contacts.friends);

            // A friend is refused, and so is the player (the menu over their own answer).
            Menu(row).addContactBtn.SendMessage("OnClick");
            MailHistrotyDlg history = UIManager.inst.GetDlg<MailHistrotyDlg>("Mail/MailHistroryDlg");
            history.replyInput.value = "Thank you";
            int sends = game.Received("Mail:sendMail").Count;
            history.OnSendClicked();
            game.Sent("Mail:sendMail", sends);
            UIManager.inst.BackToPreDlg();
            MailMainDlg mails = UIManager.inst.GetDlg<MailMainDlg>("Mail/MailMainDlg");
            Func<MailListRender> answer = () => mails.wc.GetComponentsInChildren<MailListRender>().SingleOrDefault(r => r.mail is PlayerMessage p && p.content == "Thank you");
            Assert.True(game.Until(() => answer() != null));
            answer().OnClick();
            game.Frames(1);
            Menu(UnityEngine.Object.FindObjectsOfType<MailEntryView>().Single(r => r.contentLabel.text == "Thank you")).addContactBtn.SendMessage("OnClick");
            game.Frames(5);
            Assert.Equal(before + 1, game.Received("Player:addOrRemoveContacts").Count);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<MessageBoxWith1Button>().Length);
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();

            row = GuildLeaderMessage();
            before = game.Received("Player:blockOrUnblockContacts").Count;
            Menu(row).blockBtn.SendMessage("OnClick");
            Assert.Equal("block", (string)game.Sent("Player:blockOrUnblockContacts", before)["operate"]);
            Assert.Contains(1002L, contacts.blocking);
            Assert.DoesNotContain(1002L, contacts.friends);
            // No screen unblocks (the leaderboard card's block toggle stays hidden): the block is taken
            // back by the contacts' own request, for the tests after this one.
            ContactManager.UnblockUser(1002);
            game.Sent("Player:blockOrUnblockContacts", before + 1);
            Assert.DoesNotContain(1002L, contacts.blocking);

            UIManager.inst.CloseDlg();

            // The invitation waiting for an answer shows over the chat the HUD's chat bar opens.
            UIManager.inst.publicHUD.chatMiniDlg.OnClick();
            ContactPendingBar pending = UnityEngine.Object.FindObjectOfType<ChatContactPopup>().GetComponentsInChildren<ContactPendingBar>().Single();
            before = game.Received("Player:acceptOrDenyContactsInvite").Count;
            pending.OnAcceptButtonClick();
            JsonObject accept = game.Sent("Player:acceptOrDenyContactsInvite", before);
            Assert.Equal(1013, Num(accept["contact_uid"]));
            Assert.Equal("accept", (string)accept["operate"]);
            Assert.Contains(1013L, contacts.friends);
            Assert.Empty(contacts.invited);

            // The new contact's profile (the bar's player button) takes them off the contacts.
            pending.OnPlayerInfoButtonClick();
            before = game.Received("Player:addOrRemoveContacts").Count;
            UIManager.inst.GetDlg<PlayerProfileDlgDetail>("PlayerProfile/PlayerProfileDlgDetail").OnRemoveContactClicked();
            Assert.Equal("remove", (string)game.Sent("Player:addOrRemoveContacts", before)["operate"]);
            Assert.DoesNotContain(1013L, contacts.friends);
            UIManager.inst.CloseDlg();
        }

        /// <summary>The kingdom's administration grants or takes back moderator rights (its own tool's action, outside the game).</summary>
        private void Administer(string method, long uid)
        {
            game.Server.Handlers.HandleFromOtherClient("Player:" + method, new JsonObject { ["target_uid"] = uid, ["mod_language"] = "en" });
        }

        /// <summary>The moderators named by the help of the settings (HUD portrait, settings, view help).</summary>
        private string[] ModeratorHelp()
        {
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnSettingBtPress();
            int before = game.Received("Player:searchModerator").Count;
            UIManager.inst.GetDlg<SettingDlg>("SystemSettingDlg").OnViewHelp();
            game.Sent("Player:searchModerator", before);
            string[] names = UnityEngine.Object.FindObjectOfType<ModEntrance>().grid.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            return names;
        }

        /// <summary>The kingdom's administration makes the player a moderator: the server's next
        /// answer tells the player, and the settings' help names them among the moderators; mail compose
        /// asks for the kind of mail, a sender's menu offers mute and moderator mail; taken back, they go.</summary>
        [Fact]
        public void ModeratorRightsOpenTheModeratorTools()
        {
            Administer("mod", PlayerData.inst.uid);
            try
            {
                Assert.Equal(new[] { "Guild Leader (en)", "Stand-in Lord (en)" }, ModeratorHelp());
                Assert.True(PlayerData.inst.moderatorInfo.IsModerator);
                OpenMail(MailCategory.Message).composeBtn.SendMessage("OnClick");
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<MailTypePopup>());
                UIManager.inst.CloseAllPopup();

                MailEntryView row = GuildLeaderMessage();
                MailContactFunctionPopUp menu = Menu(row);
                Assert.True(menu.banSpeakBtn.gameObject.activeSelf);
                int before = game.Received("Player:loadUserBasicInfo").Count;
                menu.banSpeakBtn.SendMessage("OnClick");
                game.Sent("Player:loadUserBasicInfo", before);
                ChatMutePopup mute = UnityEngine.Object.FindObjectOfType<ChatMutePopup>();
                mute.hoursInput.value = "2";
                before = game.Received("Player:mute").Count;
                mute.OnMuteClick();
                JsonObject muted = game.Sent("Player:mute", before);
                Assert.Equal(1002, Num(muted["target_uid"]));
                Assert.Equal(7200, Num(muted["time"]));
                Assert.True(DBManager.inst.DB_User.Get(1002).IsShutUp);

                Menu(row).modMailBtn.SendMessage("OnClick");
                MailComposeDlg compose = UIManager.inst.GetDlg<MailComposeDlg>("Mail/MailComposeDlg");
                compose.contentInput.value = "Please stop";
                before = game.Received("Mail:sendModMail").Count;
                compose.OnSendClicked();
                Assert.Equal(1002, Num(game.Sent("Mail:sendModMail", before)["to_uid"][0]));
            }
            finally
            {
                Administer("unMod", PlayerData.inst.uid);
                UIManager.inst.CloseAllPopup();
                UIManager.inst.CloseDlg();
            }
            Assert.Equal(new[] { "Guild Leader (en)" }, ModeratorHelp());
            Assert.False(PlayerData.inst.moderatorInfo.IsModerator);
        }

        /// <summary>The kingdom leaderboards show each category's leader; a category opens its
        /// ranking with the player's own rank; the world button loads the world's.</summary>
        [Fact]
        public void LeaderboardsShowLeadersAndTheRanking()
        {
            // The kingdom board ranks the player's own kingdom's players.
            List<JsonObject> byPower = game.Server.Handlers.State.Table("user_info").OfType<JsonObject>()
                .Where(u => Num(u["world_id"]) == PlayerData.inst.userData.world_id).OrderByDescending(u => Num(u["power"])).ThenBy(u => Num(u["uid"])).ToList();
            // The leaderboards button of the profile (the HUD's portrait); the leaderboard building's tap
            // offers the running anniversary's sign-in first.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            int before = game.Received("player:loadAllLeaderboard").Count;
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnLeaderBoradBtPress();
            RankBoardDlg board = UIManager.inst.GetDlg<RankBoardDlg>("LeaderBoard/LeaderRankBoardDlg");
            game.Sent("player:loadAllLeaderboard", before);
            RankEntranceItem[] items = UnityEngine.Object.FindObjectsOfType<RankEntranceItem>().Where(i => i.transform.parent == board.grid.transform).ToArray();
            Assert.Equal(OptionItem.CATEGORY_MAX, items.Length);
            RankEntranceItem power = items.Single(i => i.titleText.text == I2.Loc.ScriptLocalization.Get("leaderboards_uppercase_individual_power", true));
            Assert.Equal((string)byPower[0]["name"], power.nameText.text);
            Assert.StartsWith("[", items.Single(i => i.isAllianceItem && i.nameText.text.Length > 0).nameText.text);

            before = game.Received("Player:loadUserLeaderboard").Count;
            power.OnOptionItemClicked();
            Assert.Equal("power", (string)game.Sent("Player:loadUserLeaderboard", before)["category"]);
            LeaderBoardDetailDlg detail = UIManager.inst.GetDlg<LeaderBoardDetailDlg>("LeaderBoard/LeaderBoardDetailDlg");
            string myRank = (byPower.FindIndex(u => Num(u["uid"]) == PlayerData.inst.uid) + 1).ToString();
            Assert.Equal(myRank, detail.myRank.text);
            // The player's own row ("mine") is among the ranked ones and is listed once.
            Assert.Equal(byPower.Count, UnityEngine.Object.FindObjectsOfType<LeaderDetailItem>().Count(i => i.transform.parent == detail.tabel.transform));
            UIManager.inst.BackToPreDlg();

            before = game.Received("player:loadAllLeaderboardForGlobal").Count;
            board.OnButtonWorldRankClicked();
            game.Sent("player:loadAllLeaderboardForGlobal", before);

            // The world's alliance power ranking lists the alliances.
            RankBoardDlg world = UIManager.inst.GetDlg<RankBoardDlg>("LeaderBoard/WorldLeaderRankBoardDlg");
            RankEntranceItem alliances = UnityEngine.Object.FindObjectsOfType<RankEntranceItem>().Single(i => i.transform.parent == world.grid.transform
                && i.titleText.text == I2.Loc.ScriptLocalization.Get("leaderboards_uppercase_alliance_power", true));
            before = game.Received("Alliance:loadAllianceLeaderboardForGlobal").Count;
            alliances.OnOptionItemClicked();
            Assert.Equal("power", (string)game.Sent("Alliance:loadAllianceLeaderboardForGlobal", before)["category"]);
            detail = UIManager.inst.GetDlg<LeaderBoardDetailDlg>("LeaderBoard/WorldLeaderBoardDetailDlg");
            Assert.Equal(game.Server.Handlers.State.Table("alliance").Count, UnityEngine.Object.FindObjectsOfType<LeaderDetailItem>().Count(i => i.transform.parent == detail.tabel.transform));

            // An alliance's row opens its page; back from it, the ranking is loaded again and lists each once.
            before = game.Received("Alliance:getAllianceDetailInfo").Count;
            detail.tabel.GetComponentsInChildren<LeaderDetailItem>().First().OnItemClicked();
            game.Sent("Alliance:getAllianceDetailInfo", before);
            Assert.True(UIManager.inst.IsTheCurrentDialog("Alliance/AllianceJoinAndApplyDialog"));
            before = game.Received("Alliance:loadAllianceLeaderboardForGlobal").Count;
            UIManager.inst.BackToPreDlg();
            game.Sent("Alliance:loadAllianceLeaderboardForGlobal", before);
            Assert.Equal(game.Server.Handlers.State.Table("alliance").Count, UnityEngine.Object.FindObjectsOfType<LeaderDetailItem>().Count(i => i.transform.parent == detail.tabel.transform));
            UIManager.inst.CloseDlg();
        }

        /// <summary>The quest screen from the HUD shows the recommended quest and the open ones; a
        /// quest in progress cannot be claimed, a complete one is, and its reward lands in the bag.</summary>
        [Fact]
        public void MainQuestIsClaimedOnlyWhenComplete()
        {
            UIManager.inst.publicHUD.OnQuestBtnPressed();
            QuestDlg dlg = UIManager.inst.GetDlg<QuestDlg>("QuestDlg");
            Assert.Equal(I2.Loc.ScriptLocalization.Get("quest_stronghold_3_name", true), dlg.recommendQuest.questName.text);
            Assert.True(dlg.recommendQuest.claimButton.gameObject.activeSelf);

            QuestItemRenderer open = dlg.commonQuests.Single(q => q.gameObject.activeSelf && q.QuestID == 710002);
            Assert.False(open.claimButton.gameObject.activeSelf);
            int before = game.Received("Quest:collectEmpireQuestReward").Count;
            open.OnClaimButtonPress();
            game.Frames(5);
            Assert.Equal(before, game.Received("Quest:collectEmpireQuestReward").Count);

            // Its details (the row tapped) show each of its rewards in a slot.
            open.DisplayDetail();
            QuestEmpireDetailsDlg details = UIManager.inst.GetDlg<QuestEmpireDetailsDlg>("QuestEmpireDetailsDlg");
            Assert.Equal(DBManager.inst.DB_Quest.Get(710002).Rewards.Count, details.itemRewardContainer.GetComponentsInChildren<QuestRewardSlotEmpire>().Length
                + details.normalRewardContainer.GetComponentsInChildren<QuestRewardSlotEmpire>().Length);
            Assert.False(details.claimRewardButton.gameObject.activeSelf);
            UIManager.inst.BackToPreDlg();
            // Shown a second time, they still show each reward once.
            open.DisplayDetail();
            details = UIManager.inst.GetDlg<QuestEmpireDetailsDlg>("QuestEmpireDetailsDlg");
            Assert.Equal(DBManager.inst.DB_Quest.Get(710002).Rewards.Count, details.itemRewardContainer.GetComponentsInChildren<QuestRewardSlotEmpire>().Length
                + details.normalRewardContainer.GetComponentsInChildren<QuestRewardSlotEmpire>().Length);
            UIManager.inst.BackToPreDlg();

            // The link quest is complete once its go-to has opened the page, and is claimed then.
            QuestItemRenderer link = dlg.commonQuests.Single(q => q.gameObject.activeSelf && q.QuestID == 710003);
            Assert.True(link.gotoButton.gameObject.activeSelf);
            int jumps = game.Received("Quest:jumpToFacebook").Count;
            link.OnGoToButtonPress();
            Assert.Equal(710003, Num(game.Sent("Quest:jumpToFacebook", jumps)["quest_id"]));
            Assert.True(link.claimButton.gameObject.activeSelf);
            long pages = DBManager.inst.DB_Item.GetQuantity(20002);
            link.OnClaimButtonPress();
            Assert.Equal(710003, Num(game.Sent("Quest:collectEmpireQuestReward", before)["quest_id"]));
            Assert.Equal(pages + 1, DBManager.inst.DB_Item.GetQuantity(20002));
            before++;

            long bag = DBManager.inst.DB_Item.GetQuantity(20011);
            dlg.recommendQuest.OnClaimButtonPress();
            JsonObject claim = game.Sent("Quest:collectEmpireQuestReward", before);
            Assert.Equal(710001, Num(claim["quest_id"]));
            Assert.Equal(PlayerData.inst.cityId, Num(claim["city_id"]));
            Assert.Null(DBManager.inst.DB_Quest.Get(710001));
            Assert.Equal(bag + 2, DBManager.inst.DB_Item.GetQuantity(20011));
            Assert.True(dlg.recommendFinish.activeSelf);
            UIManager.inst.CloseDlg();
        }

        /// <summary>The tavern's daily activities: today's points and activities (the locked one
        /// left out), a chest the points do not reach stays shut, one they reach is opened once.</summary>
        [Fact]
        public void DailyActivityChestOpensWhenThePointsReachIt()
        {
            // The tavern's daily reward circle button.
            UICamera.Click(CitadelSystem.inst.GetBuildingByType("tavern").gameObject);
            int before = game.Received("Quest:refreshDailyQuest").Count;
            UICamera.Click(CityTouchCircle.Instance.GetComponentsInChildren<CityTouchCircleBtn>(true).First(b => b.mPara != null && b.mPara.titleid == "id_daily_reward" && b.gameObject.activeInHierarchy).gameObject);
            game.Sent("Quest:refreshDailyQuest", before);
            DailyActiviesPopup popup = UnityEngine.Object.FindObjectOfType<DailyActiviesPopup>();
            Func<UIGrid, string[]> rows = grid => grid.GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeSelf).Select(l => l.text).ToArray();
            Assert.Equal("26/60", popup.pointLabel.text);
            Assert.Equal(new[] { "daily_activity_train_title  6/20", "daily_activity_gather_title  10/30" }, rows(popup.activityGrid));
            string claim = Utils.XLAT("quest_claim_reward");
            Assert.Equal(new[] { "20  " + claim, "60  " }, rows(popup.chestGrid));

            Func<int, GameObject> chest = i => popup.chestGrid.GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeSelf).ElementAt(i).gameObject;
            chest(1).SendMessage("OnClick");
            Assert.False(UnityEngine.Object.FindObjectOfType<DailyActiveRewardListPopup>().claimBt.isEnabled);
            UnityEngine.Object.FindObjectOfType<DailyActiveRewardListPopup>().OnCloseHandler();

            long bag = DBManager.inst.DB_Item.GetQuantity(20002);
            chest(0).SendMessage("OnClick");
            DailyActiveRewardListPopup rewards = UnityEngine.Object.FindObjectOfType<DailyActiveRewardListPopup>();
            Assert.True(rewards.claimBt.isEnabled);
            before = game.Received("Quest:openDailyChest").Count;
            rewards.OnClaimClickHandler();
            Assert.Equal(721001, Num(game.Sent("Quest:openDailyChest", before)["chest_id"]));
            Assert.True(DBManager.inst.DB_DailyActives.IsHadOpen(721001));
            Assert.Equal(bag + 1, DBManager.inst.DB_Item.GetQuantity(20002));
            Assert.Equal(new[] { "20  " + Utils.XLAT("id_claimed"), "60  " }, rows(popup.chestGrid));
            UIManager.inst.CloseAllPopup();
        }

        /// <summary>The chapter's quests are claimed one by one (with the advisor's words), and
        /// the chapter only once all are claimed: its reward lands and the chapter ends.</summary>
        [Fact]
        public void ChapterIsClaimedAfterItsQuests()
        {
            // The HUD's chapter button opens the chapter's quests.
            GroupQuestBtn button = UIManager.inst.publicHUD.mGroupQuestBtn;
            Assert.True(button.gameObject.activeSelf);
            UICamera.Click(button.gameObject);
            GroupQuestPopupV2 chapter = UnityEngine.Object.FindObjectOfType<GroupQuestPopupV2>();
            Assert.Equal(Utils.XLAT("quest_group_chapter_1_name"), chapter.questName.text);
            Assert.False(chapter.claimButton.isEnabled);

            GroupQuestItemRenderer farm = UnityEngine.Object.FindObjectsOfType<GroupQuestItemRenderer>().Single(r => r.questName.text == Utils.XLAT("group_quest_farm_1_name"));
            int claims = game.Received("Quest:collectGroupQuestMainReward").Count;
            farm.OnClaimHandler();
            Assert.Equal(710102, Num(game.Sent("Quest:collectGroupQuestMainReward", claims)["quest_id"]));
            NpcDialogPopup advisor = UnityEngine.Object.FindObjectOfType<NpcDialogPopup>();
            Assert.Equal(Utils.XLAT("npc_dialog_farm_done_text"), advisor.left.content.text);
            advisor.OnClickHandler();
            Assert.True(chapter.claimButton.isEnabled);

            long bag = DBManager.inst.DB_Item.GetQuantity(20001);
            int before = game.Received("Quest:collectGroupQuestReward").Count;
            chapter.OnClaimGroupHandler();
            UnityEngine.Object.FindObjectOfType<GroupQuestRewardsPopup>().OnOkButtonPress();
            Assert.Equal(301, Num(game.Sent("Quest:collectGroupQuestReward", before)["group_id"]));
            Assert.Empty(DBManager.inst.DB_Quest.GroupQuests);
            Assert.Equal(bag + 2, DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.Equal(Utils.XLAT("npc_dialog_chapter_1_done_text"), UnityEngine.Object.FindObjectOfType<NpcDialogPopup>().right.content.text);
            UIManager.inst.CloseAllPopup();
            game.Frames(2);
            Assert.Null(UnityEngine.Object.FindObjectOfType<GroupQuestPopupV2>());
            Assert.False(button.gameObject.activeSelf);
        }

        /// <summary>The seven-day event from its HUD badge opens on the day running now: a
        /// finished quest and the day's welfare are claimed; the discounted store sells within the gold.</summary>
        [Fact]
        public void SevenDayEventClaimsAndSellsOnTheCurrentDay()
        {
            SevenDaysHUD badge = Scene.HudEntry<SevenDaysHUD>();
            Assert.True(badge.rootNode.activeSelf);
            badge.OnClickHandler();
            SevenDaysDlg dlg = UIManager.inst.GetDlg<SevenDaysDlg>("Activity/SevenDaysEventDlg");
            SevenDaysQuestRenderer[] quests = dlg.quests.grid.GetComponentsInChildren<SevenDaysQuestRenderer>().Where(r => r.gameObject.activeSelf).ToArray();
            Assert.Equal(2, quests.Length);
            SevenDaysQuestRenderer done = quests.Single(r => r.claimBt.gameObject.activeSelf);
            long bag = DBManager.inst.DB_Item.GetQuantity(20001);
            int before = game.Received("sevenDays:collectReward").Count;
            done.OnClaim();
            Assert.Equal(750301, Num(game.Sent("sevenDays:collectReward", before)["quest_id"]));
            Assert.True(DBManager.inst.DB_SevenQuests.Get(750301).IsClaim);
            Assert.Equal(I2.Loc.ScriptLocalization.Get("event_7_days_quest_claimed", true), done.status.text);
            Assert.Equal(bag + 3, DBManager.inst.DB_Item.GetQuantity(20001));

            SevenDaysRewardDetail welfare = dlg.stores.rewards;
            Assert.True(welfare.rewardbt.gameObject.activeSelf);
            before = game.Received("sevenDays:welfare").Count;
            welfare.OnGetReward();
            game.Sent("sevenDays:welfare", before);
            Assert.True(DBManager.inst.DB_SevenDays.Get(3).IsClaim);
            Assert.Equal(I2.Loc.ScriptLocalization.Get("id_claimed", true), welfare.label.text);

            // 20031 at 10000 less half is beyond the gold; 20021 at 200 less half (100) is bought, one of the day's two.
            SevenDaysStoreItemRenderer[] wares = dlg.stores.grid.GetComponentsInChildren<SevenDaysStoreItemRenderer>().Where(r => r.gameObject.activeSelf).ToArray();
            wares.Single(w => w.discountPrice.text == "5000").OnBuyHandler();
            Assert.Null(UnityEngine.Object.FindObjectOfType<ItemUseOrBuyPopup>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ChooseConfirmationBox>());
            UIManager.inst.CloseAllPopup();
            wares.Single(w => w.discountPrice.text == "100").OnBuyHandler();
            long gold = PlayerData.inst.userData.currency.gold, shields = DBManager.inst.DB_Item.GetQuantity(20021);
            before = game.Received("sevenDays:buyItems").Count;
            UnityEngine.Object.FindObjectOfType<ItemUseOrBuyPopup>().OnActionPressed();
            Assert.Equal(20021, Num(game.Sent("sevenDays:buyItems", before)["item_id"]));
            Assert.Equal(gold - 100, PlayerData.inst.userData.currency.gold);
            Assert.Equal(shields + 1, DBManager.inst.DB_Item.GetQuantity(20021));
            Assert.Equal(1, DBManager.inst.DB_SevenDays.GetSaleItemDataRemain(3, 20021, 2));
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();

            // Opened again on the same day, the day's quests and wares are listed again.
            badge.OnClickHandler();
            dlg = UIManager.inst.GetDlg<SevenDaysDlg>("Activity/SevenDaysEventDlg");
            Assert.Equal(2, dlg.quests.grid.GetComponentsInChildren<SevenDaysQuestRenderer>().Count(r => r.gameObject.activeSelf));
            Assert.Equal(wares.Length, dlg.stores.grid.GetComponentsInChildren<SevenDaysStoreItemRenderer>().Count(r => r.gameObject.activeSelf));
            Assert.Equal(I2.Loc.ScriptLocalization.Get("id_claimed", true), dlg.stores.rewards.label.text);
            UIManager.inst.CloseDlg();
        }

        /// <summary>A reply's "set" and "del" sections reach the tables the screens read
        /// (contacts and the item bag; 29999 is an item id no one else uses).</summary>
        [Fact]
        public void ServerSetAndDelSectionsLandInTheTables()
        {
            long time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            DBManager.inst.ReciveDatas(Utils.Json2Object(@"{""set"": {
                ""user_contacts"": [{""uid"": 1003, ""type"": ""friend""}, {""uid"": 1004, ""type"": ""blocking""}],
                ""user_consumable"": [{""uid"": 1001, ""item_id"": 29999, ""quantity"": 4}]}}"), time);
            Assert.Contains(1003L, DBManager.inst.DB_Contacts.friends);
            Assert.Contains(1004L, DBManager.inst.DB_Contacts.blocking);
            Assert.Equal(4, DBManager.inst.DB_Item.GetQuantity(29999));

            DBManager.inst.ReciveDatas(Utils.Json2Object(@"{""del"": {""user_contacts"": [{""uid"": 1003, ""type"": ""friend""}]}}"), time + 1);
            Assert.DoesNotContain(1003L, DBManager.inst.DB_Contacts.friends);
            Assert.Contains(1004L, DBManager.inst.DB_Contacts.blocking);
            Assert.Equal(4, DBManager.inst.DB_Item.GetQuantity(29999));

            DBManager.inst.ReciveDatas(Utils.Json2Object(@"{""del"": {""user_contacts"": [{""uid"": 1004, ""type"": ""blocking""}], ""user_consumable"": [29999]}}"), time + 2);
            Assert.DoesNotContain(1004L, DBManager.inst.DB_Contacts.blocking);
            Assert.Equal(0, DBManager.inst.DB_Item.GetQuantity(29999));
        }
    }
}
