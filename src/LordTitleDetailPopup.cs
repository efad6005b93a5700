/*
 * A popup showing one lord title: its icon, its name with a time suffix, its description, and a
 * grid of benefit rows built from pooled LordTitleBenefitSolt copies. OnShow takes the title id
 * from its Parameter, fills the header, then rebuilds the rows; OnHide returns the rows to the
 * pool. The buttons activate the title, open the full title dialog, or jump to where the title can
 * be obtained.
 */
using UnityEngine;

public class LordTitleDetailPopup : UI.Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public long lordTitleId = 0;
    }

    [SerializeField] UITexture _textureAvatorIcon;
    [SerializeField] private UILabel _labelAvatorName;
    [SerializeField] private UILabel _labelAvatorDescription;
    [SerializeField] private UIButton _buttonActivateAvator;

    [SerializeField] private UIScrollView _scrollView;
    [SerializeField] private UIGrid _grid;
    [SerializeField] private GameObject _itemPrefab;

    private long _lordTitleId = 0;
    private System.Collections.Generic.Dictionary<int, LordTitleBenefitSolt> _itemDict = new System.Collections.Generic.Dictionary<int, LordTitleBenefitSolt>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // The pool must be set to the prefab and grid before UpdateUI spawns any rows.
        _itemPool.Initialize(_itemPrefab, _grid.gameObject);

        Parameter data = orgParam as Parameter;
        // If the parameter is not a Parameter, the id from the previous showing, or 0, is kept.
        if (data != null)
        {
            _lordTitleId = data.lordTitleId;
        }

        UpdateMainUI();
        UpdateUI();
    }
    
    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        ClearData();
    }

    public void OnCloseClick()
    {
        UI.UIManager.inst.ClosePopup(ID, null);
    }

    public void OnActivateAvatorClick()
    {
        // Closes only when activation succeeds; on failure the popup stays open.
        LordTitlePayload.Instance.ActivateLordTitle(_lordTitleId, (bool ret, object data) =>
        {
            if (ret)
            {
                OnCloseClick();
            }
        });
    }

    public void OnViewTitleClick()
    {
        // The popup closes first, and only then does the title dialog open.
        OnCloseClick();

        UI.UIManager.inst.OpenDlg("LordTitle/LordTitleDlg",
                    null,
                    true,
                    true,
                    true);
    }

    public void OnObtainTitleClick()
    {
        LordTitlePayload.Instance.Skip2Link(_lordTitleId);
    }

    private void UpdateMainUI()
    {
        LordTitleMainInfo lordTitleMainInfo = ConfigManager.inst.DB_LordTitleMain.Get(_lordTitleId);
        if (lordTitleMainInfo != null)
        {
            MarksmanPayload.Instance.FeedMarksmanTexture(_textureAvatorIcon, lordTitleMainInfo.AvatorIconPath);
            _labelAvatorName.text = lordTitleMainInfo.LocName + LordTitlePayload.Instance.GetAvatorNameTimeSuffix(_lordTitleId, true);
            EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelAvatorName, lordTitleMainInfo.quality);
            _labelAvatorDescription.text = lordTitleMainInfo.LocDescription;
        }

        // Activate is usable only when the title is unlocked; this check runs even when the config
        // entry is missing.
        _buttonActivateAvator.isEnabled = !LordTitlePayload.Instance.IsAvatorLocked(_lordTitleId);
    }

    private void UpdateUI()
    {
        // Rows from any earlier build are released first, so calling this again does not duplicate
        // them.
        ClearData();

        LordTitleMainInfo lordTitleMainInfo = ConfigManager.inst.DB_LordTitleMain.Get(_lordTitleId);
        if (lordTitleMainInfo != null && lordTitleMainInfo.benefits != null && lordTitleMainInfo.benefits.benefits != null)
        {
            foreach (var item in lordTitleMainInfo.benefits.benefits)
            {
                int itemId = 0;
                // Benefit keys are strings; a key that doesn't parse, such as "abc", leaves itemId
                // at 0 and is skipped.
                int.TryParse(item.Key, out itemId);
                if (itemId > 0)
                {
                    LordTitleBenefitSolt buff = GenerateSlot(itemId, item.Value);
                    // Only the first slot for each id is recorded in the dictionary.
                    if (!_itemDict.ContainsKey(itemId))
                    {
                        _itemDict.Add(itemId, buff);
                    }
                }
            }
        }

        Reposition();
    }

    private void ClearData()
    {
        foreach (var item in _itemDict)
        {
            GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _grid.repositionNow = true;
        _grid.Reposition();
        // After the grid is laid out, the scroll view returns to its starting position.
        _scrollView.ResetPosition();
    }

    private LordTitleBenefitSolt GenerateSlot(int benefitId, float benefitValue)
    {
        GameObject go = _itemPool.AddChild(_grid.gameObject);
        go.SetActive(true);

        LordTitleBenefitSolt slot = go.GetComponent<LordTitleBenefitSolt>();
        slot.SetData(benefitId, benefitValue);

        return slot;
    }
}
