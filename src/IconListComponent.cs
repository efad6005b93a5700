/*
 * Binds a fixed list of icons to an IconListComponentData. The first data.Count icons receive
 * their data plus this component's tip handlers, and the rest are hidden. Tips show on click, show
 * after a delay on press and stop on release, each anchored at the icon's mBorder.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class IconListComponent : ComponentRenderBase
{

	public List<Icon> icons;

	private bool _autoFill = true;

	public void StopAutoFillIconName(){
		_autoFill = false;
	}
	
	public override void Init ()
	{
		IconListComponentData listData = data as IconListComponentData;
		List<IconData> _datas = listData.data;
		for (int i = 0; i < icons.Count; i++) {
			// Icons beyond the data count are deactivated; for example, five icons and three
			// entries hide icons 3 and 4.
			if(i < _datas.Count){
				if(_autoFill == false){
					icons[i].StopAutoFillName();
				}
				// An entry with no item id gets the default background before FeedData, since an
				// id-based background needs a parsable id.
				if(_datas[i].Data == null){
					icons[i].LoadDefaultBackgroud();
				}
				icons[i].FeedData(_datas[i]);
				icons[i].OnIconClickDelegate = OnIconClick;
				icons[i].OnIconPressDelegate = OnIconPress;
				icons[i].OnIconRelaseDelegate = OnIconRelease;
				icons[i].gameObject.SetActive(true);
			}else{
				icons[i].gameObject.SetActive(false);
			}
		}
	}



	private void OnIconClick(Icon icon){
		IconData data = icon.data as IconData;
		if(data != null){
			if(data.Data != null){
				// Data may hold a long, an int or a string id, as ItemIcon stores; it is converted
				// rather than unboxed.
				long id = Convert.ToInt64(data.Data);
				Utils.ShowItemTip(id, icon.mBorder, 0L, 0L, 0);
			}
		}
	}

	private void OnIconPress(Icon icon){
		IconData data = icon.data as IconData;
		if(data != null){
			if(data.Data != null){
				long id = Convert.ToInt64(data.Data);
				Utils.DelayShowTip(id, icon.mBorder, 0L, 0L, 0);
			}
		}
	}

	private void OnIconRelease(Icon icon){
		Utils.StopShowItemTip();
	}
	
	/// <summary>
	/// 释放
	/// </summary>
	public override void Dispose ()
	{
		foreach(Icon icon in icons){
			icon.Dispose();
		}
	}
}

/// <summary>
/// 多Icon显示
/// </summary>
public class IconListComponentData : IComponentData
{

	public List<IconData> data;

	public IconListComponentData(List<IconData> data)
	{
		this.data = data;
	}

	public IconListComponentData(){
		
	}
}
