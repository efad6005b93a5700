/*
 * Runs an altar summon screen where the player picks rewards shown on an orbit of slots, spends
 * the summon item once or in bulk, and sees the result. OnShow reads the item id, builds the orbit
 * and hooks its three callbacks, and Dispose unhooks them on close. Both summon paths decode the
 * server reply into payloadData or _totals and set the orbit to Animating. That fires
 * OnAnimationStart and, after the tween, OnAnimationEnd, where _totals picks between the multi-win
 * popup and the single hero card.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class AltarSummonDlg : UI.Dialog
{
    [SerializeField] private AltarSummonOrbitController _orbitController = null;
    [SerializeField] private UIButton _claimButton = null;
    [SerializeField] private GameObject _bgLight = null;
    [SerializeField] private UIButton _closeButton = null;
    [SerializeField] private GameObject _resultContainer = null;
    [SerializeField] private HeroCardRotator _rotator = null;
    [SerializeField] private ParticleSystem _particleSystem = null;
    [SerializeField] private UIButton _mulitSumoButton = null;
    [SerializeField] private UILabel _closeButtonLabel = null;
    [SerializeField] private UIButton _againSumoButton = null;
    [SerializeField] private UIButton _gotoEmblemButton = null;
    [SerializeField] private UILabel _tipLabel = null;

    /// <summary>
    /// Summon item id from the dialog parameter; it drives item bag counts, the reward type check
    /// and both summon requests.
    /// </summary>
    private long itemId;
    private long rewardId;
    /// <summary>
    /// Reward ids from the choose popup; null until the first choice, and both summon buttons only
    /// toast while it is null or empty.
    /// </summary>
    private List<long> selectedIds;
    private HeroRecruitPayloadData payloadData = new HeroRecruitPayloadData();
    /// <summary>
    /// Bulk results summed per item; emptied before each summon so OnAnimationEnd never sees an
    /// earlier summon's totals.
    /// </summary>
    private List<MultiWinItemData> _totals = new List<MultiWinItemData>();
    /// <summary>
    /// OnShow reads itemId through an as-cast to this type, so the dialog must be opened with it.
    /// </summary>
    public class Parameter : UI.Dialog.DialogParameter
    {
        public long itemId;
    }

    /// <summary>
    /// Must run after itemId is set, since the orbit sizes its slots from that item's config.
    /// </summary>
    private void Init()
    {
        _orbitController.Init(itemId);
        _orbitController.onAnimationStartHandler = OnAnimationStart;
        _orbitController.onAnimationEndHandler = OnAnimationEnd;
        _orbitController.onItemClickHandler = OnItemClick;
    }

    /// <summary>
    /// Clears what Init hooked so the orbit no longer calls into this dialog once it is closed.
    /// </summary>
    private void Dispose()
    {
        _orbitController.onAnimationStartHandler = null;
        _orbitController.onAnimationEndHandler = null;
        _orbitController.onItemClickHandler = null;
    }

    private void UpdateUI()
    {
        _orbitController.Status = AltarSummonOrbitController.OrbitStatus.Idle;
    }

    /// <summary>
    /// Bulk summon goes through the use-or-buy popup with a confirm step; the reply arrives in
    /// OnUseCallBack.
    /// </summary>
    public void OnMulitSummonButtonClicked()
    {
        if (selectedIds == null || selectedIds.Count == 0)
        {
            UI.UIManager.inst.toast.Show(Utils.XLAT("toast_summon_rewards_altar_rewards_not_selected"), null);
            return;
        }
        ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
        param.buttonText = Utils.XLAT("summon_rewards_altar_summon_button");
        param.titleText = Utils.XLAT("summon_rewards_altar_repeated_summoning_title");
        param.descText = Utils.XLAT("summon_rewards_altar_repeated_summoning_description");
        param.item_id = itemId;
        param.type = ItemUseOrBuyPopup.Parameter.Type.UseItem;
        param.useParams = Utils.Hash(new object[]{"rewards", selectedIds});
        param.onUseOrBuyCallBack = OnUseCallBack;
        param.needConfirm = true;
        param.confirmContent = "summon_rewards_altar_choose_number_description";
        UI.UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
    }

    /// <summary>
    /// Lists _totals in the win popup; its button label tracks the remaining item count, and
    /// closing it runs CheckStatus.
    /// </summary>
    private void ShowRewards()
    {
        RouletteMultiWinPopup.Parameter param = new RouletteMultiWinPopup.Parameter();
        param.rewardDataList = _totals;
        param.buttonLabel = GetCloseButtonLabel();
        param.OnCloseAction = CheckStatus;
        param.hideEffect = true;
        UI.UIManager.inst.OpenPopup("Roulette/TurnableWinPopup", param);
    }

    /// <summary>
    /// With summon items left, the pick and summon controls come back and the orbit resets; with
    /// none, the dialog backs out to the previous one.
    /// </summary>
    private void CheckStatus()
    {
        long count = ItemBag.Instance.GetItemCount(itemId);
        if (count > 0)
        {
            _resultContainer.gameObject.SetActive(false);
            _closeButton.gameObject.SetActive(!IsEmblem());
            _gotoEmblemButton.gameObject.SetActive(IsEmblem());
            _claimButton.gameObject.SetActive(true);
            _mulitSumoButton.gameObject.SetActive(true);
            _bgLight.SetActive(true);
            // Reactivates the orbit, which OnAnimationComplete hid, and restores its slow starting
            // radius and speed.
            _orbitController.ResetStatus();
        }
        else
        {
            UI.UIManager.inst.BackToPreDlg();
        }
    }

    /// <summary>
    /// The reply may be a multi-entry list, a one-entry list or a single non-list payload.
    /// </summary>
    private void OnUseCallBack(bool success, object orgData)
    {
        if (!success)
        {
            return;
        }
        _totals.Clear();
        ArrayList replyList = orgData as ArrayList;
        if (replyList != null)
        {
            // Entries are merged by item id: (A,5), (B,2), (A,3) become two totals, A=8 and B=2.
            if (replyList.Count > 1)
            {
                Dictionary<long, long> countsByItemId = new Dictionary<long, long>();
                for (int i = 0; i < replyList.Count; ++i)
                {
                    object entry = replyList[i];
                    HeroRecruitPayloadData reward = new HeroRecruitPayloadData();
                    // Entries that fail to decode or have no positive item id are left out.
                    if (reward.Decode(entry) && reward.item_id > 0)
                    {
                        if (!countsByItemId.ContainsKey(reward.item_id))
                        {
                            countsByItemId.Add(reward.item_id, reward.num);
                        }
                        else
                        {
                            countsByItemId[reward.item_id] += reward.num;
                        }
                    }
                }
                foreach (long itemId in countsByItemId.Keys)
                {
                    MultiWinItemData item = new MultiWinItemData();
                    item.itemId = itemId;
                    item.itemCount = countsByItemId[itemId];
                    item.multiplier = 1;
                    item.totalCount = countsByItemId[itemId];
                    item.grade = 1;
                    _totals.Add(item);
                }
                // If every entry was left out, the orbit stays idle and nothing is shown.
                if (_totals.Count > 0)
                {
                    _orbitController.Status = AltarSummonOrbitController.OrbitStatus.Animating;
                }
            }
            else
            {
                // A one-entry list is handled like a single summon: _totals stays empty and the
                // card shows payloadData.
                payloadData.Decode(replyList[0]);
                _orbitController.Status = AltarSummonOrbitController.OrbitStatus.Animating;
            }
            
        }
        else
        {
            payloadData.Decode(orgData);
            _orbitController.Status = AltarSummonOrbitController.OrbitStatus.Animating;
        }
    }

    /// <summary>
    /// Single summon posts one use of the item with the chosen rewards directly, without the popup.
    /// </summary>
    public void OnSummonButtonClicked()
    {
        if (selectedIds == null || selectedIds.Count == 0)
        {
            UI.UIManager.inst.toast.Show(Utils.XLAT("toast_summon_rewards_altar_rewards_not_selected"), null);
            return;
        }
        // Emptied so OnAnimationEnd takes the single-card path for this summon.
        _totals.Clear();
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("item_id", itemId);
        postData.Add("city_id", PlayerData.inst.cityId);
        postData.Add("amount", 1);
        postData.Add("rewards", selectedIds);
        MessageHub.inst.GetPortByAction("Item:useConsumableItem").SendRequest(postData, (bool ret, object orgData) =>
            {
                if (!ret)
                {
                    return;
                }
                ArrayList replyList = orgData as ArrayList;
                if (replyList != null && replyList.Count > 0)
                {
                    payloadData.Decode(replyList[0]);
                    _orbitController.Status = AltarSummonOrbitController.OrbitStatus.Animating;
                }
                else
                {
                    payloadData.Decode(orgData);
                    _orbitController.Status = AltarSummonOrbitController.OrbitStatus.Animating;
                }
            }, true);
    }

    /// <summary>
    /// Matches CheckStatus: the summon-again text while at least one item remains, okay otherwise.
    /// </summary>
    private string GetCloseButtonLabel()
    {
        string label = "id_uppercase_okay";
        long count = ItemBag.Instance.GetItemCount(itemId);
        if (count > 0)
        {
            label = "summon_rewards_altar_summon_again_button";
        }
        return Utils.XLAT(label);
    }

    public void OnCloseDialogClicked()
    {
        UI.UIManager.inst.BackToPreDlg();
    }

    /// <summary>
    /// Reuses CheckStatus, so with no items left this leaves the dialog instead of resetting.
    /// </summary>
    public void OnSummonAgainClicked()
    {
        CheckStatus();
    }

    public void OnGoToEmblemTreasury()
    {
        UI.UIManager.inst.CloseDlg();
        UI.UIManager.inst.OpenDlg("DragonEmblem/DragonEmblemComposeDialog", 
            new DragonEmblemComposeDialog.Parameter()
            {
                index = -1,
                currentSelectInfoID = -1,
                slotIndex = -1
            }, true, true, true);
    }

    /// <summary>
    /// Hides every action button and the light while the orbit spins up, so nothing can be clicked
    /// mid-animation.
    /// </summary>
    private void OnAnimationStart()
    {
        _claimButton.gameObject.SetActive(false);
        _mulitSumoButton.gameObject.SetActive(false);
        _bgLight.SetActive(false);
        _againSumoButton.gameObject.SetActive(false);
        _closeButton.gameObject.SetActive(false);
        _gotoEmblemButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called after the orbit tween ends and the orbit has hidden itself.
    /// </summary>
    private void OnAnimationEnd()
    {
        if (_totals.Count > 0)
        {
            // Several distinct items go to the list popup; exactly one is copied into payloadData
            // so the card can show it like a single summon.
            if (_totals.Count > 1)
            {
                ShowRewards();
            }
            else
            {
                MultiWinItemData data = _totals[0];
                payloadData.item_id = data.itemId;
                payloadData.num = data.itemCount;
                payloadData.type = "item";
                _closeButton.gameObject.SetActive(false);
                _resultContainer.gameObject.SetActive(true);
                PlayRotateAnimation();
            }

        }
        else
        {
            _closeButton.gameObject.SetActive(false);
            _resultContainer.gameObject.SetActive(true);
            PlayRotateAnimation();
        }
    }

    /// <summary>
    /// Clears leftover particles before replaying them, then plays the card with payloadData.
    /// </summary>
    private void PlayRotateAnimation()
    {        
        _particleSystem.Clear();
        _particleSystem.Play(true);
        _rotator.Play(payloadData, OnRotateAnimationEnd);
    }

    /// <summary>
    /// Emblem rewards get the emblem button and the armory tip in place of close; summon-again
    /// appears only while items remain.
    /// </summary>
    private void OnRotateAnimationEnd()
    {
        _gotoEmblemButton.gameObject.SetActive(IsEmblem());
        _closeButton.gameObject.SetActive(!IsEmblem());
        bool showAgainSummonButton = ItemBag.Instance.GetItemCount(itemId) > 0;
        _againSumoButton.gameObject.SetActive(showAgainSummonButton);
        _tipLabel.gameObject.SetActive(IsEmblem());
        if (IsEmblem())
        {
            _tipLabel.text = Utils.XLAT("dragon_emblem_already_in_armory_description");
        }
    }

    public void OnItemClick()
    {
        UI.UIManager.inst.OpenPopup("AltarSummon/AltarSummonChoosePopup", new AltarSummonChoosePopup.Parameter()
        {
            itemId = itemId,
            selectedIds = selectedIds,
            onRewardsChosen = OnRewardsChosen
        });
    }

    /// <summary>
    /// Slot i shows rewardIds[i], so the list needs at least as many entries as the orbit has
    /// slots.
    /// </summary>
    private void OnRewardsChosen(List<long> rewardIds)
    {
        _orbitController.UpdateUI(rewardIds);
        selectedIds = rewardIds;
    }

    /// <summary>
    /// Only the first reward in the item's pool decides the type.
    /// </summary>
    private bool IsEmblem()
    {
        ItemBag.ItemType itemType = AltarSummonHelper.GetRewardItemType(itemId);
        return itemType == ItemBag.ItemType.dragon_emblem;
    }

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        itemId = (orgParam as AltarSummonDlg.Parameter).itemId;
        Init();
        UpdateUI();
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    /// <summary>
    /// Callbacks are unhooked only on close, not on hide.
    /// </summary>
    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        Dispose();
    }
}
