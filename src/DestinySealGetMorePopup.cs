using UnityEngine;

/// <summary>
/// The ways to get more destiny seal energy ("Activity/DestinySeal/DestinySealGetMorePopup"):
/// energy for every GetItemRechargeGold gold bought (claimable "can_claim_count" times), the daily
/// energy once the day's score reaches GetItemDailyScore, and a way to the gold store. Both claims
/// go through "fateSeal:claim".
/// </summary>
public class DestinySealGetMorePopup : UI.Popup
{
	public UITexture texItem;
	public UILabel labelRechargeDesc;
	public UILabel labelRechargeCount;
	public UIButton buttonRechargeClaim;
	public UILabel labelDailyDesc;
	public UILabel labelDailyProgress;
	public UIButton buttonDailyClaim;

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		if (groupInfo != null)
		{
			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(groupInfo.SpendItemID);
			if (itemInfo != null)
			{
				BuilderFactory.Instance.HandyBuild(texItem, itemInfo.ImagePath, null, true, true, string.Empty);
			}
		}
		DestinySealManager.Instance.OnRequestClaim += Refresh;
		Refresh();
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		DestinySealManager.Instance.OnRequestClaim -= Refresh;
		BuilderFactory.Instance.Release(texItem);
	}

	private void Refresh()
	{
		DestinySealGroupInfo groupInfo = DestinySealManager.Instance.GetCurrentGroupInfo();
		DestinySealData data = DestinySealManager.Instance.Data;
		if (groupInfo == null)
		{
			buttonRechargeClaim.isEnabled = false;
			buttonDailyClaim.isEnabled = false;
			return;
		}

		labelRechargeDesc.text = string.Format("{0} -> x{1}", Utils.FormatThousands(groupInfo.GetItemRechargeGold.ToString()), groupInfo.GetItemRechargeNum);
		labelRechargeCount.text = data.GetCanClaimCount().ToString();
		buttonRechargeClaim.isEnabled = data.GetCanClaimCount() > 0;

		labelDailyDesc.text = string.Format("x{0}", groupInfo.GetItemDailyNum);
		labelDailyProgress.text = string.Format("{0}/{1}", System.Math.Min(data.CurrentDailyScore, groupInfo.GetItemDailyScore), groupInfo.GetItemDailyScore);
		buttonDailyClaim.isEnabled = data.CurrentDailyScore >= groupInfo.GetItemDailyScore && !data.IsDailyClaimed;
	}

	public void OnRechargeClaimClick()
	{
		buttonRechargeClaim.isEnabled = false;
		DestinySealManager.Instance.RequestClaim(true, null);
	}

	public void OnDailyClaimClick()
	{
		buttonDailyClaim.isEnabled = false;
		DestinySealManager.Instance.RequestClaim(false, null);
	}

	/// <summary>
	/// Goes to the gold store; back in the destiny seal dialog this popup opens again
	/// (DestinySealMainDialog.OpenIAP).
	/// </summary>
	public void OnGoRechargeClick()
	{
		DestinySealMainDialog.OpenIAP = true;
		UI.UIManager.inst.ClosePopup(ID);
		UI.UIManager.inst.OpenDlg(UI.UIManager.DialogType.IAPStoreDialog, null, true, true, true);
	}

	public void OnCloseClick()
	{
		UI.UIManager.inst.ClosePopup(ID);
	}
}
