/*
 * Mail report popup for auction rewards. On show it loads the header texture. If the mail data has
 * an attachment table, it feeds the collected rewards to the reward component and shows the
 * attachment's first item in the item icon; without an attachment, both are hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using System.Linq;
using DB;
using UI;

public class AuctionRewardsPopup : BaseReportPopup
{
	public RewardItemComponent ric;
	public ItemIconRenderer itemIconRender;

	private void Init()
	{
		BuilderFactory.Instance.HandyBuild(this.headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false, string.Empty);
		Hashtable hashtable = base.param.mail.data["attachment"] as Hashtable;
		if (hashtable == null)
		{
			this.ric.gameObject.SetActive(false);
			this.itemIconRender.gameObject.SetActive(false);
		}
		else
		{
			IconListComponentData feedData = base.AnalyzeCollectedRewards();
			this.ric.FeedData(feedData);
			string s = Utils.Object2Json(hashtable);
			RewardData rewardData = JsonReader.Deserialize<RewardData>(s);
			int itemid = 0;
			// Only the first entry of the item dictionary is shown; its string key is turned into
			// the numeric item id.
			DatabaseTools.UpdateData(rewardData.item.First<KeyValuePair<string, int>>().Key, ref itemid);
			this.itemIconRender.SetData(itemid, "!!", false, 0);
		}
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		this.Init();
	}
}
