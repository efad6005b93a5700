/*
 * Holds one row of the second-level exchange hall category table. Name passes the raw name through
 * Utils.XLAT on every read, and SpriteName returns icon unchanged.
 */
using Config;

public class ExchangeHallSort2Info
{
    public long internalId = 0;//缩小运行时同一引擎计算出来的
    [Config(Name = "id")]
    public string id;
    
    [Config(Name = "priority")]
    public int priority;
    
    [Config(Name = "name")]
    public string name;
    
    [Config(Name = "parent_id")]
    public long parentSortId;
    
    [Config(Name = "icon")]
    public string icon;

    public string Name
    {
        get
        {
            return Utils.XLAT(name);
        }
    }

    public string SpriteName
    {
        get
        {
            return icon;
        }
    }
}
