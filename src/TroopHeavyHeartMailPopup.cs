/*
 * Popup for a system mail with claimable rewards. OnShow takes the SystemMessage from the
 * parameter, reads an optional blessing count, builds the reward renders and message text, and
 * then starts an UpdateReceiveTime tick. The tick first runs after two seconds, then every second,
 * and keeps the countdown and receive button current. It stops on a received or expired
 * attachment, on a claim click and on hide. A successful claim marks the attachment Received,
 * rebuilds the UI and plays the collection animation from the mail's attachment data. One-shot
 * reposition handlers lay out the tables from the rewards table outward to the content table.
 */
using System.Collections.Generic;
using System.Collections;
using Pathfinding.Serialization.JsonFx;
using DB;
using UI;
using I2.Loc;
using UnityEngine;

public class TroopHeavyHeartMailPopup : BaseReportPopup
{
	protected SystemMessage systemMessage; // 系统消息
	public UITable rewardsTable;   // 奖励列表
	public UITable rewardsContentTable;  // 奖励内容
	public UITable contentTable;   // 内容table
	public UITable messageTable;   // 信件内容
	public UILabel receiveTimeLabel;  // 领取时间
	public GameObject rewardRender;  // 奖励render
	public GameObject personalSlot; 	// 物品格
	public UIButton receiveBtn; // 领取按钮
	public UIButton contactBtn; // 联系按钮
    public UILabel messageLabel;    // 信件label
    public UILabel btnLabel;
	private List<RewardRender> rewardsrenders = new List<RewardRender>();
	private List<NoneItemRewardRender> allianceRenders = new List<NoneItemRewardRender>();
	private static Dictionary<string, int> dpy = null;

