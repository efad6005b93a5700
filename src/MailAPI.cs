/*
 * Wraps the client's mail requests. Initialize binds one HubPort per server action and subscribes
 * to pushed "mail" messages. Each public method then packs its arguments into a Hashtable and
 * sends it through one of those ports. The reply is passed to the caller's delegate or published
 * as events through GameEngine.Instance.events. Initialize must run before any other method,
 * because the port fields are assigned only there. List fetches also store a paging cursor on
 * PlayerData's mail list for the category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

/// <summary>
/// Plain holder of mail query settings: the scalar fields start at false, zero or null, and both
/// lists start empty.
/// </summary>
public class MailQueryArg
{
	public enum MailQueryArgs
	{
		TypeList,
		ReadStatus,
		FavStatus,
		StartMailId,
		RetrievalLimit,
		Subject,
		FromUID,
		ToUID,
		StartCtime,
		MailState
	}

	public bool readStatus = false;
	public bool favStatus = false;
	public long startId = 0;
	public int retrievalLimit = 0;
	public string subject;
	public string fromUID;
	public string toUID;
	public long startCtime = 0;
	public int mailState = 0;

	public List<MailQueryArgs> activeArguments = new List<MailQueryArgs>();
	public List<MailType> validTypes = new List<MailType>();
}

public class MailAPI
{
	public MailController parent;

	private HubPort _getListPort;
	private HubPort _deleteMail;
	private HubPort _sendMail;
	private HubPort _sendAllianceMail;
	private HubPort _getUserInfo;
	private HubPort _getContacts;
	private HubPort _validateRecipient;
	private HubPort _gainAttachment;
	private HubPort _tagRead;
	private HubPort _tagFavorite;
	private HubPort _batchUnTagFavorite;
	private HubPort _getUnReadCount;
	private HubPort _sendModeMail;
	private HubPort _getSharedMail;
	private HubPort _batchGainAttachment;



	/// <summary>
	/// Each port is tied to one action string, so a method's request goes to the action named here;
	/// _sendModeMail is bound to "Mail:sendModMail". OnMailReceived is registered on the hub's
	/// "mail" action so pushed mail reaches the same update event that sends publish.
	/// </summary>
	public void Initialize()
	{
		_getListPort = new HubPort("Mail:getList");
		_deleteMail = new HubPort("Mail:deleteMail");
		_sendMail = new HubPort("Mail:sendMail");
		_getUserInfo = new HubPort("Player:getUserInfoByUsername");
		_getContacts = new HubPort("Player:fetchContacts");
		_validateRecipient = new HubPort("Mail:validateRecipient");
		_gainAttachment = new HubPort ("Mail:gainAttachment");
		_tagRead = new HubPort("Mail:tagRead");
		_tagFavorite = new HubPort("Mail:tagFavorite");
		_getUnReadCount = new HubPort("Mail:getUnReadCount");
		_getSharedMail = new HubPort("Mail:getSharedMail");
		_sendAllianceMail = new HubPort("Mail:sendAllianceMail");
		_sendModeMail = new HubPort("Mail:sendModMail");
		_batchGainAttachment = new HubPort("Mail:batchGainAttachment");
		_batchUnTagFavorite = new HubPort("Mail:batchUnTagFavorite");
		MessageHub.inst.GetPortByAction("mail").AddEvent(OnMailReceived);
	}
	
	/// <summary>
	/// The content check is fired with a null callback and the send goes out right after it, so
	/// this code sends the text whatever the check finds. callBack runs only after a successful
	/// request.
	/// </summary>
	public void SendAllianceMail(long alliance_id,string content, Action callBack)
	{
		//发联盟播报前先过一遍敏感词检测
		SQChatService.Instance.RemoteCheckChatContent(content, 8, null);
		Hashtable postData = new Hashtable();
		postData.Add("alliance_id", alliance_id);
		postData.Add("text", content);
		_sendAllianceMail.SendRequest(postData, delegate (bool success, object obj) {
			if (success && callBack != null) {
				callBack.Invoke();
			}
		}, true);
	}
	
	/// <summary>
	/// Wraps the single uid in an ArrayList so the single and batch forms share one request and one
	/// reply handling.
	/// </summary>
	public void SendModMail(long toUid, string content, Action callBack)
	{
		List<long> toUids = new List<long>();
		toUids.Add(toUid);
		ArrayList arrs = new ArrayList(toUids);
		SendModMails(arrs, content, callBack);
	}

	/// <summary>
	/// On success, each Hashtable in the reply list is published as a mail update before callback
	/// runs. A reply that is not an ArrayList skips publishing but still runs callback, and a
	/// failed request runs neither.
	/// </summary>
	public void SendModMails(ArrayList toUids, string content, Action callback)
	{
		Hashtable postData = new Hashtable();
		postData.Add("to_uid", toUids);
		postData.Add("text", content);
		_sendModeMail.SendRequest(postData, delegate (bool success, object obj) {
			if(success){
                ArrayList mails = obj as ArrayList;
			    if(mails !=null){
				    for(int i = 0 ; i < mails.Count;i++){
					    GameEngine.Instance.events.Publish_OnUpdateMail(mails[i] as Hashtable);	
				    }
			    }
			    if(callback!=null)
			    {
				    callback.Invoke();
                }
            }
            
		}, true);
	}
	
	/// <summary>
	/// Goes through RequestManager directly with the action name and a null payload rather than
	/// through the _getUnReadCount port. The reply is cast to Hashtable, so a reply of any other
	/// type reaches calllBack as null.
	/// </summary>
	public void GetUnreadCount(Action<Hashtable> calllBack)
	{
		Hashtable postData = new Hashtable();
		RequestManager.inst.SendLoader("Mail:getUnReadCount", null, delegate (bool success, object obj) {
			if(success && calllBack !=null){
				calllBack(obj as Hashtable);
			}
		}, true, false);
	}

	/// <summary>
	/// Maps each mail id to 1 or 0 and sends that table under "mails" with the category. isFav ends
	/// as the value of the last entry the loop visits, and that value picks the toast. For example,
	/// with entries 5: true then 9: false, the delete toast shows. An empty dictionary sends an
	/// empty table and shows the delete toast on success.
	/// </summary>
	public void TagFavorite(Dictionary<long, bool> mails,int category,Action callBack = null)
	{
		Hashtable postData = new Hashtable();
		bool isFav = false;
		foreach(KeyValuePair<long,bool> entry in mails){
			isFav = entry.Value;
			postData.Add(entry.Key, entry.Value?1:0);
		}
		Hashtable postData1 = new Hashtable();
		postData1.Add("mails", postData);
		postData1.Add("category",category);
		_tagFavorite.SendLoader(postData1, delegate (bool success, object obj) {
			if(success)
            { 
				if(isFav){
					UIManager.inst.ShowBasicToast("toast_favorite_add");
				}else{
					UIManager.inst.ShowBasicToast("toast_favorite_delete");
				}
				if(callBack!=null)
				{
					callBack.Invoke();
				}
			}
		}, true, false);
		

		
	}

	/// <summary>
	/// Here each mail id maps to its own category rather than to a flag. isFav is never set, so a
	/// successful call always shows the delete toast before callBack. A mail id that appears twice
	/// makes Hashtable.Add throw before anything is sent.
	/// </summary>
	public void BatchUnTagFavorite(List<AbstractMailEntry> mails,Action callBack = null)
	{
		Hashtable postData = new Hashtable();
		bool isFav = false;
		foreach(AbstractMailEntry entry in mails){
			postData.Add(entry.mailID, (int)entry.category);
		}
		Hashtable postData1 = new Hashtable();
		postData1.Add("mails", postData);
		_batchUnTagFavorite.SendLoader(postData1, delegate (bool success, object obj) {
			if(success)
			{
				if(isFav){
					UIManager.inst.ShowBasicToast("toast_favorite_add");
				}else{
					UIManager.inst.ShowBasicToast("toast_favorite_delete");
				}
				if(callBack!=null)
				{
					callBack.Invoke();
				}
			}
		}, true, false);
		
		
		
	}
	

	/// <summary>
	/// Fetches one page of the category after lastMailID and publishes each mail as received, with
	/// the flag set to true. The reply's "last_mail_id" is then stored as LowerMailId on that
	/// category's mail list.
	/// </summary>
	public void GetList(long lastMailID, int category, Action initCallBack, bool blockSceen = true)
	{
		Hashtable postData = new Hashtable ();
		postData.Add ("last_mail_id", lastMailID);
		postData.Add ("category", category);
		_getListPort.SendRequest(postData, delegate(bool success, object result) {
			if (success)
            {
				Hashtable data = result as Hashtable;
                if (data != null)
                {
                    ArrayList mailsreceived = data["list"] as ArrayList;
                    // A reply without a "list" array returns here, so neither the cursor nor
                    // initCallBack is touched. A reply that is not a Hashtable at all still
                    // reaches initCallBack.
                    if (mailsreceived == null)
                        return;

                    for (int i = 0; i < mailsreceived.Count; i++)
                    {
                        GameEngine.Instance.events.Publish_OnReceiveMail(mailsreceived[i] as Hashtable, true);
                    }

                    long lowerMailId = Utils.TryParseLong(data, "last_mail_id");
                    //保存最后一条邮件ID
                    PlayerData.inst.mail.GetMailListOfType((MailCategory)category).LowerMailId = lowerMailId;
                }

				if (initCallBack != null)
					initCallBack();
            }
		}, blockSceen);
	}

	/// <summary>
	/// Same paging flow as GetList, fixed to the Favorite category. Each mail goes through
	/// Publish_OnReceiveFavMail instead of Publish_OnReceiveMail, and the cursor is stored on the
	/// Favorite list.
	/// </summary>
	public void GetFavList(long lastMailID, Action initCallBack, bool blockScene = true)
	{
		Hashtable postData = new Hashtable ();
		postData.Add ("last_mail_id", lastMailID);
		postData.Add ("category", (int)MailCategory.Favorite);
		_getListPort.SendRequest(postData, delegate(bool success, object result) {
			if (success)
            {
				Hashtable data = result as Hashtable;
                if (data != null)
                {
                    ArrayList mailsreceived = data["list"] as ArrayList;
                    if (mailsreceived == null)
                        return;

                    for (int i = 0; i < mailsreceived.Count; i++)
                    {
                        GameEngine.Instance.events.Publish_OnReceiveFavMail(mailsreceived[i] as Hashtable, true);
                    }

                    long lowerMailId = Utils.TryParseLong(data, "last_mail_id");
                    //保存最后一条邮件ID
                    PlayerData.inst.mail.GetMailListOfType(MailCategory.Favorite).LowerMailId = lowerMailId;
                }

				if (initCallBack != null)
					initCallBack();
            }
		}, blockScene);
	}

	/// <summary>
	/// An empty id list sends no request but still runs callBack. TagRead, below, returns in that
	/// case without running its callback.
	/// </summary>
	public void DeleteMail(int category, List<long> mailIds, Action callBack = null)
	{
		if (mailIds.Count == 0)
		{
			if (callBack != null)
				callBack();
			return;
		}

        ArrayList mailIdsArr = new ArrayList(mailIds.Count);
        for(int i = 0;i<mailIds.Count;i++){
            mailIdsArr.Add(mailIds[i]);
        }
         
		Hashtable postData = new Hashtable ();
		postData.Add ("category", category);
		postData.Add ("mail_ids", mailIdsArr);
		_deleteMail.SendRequest(postData, delegate(bool success, object obj) {
			if (success && callBack != null) {
				callBack.Invoke();
			}
		}, true);
	}

	/// <summary>
	/// callBack runs only after a successful request. An empty id list returns at once, with no
	/// request and no callback.
	/// </summary>
	public void TagRead(int category, List<long> mailIds, Action callBack = null)
	{
		if (mailIds.Count == 0)
			return;

		ArrayList mailIdsArr = new ArrayList(mailIds.Count);

		for (int i = 0; i < mailIds.Count; i++)
		{
			mailIdsArr.Add(mailIds[i]);
		}
		
		Hashtable postData = new Hashtable ();
		postData.Add ("category", category);
		postData.Add ("mail_ids", mailIdsArr);
		_tagRead.SendRequest(postData, delegate(bool success, object obj)
		{
			if (success && callBack != null)
			{
				callBack.Invoke();
			}
		}, true);
	}

	/// <summary>
	/// Unlike SendModMails, the reply is handled whether or not the request succeeded. Any
	/// ArrayList reply is published mail by mail, and callBack runs in every case.
	/// </summary>
	public void SendMail(ArrayList recipents,string content, Action callBack)
	{
		//发邮件前先过一遍敏感词检测，非法通过主线发送
		SQChatService.Instance.RemoteCheckChatContent(content, 8, null);
		Hashtable postData = new Hashtable ();
		postData.Add ("text", content);
		postData.Add ("to_uids", recipents);

		_sendMail.SendRequest (postData, delegate(bool success, object response) {
	
			ArrayList revdatas = response as ArrayList;

			if (revdatas != null)
			{
				for(int i = 0 ; i < revdatas.Count;i++)
					GameEngine.Instance.events.Publish_OnUpdateMail(revdatas[i] as Hashtable);
			}
			
			if (callBack != null) 
				callBack();
			
		},true);
	}
	
	/// <summary>
	/// Adds goods_id and amount to the same payload. The reply handling is identical, including
	/// running callBack after a failed request.
	/// </summary>
	public void SendMail(ArrayList recipents,string content, long itemId, int itemCount, Action callBack)
	{
		//发邮件前先过一遍敏感词检测，非法通过主线发送
		SQChatService.Instance.RemoteCheckChatContent(content, 8, null);
		Hashtable postData = new Hashtable ();
		postData.Add ("text", content);
		postData.Add ("to_uids", recipents);
		postData.Add ("goods_id", itemId);
		postData.Add ("amount", itemCount);
		_sendMail.SendRequest (postData, delegate(bool success, object response) {

			ArrayList revdatas = response as ArrayList;
			
			if (revdatas != null)
			{
				for(int i = 0 ; i < revdatas.Count;i++)
					GameEngine.Instance.events.Publish_OnUpdateMail(revdatas[i] as Hashtable);
			}

			if (callBack != null) 
				callBack();
			
		} ,true);
	}

	/// <summary>
	/// fail runs whenever success is not called: when the request fails, when the reply has no
	/// "uid", or when the success delegate is null even on a good reply.
	/// </summary>
	public void GetUserInfoByUsername(string username, Action<long> success, Action fail)
	{
		Hashtable postData = new Hashtable ();
		postData.Add ("username", username);
		_getUserInfo.SendRequest (postData, delegate(bool succeeded, object response) {
			Hashtable data = response as Hashtable;
			if (succeeded && success != null && data != null && data.ContainsKey ("uid")) {
				success (Utils.TryParseLong (data,"uid"));
			} else if (fail != null) {
				fail ();
			}
		}, true);
	}

	// callBack(bool succeeded, Hashtable data)
	public void ValidateRecipient(ArrayList recipients, Action<bool, object> callBack)
	{
		// Passes callBack straight to the port, so the caller gets the raw success flag and the
		// raw reply, failures included.
		Hashtable postData = new Hashtable ();
		postData.Add ("user_names", recipients);
		_validateRecipient.SendRequest(postData, callBack, true);
	}

	// callBack(bool succeeded, Hashtable data)
	public void GainAttachment(int category, long mailID, Action<bool, object> callBack)
	{
		// callBack receives failures too. TroopHeavyHeartMailPopup's GainAttachmentCallBack acts
		// only when ok is true.
		Hashtable postData = new Hashtable ();
		postData.Add ("category", category);
		postData.Add ("mail_id", mailID);
		_gainAttachment.SendRequest (postData, callBack, true);
	}

    /// <summary>
    /// 批量领取附件
    /// </summary>
    public void BatchGainAttachments(int category, ArrayList mailIDs, Action<bool, object> callBack = null)
    {
        // Takes the ids already packed in an ArrayList and sends them all in one request. callBack
        // is passed through unchanged, including its null default.
        Hashtable postData = new Hashtable();
        postData.Add("category", category);
        postData.Add("mail_ids", mailIDs);
        _batchGainAttachment.SendRequest(postData, callBack, true);
    }

    public void GetContacts(string uid, Action<Hashtable> success)
    {
        // The string uid is filled into uidl, which starts at 0, through DatabaseTools.UpdateData
        // before sending. success gets only a non-null table from a successful request, and a
        // failure reports nothing.
        Hashtable postData = new Hashtable();
        long uidl = 0;
        DatabaseTools.UpdateData(uid, ref uidl);
        postData.Add ("uid",uidl);
        _getContacts.SendRequest(postData, delegate (bool succeeded, object response)
        {
            Hashtable data = response as Hashtable;
            if (succeeded && data != null && success != null)
            {
                success(data);
            }
        }, true);
    }

    public void GetSharedMail(long user,long mailid, Action<Hashtable> success)
    {
        // Addresses the mail by its owner's uid and its mail id. As in GetContacts, a failure
        // gives no callback.
        Hashtable postData = new Hashtable();
        postData.Add("mail_uid", user);
        postData.Add("mail_id", mailid);
        _getSharedMail.SendRequest(postData, delegate (bool succeeded, object response)
        {
            Hashtable data = response as Hashtable;
            if (succeeded && data != null && success != null)
            {
                success(data);
            }
        }, true);
    }

	/// <summary>
	/// Handler for pushed "mail" messages, registered in Initialize. The payload's "mail" table is
	/// published as a mail update, and a payload that is not a Hashtable is dropped.
	/// </summary>
	private void OnMailReceived(object obj)
	{
		Hashtable data = obj as Hashtable;
		if (data != null)
		{
			GameEngine.Instance.events.Publish_OnUpdateMail(data["mail"] as Hashtable);
		}
	}
}
