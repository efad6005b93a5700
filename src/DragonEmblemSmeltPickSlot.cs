/*
 * Shows one dragon emblem the player can pick for smelting: its icon, how many are available, its
 * level and a flag when some of it is already in the smelter. SetData stores the emblem,
 * subscribes to the manager's smelt-change event and draws at once, and every later smelt change
 * redraws the slot. ClearData must be called before the slot is reused or pooled so the manager
 * stops calling into it. A click opens the pick popup for the stored emblem.
 */
using UI;
using UnityEngine;

public class DragonEmblemSmeltPickSlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;
    [SerializeField]
    private UILabel _labelItemCount;
    [SerializeField]
    private UILabel _labelEnhanceLevel;
    [SerializeField]
    private UISprite _spriteFlag;

    private DragonEmblemInfo _emblemInfo;

    /// <summary>
    /// Removing the handler before adding it keeps a reused slot subscribed exactly once, since
    /// removing an absent handler does nothing in C#.
    /// </summary>
    public void SetData(DragonEmblemInfo emblemInfo)
    {
        _emblemInfo = emblemInfo;
        DragonEmblemManager.Instance.OnSmeltDataChanged -= OnSmelterDataChanged;
        DragonEmblemManager.Instance.OnSmeltDataChanged += OnSmelterDataChanged;
        UpdateUI();
    }

    public void ClearData()
    {
        DragonEmblemManager.Instance.OnSmeltDataChanged -= OnSmelterDataChanged;
    }

    public void OnSlotClick()
    {
        // A slot that never received data ignores clicks.
        if (_emblemInfo == null)
            return;
        var param = new DragonEmblemSmeltPickPopup.Parameter();
        param.emblemInfo = _emblemInfo;
        UIManager.inst.OpenPopup("DragonEmblem/DragonEmblemSmeltPickPopup", param);
    }

    private void UpdateUI()
    {
        if (_emblemInfo == null)
            return;

        // The flag shows when the smelter dictionary holds a positive amount for this item ID; a
        // missing key leaves the amount at 0, so the flag hides.
        var count = DragonEmblemManager.Instance.GetAvailableEmblemCount(_emblemInfo.itemID);
        var smelterCount = 0L;

        if (DragonEmblemManager.Instance.SmelterItemDict.ContainsKey(_emblemInfo.itemID))
        {
            smelterCount = DragonEmblemManager.Instance.SmelterItemDict[_emblemInfo.itemID];
        }

        NGUITools.SetActive(_spriteFlag.gameObject, smelterCount > 0);
        _labelItemCount.text = count.ToString();
        // Level 3 shows as "+3".
        _labelEnhanceLevel.text = "+" + _emblemInfo.level.ToString();

        _itemIcon.SetData(_emblemInfo.itemID, string.Empty, true);
    }

    /// <summary>
    /// The changed emblem is ignored; any smelt change redraws this slot, because its flag and
    /// count may depend on other entries.
    /// </summary>
    private void OnSmelterDataChanged(DragonEmblemInfo smelterInfo)
    {
        UpdateUI();
    }
}
