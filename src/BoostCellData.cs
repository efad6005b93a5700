/*
 * Builds the data for one boost row: a summary entry holding the key's total effect, plus a list
 * of per-source entries. CreateFromInfo copies the benefit total into the summary. It then appends
 * one BoostItemData for the hero, for each item and for research, in that order, skipping any
 * source whose value is zero. CreateRandom fills a cell with random numbers instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;

public class BoostCellData
{
    /// <summary>
    /// Benefit key the cell was built from; BoostsDlg uses it as the key of the row in its map.
    /// </summary>
    public string key;
    public BoostItemData sum = new BoostItemData();
    public List<BoostItemData> items = new List<BoostItemData>();

    public static BoostCellData CreateRandom()
    {
        // Random values fall between 1 and float.MaxValue, and the summary gets no description.
        return new BoostCellData() {
            sum = { title = UnityEngine.Random.Range(1f, float.MaxValue).ToString(), leftTime = ((int) UnityEngine.Random.Range(1f, float.MaxValue)), basicEffect = (UnityEngine.Random.Range(1f, float.MaxValue)), tempEffect = (UnityEngine.Random.Range(1f, float.MaxValue)) }, 
            items = { BoostItemData.CreateRandom(), BoostItemData.CreateRandom(), BoostItemData.CreateRandom() }
        };
    }

    public static BoostCellData CreateFromInfo(string key, BenefitInfo info)
    {
        var cellData = new BoostCellData();
        cellData.key = key;

        //create sum;
        cellData.sum.title = BoostsConst.Key2Title[key];
        cellData.sum.basicEffect = info.total;
        cellData.sum.tempEffect = 0;
        cellData.sum.leftTime = 0;

        //create item info.
        if(info.hero.value != 0)
        {
            cellData.items.Add(BoostItemData.CreateFromInfo(BoostItemData.Type.Hero, info.hero));
        }
        // A null items array just means there are no item sources, so nothing is added for it.
        if(info.items != null)
        {
            for(int i = 0; i < info.items.Length; i++)
            {
                if (info.items[i].value != 0)
                {
                    cellData.items.Add(BoostItemData.CreateFromInfo(BoostItemData.Type.Item, info.items[i]));
                }
            }
        }
        if(info.research.value != 0)
        {
            cellData.items.Add(BoostItemData.CreateFromInfo(BoostItemData.Type.Research, info.research));
        }

        return cellData;
    }

    public void Clear()
    {
    }
}
