/*
 * One row for a reward package unlocked by a number of successful callbacks. SetData stores the
 * config entry and index, and UpdateUI sets the progress from OnlineUser.CallNumber capped at the
 * package's Number, then picks the locked, claimable or claimed look. DisplayReward opens a
 * manifest popup whose claim action is ClaimReward. OnClaimHandler claims directly and also plays
 * the reward-collection animation. _canClaim and _showTip carry UpdateUI's result into the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class GloryCallbackPackageItemRenderer:MonoBehaviour
{
    public UITexture backgroud;
    public UITexture chestIcon;

    public UILabel packageName;
    public UILabel packageDesc;

    public UIProgressBar progressbar;
    public UILabel progressValue;

    public GameObject claimGo;
    public UIButton uibutton;

    public NormalChestItem item;




    GloryCallbackNumerRewardInfo _data;

    NormalChestRewardManifestPopup.ChestRewardData _rewardData;

    int _index;

    /// <summary>
    /// True only when the target is reached and the package is not yet claimed; both claim
    /// callbacks set it back to false.
    /// </summary>
    bool _canClaim;
    /// <summary>
    /// Starts true and is set false when UpdateUI finds the package claimable; nothing in this
    /// class sets it back to true, so a claimable package's popup has no tip.
    /// </summary>
    bool _showTip = true;

    public void SetData(int index, GloryCallbackNumerRewardInfo rewardInfo)
    {
        _data = rewardInfo;
        _index = index;
        UpdateUI();
    }

    void UpdateUI()
    {
        packageName.text = Utils.XLAT("event_return_summon_success_name", 0, _data.Number);
        packageDesc.text = _data.Desc;
        Utils.SetItemNormalBackground(backgroud, _data.Quality);
        BuilderFactory.Instance.Build(chestIcon, "Texture/ItemIcons/image_call_back_num_reward", null, true, false);

        var value = GloryCallbackActivityPayload.Instance.OnlineUser.CallNumber;
        var maxValue = _data.Number;

        // Example: CallNumber 7 and Number 5 give value 5, a full bar and the text "5/5".
        if (value > maxValue)
            value = maxValue;

        _canClaim = false;

        float p = (float)value / maxValue;

        progressbar.value = p;

        progressValue.text = value + "/" + maxValue;


        var claim = GloryCallbackActivityPayload.Instance.OnlineUser.HasClaim(_data.internalId);

        // The row is first reset to locked with the button disabled; only the branch below
        // upgrades it when the target is reached.
        NGUITools.SetActive(claimGo, false);
        item.ShowLock();
        uibutton.isEnabled = false;

        if (value >= maxValue)
        {
            // Reached and claimed shows the claimed mark; reached but unclaimed enables the button
            // and marks the chest finished.
            if (claim)
            {
                NGUITools.SetActive(claimGo, true);
                item.ShowClaim();
            }
            else
            {
                uibutton.isEnabled = true;
                item.ShowFinish();
                _showTip = false;
                _canClaim = true;
            }
        }
    }

    //点击之后弹出奖励框
    public void DisplayReward()
    {
        _rewardData = new NormalChestRewardManifestPopup.ChestRewardData();
        _rewardData.items = new Dictionary<int, int>();

        var list = _data.Rewards.GetRewards();
        for (int i = 0; i < list.Count; ++i)
        {
            // Entries with an id or value of zero or below are skipped; repeated ids are summed,
            // so values 3 and 2 for one item become a single entry of 5.
            var itemId = (int)list[i].internalID;

            if (list[i].internalID > 0 &&
                list[i].value > 0)
            {

                if (!_rewardData.items.ContainsKey(itemId))
                {
                    _rewardData.items.Add(itemId, list[i].value);
                }
                else
                {
                    _rewardData.items[itemId] += list[i].value;
                }
            }
        }

        var param = new NormalChestRewardManifestPopup.Parameter();

        //是否可以领取
        param.canClaim = _canClaim;
        var claim = GloryCallbackActivityPayload.Instance.OnlineUser.HasClaim(_data.internalId);
        param.rewardData = _rewardData;
        param.title = Utils.XLAT("event_return_package_name");

        // When shown, the tip reads "collected" for a claimed package, or otherwise the
        // requirement text built from Number.
        if (_showTip)
        {
            if (claim)
            {
                param.tip = Utils.XLAT("id_uppercase_collected");
            }
            else
            {
                param.tip = Utils.XLAT("event_return_pack_claim_description", 0, _data.Number);
            }
        }
            

        
        // The popup's claim button runs ClaimReward, which claims by Number rather than by
        // internalId.
        param.onClaimHandler = ClaimReward;


        UIManager.inst.OpenPopup("NormalChestRewardManifestPopup", param);
    }


    /// <summary>
    /// Releases both textures built in UpdateUI.
    /// </summary>
    public void Dispose()
    {
        BuilderFactory.Instance.Release(backgroud);
        BuilderFactory.Instance.Release(chestIcon);
    }


    /// <summary>
    /// Unlike OnClaimHandler, this success callback only updates claimGo, the button and the toast;
    /// it does not change the chest item or play the collection animation.
    /// </summary>
    void ClaimReward()
    {
        if (_data != null)
        { 

            GloryCallbackActivityPayload.Instance.ClaimCallbackUserNumberRewards(_data.Number,() =>
            {
                NGUITools.SetActive(claimGo, true);
                uibutton.isEnabled = false;
                _canClaim = false;
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_claim_success_congrats", 0, Utils.XLAT(_data.Name)), null, 3);
            }
            );
        }
    }

    public void OnClaimHandler()
    {
        if (_data != null)
        {

            GloryCallbackActivityPayload.Instance.ClaimCallbackUserNumberRewards(_data.Number, () =>
            {
                GloryCallbackActivityPayload.Instance.PushBi("glory_callback_claim_package","index", _index);

                var rewards = _data.Rewards.GetRewards();
                // The animator is cleared before the new rewards are added, so earlier entries are
                // not collected again.
                RewardsCollectionAnimator.Instance.Clear();

                for (int i=0;i< rewards.Count;i++)
                {
                    long itemId = rewards[i].internalID;
                    int value = rewards[i].value;
                    // Each reward's icon path is taken from the item config entry for its id.
                    ItemStaticInfo tempItem = ConfigManager.inst.DB_Items.GetItem(itemId);
                    ItemRewardInfo.Data tempRewardInfo = new ItemRewardInfo.Data();
                    tempRewardInfo.count = value;
                    tempRewardInfo.icon = tempItem.ImagePath;
                    RewardsCollectionAnimator.Instance.items.Add(tempRewardInfo);
                }
                
                RewardsCollectionAnimator.Instance.CollectResource(false);
                RewardsCollectionAnimator.Instance.CollectItems(false);

                NGUITools.SetActive(claimGo, true);
                uibutton.isEnabled = false;
                _canClaim = false;
                item.ShowClaim();
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_claim_success_congrats", 0, Utils.XLAT(_data.Name)), null, 3);
            }
            );

            

           
        }
    }
}
