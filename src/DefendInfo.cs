using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One collapsible section of a scout or watchtower report (troops, traps, reinforcements, boosts):
/// a header with the title and total amount, and one ScoutBar row per entry grouped by tier.
/// Expanding or collapsing tells the report through toggleDefendInfo so it lays its sections out
/// again.
/// </summary>
public class DefendInfo : MonoBehaviour
{
    public class Data
    {
        public long amount;
        public Dictionary<string, string> type;
        public Dictionary<string, List<ScoutBar.Data>> tier;
    }

    public UILabel title;
    public UILabel amount;
    public UITable table;
    public ScoutBar barTemplate;
    public GameObject content;
    public UISprite arrow;

    public event Action toggleDefendInfo;

    private bool _expanded = true;
    private List<GameObject> _bars = new List<GameObject>();

    public void SeedData(string sectionTitle, Data d)
    {
        Reset();
        if (title != null)
            title.text = sectionTitle;
        if (d == null)
            return;
        if (amount != null)
            amount.text = d.amount > 0 ? Utils.FormatThousands(d.amount.ToString()) : string.Empty;
        if (d.tier == null || barTemplate == null)
            return;

        List<string> tiers = new List<string>(d.tier.Keys);
        tiers.Sort(StringComparer.Ordinal);
        Transform parent = table != null ? table.transform : barTemplate.transform.parent;
        foreach (string tierKey in tiers)
        {
            foreach (ScoutBar.Data bar in d.tier[tierKey])
            {
                GameObject go = NGUITools.AddChild(parent.gameObject, barTemplate.gameObject);
                go.SetActive(true);
                go.GetComponent<ScoutBar>().SeedData(bar);
                _bars.Add(go);
            }
        }
        barTemplate.gameObject.SetActive(false);
        if (table != null)
            table.Reposition();
        SetExpanded(true);
    }

    /// <summary>
    /// Header button: shows or hides the rows.
    /// </summary>
    public void OnToggle()
    {
        SetExpanded(!_expanded);
        if (toggleDefendInfo != null)
            toggleDefendInfo();
    }

    private void SetExpanded(bool expanded)
    {
        _expanded = expanded;
        if (content != null)
            content.SetActive(expanded);
        else if (table != null)
            table.gameObject.SetActive(expanded);
        if (arrow != null)
            arrow.transform.localEulerAngles = new Vector3(0f, 0f, expanded ? 0f : 90f);
    }

    public void Reset()
    {
        for (int i = 0; i < _bars.Count; i++)
            Destroy(_bars[i]);
        _bars.Clear();
        toggleDefendInfo = null;
        _expanded = true;
    }
}
