/*
 * Shows one reward item's icon and background frame from the item config, and opens an item tip
 * anchored on the frame when clicked.
 */
using UnityEngine;

public class ValhallaHeroSummonRewardItemRender : MonoBehaviour
{
	public UITexture rewardIcon;
	public UITexture rewardFrame;

	long itemId;

	public void FeedData (long itemId)
	{
		this.itemId = itemId;
		ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem (this.itemId);
		// An id not in the item config leaves both textures unchanged but is still stored for the
		// tip.
		if (info != null) {
			BuilderFactory.Instance.HandyBuild (rewardIcon, info.ImagePath, null);
			Utils.SetItemBackground (rewardFrame, info.internalId);
		}
	}

	public void OnClickHandler ()
	{
		Utils.ShowItemTip (itemId, rewardFrame.transform, 0, 0, 0);
	}
}
