using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// The university's research screen ("Research/ResearchDlg", its circle's research button): one
/// entry per research tree that has techs, titled by the tree's key prefix plus "name"; a tap opens
/// that tree (ResearchTreeDlg), whose back button returns here.
/// </summary>
public class ResearchDlg : Dialog
{
    public UIGrid treeGrid;
    /// <summary>Entry template: the tree's title; a tap opens the tree.</summary>
    public UILabel treeTemplate;

    private readonly Dictionary<GameObject, int> _entries = new Dictionary<GameObject, int>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        treeTemplate.gameObject.SetActive(false);
        ClearEntries();
        // Tree numbers start at 1 while the key prefix array is zero-based.
        for (int tree = 1; tree <= ResearchConst.RESEARCH_TREE_KEY_PREFIXS.Length; tree++)
        {
            if (ResearchManager.inst.TechsOfTree(tree).Count == 0)
                continue;
            GameObject go = NGUITools.AddChild(treeGrid.gameObject, treeTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<UILabel>().text = ScriptLocalization.Get(ResearchConst.RESEARCH_TREE_KEY_PREFIXS[tree - 1] + "name", true);
            UIEventListener.Get(go).onClick = OnTreeClick;
            _entries.Add(go, tree);
        }
        treeGrid.Reposition();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearEntries();
    }

    private void OnTreeClick(GameObject go)
    {
        int tree;
        if (_entries.TryGetValue(go, out tree))
        {
            UIManager.inst.OpenDlg("Research/ResearchTreeDlg", new ResearchTreeDlg.Parameter { tree = tree }, true, true, true);
        }
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.CloseDlg();
    }

    private void ClearEntries()
    {
        foreach (GameObject go in _entries.Keys)
        {
            go.transform.parent = null;
            Destroy(go);
        }
        _entries.Clear();
    }
}
