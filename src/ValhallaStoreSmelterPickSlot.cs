/*
 * One entry in the pick list: it shows an owned item with its count and a flag when some of it is
 * picked, and a click opens the pick popup for that item. Each slot subscribes to the shared
 * change event to redraw itself.
 */
using UI;
using UnityEngine;

public class ValhallaStoreSmelterPickSlot : MonoBehaviour
{
    [SerializeField] private ItemIconRenderer _itemIcon;
    [SerializeField] private UILabel _labelItemCount;
    [SerializeField] private UISprite _spriteFlag;

    private AllianceHeroHallSmelterInfo _smelterInfo;

    public void SetData(AllianceHeroHallSmelterInfo smelterInfo)
    {
        _smelterInfo = smelterInfo;
        // Removing before adding keeps a pooled slot that gets SetData again from holding two
        // subscriptions.
        ValhallaPayload.Instance.OnSmelterDataChanged -= OnSmelterDataChanged;
        ValhallaPayload.Instance.OnSmelterDataChanged += OnSmelterDataChanged;
        UpdateUI();
    }

    /// <summary>
    /// Must run before the slot is pooled or discarded, or the event keeps calling it.
    /// </summary>
    public void ClearData()
    {
        ValhallaPayload.Instance.OnSmelterDataChanged -= OnSmelterDataChanged;
    }

    public void OnSlotClick()
    {
        if (_smelterInfo == null)
        {
            return;
        }

        var parameter = new ValhallaStoreSmelterPickPopup.Parameter();
        parameter.smelterInfo = _smelterInfo;
        UIManager.inst.OpenPopup("Valhalla/ValhallaStoreSmelterPickPopup", parameter);
    }

    private void UpdateUI()
    {
        if (_smelterInfo == null)
        {
            return;
        }

        long count = ItemBag.Instance.GetItemCount(_smelterInfo.disbandItemId);
        long pickedCount = 0;
        if (ValhallaPayload.Instance.SmelterItemDict.ContainsKey(_smelterInfo.disbandItemId))
        {
            pickedCount = ValhallaPayload.Instance.SmelterItemDict[_smelterInfo.disbandItemId];
        }

        NGUITools.SetActive(_spriteFlag.gameObject, pickedCount > 0);
        // Shows the whole owned count, not the part left over after picks.
        _labelItemCount.text = count.ToString();
        _itemIcon.SetData(_smelterInfo.disbandItemId, string.Empty, true);
    }

    private void OnSmelterDataChanged(AllianceHeroHallSmelterInfo smelterInfo)
    {
        UpdateUI();
    }
}