    /// <summary>
    /// HS-5216
    /// 更新领取时间
    /// </summary>
    public virtual void UpdateReceiveTime()
    {
        //(RO)修改逻辑，增加判断跳转的
        if (string.IsNullOrEmpty(systemMessage.link))
        {
            //(RO)如果已经领取了
            if (systemMessage.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_received");
                receiveBtn.isEnabled = false;
                // Stops the per-second tick, since a received attachment has no countdown left to
                // refresh.
                CancelInvoke();
            }

            //(RO)否则就判断是否到期
            else if (systemMessage.AttachmentExpirationLeftTime > 0)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(systemMessage.AttachmentExpirationLeftTime);
                //按钮可点击
                receiveBtn.isEnabled = true;
                // Clearing before adding keeps one handler on the button, because this runs every
                // second.
                receiveBtn.onClick.Clear();
                receiveBtn.onClick.Add(new EventDelegate(HandleReceiveBtnClick));
                // With more than 5184000 seconds (60 days) left, the countdown text is blanked.
                if (systemMessage.AttachmentExpirationLeftTime > 5184000)
                {
                    receiveTimeLabel.text = " ";
                }
            }
            else
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
                receiveBtn.isEnabled = false;
                CancelInvoke();
            }
        }
        else
        {
            //(RO)如果已经领取了
            if (systemMessage.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_received");
                receiveBtn.isEnabled = false;
                CancelInvoke();
            }

            //(RO)否则就判断是否到期
            else if (systemMessage.AttachmentExpirationLeftTime > 0)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(systemMessage.AttachmentExpirationLeftTime);
                // HandleLinkBtnClick sets linkClicked to 1. The first click therefore opens the
                // link, and the next tick, within a second, turns the same button into the receive
                // button.
                if (systemMessage.linkClicked == 1)
                {
                    receiveBtn.onClick.Clear();
                    receiveBtn.onClick.Add(new EventDelegate(HandleReceiveBtnClick));
                    btnLabel.text = Utils.XLAT("mail_notice_uppercase_receive_button");
                    receiveBtn.isEnabled = true;
                }
                else
                {
                    receiveBtn.onClick.Clear();
                    receiveBtn.onClick.Add(new EventDelegate(HandleLinkBtnClick));
                    btnLabel.text = Utils.XLAT("mail_access_link_button");
                    receiveBtn.isEnabled = true;
                }
            }
            else
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
                receiveBtn.isEnabled = false;
                CancelInvoke();
            }
        }
    }

    /// <summary>
    /// Disables the button until the next UpdateReceiveTime tick sees linkClicked and re-enables it
    /// with the receive handler. The flag is set even when the link is empty.
    /// </summary>
    private void HandleLinkBtnClick()
    {
        if (!string.IsNullOrEmpty(systemMessage.link))
            Application.OpenURL(systemMessage.link);
        //点击跳转变更按钮状态，接收奖励按钮激活
        receiveBtn.isEnabled = false;
        systemMessage.linkClicked = 1;
    }

	/// <summary>
	/// Order matters after a claim. UpdateReward ends in UpdateReceiveTime, which cancels invokes
	/// for a received attachment. InvokeRepeating then starts a new tick, whose first run two
	/// seconds later sees Received and cancels it again.
	/// </summary>
	private void UpdateUI()
	{
		UpdateReward();
		UpdateMessage ();
		InvokeRepeating("UpdateReceiveTime", 2, 1);
	}
	  
	private void UpdateMessage()
	{
		messageLabel.text = systemMessage.GetBodyString ();
        EmojiManager.Instance.ProcessEmojiLabel(messageLabel);
	}

	/// <summary>
	/// Clean runs first so a rebuild does not stack renders from an earlier pass. With no reward,
	/// the whole reward block is hidden, but the receive state is still refreshed.
	/// </summary>
	private void UpdateReward()
	{
		Clean ();
		if (systemMessage.reward == null)
		{
			rewardsContentTable.gameObject.SetActive(false);
		}
		else
		{
			rewardsContentTable.gameObject.SetActive(true);
			UpdateResources ();
            UpdateItems();
			UpdateGold (); 
		}
        UpdateReceiveTime();
		// Flags both tables for layout; their onReposition handlers chain the outer tables.
		rewardsTable.repositionNow = true; 
		contentTable.repositionNow = true;
	}

	private void UpdateResources()
	{
		if (systemMessage.reward == null)
			return;
		List<SystemMessage.ResourceReward> resources = systemMessage.reward.resources;
		if (resources == null)
			return;
		for (int i = 0; i < resources.Count; ++i)
		{
			GameObject go = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
			go.SetActive (true);
			RewardRender render = go.GetComponent<RewardRender> ();
			render.Feed(resources[i]);
			rewardsrenders.Add (render);
		}
	}

	/// <summary>
	/// The blessing slot is added first on every call, even when blessingCount is 0. It goes into
	/// allianceRenders so that Clean removes it along with the other non-item renders.
	/// </summary>
	private void UpdateItems()
	{
		GameObject blessingGameObj = GameObject.Instantiate(personalSlot);
		blessingGameObj.transform.parent = rewardsTable.transform;
		blessingGameObj.transform.localPosition = Vector3.zero;
		blessingGameObj.transform.localScale = Vector3.one;
		blessingGameObj.SetActive (true);
		NoneItemRewardRender blessingRender = blessingGameObj.GetComponent<NoneItemRewardRender>();
		blessingRender.FeedData(blessingCount, ValhallaRewardType.Blessing);
		allianceRenders.Add(blessingRender);
		if (systemMessage.reward == null)
			return;
		List<SystemMessage.ItemReward> items = systemMessage.reward.items;
		if (items == null)
			return;
		for (int i = 0; i < items.Count; ++i)
		{
			GameObject go = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
			go.SetActive (true);
			RewardRender render = go.GetComponent<RewardRender> ();
			render.Feed(items[i]);
			rewardsrenders.Add (render);
		}
	}

	private void UpdateGold()
	{
		if (systemMessage.reward == null)
			return;
		SystemMessage.GoldReward gold = systemMessage.reward.goldReward;
		if (gold == null)
			return;
		GameObject goldGameObj = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
		goldGameObj.SetActive (true);
		RewardRender goldRender = goldGameObj.GetComponent<RewardRender> ();
		goldRender.Feed (gold);
		rewardsrenders.Add (goldRender);
	}

	/// <summary>
	/// allianceRenders are detached from their parent before Destroy, which in Unity takes effect
	/// at the end of the frame. The table therefore stops counting them at once. rewardsrenders are
	/// only destroyed.
	/// </summary>
	private void Clean()
	{
		for (int i = 0; i < allianceRenders.Count; ++i)
		{
			allianceRenders[i].transform.parent = null;
			allianceRenders[i].gameObject.SetActive(false);
			Destroy(allianceRenders[i].gameObject);
		}
		allianceRenders.Clear();
		foreach(RewardRender render in rewardsrenders)
		{
			Destroy(render.gameObject);
		}
		rewardsrenders.Clear ();
	}

	/// <summary>
	/// Runs on every OnShow. RemoveEventHandlers on hide clears the buttons and nulls
	/// rewardsTable.onReposition, while the two reposition handlers also remove themselves after
	/// firing once.
	/// </summary>
	protected virtual void AddEventHandlers()
	{
		contactBtn.onClick.Add(new EventDelegate(HandleContactBtnClick)); // 联系作者
		rewardsTable.onReposition += HandleRewardsTableReposition; // 奖励table刷新
		rewardsContentTable.onReposition += HandleRewardsContentTableReposition; // 奖励content刷新
	}

	private void RemoveEventHandlers()
	{
		receiveBtn.onClick.Clear();
		contactBtn.onClick.Clear();
		rewardsTable.onReposition = null;
	}

	// 返回按钮
	protected void HandleBackBtnClick()
	{
		UIManager.inst.BackToPreDlg ();
	}

	// 关闭
	protected void HandleCloseBtnClick()
	{
		UIManager.inst.CloseDlg (null);
	}

	// 奖励table刷新
	protected void HandleRewardsTableReposition()
	{
		// Unsubscribing makes this one-shot: the first rewards layout triggers the outer tables,
		// and later ones do not.
		rewardsTable.onReposition -= HandleRewardsTableReposition;
		rewardsContentTable.repositionNow = true;
		messageTable.repositionNow = true;
	}

	// 奖励容器刷新
	protected void HandleRewardsContentTableReposition()
	{
		rewardsContentTable.onReposition -= HandleRewardsContentTableReposition;
		// The content table's reposition is deferred to the end of the frame through
		// Utils.ExecuteAtTheEndOfFrame.
		Utils.ExecuteAtTheEndOfFrame (RepositionContentTable);
	}

	private void RepositionContentTable()
	{
		contentTable.repositionNow = true;
	}

	// 领取奖励
	protected void HandleReceiveBtnClick()
	{
        // Disabling and cancelling first keeps the tick from re-enabling the button while the
        // request is pending, because the status is still unclaimed. It also blocks a second
        // claim.
        receiveBtn.isEnabled = false;
        CancelInvoke();
		PlayerData.inst.mail.API.GainAttachment((int)systemMessage.category, systemMessage.mailID, GainAttachmentCallBack);
    }

	/// <summary>
	/// When ok is false nothing is changed: the button stays disabled and the tick stays stopped
	/// until the popup is shown again.
	/// </summary>
	protected void GainAttachmentCallBack(bool ok, object obj)
	{
		if (ok)
		{
            systemMessage.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
			UpdateUI ();
            CollectRewards();
        }
	}


	private void CollectRewards()
	{
		// Items come from the raw attachment table, round-tripped through JSON into RewardData.
		// Resources come from systemMessage.reward. The animator is cleared only when the
		// attachment has items.
		Hashtable att = param.mail.data["attachment"] as Hashtable;
		if (att == null)
		{
			return;
		}
		string jsonStr = Utils.Object2Json(att);
		RewardData data = JsonReader.Deserialize<RewardData>(jsonStr);
		List<IconData> rewardPoints = new List<IconData>();

		if (data.item != null)
		{
			RewardsCollectionAnimator.Instance.Clear();
			foreach (KeyValuePair<string, int> data2 in data.item)
			{
				long itemid = 0;
				// Item keys are strings in the attachment and are filled into a long id, starting
				// at 0, for the item table lookup.
				DatabaseTools.UpdateData(data2.Key, ref itemid);
				int count = data2.Value;
				ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemid);
				ItemRewardInfo.Data d = new ItemRewardInfo.Data();
				d.icon = info.ImagePath;
				d.count = count;
				RewardsCollectionAnimator.Instance.items.Add(d);
			}
		}
		
		List<SystemMessage.ResourceReward> resources = systemMessage.reward.resources;
		if (resources != null)
		{
			for (int i = 0; i < resources.Count; ++i)
			{
				ResRewardsInfo.Data d = new ResRewardsInfo.Data();
				d.count = resources[i].amount;
				// A resource name outside these four cases leaves d.rt at its default value, and
				// the entry is still added.
				switch (resources[i].resourceName)
				{
				case "food":
					d.rt = ResRewardsInfo.ResType.Food;
					break;
				case "wood":
					d.rt = ResRewardsInfo.ResType.Wood;
					break;
				case "ore":
					d.rt = ResRewardsInfo.ResType.Ore;
					break;
				case "silver":
					d.rt = ResRewardsInfo.ResType.Silver;
					break;
				}
				RewardsCollectionAnimator.Instance.Ress.Add(d);
			}
		}
		
		RewardsCollectionAnimator.Instance.CollectItems(false);
		RewardsCollectionAnimator.Instance.CollectResource(false);
	}

	// 联系客服
	protected void HandleContactBtnClick()
	{
        Utils.PopUpCommingSoon ();
	}

	public override void OnCreate (UIControler.UIParameter orgParam)
	{
		base.OnCreate (orgParam);
	}
    private long blessingCount = 0;

	/// <summary>
	/// blessingCount is not reset, so it keeps its earlier value when this mail's data has no
	/// "blessing" entry.
	/// </summary>
	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
		systemMessage = (orgParam as BaseReportPopup.Parameter).mail as SystemMessage;
		Hashtable info = param.mail.data["data"] as Hashtable;
		if (info != null && info.ContainsKey("blessing"))
		{
			blessingCount = Utils.TryParseLong(info, "blessing");
		}
		UpdateUI ();
		AddEventHandlers ();
		Debug.Log (Utils.Object2Json (param.mail.data));
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		// Hiding stops the per-second refresh, so no callbacks run on a hidden popup.
		base.OnHide (orgParam);
		RemoveEventHandlers ();
		CancelInvoke ();
	}
}
