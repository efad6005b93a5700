/*
 * Builds a row of troop bars in a UITable from pairs of troop info and two numbers. SetData clears
 * old bars, clones the template once per pair and asks the table to reposition. When repositioning
 * finishes, OnReposition sets positioned and raises OnTablePositioned once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class HorizontalTroopList : MonoBehaviour
{
    public TroopInfoBar troopInfoTemplate;
    public UITable table;
    public Action<HorizontalTroopList> OnTablePositioned;
    public bool positioned;
    private string _infoTemplateName;
    private List<TroopInfoBar> _infoBars = new List<TroopInfoBar>();
    /// <summary>
    /// Next child name. Bars are named a, b, c… in creation order so sorting by name keeps that
    /// order.
    /// </summary>
    private char _currentChar = 'a';

    public void Start()
    {
        // The template name is stored so Clear can restore it on bars before they go back to the
        // prefab manager.
        _infoTemplateName = troopInfoTemplate.gameObject.name;
    }

    public void SetData(List<KeyValuePair<TroopInfo, KeyValuePair<long, long>>> troopData)
    {
        Clear();
        foreach (KeyValuePair<TroopInfo, KeyValuePair<long, long>> pair in troopData)
        {
            GameObject go = NGUITools.AddChild(table.gameObject, troopInfoTemplate.gameObject);
            TroopInfoBar infoBar = go.GetComponent<TroopInfoBar>();
            infoBar.SetData(pair.Key, pair.Value.Key, pair.Value.Value);
            go.name = _currentChar.ToString();
            ++_currentChar;
            go.gameObject.SetActive(true);
            _infoBars.Add(infoBar);
        }
        // The handler removes itself on the first call, so each SetData gets one callback.
        table.onReposition += this.OnReposition;
        table.repositionNow = true;
    }

    public void Clear()
    {
        // Resets the name sequence so the next SetData starts again at 'a'.
        positioned = false;
        _currentChar = 'a';
        using (List<TroopInfoBar>.Enumerator enumerator = _infoBars.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                TroopInfoBar current = enumerator.Current;
                current.name = _infoTemplateName;
                current.gameObject.SetActive(false);
                PrefabManagerEx.Instance.Destroy(current.gameObject);
            }
        }
        _infoBars.Clear();
    }

    private void OnReposition()
    {
        table.onReposition -= this.OnReposition;
        positioned = true;
        if (OnTablePositioned != null)
        {
            OnTablePositioned.Invoke(this);
        }
    }
}
