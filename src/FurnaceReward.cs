/*
 * Shows one reward item and its count. SetData rebuilds the icon and quality frame only when the
 * item id changes, and it hides the component whenever the count is zero or below. A click reports
 * rewardItemId through OnItemUnSelected so the list can deselect that reward.
 */
using UnityEngine;

public class FurnaceReward : MonoBehaviour {
    public UITexture background;
    public UITexture icon;
    public UILabel itemCount;
    public long rewardItemId;
    public long rewardCount;
    public System.Action<long> OnItemUnSelected;

    public void OnItemPress() {
        Utils.DelayShowTip(rewardItemId, background.transform);
    }

    public void OnClickHandler() { 
        if (OnItemUnSelected != null) {
            OnItemUnSelected(rewardItemId);
        }
    }

    public void OnItemRelease() {
        Utils.StopShowItemTip();
    }


    /// <summary>
    /// Only toggles visibility; the count label is left as it was.
    /// </summary>
    public void Refresh(int count) {
        if (count <= 0) {
            NGUITools.SetActive(gameObject, false);
            rewardCount = 0;
        }
        else {
            NGUITools.SetActive(gameObject, true);
        }
    }

    public void Dispose() {
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
    }

    public void SetData(long itemId, long count) {
        // A repeated id skips the texture builds, and so does id 0 on a fresh component, because
        // it matches the field's default.
        if (rewardItemId != itemId) {
            rewardItemId = itemId;
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
            if (item != null) {
                BuilderFactory.Instance.Build(icon, item.ImagePath, null, true, false, true);
                BuilderFactory.Instance.Build(background, Utils.GetQualityImagePath(item.Quality), null, true, false, true);
            }
        }

        if (count <= 0) {
            NGUITools.SetActive(gameObject, false);
            rewardCount = 0;
        }
        else {
            NGUITools.SetActive(gameObject, true);
        }
        rewardCount = count;
        if (rewardCount < 0) rewardCount = 0;
        // Example: count 5 shows the component with the label x5; count 0 hides it, stores 0 and
        // still writes x0.
        itemCount.text = "x" + count.ToString();
    }
}
