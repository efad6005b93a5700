/*
 * Shows a HUD icon that cycles through the active buffs in KingdomBuffPayload, fading each one in
 * and showing its remaining time. Two Oscillator ticks drive it. Each three-second tick moves to
 * the next buff and starts the FadeBuffTexture coroutine. Each one-second tick sets visibility,
 * removes the effect object when no buff is left, and refreshes the countdown. The countdown reads
 * _buffData, which only the coroutine assigns, so it tracks the buff shown last rather than the
 * one being cycled to. A click asks the server for data and opens the buff popup only on success.
 */
using System.Collections;

using DB;
using UI;
using UnityEngine;

public class KingdomBuffHUD : MonoBehaviour
{
    private const string VFX_PATH = "Prefab/VFX/";
    private const string VFX_USED_NAME = "fx_kingdom_buff";

    public GameObject rootNode;
    public UITexture buffTexture;
    public UILabel buffFinishedTime;

    /// <summary>
    /// Holds either VFX_USED_NAME or empty; SetVFX compares against it to decide whether to load
    /// again.
    /// </summary>
    private string _vfxName = string.Empty;
    private GameObject _vfxObj;
    private int _curTextureIndex;
    /// <summary>
    /// Stays false until the first fade finishes; after that, each swap blanks the icon before
    /// building the new one.
    /// </summary>
    private bool _buffTextureSet = false;

    /// <summary>
    /// Buff whose icon and countdown are on screen; null until the first fade coroutine reaches its
    /// assignment.
    /// </summary>
    private KingdomBuffPayload.KingdomBuffData _buffData;

    private void OnEnable()
    {
        // Removing before adding keeps each handler subscribed once, even when OnEnable runs
        // several times.
        Oscillator.Instance.threeSecondEvent -= OnThreeSecondEvent;
        Oscillator.Instance.threeSecondEvent += OnThreeSecondEvent;
        Oscillator.Instance.secondEvent -= OnSecondEvent;
        Oscillator.Instance.secondEvent += OnSecondEvent;
        UpdateUI();
    }

    private void OnDestroy()
    {
        // Checks availability first so that teardown does not touch the oscillator instance when
        // it is gone.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.threeSecondEvent -= OnThreeSecondEvent;
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }

    private void OnThreeSecondEvent()
    {
        // The index may run past the end of the list here; UpdateUI wraps it back to zero.
        _curTextureIndex++;
        UpdateUI();
    }

    private void OnSecondEvent(int time)
    {
        // The root is shown only while a buff exists and no dialog is stacked; for example, one
        // open dialog hides the icon even with an active buff.
        NGUITools.SetActive(rootNode, KingdomBuffPayload.Instance.HasBuff && UIManager.inst.dialogStackCount <= 0);
        if (!KingdomBuffPayload.Instance.HasBuff)
        {
            DeleteVFX();
        }
        if (_buffData != null)
        {
            buffFinishedTime.text = Utils.FormatTime(_buffData.finishedTime - NetServerTime.inst.ServerTimestamp, true, false, true);
        }
    }

    private void UpdateUI()
    {
        // Wraps the index. With three buffs, an index of 3 becomes 0. With an empty list it also
        // becomes 0, and the next check fails, so no fade starts.
        if (_curTextureIndex >= KingdomBuffPayload.Instance.KingdomBuffDataList.Count)
        {
            _curTextureIndex = 0;
        }
        if (_curTextureIndex < KingdomBuffPayload.Instance.KingdomBuffDataList.Count)
        {
            lock (KingdomBuffPayload.Instance.KingdomBuffDataList)
            {
                // While the root is hidden, no fade starts, but the index keeps advancing each
                // three-second tick.
                if (rootNode.activeInHierarchy)
                {
                    StartCoroutine(FadeBuffTexture(KingdomBuffPayload.Instance.KingdomBuffDataList[_curTextureIndex]));
                }
            }
        }
    }

