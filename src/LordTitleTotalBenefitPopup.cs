/*
 * Shows the summed benefits of all unlocked lord titles as pooled slots in a table, or a
 * no-benefit marker when there are none. OnShow sets up the pool and fills the table; OnHide
 * returns the slots to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class LordTitleTotalBenefitPopup : Popup
{
    [SerializeField] GameObject _objNoBenefit;
    [SerializeField] UIScrollView _scrollView;
    [SerializeField] UITable _table;
    [SerializeField] GameObject _itemPrefab;

    /// <summary>
    /// Maps a benefit id to its slot; ClearData walks this map to return the slots to the pool.
    /// </summary>
    private Dictionary<int, LordTitleBenefitSolt> _itemDict = new Dictionary<int, LordTitleBenefitSolt>();
    private GameObjectPool _itemPool = new GameObjectPool();
    
    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        _itemPool.Initialize(_itemPrefab, _table.gameObject);

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        ClearData();
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Sums each benefit over the titles in ActivatedAvatorDict that IsAvatorLocked reports as
    /// unlocked. For example, two titles giving benefit "101" values of 0.05 and 0.1 produce one
    /// slot showing 0.15. Keys that don't parse to a positive int get no slot.
    /// </summary>
    private void UpdateUI()
    {
        ClearData();

        Dictionary<long, long> dict = LordTitlePayload.Instance.ActivatedAvatorDict;
        Dictionary<string, float> benefitDict = new Dictionary<string, float>();
        foreach (KeyValuePair<long, long> item in dict)
        {
            LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(item.Key);
            if (info != null && !LordTitlePayload.Instance.IsAvatorLocked(item.Key))
            {
                if (info.benefits != null && info.benefits.benefits != null)
                {
                    foreach (KeyValuePair<string, float> benefit in info.benefits.benefits)
                    {
                        if (benefitDict.ContainsKey(benefit.Key))
                        {
                            benefitDict[benefit.Key] += benefit.Value;
                        }
                        else
                        {
                            benefitDict.Add(benefit.Key, benefit.Value);
                        }
                    }
                }
            }
        }

        foreach (KeyValuePair<string, float> benefit in benefitDict)
        {
            int benefitId = 0;
            int.TryParse(benefit.Key, out benefitId);
            if (benefitId > 0)
            {
                LordTitleBenefitSolt slot = GenerateSlot(benefitId, benefit.Value);
                if (!_itemDict.ContainsKey(benefitId))
                {
                    _itemDict.Add(benefitId, slot);
                }
            }
        }

        NGUITools.SetActive(_objNoBenefit, _itemDict.Count <= 0);

        Reposition();
    }

    /// <summary>
    /// Hides and releases every slot before clearing the pool, so UpdateUI can refill the table
    /// without old rows remaining.
    /// </summary>
    private void ClearData()
    {
        foreach (KeyValuePair<int, LordTitleBenefitSolt> item in _itemDict)
        {
            GameObject item_go = item.Value.gameObject;
            item_go.SetActive(false);
            _itemPool.Release(item_go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        // Forces the table to lay out the new slots now, then scrolls back to the start.
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private LordTitleBenefitSolt GenerateSlot(int benefitId, float benefitValue)
    {
        GameObject obj = _itemPool.AddChild(_table.gameObject);
        obj.SetActive(true);
        LordTitleBenefitSolt slot = obj.GetComponent<LordTitleBenefitSolt>();
        slot.SetData(benefitId, benefitValue);

        return slot;
    }
}
