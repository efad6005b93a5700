/*
 * Renders one multi-win reward: the item icon, a rare flag for grade 3, and an "x" label with
 * totalCount. StartMultiWinAnim runs a coroutine that cycles the label for about a second before
 * settling on the total, and attaches a highlight effect for middle or high rewards.
 * StopMultiWinAnim cuts the cycle short and shows the total at once. SetData must run before
 * StartMultiWinAnim, which reads the item id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class RouletteMultiWinItemRender : MonoBehaviour
{
    private const string MULTI_PREFIX = "x";
    [SerializeField]
    private ItemIconRenderer _itemIconRenderer;
    [SerializeField]
    private UILabel _labelRewardMultiplier;
    [SerializeField]
    private GameObject rareFlag;

    private MultiWinItemData _rewardData;
    /// <summary>
    /// Once set, the stop flag is never cleared, so a later start on this render ends its cycle at
    /// once.
    /// </summary>
    private bool _winMultiAnimPlayed = false;
    private bool _winMultiAnimForceStopped = false;

    public MultiWinItemData Data { get { return _rewardData; } }
    public bool WinMultiAnimPlayed { get { return _winMultiAnimPlayed; } }

    public void SetData(MultiWinItemData rewardData)
    {
        _rewardData = rewardData;
        UpdateUI();
    }

    public void StartMultiWinAnim()
    {
        _winMultiAnimPlayed = true;
        // Started by name so StopMultiWinAnim can stop it with StopCoroutine using the same
        // string.
        StartCoroutine("PlayMultiWinAnim");

        // Middle rewards take precedence, so an item in both lists gets only the middle effect.
        bool hasHighEffect = false;
        List<long> middleRewards = RoulettePayload.Instance.MiddleRewards;
        if (middleRewards.Contains(_rewardData.itemId))
        {
            hasHighEffect = true;
            AttachEffect("Prefab/VFX/fx_choujiang_02");
        }
        
        if (!hasHighEffect)
        {
            List<long> highRewards = RoulettePayload.Instance.HighRewards;
            if (highRewards.Contains(_rewardData.itemId))
            {
                AttachEffect("Prefab/VFX/fx_choujiang_01");
            }
        }
    }

    public void StopMultiWinAnim()
    {
        _winMultiAnimForceStopped = true;
        StopCoroutine("PlayMultiWinAnim");

        if (_rewardData != null)
            _labelRewardMultiplier.text = MULTI_PREFIX + _rewardData.totalCount.ToString();
    }

    /// <summary>
    /// Waits one frame, then every 0.1 seconds shows the next count, wrapping after totalCount.
    /// E.g. totalCount 3 shows x1, x2, x3, x1 and so on until about one second has passed, then
    /// sets the total.
    /// </summary>
    private IEnumerator PlayMultiWinAnim()
    {
        yield return null;

        var delay = 0f;
        for (int i = 1; delay <= 1f && !_winMultiAnimForceStopped; ++i)
        {
            _labelRewardMultiplier.text = MULTI_PREFIX + i;
            if (i == _rewardData.totalCount)
                i = 0;

            yield return new WaitForSeconds(0.1f);

            delay += 0.1f;
        }

        if (_rewardData != null)
            _labelRewardMultiplier.text = MULTI_PREFIX + _rewardData.totalCount.ToString();
    }

    /// <summary>
    /// Instantiates the loaded prefab under this item and moves it to this item's layer.
    /// </summary>
    private void AttachEffect(string path)
    {
        GameObject go = AssetManager.Instance.HandyLoad(path, null) as GameObject;

        GameObject go2 = GameObject.Instantiate(go);
        go2.transform.parent = transform;
        go2.transform.localPosition = Vector3.zero;
        go2.transform.localScale = Vector3.one;
        Utils.SetLayer(go2, gameObject.layer);
    }

    private void UpdateUI()
    {
        if (null == _rewardData)
            return;

        if (_rewardData.itemId > 0)
        {
            _itemIconRenderer.SetData(_rewardData.itemId);
        }

        // Grade 3 shows the rare flag with a localized label; other grades hide it.
        if (_rewardData.grade == 3)
        {
            rareFlag.SetActive(true);
            rareFlag.GetComponentInChildren<UILabel>().text = ScriptLocalization.Get("id_uppercase_rare");
        }
        else
        {
            rareFlag.SetActive(false);
        }
        
        _labelRewardMultiplier.text = MULTI_PREFIX + _rewardData.totalCount.ToString();
    }
}

/// <summary>
/// Plain data for one multi-win entry; the render reads itemId, grade and totalCount.
/// </summary>
public class MultiWinItemData
{
    public long itemId;
    public long itemCount;
    public int multiplier;
    public int grade;
    public long totalCount;
}