    IEnumerator FadeBuffTexture(KingdomBuffPayload.KingdomBuffData buffData)
    {
        // Waits one frame before touching the texture.
        yield return null;
        if (buffData != null)
        {
            // On the first swap, the icon fades from its current alpha; on later swaps it drops to
            // 0 for a frame so the new texture fades in from invisible.
            if (_buffTextureSet)
            {
                buffTexture.alpha = 0;
                yield return null;
            }
            switch (buffData.buffType)
            {
                case KingdomBuffPayload.KingdomBuffType.KINGDOM:
                    KingdomBuffInfo buffInfo = ConfigManager.inst.DB_KingdomBuff.Get(buffData.buffId);
                    // A KINGDOM icon is built only when the config row exists, its benefitId is
                    // positive, and that id is present in the properties table.
                    if (buffInfo != null && buffInfo.benefitId > 0 && ConfigManager.inst.DB_Properties.Contains(buffInfo.benefitId))
                    {
                        BuilderFactory.Instance.HandyBuild(buffTexture, buffInfo.ImagePath, null, true, false, string.Empty);
                    }
                    break;
                case KingdomBuffPayload.KingdomBuffType.ALLIANCE:
                    if (buffData.buff is TempleSkillInfo)
                    {
                        TempleSkillInfo skillInfo = buffData.buff as TempleSkillInfo;
                        if (skillInfo != null)
                        {
                            BuilderFactory.Instance.HandyBuild(buffTexture, skillInfo.IconPath, null, true, false, string.Empty);
                        }
                    }
                    break;
                case KingdomBuffPayload.KingdomBuffType.INDIVIDUAL:
                    DragonData dragonData = PlayerData.inst.dragonData;
                    string texPath = DragonUtils.GetDragonPhantomBuffIconPath();
                    BuilderFactory.Instance.HandyBuild(buffTexture, texPath, null, true, false, string.Empty);
                    break;
                case KingdomBuffPayload.KingdomBuffType.HEAL_TROOP:
                    BuffInfo buff = ConfigManager.inst.DB_Buff.Get(buffData.buffId);
                    if (buff != null)
                    {
                        // HEAL_TROOP takes its icon from the property that the buff's benefitId1
                        // points to.
                        var benefitInfo = ConfigManager.inst.DB_Properties[buff.benefitId1];
                        if (benefitInfo != null)
                        {
                            BuilderFactory.Instance.HandyBuild(buffTexture, benefitInfo.ImagePath, null, true, false, string.Empty);
                        }
                    }
                    break;
            }
            // Storing the buff here lets the one-second tick keep updating this buff's countdown
            // between swaps.
            _buffData = buffData;
            buffFinishedTime.text = Utils.FormatTime(_buffData.finishedTime - NetServerTime.inst.ServerTimestamp, true, false, true);
            while (buffTexture.alpha <= 1)
            {
                // Raises alpha by 0.015 per frame; starting from 0, that is about 67 frames to
                // reach 1.
                buffTexture.alpha += 0.015f;
                yield return null;
            }
            buffTexture.alpha = 1;
            // Marks that an icon has been shown, so the next swap starts by blanking it.
            _buffTextureSet = true;
        }
    }

    private void SetVFX()
    {
        // Loads only when the stored name differs. Since the name is only ever VFX_USED_NAME or
        // empty, at most one effect instance exists until DeleteVFX clears the name.
        if (_vfxName != VFX_USED_NAME)
        {
            DeleteVFX();
            _vfxName = VFX_USED_NAME;
            _vfxObj = AssetManager.Instance.HandyLoad(VFX_PATH + _vfxName, typeof(GameObject)) as GameObject;
            if (_vfxObj != null)
            {
                // The loaded asset is copied, and the copy is parented under rootNode at the
                // origin with unit scale, so it shows and hides with the HUD.
                _vfxObj = Object.Instantiate(_vfxObj);
                _vfxObj.transform.parent = rootNode.transform;
                _vfxObj.transform.localPosition = Vector3.zero;
                _vfxObj.transform.localScale = Vector3.one;
            }
        }
    }

    private void DeleteVFX()
    {
        // Clearing the name lets the next SetVFX load the effect again.
        _vfxName = string.Empty;
        if (_vfxObj != null)
        {
            Destroy(_vfxObj);
            _vfxObj = null;
        }
    }

    public void OnBuffTextureClicked()
    {
        OperationTrace.TraceClick(ClickArea.KingdomBuff);
        // The popup opens only after the server request reports success; on failure nothing
        // happens.
        KingdomBuffPayload.Instance.RequestServerData((bool ret, object data) =>
        {
            if (ret)
            {
                UIManager.inst.OpenPopup("KingdomBuff/KingdomBuffPopup", null);
            }
        });
    }
}
