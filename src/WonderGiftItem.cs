/*
 * One row for a sendable royal gift package, showing the package name, the remaining and total
 * count, reward icons up to the number the row has, and a send button. setData stores the package,
 * the count already sent, the receiver and a multiplier, and then UpdateUI redraws the row. A
 * successful send request raises the local count and redraws the row again.
 */
using UnityEngine;
using UI;
using System;
using System.Collections;
using I2.Loc;

public class WonderGiftItem : MonoBehaviour
{
    [SerializeField]
    protected Icon[] m_allItemIcons;
    [SerializeField]
    protected UILabel m_labelGiftName;
    [SerializeField]
    protected UILabel m_labelGiftCount;
    [SerializeField]
    protected UIButton m_buttonSend;

    protected WonderPackageInfo m_wonderPackageInfo;
    protected long m_sendCount;
    protected long m_receiverId;
    /// <summary>
    /// Scales the package's maxNumber and defaults to 1.
    /// </summary>
    protected long m_packageMultiFactor;

    public void setData(WonderPackageInfo packageInfo, long sendCount, long recieverId = 0, long packageMultiFactor = 1) {
        m_wonderPackageInfo = packageInfo;
        m_sendCount = sendCount;
        m_receiverId = recieverId;
        m_packageMultiFactor = packageMultiFactor;

        UpdateUI();
    }

    protected void UpdateUI() {
        // With maxNumber 3, factor 2 and 4 sent, 2 remain and the label reads 2/6; a sent count
        // above the total clamps to 0.
        long remainCount = System.Math.Max(0, m_wonderPackageInfo.maxNumber * m_packageMultiFactor - m_sendCount);
        m_labelGiftName.text = ScriptLocalization.Get(m_wonderPackageInfo.name, true);
        m_labelGiftCount.text = ScriptLocalization.Get("throne_royal_package_number", true) + string.Format("{0}/{1}", remainCount, m_wonderPackageInfo.maxNumber * m_packageMultiFactor);
        int iconIndex = 0;
        // Returning here skips the icons and the send button, which keep their previous state even
        // though the labels above are already set.
        if (m_wonderPackageInfo.reward == null || m_wonderPackageInfo.reward.rewards == null) {
            D.error("wonder package reward is null");
            return;
        }

        foreach(var r in m_wonderPackageInfo.reward.rewards) {
            // Rewards beyond the number of icons are dropped after an error is logged.
            if (iconIndex >= m_allItemIcons.Length) {
                D.error("reward count greater than design count of ui");
                break;
            }

            m_allItemIcons[iconIndex].gameObject.SetActive(true);

            long itemId = 0;
            Int64.TryParse(r.Key, out itemId);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            // An unknown item id leaves its icon active but unfilled.
            if (itemInfo != null) {
                IconData iconData = new IconData();
                iconData.Data = itemInfo.internalId; //配的是item config id
                iconData.image = itemInfo.ImagePath;
                iconData.contents = new string[] { r.Value.ToString() };
                m_allItemIcons[iconIndex].StopAutoFillName();
                m_allItemIcons[iconIndex].FeedData(iconData);
                m_allItemIcons[iconIndex].OnIconClickDelegate = OnIconClick;
                m_allItemIcons[iconIndex].OnIconPressDelegate = OnIconPress;
                m_allItemIcons[iconIndex].OnIconRelaseDelegate = OnIconRelease;
            }

            ++iconIndex;
        }

        // Icons past the last reward are hidden, so icons from an earlier setData do not stay
        // visible.
        for (; iconIndex < m_allItemIcons.Length; ++iconIndex) {
            m_allItemIcons[iconIndex].gameObject.SetActive(false);
        }

        bool isKing = PlayerData.inst.userData.IsKing;
        // A receiver id of 0, which is the default, or the player's own uid hides the button.
        bool isNotForSelf = (m_receiverId != 0 && m_receiverId != PlayerData.inst.uid);
        m_buttonSend.gameObject.SetActive(remainCount > 0 && isKing && isNotForSelf);
    }

    /// <summary>
    /// A click shows the item tip at once, a press starts a delayed tip, and a release stops the
    /// tip.
    /// </summary>
    private void OnIconClick(Icon icon) {
        IconData data = icon.data as IconData;
        if (data != null) {
            long itemId = (long)data.Data;
            Utils.ShowItemTip(itemId, icon.mBorder, 0, 0);
        }
    }

    private void OnIconPress(Icon icon) {
        IconData data = icon.data as IconData;
        if (data != null) {
            long itemId = (long)data.Data;
            Utils.DelayShowTip(itemId, icon.mBorder, 0, 0);
        }
    }

    private void OnIconRelease(Icon icon) {
        Utils.StopShowItemTip();
    }

    public void onButtonSendClicked() {
        onSendConfirmed();
    }

    protected void onSendConfirmed() {
        Hashtable hashtable = new Hashtable() {
            {"target_uid", m_receiverId},
            {"package_id", m_wonderPackageInfo.internalId}
        };
        RequestManager.inst.SendRequest("wonder:sendKingGiftPackage", hashtable, onSendRequestCallback, true);
    }

    protected void onSendRequestCallback(bool result, object data) {
        if (result) {
            // The count is raised only on success and only on this side, so the remaining count
            // drops by one and the button hides when it reaches zero.
            ++m_sendCount;
            UpdateUI();
        }
    }
}
