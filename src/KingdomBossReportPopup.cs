/*
 * Shows the report of one attack on a kingdom boss and lets the player claim the mail's
 * attachment. OnShow reads the mail as a WarMessage and deserializes the report content from the
 * parameter hashtable. ConfigReward then parses the attachment into _reward. Init then draws the
 * header, attacker and boss icons, damage bar, attacker troop row and reward renders; ConfigReward
 * must run first because UpdateReward reads _reward. The receive button calls the mail API, and
 * its callback marks the message received and replays the rewards through
 * RewardsCollectionAnimator. OnHide resets the scroll view and the pooled objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using System.Collections;

public class KingdomBossReportPopup : BaseReportPopup
{
    const string bossiconpath = "Texture/AllianceBoss/";
    /// <summary>
    /// Report content deserialized in OnShow; Init, UpdateReward, CollectRewards' sibling goto
    /// methods and the boss lookups all read attacker and defender data from it.
    /// </summary>
    KingdomBossReportContent kbrc;
    /// <summary>
    /// The shown mail cast to WarMessage; its attachment_status decides whether the receive button
    /// is enabled, and its category and mailID go into the claim request.
    /// </summary>
    WarMessage warMessage;
    public UIScrollView sv;
    public UITable grid;
    public UITable rewardsContentTable;
    public GameObject rewardRender;
    public UIButton receiveBtn;
    public UITable contentTable;

    public Icon leader;
    public Icon boss;
    public IconListComponent list;

    public GameObject trooptemplate;
    public UILabel content;
    public UISlider damageSlider;
    public UISprite begintroops;
    public UILabel progressDesc;

    /// <summary>
    /// Attachment parsed by ConfigReward; it stays null when the mail has no attachment hashtable,
    /// and UpdateReward then hides the reward table.
    /// </summary>
    private SystemMessage.Reward _reward;
    List<GameObject> pool = new List<GameObject>();
	/// <summary>
	/// Every reward render spawned into grid is kept here so Clean can destroy it before the next
	/// redraw.
	/// </summary>
	List<RewardRender> rewardsrenders = new List<RewardRender>();

    private void Init()
    {
        // Boss config is looked up by the defender uid; UpdateReward fetches it again for the body
        // text.
        KingdomBossStaticInfo info = ConfigManager.inst.DB_KingdomBoss.GetItem(kbrc.defender.uid);
        
        BuilderFactory.Instance.HandyBuild(this.headerTexture, "Texture/AllianceBoss/world_boss", null);
        leader.SetData("Texture/Hero/Portrait_Icon/player_portrait_icon_" + kbrc.attacker.portrait, kbrc.attacker.icon, 
            kbrc.attacker.lord_title, new string[] { kbrc.attacker.fullname, kbrc.attacker.site});

        string bossVlaue = Utils.XLAT("id_lv") + info.BossLevel + " " + info.LocalName;
        // The boss icon gets the name line, troops left after the battle, troops lost in this
        // battle (start minus end) and the site; for example, start 800 and end 600 give '600' and
        // '200'.
        boss.SetData("Texture/Events/icon_world_boss", new string[] { bossVlaue, kbrc.defender.end_total_troops.ToString(), ((kbrc.defender.start_total_troops) - (kbrc.defender.end_total_troops)).ToString(), kbrc.defender.site });
        // A report with no original total falls back to the start total, so the bar then measures
        // only this battle.
        if (kbrc.defender.original_total_troops == 0)
        {
            
            kbrc.defender.original_total_troops = kbrc.defender.start_total_troops;
        }
        // Worked example with original 1000, start 800 and end 600: the slider is set to 0.6, the
        // begin bar to 800/1000*574 = 459.2 cut to 459 pixels, and the label to '60.00%'.
        float remainingRatio = kbrc.defender.end_total_troops / (float)kbrc.defender.original_total_troops;

        damageSlider.value = remainingRatio;
        // The begin bar is a 574-pixel full width scaled by the share of the original troops still
        // standing before this battle.
        float beginBarWidth = kbrc.defender.start_total_troops / (float)kbrc.defender.original_total_troops * 574;
        
        begintroops.width = (int)beginBarWidth;
        progressDesc.text = string.Format("{0:0.00%}", remainingRatio);

        // The troop template itself is filled with the attacker's data through MemberInfoItem; it
        // is not cloned.
        MemberInfoItem item = trooptemplate.GetComponent<MemberInfoItem>();

        MemberDetail detail = new MemberDetail();
        detail.k = kbrc.attacker.k;
        detail.x = kbrc.attacker.x;
        detail.y = kbrc.attacker.y;
        detail.icon = kbrc.attacker.icon;
        detail.acronym = kbrc.attacker.acronym;
        detail.name = kbrc.attacker.name;
        detail.portrait = kbrc.attacker.portrait;
        detail.uid = kbrc.attacker.uid.ToString();
        detail.start_troops = kbrc.attacker.start_total_troops;
        detail.kill_troops = kbrc.attacker.kill_total_troops;
        item.SeedData(detail);

        // Reward renders are rebuilt before the tables reposition, so the layout includes them.
        UpdateReward();

        grid.Reposition();
        rewardsContentTable.Reposition();
        // The outer content table is repositioned after a short delay rather than here, following
        // the immediate repositions of the two inner tables above.
        Utils.ExecuteInSecs(0.001f, () =>
        {
            this.contentTable.repositionNow = true;
        });
 
        // The claim button is enabled only while the attachment is not yet received, and the click
        // handler is added only in that case.
        receiveBtn.isEnabled = warMessage.attachment_status == (int)Mail.ATTACHMENT_STATUS.NotReceived;
        if (receiveBtn.isEnabled)
        {
            EventDelegate.Add(receiveBtn.onClick, HandleReceiveBtnClick);
        }
    }

    private void UpdateReward()
    {
        
        // Clean first destroys the renders from any earlier call, so rewards are not drawn twice.
        Clean();
        if(_reward == null)
        {
             rewardsContentTable.gameObject.SetActive(false);
        }
        else
        {
            rewardsContentTable.gameObject.SetActive(true);
            // Renders are added to grid in this order: resources, then items, then gold.
            UpdateResources();
            UpdateItems();
            UpdateGold();
        }

        KingdomBossStaticInfo info = ConfigManager.inst.DB_KingdomBoss.GetItem(kbrc.defender.uid);
        Dictionary<string, string> textParams = new Dictionary<string, string>();
        // The body text takes two parameters from the boss config: '0' is the unit damage and '1'
        // is the effective unit.
        textParams.Add("0", info.unitDamege.ToString());
        textParams.Add("1", info.effectiveUnit.ToString());
        content.text = I2.Loc.ScriptLocalization.GetWithPara("mail_subject_kingdom_boss_battle", textParams);


        // Both tables are flagged so NGUI lays them out again with the new renders.
        grid.repositionNow = true;
        rewardsContentTable.repositionNow = true;
    }
    
    /// <summary>
    /// 解析附件
    /// </summary>
    private void ConfigReward()
    {
	    // _reward starts from null, so a mail without an attachment hashtable leaves no reward;
	    // any attachment, even an empty one, creates a Reward.
	    var data = param.mail.data;
	    _reward = null;
        
 	    var attachment = data["attachment"] as Hashtable;
 	    if (null != attachment)
	    {
	        _reward = new SystemMessage.Reward();
	        if (attachment.ContainsKey(TableName_Item))
	        {
	            _reward.items = new List<SystemMessage.ItemReward>();
	            // Each item entry maps an item id key to an amount value; both are parsed from
	            // their string form into variables that start at 0.
	            var items = attachment[TableName_Item] as Hashtable;
	            foreach (var item in items)
	            {
	                var itemKvp = (DictionaryEntry) item;
	                                    
	                long itemID = 0l;
	                int amount = 0;
	                DB.DatabaseTools.UpdateData(itemKvp.Key.ToString(), ref itemID);
	                DB.DatabaseTools.UpdateData(itemKvp.Value.ToString(), ref amount);
	                var reward = new SystemMessage.ItemReward
	                {
	                    internalID = itemID,
	                    amount = amount
	                };
	                _reward.items.Add(reward);
	            }
	        }
	        if (attachment.ContainsKey(TableName_Resource))
	        {
	            _reward.resources = new List<SystemMessage.ResourceReward>();
	            // Resource entries keep the key as the resource name, which CollectRewards later
	            // maps to a resource type; only the amount is parsed.
	            var resources = attachment[TableName_Resource] as Hashtable;
	            foreach (var resource in resources)
	            {
	                var kvp = (DictionaryEntry) resource;
	                int value = 0;
	                DB.DatabaseTools.UpdateData(kvp.Value.ToString(), ref value);
	                var res = new SystemMessage.ResourceReward
	                {
	                    resourceName = kvp.Key.ToString(),
	                    amount = value
	                };
	                _reward.resources.Add(res);
	            }
	        }

            if (attachment.ContainsKey("item"))
            {
                _reward.items = new List<SystemMessage.ItemReward>();
                var items = attachment["item"] as Hashtable;
                foreach (var item in items)
                {
                    var itemKvp = (DictionaryEntry)item;

                    long itemID = 0l;
                    int amount = 0;
                    DB.DatabaseTools.UpdateData(itemKvp.Key.ToString(), ref itemID);
                    DB.DatabaseTools.UpdateData(itemKvp.Value.ToString(), ref amount);
                    var reward = new SystemMessage.ItemReward
                    {
                        internalID = itemID,
                        amount = amount
                    };
                    _reward.items.Add(reward);
                }
            }
            

            // When gold cannot be parsed, the error is logged and a gold reward of 0 is still
            // created.
            if (attachment.ContainsKey(TableName_Gold))
            {
                long amount = 0;
                try
                {
                    amount = Utils.TryParseLong(attachment, TableName_Gold);

                }
                catch
                {
                    D.error("Mail gold is not int num");
                }
                _reward.goldReward = new SystemMessage.GoldReward
                {
                    amount = amount
                };
            }
	    }
    }
    /// <summary>
    /// These are the keys of the attachment hashtable that ConfigReward reads.
    /// </summary>
    private const string TableName_Resource = "resource";
    private const string TableName_Gold = "gold";
    private const string TableName_Item = "item";
    


    /// <summary>
    /// 生成资源奖励图标
    /// </summary>
    private void UpdateResources()
    {
        if (_reward != null)
        {
            var res = _reward.resources;
            if (res != null)
            {
                for (int i = 0; i < res.Count; i++)
                {
                    // Each render is a child of grid cloned from rewardRender, made active, fed
                    // the reward and tracked in rewardsrenders for Clean.
                    var go = NGUITools.AddChild(grid.gameObject, rewardRender);
                    go.SetActive(true);
                    
                    var render = go.GetComponent<RewardRender>();
                    
                    render.Feed(res[i]);
    				rewardsrenders.Add(render);
                }
            }
        }
    }

    /// <summary>
    /// 生成金币奖励图标
    /// </summary>
    private void UpdateGold()
    {

        if (_reward != null)
        {
            var goldReward = _reward.goldReward;
            if (goldReward != null)
            {
                var go = NGUITools.AddChild(grid.gameObject , rewardRender);
                go.SetActive(true);

                var render = go.GetComponent<RewardRender>();
                // Gold adds a single render, so there is at most one per redraw.
                render.Feed(goldReward);
				rewardsrenders.Add(render);
            }
        }
    }
	
	void Clean() {
		// Unity's Destroy takes effect at the end of the frame; the list is cleared right away so
		// the next spawn starts from an empty list.
		foreach (var render in rewardsrenders) {
			Destroy(render.gameObject);
		}
		
		rewardsrenders.Clear();
	}

    /// <summary>
    /// 生成道具奖励图标
    /// </summary>
    private void UpdateItems()
    {
        if (_reward != null)
        {
            var items = _reward.items;
            
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var go = NGUITools.AddChild(grid.gameObject, rewardRender);
                    go.SetActive(true);
                    
                    var render = go.GetComponent<RewardRender>();
                    render.Feed(items[i]);
    				rewardsrenders.Add(render);
                }
            }
        }
    }
    void Reset()
    {
        // The scroll view goes back to its start, and its rigidbody, if any, is made kinematic
        // without gravity.
        sv.ResetPosition();
        Rigidbody rigidbody = sv.transform.GetComponent<Rigidbody>();
        if (null != rigidbody)
        {
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }

        // Reactivates the troop template, then detaches every pooled object and hands it to
        // PrefabManagerEx for destruction.
        HideTemplate(false);
        foreach (var go in pool)
        {
            go.transform.parent = null;
            PrefabManagerEx.Instance.Destroy(go);
        }
        pool.Clear();
    }

    void HideTemplate(bool hide)
    {
        trooptemplate.SetActive(!hide);
    }

    public void GotokingdomBoss()
    { 
        int k = 0;
        int x = 0;
        int y = 0;
        // The defender coordinates arrive as strings and are parsed into ints starting at 0 before
        // the jump to the boss location.
        DatabaseTools.UpdateData(kbrc.defender.k, ref k);
        DatabaseTools.UpdateData(kbrc.defender.x, ref x);
        DatabaseTools.UpdateData(kbrc.defender.y, ref y);
        GoToTargetPlace(k, x, y);
    }
    public void GotoMyCity()
    {
        int k = 0;
        int x = 0;
        int y = 0;
        // Same as GotokingdomBoss, but uses the attacker's coordinates.
        DatabaseTools.UpdateData(kbrc.attacker.k, ref k);
        DatabaseTools.UpdateData(kbrc.attacker.x, ref x);
        DatabaseTools.UpdateData(kbrc.attacker.y, ref y);
        GoToTargetPlace(k, x, y);
    }

    protected void HandleReceiveBtnClick()
    {
        // Disabling the button before the request keeps repeated clicks from sending more claims
        // while this one is pending.
        receiveBtn.isEnabled = false;
        // Cancels any pending Invoke calls on this component before the request is sent.
        CancelInvoke();
        PlayerData.inst.mail.API.GainAttachment((int)warMessage.category, warMessage.mailID, GainAttachmentCallBack);
    }

    protected void GainAttachmentCallBack(bool ok, object obj)
    {
        // Only a successful claim updates the local status and plays the animation; a failed one
        // changes nothing here and leaves the button disabled.
        if (ok)
        {
            this.warMessage.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
            CollectRewards();
        }
    }

    private void CollectRewards()
    {
        var data = param.mail.data;

        // This is the same attachment ConfigReward parsed, so when it is present _reward is not
        // null for the resource step below.
        var attachment = data["attachment"] as Hashtable;
        if (null == attachment)
            return;
        // The attachment is converted to JSON and back so its item table deserializes into
        // RewardData's item map.
        string json = Utils.Object2Json(attachment);
        RewardData rewardData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<RewardData>(json);
        List<IconData> datas = new List<IconData>();
        if (null != rewardData.item)
        {
            // The animator's lists are cleared only when items exist; resources are appended after
            // that either way.
            RewardsCollectionAnimator.Instance.Clear();
            foreach (var kvp in rewardData.item)
            {
                long itemId = 0;
                DatabaseTools.UpdateData(kvp.Key, ref itemId);
                int item_num = kvp.Value;
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
                ItemRewardInfo.Data itemData = new ItemRewardInfo.Data();
                itemData.icon = itemInfo.ImagePath;
                itemData.count = item_num;
                RewardsCollectionAnimator.Instance.items.Add(itemData);
            }
        }

        if (this._reward.resources != null)
        {
            var res = this._reward.resources;
            for (int i = 0; i < res.Count; i++)
            {
                ResRewardsInfo.Data resData = new ResRewardsInfo.Data();
                resData.count = res[i].amount;
                // Resource names are mapped to animator types; any other name keeps the default
                // type but is still added.
                switch (res[i].resourceName)
                {
                    case "food":resData.rt = ResRewardsInfo.ResType.Food; break;
                    case "wood": resData.rt = ResRewardsInfo.ResType.Wood; break;
                    case "ore": resData.rt = ResRewardsInfo.ResType.Ore; break;
                    case "silver": resData.rt = ResRewardsInfo.ResType.Silver; break;
                    default: break;
                }
                RewardsCollectionAnimator.Instance.Ress.Add(resData);
            }
        }
        // Both animations start after the lists are filled; gold gets no entry here.
        RewardsCollectionAnimator.Instance.CollectItems(false);
        RewardsCollectionAnimator.Instance.CollectResource(false);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // warMessage is null when the mail is not a WarMessage.
        warMessage = param.mail as WarMessage;
        
        // The report content comes from the parameter hashtable, converted to JSON and back into
        // KingdomBossReportContent before ConfigReward and Init run.
        string json = Utils.Object2Json(param.hashtable);
		
        kbrc = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<KingdomBossReportContent>(json);
        ConfigReward();
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        Reset();
    }
}
