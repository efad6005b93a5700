using System;
using UnityEngine;

/// <summary>
/// MAX_CONTENT_COUNT sizes both content arrays, so index 0 to 3 only.
/// </summary>
public class ShopInfo
{
	public const int MAX_CONTENT_COUNT = 4;
	//索引
	public long internalId;
	//ID
	public string ID;
	//类型
	public ItemBag.ItemType Type;
	//多语言名称ID
	public string LOC_ID;
	//多语言描述ID
	public string LOC_Description_ID;
	//优先级
	public int Priority;
	//价格
	public int Price;
	//精华价格
	public int Essence;
	//数字
	public double Value;
	//种类
	public string Category;
	//出售地点
	public string Location;
	//图标名称
	public string Icon;
	//是否可见
	public bool Visible;
	//能否购买
	public bool Purchasable;
	public bool Usable;
	public bool Live_Ready;
	//多少等级隐藏
	public int Hide_Until_Level;
	//多少等级可用
	public int Usable_Until_Level;
	public string Requirement_ID_1;
	//必要忠诚
	public int Loyalty;
	//增益ID
	public string Buff_ID;
	//TOAST
	public string Toast;

	/// <summary>
	/// content_id and contect_value are parallel by index.
	/// </summary>
	public int[] content_id = new int[MAX_CONTENT_COUNT];

	public int[] contect_value = new int[MAX_CONTENT_COUNT];
}
