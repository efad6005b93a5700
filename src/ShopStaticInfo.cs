/// <summary>
/// 商店静态配置
/// </summary>
public class ShopStaticInfo
{
	/// <summary>
	/// Location and category values compared against the table's text columns.
	/// </summary>
	public const string LOCATION_SHOP = "shop";//商店:普通道具
	public const string LOCATION_ALLIANCE = "alliance";//联盟商店
	public const string CATEGORY_COMBAT = "combat";//战斗道具
	public const string CATEGORY_RESOURCES = "resources";//资源道具
    public const string CURRENCY_GOLD = "gold";//随从money
    public const string CURRENCY_LOYALTY = "loyalty";//忠诚勋章
    /// <summary>
    /// internalId
    /// </summary>
    public long internalId;
	/// <summary>
	/// 唯一ID
	/// </summary>
	[ConfigAttribute(Name = "id")]
    public string ID;
	/// <summary>
	/// 道具ID
	/// </summary>
	[ConfigAttribute(Name = "itemid")]
    public long Item_InternalId;
	/// <summary>
	/// 出售地点
	/// </summary>
	[ConfigAttribute(Name = "location")]
	public string Location;
	/// <summary>
	/// 类型
	/// </summary>
	[ConfigAttribute(Name = "category")]
	public string Category;
	/// <summary>
	/// 排序唯一ID
	/// </summary>
	[ConfigAttribute(Name = "priority")]
	public int Priority;
	/// <summary>
	/// 数量
	/// </summary>
	[ConfigAttribute(Name = "value")]
	public int Value;
	/// <summary>
	/// 货币类型
	/// </summary>
	[ConfigAttribute(Name = "currency_type")]
	public string Currency_Buy_type;
	/// <summary>
	/// 图标
	/// </summary>
	[ConfigAttribute(Name = "image")]
	public string Image;
	/// <summary>
	/// 出售价格
	/// </summary>
	[ConfigAttribute(Name = "price")]
	public int Price;
	/// <summary>
	/// 开始销售时间
	/// </summary>
	[ConfigAttribute(Name = "sale_start_time", IsTimeSpan = true)]
	public long Sale_Start_Time;
	/// <summary>
	/// 折扣
	/// </summary>
	[ConfigAttribute(Name = "discount")]
	public float DisCount;
	/// <summary>
	/// 活动时长打的折扣
	/// </summary>
	[ConfigAttribute(Name = "discount_in_limit_time")]
	public float Discount_In_Limit_Time;
	/// <summary>
	/// 等比销售活动开始时间
	/// </summary>
	[ConfigAttribute(Name = "limit_discount_start_time", IsTimeSpan = true)]
	public long Limit_Discount_Start_Time;
	/// <summary>
	/// 等比销售活动结束时间
	/// </summary>
	[ConfigAttribute(Name = "limit_discount_end_time", IsTimeSpan = true)]
	public long Limit_Discount_End_Time;
	/// <summary>
	/// 需求道具或内容ID
	/// </summary>
	[ConfigAttribute(Name = "req_id_1")]
	public string Req_Id_1;
	/// <summary>
	/// 需求道具或内容数量
	/// </summary>
	[ConfigAttribute(Name = "req_id_2")]
	public int Req_Id_2;
	/// <summary>
	/// VIP等级
	/// </summary>
	[ConfigAttribute(Name = "req_vip_level")]
	public int Req_Vip_Level;

	/// <summary>
	/// 限购时间间隔
	/// </summary>
	[ConfigAttribute(Name = "limited_sales_interval")]
	public int Limited_Sales_Interval;
	/// <summary>
	/// 限购数目
	/// </summary>
	[ConfigAttribute(Name = "limited_sales_number")]
	public int Limited_Sales_Number;
	/// <summary>
	/// 限购开始时间
	/// </summary>
	[ConfigAttribute(Name = "limited_sales_start_time", IsTimeSpan = true)]
	public long Limited_Sales_Start_Time;
	/// <summary>
	/// 限购结束时间
	/// </summary>
	[ConfigAttribute(Name = "limited_sales_end_time", IsTimeSpan = true)]
	public long Limited_Sales_End_Time;
    /// <summary>
    /// 回退价格
    /// </summary>
    [ConfigAttribute(Name = "return_gold")]
    public float Return_Gold;
	/// <summary>
	/// 是否显示
	/// </summary>
	[ConfigAttribute(Name = "visible")]
	public int Visible;
    /// <summary>
    /// Bound to the "max_buy_number" column.
    /// </summary>
    [ConfigAttribute(Name = "max_buy_number")]
    public int MaxBuyCount;


    /// <summary>
    /// Localization keys are derived from ID, e.g. ID "speed_1" gives "speed_1_name".
    /// </summary>
    public string LOC_ID
    {
        get
        {
            return ID + "_name";
        }
    }

    public string LOC_Description_ID
    {
        get
        {
            return ID + "_description";
        }
    }
}
