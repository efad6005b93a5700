/*
 * A popup that lists the benefits the server reports for a trial day, with arrows that page
 * through days 0 to 6. OnOpen reads the starting day and requests its benefits. The response is a
 * table keyed by category name, which is parsed into _benefitsMap by group id before the page is
 * drawn. Paging reuses cached groups and requests only groups not yet cached. Each page redraws
 * the title, image, active tip, an effect on today's page only, and a list of benefits sorted by
 * priority and built from pooled rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UI;
using UnityEngine;

public class MerlinTrialsDetailPopup : Popup
{
    public UILabel _trialName;
    public UILabel _day;
    public UILabel _tip;
    public UITexture _texture;
    public UISprite _backgroundColor;
    public GameObject _scrollRoot;
    public UITable _table;
    public GameObject _template;
    public GameObject _tableTitle;
    public GameObject _noBenefits;
    public GameObject _larrow;
    public GameObject _rarrow;

    /// <summary>
    /// Hands out row clones of _template parented under the table.
    /// </summary>
    private readonly GameObjectPool _pool = new GameObjectPool();
    private List<GameObject> _items = new List<GameObject>();

    private SimpleVfx _vfx;

    /// <summary>
    /// The day page shown, from 0 to 6. The arrows change it before the page loads.
    /// </summary>
    private int mCurrentIndex = 0;

    /// <summary>
    /// Maps group id to property id to a nonzero value. A group with an empty map has loaded with
    /// no benefits. A group that is absent has not been requested yet.
    /// </summary>
    readonly Dictionary<long, Dictionary<string, double>> _benefitsMap = new Dictionary<long, Dictionary<string, double>>();

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _template.SetActive(false);
        _tableTitle.SetActive(false);
        _pool.Initialize(_template, _table.gameObject);
        
        // The popup expects a Parameter that carries the starting day.
        mCurrentIndex = (orgParam as Parameter).index;
        MerlinTrialsHelper.inst.RequestBenefits(mCurrentIndex, OnRequestCallback);
    }

    /// <summary>
    /// Receives the "benefits" value from RequestBenefits and redraws whatever page is current.
    /// </summary>
    private void OnRequestCallback(object data)
    {
        var ht = data as Hashtable;
        ParseData(ht);
        UpdatePage(mCurrentIndex);
    }

    private void ParseData(Hashtable ht)
    {
        // Each known category key maps to a fixed group config name. Categories missing from the
        // response leave their cache entries untouched, and one response can fill several groups.
        if (ht.ContainsKey("dragon"))
        {
            var gi = ConfigManager.inst.DB_MerlinTrialsGroup.Get("merlin_trial_dragon");
            var tht = ht["dragon"] as Hashtable;
            ParseDataSingle(tht, gi.internalId);
        }
        if (ht.ContainsKey("equipment"))
        {
            var gi = ConfigManager.inst.DB_MerlinTrialsGroup.Get("merlin_trial_equipment");
            var tht = ht["equipment"] as Hashtable;
            ParseDataSingle(tht, gi.internalId);
        }
        if (ht.ContainsKey("gemstone"))
        {
            var gi = ConfigManager.inst.DB_MerlinTrialsGroup.Get("merlin_trial_gemstone");
            var tht = ht["gemstone"] as Hashtable;
            ParseDataSingle(tht, gi.internalId);
        }
        if (ht.ContainsKey("technology"))
        {
            var gi = ConfigManager.inst.DB_MerlinTrialsGroup.Get("merlin_trial_technology");
            var tht = ht["technology"] as Hashtable;
            ParseDataSingle(tht, gi.internalId);
        }
        if (ht.ContainsKey("construction"))
        {
            var gi = ConfigManager.inst.DB_MerlinTrialsGroup.Get("merlin_trial_construction");
            var tht = ht["construction"] as Hashtable;
            ParseDataSingle(tht, gi.internalId);
        }
        if (ht.ContainsKey("equip_gem"))
        {
            var gi = ConfigManager.inst.DB_MerlinTrialsGroup.Get("merlin_trial_equip_gem");
            var tht = ht["equip_gem"] as Hashtable;
            ParseDataSingle(tht, gi.internalId);
        }
        if (ht.ContainsKey("parliament_hero"))
        {
            var gi = ConfigManager.inst.DB_MerlinTrialsGroup.Get("merlin_trial_parliament_hero");
            var tht = ht["parliament_hero"] as Hashtable;
            ParseDataSingle(tht, gi.internalId);
        }
    }

    /// <summary>
    /// The group's entry is created or emptied first, so even a null table marks the group as
    /// loaded with no benefits. A key is kept only when its value parses to a nonzero number and
    /// the key maps to a property id.
    /// </summary>
    private void ParseDataSingle(Hashtable ht, long groupId)
    {
        if (_benefitsMap.ContainsKey(groupId))
        {
            _benefitsMap[groupId].Clear();
        }
        else
        {
            _benefitsMap.Add(groupId, new Dictionary<string, double>());
        }
        if (ht == null)
        {
            return;
        }
        foreach (var key in ht.Keys)
        {
            var benefitKey = key as string;
            if (benefitKey.Equals(string.Empty))
            {
                continue;
            }
            double ret;
            // Values are read as strings in the invariant culture with thousands separators
            // allowed, so "1,250.5" gives 1250.5. Zero values are skipped, and non-string values
            // give null and fail to parse.
            if (Double.TryParse(ht[benefitKey] as string, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret) && Math.Abs(ret) > Double.Epsilon)
            {
                var id = ConfigManager.inst.DB_Properties.GetIDByShortKey(benefitKey);
                if (id.Equals(string.Empty))
                {
                    continue;
                }
                _benefitsMap[groupId].Add(id, ret);
            }
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam); 
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Returns the pooled rows and deletes the effect, if there is one.
        _pool.Clear();
        if (_vfx != null)
        {
            VfxManager.Instance.Delete(_vfx);
            _vfx = null;
        }
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnLeftClick()
    {
        MoveToPrevious();
    }

    public void OnRightClick()
    {
        MoveToNext();
    }

    /// <summary>
    /// Requests benefits only for uncached groups. The callback then draws mCurrentIndex, which was
    /// already moved.
    /// </summary>
    private void TryMoveToPage(int index)
    {
        MerlinTrialsGroupInfo group = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(index);
        if (!_benefitsMap.ContainsKey(group.internalId))
        {
            MerlinTrialsHelper.inst.RequestBenefits(index, OnRequestCallback);
        }
        else
        {
            UpdatePage(index);
        }
    }

    private void UpdatePage(int index)
    {
        // Day 6 hides the right arrow and day 0 hides the left arrow.
        _rarrow.SetActive(index != 6);
        _larrow.SetActive(index != 0);
        RecycleItems();
        UpdateUI();
    }

    private void MoveToNext()
    {
        if (mCurrentIndex >= 6)
        {
            return;
        }
        // The index is changed before the move, so both the cached path and the callback draw the
        // new day.
        TryMoveToPage(mCurrentIndex += 1);
    }

    private void MoveToPrevious()
    {
        if (mCurrentIndex <= 0)
        {
            return;
        }
        TryMoveToPage(mCurrentIndex -= 1);
    }

    private void UpdateUI()
    {
        var group = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(mCurrentIndex);
        // If no group exists for the day, the labels keep the previous page's text.
        if (group == null)
            return;

        _trialName.text = group.LocName;
        _day.text = MerlinTrialsHelper.inst.GetDayString(mCurrentIndex);
        // A page is marked active only when it is today's server day.
        _tip.text = mCurrentIndex == MerlinTrialsHelper.inst.Day ? Utils.XLAT("trial_active_status") : Utils.XLAT("trial_inactive_status");
        BuilderFactory.Instance.HandyBuild(_texture, group.ImagePath);

        Color color;
        ColorUtility.TryParseHtmlString(group.backgroundColor, out color);
        _backgroundColor.color = color;

        // The old effect is removed on every page change. The reference is cleared, and is set
        // again only when the current page is today.
        if (_vfx != null)
        {
            _vfx.Stop();
            VfxManager.Instance.Delete(_vfx);
            _vfx = null;
        }
        if (mCurrentIndex == MerlinTrialsHelper.inst.Day)
        {
            _vfx = VfxManager.Instance.Create(group.DetailEffectPath) as SimpleVfx;
            if (_vfx != null)
            {
                // The detail effect is centered horizontally and played on the image's transform
                // in the Overlay layer.
                _vfx.offset.x = 0f;
                NGUITools.SetLayer(_vfx.gameObject, LayerMask.NameToLayer("Overlay"));
                _vfx.Play(_texture.transform);
            }
        }

        UpdateBenefits();
    }

    /// <summary>
    /// An uncached group, or a group with no benefits, shows the placeholder instead of the list.
    /// Otherwise the property ids are sorted by Priority, lowest first. A title row goes in first,
    /// then one pooled row per benefit, and the table is repositioned.
    /// </summary>
    private void UpdateBenefits()
    {
        RecycleItems();

        var group = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(mCurrentIndex);
        if (!_benefitsMap.ContainsKey(group.internalId))
        {
            _scrollRoot.SetActive(false);
            _noBenefits.SetActive(true);
            return;
        }

        var benefitMap = _benefitsMap[group.internalId];
        if (benefitMap.Count == 0)
        {
            _scrollRoot.SetActive(false);
            _noBenefits.SetActive(true);
            return;
        }
        _scrollRoot.SetActive(true);
        _noBenefits.SetActive(false);

        List<string> keys = new List<string>();
        foreach (var kvp in benefitMap)
        {
            keys.Add(kvp.Key);
        }

        // List.Sort is not stable, so properties with equal Priority may come out in any order.
        keys.Sort((x, y) =>
        {
            var px = ConfigManager.inst.DB_Properties[x];
            var py = ConfigManager.inst.DB_Properties[y];
            return px.Priority.CompareTo(py.Priority);
        });

        // The title row is cloned from _tableTitle directly instead of coming from the pool.
        GameObject go = NGUITools.AddChild(_table.gameObject, _tableTitle.gameObject);
        go.SetActive(true);
        go.GetComponentInChildren<UILabel>().text = Utils.XLAT("lord_details_military_subtitle");

        for (int i = 0, count = keys.Count; i < count; i++)
        {
            var item = _pool.AddChild(_table.gameObject);
            item.SetActive(true);

            var key = keys[i];
            var pd = ConfigManager.inst.DB_Properties[key];
            var value = benefitMap[key];
            // The number is formatted with the property's Format before it is shown.
            item.transform.FindChild("valueLabel").GetComponent<UILabel>().text = Utils.GetBenefitValueString(pd.Format, value);
            item.transform.FindChild("nameLabel").GetComponent<UILabel>().text = pd.Name;
        }
        _table.Reposition();
    }

    /// <summary>
    /// Releases the tracked rows to the pool and then clears the table's children.
    /// </summary>
    private void RecycleItems()
    {
        for (int i = 0, len = _items.Count; i < len; i++)
        {
            _pool.Release(_items[i]);
        }
        _items.Clear();
        UIUtils.ClearTable(_table);
    }

    public class Parameter : Popup.PopupParameter
    {
        /// <summary>
        /// The day, from 0 to 6, that the popup opens on.
        /// </summary>
        public int index;
    }
}
