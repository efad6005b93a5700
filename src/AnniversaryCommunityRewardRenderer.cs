/*
 * Shows one reward item in a slot. SetData looks up the item's icon and background in the item
 * table. The press, release and click handlers show or hide the item tip, anchored on the border,
 * for the itemId stored by the last SetData.
 */
using UnityEngine;

public class AnniversaryCommunityRewardRenderer : MonoBehaviour
{
    public UILabel itemCount;
    public UITexture itemTexture;
    public UITexture border;

    long itemId = 0;

    public void SetData(AnniversaryCommunityRewardInfo rewardInfo) {
        var rewardsList = rewardInfo.Rewards.GetRewards();
        // A reward is shown only when it holds exactly one entry; any other shape leaves the
        // labels and the previous itemId unchanged.
        if (rewardsList != null && rewardsList.Count == 1)
        {
            itemId = rewardsList[0].internalID;

            itemCount.text = rewardsList[0].value.ToString();
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
            if (info != null)
            {
                BuilderFactory.Instance.Build(itemTexture, info.ImagePath);
                Utils.SetItemBackground(border, info.internalId);
            }
        }
    }

    public void SetData(long itemId, int itemCount) {
        this.itemId = itemId;

        this.itemCount.text = itemCount.ToString();
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (info != null)
        {
            BuilderFactory.Instance.Build(itemTexture, info.ImagePath);
            Utils.SetItemBackground(border, info.internalId);
        }
    }

    /// <summary>
    /// Hands the icon texture back to BuilderFactory; the community page calls this when it hides.
    /// </summary>
    public void Release() {
        BuilderFactory.Instance.Release(itemTexture);
    }

    public void OnClickHandler()
    {
		Utils.ShowItemTip(itemId, border.transform);
    }

    public void OnReleaseHandler()
    {
        Utils.StopShowItemTip();
    }

    public void OnPressHandler()
    {
		Utils.DelayShowTip(itemId, border.transform);
    }
}
