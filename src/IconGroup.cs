/*
 * Lays out a variable number of icons under a UITable. The first slots come from the preset icons
 * array and the rest are pool-created children of iconPrefab. CreateIcon clears the previous run,
 * feeds each slot, hides unused preset icons and schedules a table Reposition, whose onReposition
 * event raises OnRepositionComplete. list holds every icon shown in the current run, preset or
 * pooled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class IconGroup : MonoBehaviour {

    public UITable table;
    public Icon iconPrefab;
	public Icon[] icons;

    private GameObjectPool pools = new GameObjectPool();
    private bool init = false;    
    private bool isDestroy = false;

    /// <summary>
    /// 当前IconSet中已经创建的Item
    /// </summary>
    private List<Icon> list = new List<Icon>();

    public Action OnRepositionComplete;

    /// <summary>
    /// 已经被使用
    /// </summary>
    public List<Icon> TotalIcons
    {
        get { return list; }
    }

    /// <summary>
    /// Only pooled icons in list are passed to the pool on release; preset icons stay in their slots.
    /// </summary>
    public void Clear(){
        //将当前list中的Icon存入，注意，这里存的是GameObject
        for (int i = 0; i < list.Count; i++)
        {
            list[i].Dispose();
			// Index i matches the slot index used in CreateIcon, so i >= icons.Length marks a
			// pooled icon; preset icons are only disposed and stay in their slots.
			if (i >= icons.Length)
				pools.Release (list[i].gameObject);
        }
        if (table != null)
        {
            table.repositionNow = true;
            table.Reposition();
            // Pairs with the += in CreateIcon, so repeated CreateIcon calls leave one
            // subscription.
            table.onReposition -= OnReposition;
        }
        //清除list，准备下次渲染
        list.Clear();
    }

    /// <summary>
    /// 重新计算位置后抛出回调
    /// </summary>
    private void OnReposition()
    {
        if (OnRepositionComplete != null)
        {
            OnRepositionComplete();
        }
    }

    public void Dispose() { 
      Clear();
      pools.Clear();
      OnRepositionComplete = null;
    }

    public void CreateIcon(List<IconData> datas) {
        //先清除老的数据
        Clear();        
		for (int i = 0; i < datas.Count; i++) {
			IconData data = datas[i];
			Icon icon = GetIcon(i);
			icon.FeedData(data);
			NGUITools.SetActive(icon.gameObject, true);
			list.Add(icon);
		}
		if (icons.Length > datas.Count) {
			for (int j = datas.Count; j< icons.Length; j++) {
				Icon icon = icons[j];
				NGUITools.SetActive (icon.gameObject, false);
			}
		}
        //添加Reposition回调
        if (table != null)
        {
            table.onReposition += OnReposition;
            table.repositionNow = true;
        }
        // Reposition runs after a 0.001 s delay; isDestroy and the table checks keep the delayed
        // call off a destroyed group.
        Utils.ExecuteInSecs(0.001f, () =>
        {
            if (isDestroy == false && table != null
                                   && table.gameObject != null)
            {
                table.Reposition();
            }          
        });
    }

    void OnDestroy()
    {
        isDestroy = true;
    }

    private Icon GetIcon(int index)
    {
		
		
        Icon icon = null;
		if(icons.Length > index)
		{
			return icons[index];
		}
		else
		{
		    // The pool is initialised once, on the first index past the preset icons, with this
		    // object as its parent.
		    if (!init)
		    {
		        init = true;
		        pools.Initialize(iconPrefab.gameObject, gameObject);
		    }

		    GameObject child = pools.AddChild(table.gameObject);
		    NGUITools.SetActive(child, true);
		    icon = child.GetComponent<Icon>();
		}
		return icon;
    }
}
