/*
 * Draws one reward step on the celebration progress bar. It shows the step's point threshold, an
 * open or closed chest depending on collection, grey for a locked step, and an effect while a
 * reward waits to be collected. SetData stores the step index and redraws from ValhallaPayload
 * state; clicking opens the reward popup for that step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class ValhallaCelebrationProgressSlot : MonoBehaviour
{
    private const string BOX_CLOSED_IMAGE_PATH = "Texture/Valhalla/valhalla_celebration_chest_full";
    private const string BOX_OPENED_IMAGE_PATH = "Texture/Valhalla/valhalla_celebration_chest_empty";

    [SerializeField]
    UISprite _spriteArrow;
    [SerializeField]
    UILabel _labelPoint;
    [SerializeField]
    UITexture _textureBoxStatus;
    [SerializeField]
    GameObject _objUnlockedEffect;

    /// <summary>
    /// Arrow tints for steps 1 to 6 in order; UpdateUI falls back to the last entry for any other
    /// index.
    /// </summary>
    List<Color> SPRITE_ARROW_COLOR = new List<Color> { new Color(66.0f / 255, 63.0f / 255, 47 / 255.0f, 1), new Color(85.0f / 255, 80.0f / 255, 54.0f / 255, 1),
                                                       new Color(99.0f / 255, 93.0f / 255, 59.0f / 255, 1), new Color(99.0f / 255, 93.0f / 255, 59.0f / 255, 1),
                                                       new Color(114.0f / 255, 107.0f / 255, 66.0f / 255, 1), new Color(134.0f / 255, 125.0f / 255, 73.0f / 255, 1) };

    private int _rewardIndex;

    public void SetData(int rewardIndex)
    {
        _rewardIndex = rewardIndex;
        UpdateUI();
    }

    public void OnRewardBoxClick()
    {
        // The reward popup opens only when the alliance has a summoned servant; otherwise the
        // player gets a toast.
        if (PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.servantId > 0)
        {
            UIManager.inst.OpenPopup("Valhalla/ValhallaAllianceCelebrationRewardPopup", new ValhallaAllianceCelebrationRewardPopup.Parameter() { rewardIndex = _rewardIndex });
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_no_summon_yet"), null, 3f, true);
        }
    }

    void UpdateUI()
    {
        // Locked steps are greyed with no effect. Unlocked steps render normally and show the
        // effect only until they are collected.
        if (!ValhallaPayload.Instance.IsCelebrationRewardUnlocked(_rewardIndex))
        {
            GreyUtility.Grey(_textureBoxStatus.gameObject);
            NGUITools.SetActive(_objUnlockedEffect, false);
        }
        else
        {
            GreyUtility.Normal(_textureBoxStatus.gameObject);
            if (ValhallaPayload.Instance.IsCelebrationRewardCollected(_rewardIndex))
            {
                NGUITools.SetActive(_objUnlockedEffect, false);
            }
            else
            {
                NGUITools.SetActive(_objUnlockedEffect, true);
            }
        }

        // Step index n uses entry n-1, so step 3 takes the third colour; an index of 0, a negative
        // index or one above six uses the last colour.
        if (_rewardIndex > 0 && _rewardIndex <= SPRITE_ARROW_COLOR.Count)
        {
            _spriteArrow.color = SPRITE_ARROW_COLOR[_rewardIndex - 1];
        }
        else
        {
            _spriteArrow.color = SPRITE_ARROW_COLOR[SPRITE_ARROW_COLOR.Count - 1];
        }

        _labelPoint.text = ValhallaPayload.Instance.GetCelebrationStepScore(_rewardIndex).ToString();
        // The chest image depends only on collection, so an unlocked but uncollected step keeps
        // the closed chest.
        if (ValhallaPayload.Instance.IsCelebrationRewardCollected(_rewardIndex))
        {
            BuilderFactory.Instance.HandyBuild(_textureBoxStatus, BOX_OPENED_IMAGE_PATH, null, true, true, string.Empty);
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(_textureBoxStatus, BOX_CLOSED_IMAGE_PATH, null, true, true, string.Empty);
        }
    }
}
