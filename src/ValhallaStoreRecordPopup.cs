/*
 * Lists alliance hero hall store history entries passed in through the parameter. OnShow takes an
 * ArrayList of Hashtables and a store type. UpdateUI then creates one ValhallaStoreRecordSlot per
 * entry under the table, and shows the empty marker when the list has none. Layout is deferred
 * briefly so the table and scroll view can position the new rows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Logger = DP.Logger;
using DG.Tweening;
using Zaldania;
using UI;

public class ValhallaStoreRecordPopup : Popup
{
    [SerializeField]
    private GameObject _itemPrefab;
    [SerializeField]
    private GameObject _noRecord;
    [SerializeField]
    private UILabel _title;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private UIScrollView _scrollView;


    private ArrayList _recordDataList;
    private ValhallaStoreType _type;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        var tmpParameter = orgParam as Parameter;
        if (tmpParameter != null)
        {
            // UpdateUI reads Count on this list, so data has to be an ArrayList.
            _recordDataList = tmpParameter.data as ArrayList;
            _type = tmpParameter.type;
        }
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    /// <summary>
    /// Tracks the created slots so ClearData can destroy them.
    /// </summary>
    List<ValhallaStoreRecordSlot> _itemList = new List<ValhallaStoreRecordSlot>();
    private void UpdateUI()
    {
        _noRecord.SetActive(_recordDataList.Count == 0);
        _title.text = _type == ValhallaStoreType.ValorCoin ? Utils.XLAT("alliance_hero_hall_store_history_title") : Utils.XLAT("alliance_hero_hall_store_history_title");
        for (int i = 0; i < _recordDataList.Count; i++)
        {
            var itemData = _recordDataList[i] as Hashtable;
            GameObject itemGO = GameObject.Instantiate(_itemPrefab);
            itemGO.SetActive(true);
            // Each row is parented to the table with its local position reset to zero and its
            // scale to one, leaving placement to Reposition.
            itemGO.transform.parent = _table.transform;
            itemGO.transform.localPosition = Vector3.zero;
            itemGO.transform.localScale = Vector3.one;
            ValhallaStoreRecordSlot item = itemGO.GetComponent<ValhallaStoreRecordSlot>();
            item.SetData(_type, itemData);
            _itemList.Add(item);
        }

        // Reposition and ResetPosition run after a short delay so the new rows are laid out; any
        // exception they throw is discarded.
        Utils.ExecuteInSecs(0.01f, () =>
        {
            try
            {
                _table.Reposition();
                _scrollView.ResetPosition();
            }
            catch
            {
            }
        });
    }

    private void ClearData()
    {
        // Slots are deactivated before Destroy, which only takes effect later in the frame, so
        // they disappear at once.
        for (int i = 0; i < _itemList.Count; i++)
        {
            _itemList[i].gameObject.SetActive(false);
            GameObject.Destroy(_itemList[i].gameObject);
        }
        _itemList.Clear();
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public new class Parameter : Popup.PopupParameter
    {
        public object data;
        public ValhallaStoreType type;
    }
}
