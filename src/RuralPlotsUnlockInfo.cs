/*
 * Describes the item cost for unlocking a rural plot and keeps those rows in two lookups, one by
 * string id and one by internal id. BuildDB must run before GetData.
 */
using System.Collections.Generic;
using System.Collections;

//郊区地块解锁
public class RuralPlotsUnlockInfo
{
	public long internalId;
	[ConfigAttribute(Name = "id")]
	public string id;
	[ConfigAttribute(Name = "req_item")]
    public long req_item;
	[ConfigAttribute(Name = "req_value")]
    public int req_value;

}

public class ConfigRuralPlotsUnlock
{
	private Dictionary<string, RuralPlotsUnlockInfo> datas;
	private Dictionary<long, RuralPlotsUnlockInfo> dicByUniqueId;
	private ConfigParse parse = new ConfigParse();
	
	public ConfigRuralPlotsUnlock(){}
	
	public void BuildDB(object res)
	{
		parse.Parse<RuralPlotsUnlockInfo,string>(res as Hashtable,"id",out datas,out dicByUniqueId);
	}

	//通过内部ID
    public RuralPlotsUnlockInfo GetData(long internalId)
    {
		if(dicByUniqueId.ContainsKey(internalId))
		{
			return dicByUniqueId[internalId];
		}
		return null;
    }

	//通过ID
    public RuralPlotsUnlockInfo GetData(string ID)
    {
        if(datas.ContainsKey(ID))
        {
            return datas[ID];
        }
        return null;
    }

	//清除
	public void Clear()
	{
		if(datas != null)
		{
			datas.Clear();
			// Setting the fields to null means any GetData call after Clear throws until BuildDB
			// runs again.
			datas = null;
		}
		if(dicByUniqueId != null)
		{
			dicByUniqueId.Clear();
			dicByUniqueId = null;
		}
	}
}
