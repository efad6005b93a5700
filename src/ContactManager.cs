/*
 * Static entry points send contact requests to the server through MessageHub ports: add or remove
 * a contact, accept or deny an invite, and block or unblock a player. AddContact and BlockUser
 * first run checks against PlayerData and DBManager's contact data. On the first check that fails,
 * they open a MessageBoxWith1Button popup and return without sending or calling callback. Every
 * other entry point sends at once. Each request carries contact_uid and an operate string, and
 * callback is passed to SendRequest unchanged.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using System;

public class ContactManager 
{
	public ContactManager()
	{

	}

	///////////////Public API Of Add Contact Request

	public static void AddContact(long uid, Action<bool, object> callback = null)
	{
		// The checks run in this order: self, already a friend, blocked in either direction, then
		// the friend limit. Only the first failure is reported.
		if(uid == PlayerData.inst.uid)
		{
			MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
			param.Title = Utils.XLAT("chat_contacts_error_popup_title");
			param.Content = "Can't add yourself to contact.";
			param.Okay =  Utils.XLAT("id_uppercase_okay");
			param.OkayCallback = null;
			UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
			return;
		}

		// The popup names the player through DB_User.Get, so this uid needs a user record.
		if(DBManager.inst.DB_Contacts.friends.Contains (uid))
		{
			string userName = DBManager.inst.DB_User.Get(uid).userName;
			MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
			param.Title = Utils.XLAT("chat_contacts_error_popup_title");
			param.Content = ScriptLocalization.GetWithPara("chat_contacts_already_added_description",new Dictionary<string, string>(){{"0",userName}});
			param.Okay =  Utils.XLAT("id_uppercase_okay");
			param.OkayCallback = null;
			UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
			return;
		}

		// A block in either direction stops the add.
		if(DBManager.inst.DB_Contacts.beBlocked.Contains (uid) || DBManager.inst.DB_Contacts.blocking.Contains (uid))
		{
			string userName = DBManager.inst.DB_User.Get(uid).userName;
			MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
			param.Title = Utils.XLAT("chat_contacts_error_popup_title");
			param.Content = ScriptLocalization.GetWithPara("chat_contacts_already_blocked_description",new Dictionary<string, string>(){{"0",userName}});
			param.Okay =  Utils.XLAT("id_uppercase_okay");
			param.OkayCallback = null;
			UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
			return;
		}

		// The limit comes from the contact_friend_limit_value game config. For example, a limit of
		// 50 with 50 friends already shows the list-full popup.
		if(DBManager.inst.DB_Contacts.friends.Count >= ConfigManager.inst.DB_GameConfig.GetData("contact_friend_limit_value").Value)
		{
			MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
			param.Title = Utils.XLAT("chat_contacts_error_popup_title");
			param.Content = Utils.XLAT("chat_contacts_list_full_description");
			param.Okay =  Utils.XLAT("id_uppercase_okay");
			param.OkayCallback = null;
			UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
			return;
		}

		AddOrRemoveContact (uid, true, callback);
	}

	public static void RemoveContact(long uid, Action<bool, object> callback = null)
	{
		// Removal runs no checks.
		AddOrRemoveContact (uid, false, callback);
	}

	private static void AddOrRemoveContact(long uid, bool add, Action<bool, object> callback = null)
	{
		// operate is add or remove, depending on the flag.
		MessageHub.inst.GetPortByAction ("Player:addOrRemoveContacts").SendRequest (Utils.Hash (
            "contact_uid",uid,
            "operate",add? "add" : "remove"),callback);
	}

	///////////////Public API Of Accept Contact Invite Request

	public static void AcceptInvited(long uid, Action<bool, object> callback = null)
	{
		AcceptOrDenyInvited (uid, true, callback);
	}

	public static void DenyInvited(long uid, Action<bool, object> callback = null)
	{
		AcceptOrDenyInvited (uid, false, callback);
	}

	private static void AcceptOrDenyInvited(long uid, bool accept, Action<bool, object> callback = null)
	{
		// operate is accept or deny, and neither AcceptInvited nor DenyInvited runs any checks.
		MessageHub.inst.GetPortByAction ("Player:acceptOrDenyContactsInvite").SendRequest (Utils.Hash (
            "contact_uid",uid,
            "operate",accept? "accept" : "deny"),callback);
	}

	///////////////Public API Of Block Or Unblock Contact Request

	public static void BlockUser(long uid, Action<bool, object> callback = null)
	{
		// The checks run in this order: self, already blocking, then the block limit. beBlocked is
		// not checked, so a player who blocked this one can still be blocked back.
		if(uid == PlayerData.inst.uid)
		{
			MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
			param.Title = Utils.XLAT("chat_contacts_error_popup_title");
			param.Content = "Can't Block yourself to contact.";
			param.Okay =  Utils.XLAT("id_uppercase_okay");
			param.OkayCallback = null;
			UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
			return;
		}

		if(DBManager.inst.DB_Contacts.blocking.Contains (uid))
		{
			string userName = DBManager.inst.DB_User.Get(uid).userName;
			MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
			param.Title = Utils.XLAT("chat_contacts_error_popup_title");
			param.Content = ScriptLocalization.GetWithPara("chat_contacts_already_blocked_description",new Dictionary<string, string>(){{"0",userName}});
			param.Okay =  Utils.XLAT("id_uppercase_okay");
			param.OkayCallback = null;
			UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
			return;
		}

		// contact_block_limit_value is used the same way, so with a limit of 20 and 20 blocked
		// players the request is not sent.
		if(DBManager.inst.DB_Contacts.blocking.Count >= ConfigManager.inst.DB_GameConfig.GetData("contact_block_limit_value").Value)
		{
			MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
			param.Title = Utils.XLAT("chat_contacts_error_popup_title");
			param.Content = Utils.XLAT("chat_contacts_blocked_list_full_description");
			param.Okay =  Utils.XLAT("id_uppercase_okay");
			param.OkayCallback = null;
			UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
			return;
		}

		BlockOrUnblockUser (uid, true, callback);
	}

	public static void UnblockUser(long uid, Action<bool, object> callback = null)
	{
		// Unblocking runs no checks, even for a player not in blocking.
		BlockOrUnblockUser (uid, false, callback);
	}

	private static void BlockOrUnblockUser(long uid, bool block, Action<bool, object> callback = null)
	{
		// operate is block or unblock, depending on the flag.
		MessageHub.inst.GetPortByAction ("Player:blockOrUnblockContacts").SendRequest (Utils.Hash (
            "contact_uid",uid,
            "operate",block? "block" : "unblock"),callback);
	}
}
