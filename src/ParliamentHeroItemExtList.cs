/*
 * Builds one ParliamentHeroItemExt per legend card under the container table and repositions the
 * table once after all rows are added. Each call appends rows after any children already in the
 * table.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class ParliamentHeroItemExtList : MonoBehaviour
{
    [SerializeField]
    private ParliamentHeroItemExt itemPrefab;

    [SerializeField]
    private UITable container;

    public void SetData(List<LegendCardData> datas)
    {
        for (int i = 0; i < datas.Count; i++)
        {
            var item = GetItem();
            item.SetData(datas[i]);
        }

        container.Reposition();
    }

    private ParliamentHeroItemExt GetItem()
    {
        // AddChild clones the prefab as a child of the container, and the clone is then activated
        // explicitly.
        var go = NGUITools.AddChild(container.gameObject, itemPrefab.gameObject);
        NGUITools.SetActive(go, true);
        var item = go.GetComponent<ParliamentHeroItemExt>();
        return item;
    }
}
