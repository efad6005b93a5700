/*
 * Draws one reward slot in one of three layouts (pick, play or record), chosen by the RewardType
 * passed to SetData, each with its own serialized panel of widgets. In play mode a click on the
 * frame spends props through the server, and _isShotting blocks more clicks until the explosion.
 * On success the slot takes fresh data from TempMarksmanData, plays the arrow, then after one
 * second the explosion, and reports its stay index through onMarkFrameClicked. ShowShotArrowAnim
 * and ShowShotExplosion are public so the dialog can play the same sequence for a volley.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class MarksmanRewardItemRenderer : MonoBehaviour
{
    [Serializable]
    public class PickPanel
    {
        public ItemIconRenderer itemIconRenderer;
        public UILabel itemCountText;
        public UISprite itemScrollChipTip;
    }

    [Serializable]
    public class PlayPanel
    {
        public ItemIconRenderer itemIconRenderer;
        public UILabel itemCountText;
        public UISprite itemScrollChipTip;
        public UITexture propsTexture;
        public UILabel propsNeedCountText;
        public UISprite arrowSprite;
        public GameObject rewardRootNode;
        public GameObject rewardFrameRootNode;
        public GameObject shotSpecialEffect;
    }

    [Serializable]
    public class RecordPanel
    {
        public ItemIconRenderer itemIconRenderer;
        public UILabel itemCountText;
        public UISprite itemScrollChipTip;
        public GameObject itemCollectedNode;
        public UILabel itemCollectedStepText;
    }

    /// <summary>
    /// Frame prefix passed to the icon renderer in play and record layouts; the pick layout passes
    /// an empty string.
    /// </summary>
    private const string FRAME_PREFIX = "round_";

    [SerializeField]
    private PickPanel pickPanel;
    [SerializeField]
    private PlayPanel playPanel;
    [SerializeField]
    private RecordPanel recordPanel;

    /// <summary>
    /// Raised with this slot's stay index once the single-shot explosion has played; the dialog
    /// subscribes when it creates the renderer.
    /// </summary>
    public Action<int> onMarkFrameClicked;

    /// <summary>
    /// True from the server request until the explosion, so repeated clicks during that time do
    /// nothing.
    /// </summary>
    private bool _isShotting;
    private MarksmanData.RewardData _rewardData;
    private MarksmanData.RewardType _rewardType;
    public int RewardStayIndex
    {
        get
        {
            // A renderer without data reports stay index 0, outside the valid 1-based range.
            if (_rewardData != null)
            {
                return _rewardData.RewardStayIndex;
            }
            return 0;
        }
    }

    public void SetData(MarksmanData.RewardData rewardData, MarksmanData.RewardType rewardType)
    {
        _rewardData = rewardData;
        _rewardType = rewardType;
        UpdateUI();
    }

    public void RefreshUI()
    {
        // Refresh mode leaves the reward and frame nodes untouched, so an arrow or explosion in
        // progress is not cut short.
        UpdateUI(true);
    }

    public void OnMarkFrameClicked()
    {
        if (_rewardData == null)
        {
            return;
        }
        // A props shortage shows the shared prompt even while a shot is running; the in-flight
        // guard applies only when props are enough.
        if (!MarksmanPayload.Instance.IsPropsEnough)
        {
            MarksmanPayload.Instance.ShowPropsNotEnoughConfirm();
        }
        else if (!_isShotting)
        {
            _isShotting = true;
            MarksmanPayload.Instance.OpenMarksmanByIndex(_rewardData.RewardStayIndex, delegate (bool ret, object data) 
            {
                if (ret)
                {
                    // Replaces local data with the server-updated entry for the same stay index,
                    // so RewardOpenedStep and later refreshes show the opened state.
                    _rewardData = MarksmanPayload.Instance.TempMarksmanData.RewardDataList.Find(x => x.RewardStayIndex == _rewardData.RewardStayIndex);
                    ShowShotEffect();
                }
                else
                {
                    // A failed request clears the guard so the player can try again; on success it
                    // is cleared later by ShowShotExplosion.
                    _isShotting = false;
                }
            });
        }
    }

    private void UpdateUI(bool refresh = false)
    {
        if (_rewardData == null)
        {
            return;
        }
        switch (_rewardType)
        {
            case MarksmanData.RewardType.PICK:
                pickPanel.itemIconRenderer.SetData(_rewardData.RewardId, string.Empty, true ,0);
                pickPanel.itemCountText.text = "x" + _rewardData.RewardCount.ToString();
                break;
            case MarksmanData.RewardType.PLAY:
                playPanel.itemIconRenderer.SetData(_rewardData.RewardId, FRAME_PREFIX, true, 0);
                playPanel.itemCountText.text = "x" + _rewardData.RewardCount.ToString();
                // A cost of zero or below is shown as the localized "free" text instead of a
                // number.
                if (MarksmanPayload.Instance.NeedPropsCount2Shot <= 0)
                {
                    playPanel.propsNeedCountText.text = Utils.XLAT("id_uppercase_free");
                }
                else
                {
                    playPanel.propsNeedCountText.text = MarksmanPayload.Instance.NeedPropsCount2Shot.ToString();
                }
                // The cost turns red when the player's props are below what a shot needs.
                playPanel.propsNeedCountText.color = MarksmanPayload.Instance.IsPropsEnough ? Color.white : Color.red;
                if (!refresh)
                {
                    // Opened rewards (step > 0) show the reward and hide the target frame; closed
                    // ones do the reverse.
                    NGUITools.SetActive(playPanel.rewardRootNode, _rewardData.RewardOpenedStep > 0);
                    NGUITools.SetActive(playPanel.rewardFrameRootNode, _rewardData.RewardOpenedStep <= 0);
                }
                MarksmanPayload.Instance.FeedMarksmanTexture(playPanel.propsTexture, MarksmanPayload.Instance.TempMarksmanData.PropsImagePath);
                break;
            case MarksmanData.RewardType.RECORD:
                recordPanel.itemIconRenderer.SetData(_rewardData.RewardId, FRAME_PREFIX, true, 0);
                recordPanel.itemCountText.text = "x" + _rewardData.RewardCount.ToString();
                Dictionary<string, string> param = new Dictionary<string, string>();
                // The step at which the reward was opened fills placeholder "0" of the localized
                // step text; the text and the collected mark are shown only once that step is
                // above 0.
                param.Add("0", _rewardData.RewardOpenedStep.ToString());
                recordPanel.itemCollectedStepText.text = ScriptLocalization.GetWithPara("tavern_rewards_step_num", param, true);
                NGUITools.SetActive(recordPanel.itemCollectedNode, _rewardData.RewardOpenedStep > 0);
                NGUITools.SetActive(recordPanel.itemCollectedStepText.transform.parent.gameObject, _rewardData.RewardOpenedStep > 0);
                break;
        }
    }

    private void CheckScrollChip()
    {
        if (_rewardData == null)
        {
            return;
        }
        // The chip corner mark applies only to hero and dragon knight equipment scroll chip items;
        // any other item type leaves isEquipChip false and hides the mark.
        var item = ConfigManager.inst.DB_Items.GetItem(_rewardData.RewardId);
        if (item != null)
        {
            ConfigEquipmentScrollCombine scrollCombine = null;
            ConfigEquipmentScrollChipInfo chip = null;
            bool isScrollFrag = false;
            bool isEquipChip = false;
            if (item.Type == ItemBag.ItemType.equipment_scroll_chip)
            {
                scrollCombine = ConfigManager.inst.GetEquipmentScrollChipCombine(BagType.Hero);
                chip = ConfigManager.inst.GetEquipmentScrollChip(BagType.Hero).GetDataByItemID(_rewardData.RewardId);
                isEquipChip = true;
            }
            else if (item.Type == ItemBag.ItemType.dk_equipment_scroll_chip)
            {
                scrollCombine = ConfigManager.inst.GetEquipmentScrollChipCombine(BagType.DragonKnight);
                chip = ConfigManager.inst.GetEquipmentScrollChip(BagType.DragonKnight).GetDataByItemID(_rewardData.RewardId);
                isEquipChip = true;
            }
            if (chip != null && scrollCombine != null)
            {
                var combineTarget = scrollCombine.GetCombineTarget(chip.internalId);
                if (combineTarget != null)
                {
                    // A combine target needing a count of exactly 1 gets the fragment mark; any
                    // other count, or a missing chip or target, gets the question mark.
                    isScrollFrag = combineTarget.Count == 1;
                }
            }
            string spriteName = isScrollFrag ? "icon_corner_mark_fragment" : "icon_corner_mark_question";
            switch (_rewardType)
            {
                case MarksmanData.RewardType.PICK:
                    pickPanel.itemScrollChipTip.spriteName = spriteName;
                    NGUITools.SetActive(pickPanel.itemScrollChipTip.gameObject, isEquipChip);
                    break;
                case MarksmanData.RewardType.PLAY:
                    playPanel.itemScrollChipTip.spriteName = spriteName;
                    NGUITools.SetActive(playPanel.itemScrollChipTip.gameObject, isEquipChip);
                    break;
                case MarksmanData.RewardType.RECORD:
                    recordPanel.itemScrollChipTip.spriteName = spriteName;
                    NGUITools.SetActive(recordPanel.itemScrollChipTip.gameObject, isEquipChip);
                    break;
            }
        }
    }

    private void ShowShotEffect()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_city_lucky_archer_shot");
        ShowShotArrowAnim();
        // One second after the arrow starts, the explosion plays; the null check skips it if Unity
        // has destroyed this renderer in the meantime.
        Utils.ExecuteInSecs(1.0f, delegate () {
            if (null == this)
            {
                return;
            }
            AudioManager.Instance.StopAndPlaySound("sfx_city_daily_activity_reward");
            ShowShotExplosion();
            if (onMarkFrameClicked != null)
            {
                onMarkFrameClicked(_rewardData.RewardStayIndex);
            }
        });
    }

    public void ShowShotArrowAnim(bool resetPropsCount = false)
    {
        NGUITools.SetActive(playPanel.arrowSprite.gameObject, true);
        // Only the arrow sprite is shown when no Animator is attached.
        Animator animator = playPanel.arrowSprite.transform.GetComponent<Animator>();
        if (animator)
        {
            animator.Play("Fx_Arrow");
        }
        // The volley passes true to blank the cost label; it only has effect in the play layout.
        if (resetPropsCount && _rewardType == MarksmanData.RewardType.PLAY)
        {
            playPanel.propsNeedCountText.text = string.Empty;
        }
    }

    public void ShowShotExplosion()
    {
        // Moves the slot to its opened look and clears the shot guard, so a single shot ends here.
        NGUITools.SetActive(playPanel.shotSpecialEffect, true);
        NGUITools.SetActive(playPanel.arrowSprite.gameObject, false);
        NGUITools.SetActive(playPanel.rewardFrameRootNode, false);
        NGUITools.SetActive(playPanel.rewardRootNode, true);
        _isShotting = false;
    }
}
