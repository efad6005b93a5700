/*
 * Shows the sign-in popup with its button on, and on a tap turns the button off and sends the
 * sign-in request with no payload. The reply's day count fills the times label. Each rewarded item
 * found in the item config is queued on the shared rewards animator, which then plays them all.
 * OnShow is the only place the button comes back on, so each opening allows one sign-in.
 */
using System.Collections;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// The reception's daily sign-in: signing in sends Player:signIn; the reply tells how many days
/// the player has signed in ("times") and the items given for it ("rewards": item id to amount),
/// which fly to the bag.
/// </summary>
public class SignPopup : Popup
{
    public UILabel titleLabel;
    public UILabel timesLabel;
    public UIButton signBtn;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        titleLabel.text = Utils.XLAT("id_sign_in");
        timesLabel.text = string.Empty;
        signBtn.isEnabled = true;
    }

    public void OnSignBtnClicked()
    {
        // Turned off before sending so a second tap cannot send a second request while the first
        // is pending; it stays off even when the request fails.
        signBtn.isEnabled = false;
        MessageHub.inst.GetPortByAction("Player:signIn").SendRequest(null, (bool ret, object data) =>
        {
            // Skips a failed request, or a reply arriving while _state reports itself invalid, so
            // the labels are not touched then.
            if (!ret || _state.isStatesInvalid)
            {
                return;
            }
            Hashtable reply = data as Hashtable;
            if (reply == null)
            {
                return;
            }
            // times starts at 0, and that is the count shown unless the reply sets it.
            long times = 0;
            DatabaseTools.UpdateData(reply, "times", ref times);
            timesLabel.text = Utils.XLAT("sign_in_days", "0", times);
            CollectRewards(reply["rewards"] as Hashtable);
        }, true);
    }

    void CollectRewards(Hashtable rewards)
    {
        if (rewards == null || rewards.Count == 0)
        {
            return;
        }
        // Clears entries queued earlier so only this sign-in's rewards fly; it comes after the
        // empty check, so an empty reward table leaves the animator untouched.
        RewardsCollectionAnimator.Instance.Clear();
        foreach (DictionaryEntry entry in rewards)
        {
            long itemId = 0;
            int count = 0;
            DatabaseTools.UpdateData(entry.Key.ToString(), ref itemId);
            DatabaseTools.UpdateData(entry.Value.ToString(), ref count);
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
            // Items unknown to the item config are skipped rather than queued without an icon.
            if (item == null)
            {
                continue;
            }
            ItemRewardInfo.Data rewardData = new ItemRewardInfo.Data();
            rewardData.icon = item.ImagePath;
            rewardData.count = count;
            RewardsCollectionAnimator.Instance.items.Add(rewardData);
        }
        // Plays only after every entry is queued, so all rewards fly together.
        RewardsCollectionAnimator.Instance.CollectItems(false);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
