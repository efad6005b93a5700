/*
 * Loads shop groups keyed by string id and by internal id and copies rows with a non-empty id into
 * a live list. GetInfoList builds an ordered backup once, with the kingdom conquest event group
 * first, and on each call rebuilds the live list from that backup. It then drops the event group
 * when the peakedness battle is outside its registration-to-close window or has been force-closed.
 */
using System;
using System.Collections.Generic;
using System.Collections; 

public class ShopCommonGroup
{
	public long internalId;
	
	[ConfigAttribute(Name = "id")]
	public string id;

	[ConfigAttribute(Name = "name")]
	public string name;
}

public class ConfigShopCommonGroup
{
	private Dictionary<string, ShopCommonGroup> _dataByID;
	private Dictionary<long, ShopCommonGroup> _dataByInternalID;
	private ConfigParse _parse = new ConfigParse();
	/// <summary>
	/// The live list; GetInfoList refills it from the ordered backup and then removes the event group from it.
	/// </summary>
	private List<ShopCommonGroup> _shopCommonGroupList = new List<ShopCommonGroup>();
    private List<ShopCommonGroup> _shopCommonGroupListBackup = new List<ShopCommonGroup>();
    public ConfigShopCommonGroup()
	{
	}

	public void BuildDB(object res)
	{
		Hashtable dataArray = res as Hashtable;
		if (dataArray == null)	
		{
			D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
			return;
		}
		
		_parse.Parse<ShopCommonGroup, string>(dataArray, "id", out _dataByID, out _dataByInternalID);

		Dictionary<string,ShopCommonGroup>.ValueCollection.Enumerator iter = _dataByID.Values.GetEnumerator();
		// Rows with a null entry or an empty id never reach the list that GetInfoList draws on.
		while(iter.MoveNext())
		{
			if(iter.Current!=null && !string.IsNullOrEmpty(iter.Current.id))
				_shopCommonGroupList.Add(iter.Current);
		}
	}



	public ShopCommonGroup Get(string id)
	{
		ShopCommonGroup groupInfo;
		_dataByID.TryGetValue(id, out groupInfo);
		return groupInfo;
	}
	
	public ShopCommonGroup Get(long id)
	{
		ShopCommonGroup groupInfo;
		_dataByInternalID.TryGetValue(id, out groupInfo);
		return groupInfo;
	}

	public List<ShopCommonGroup> GetInfoList()
	{
	    // The backup is built only once, from the live list as it stands on that first call.
	    if (_shopCommonGroupListBackup.Count <= 0)
	    {

            // The event group is placed at the front so it comes first whenever it is shown.
            var root = _shopCommonGroupList.Find(x => x.id == "event_kingdom_conquest_shop");
	        if (root != null)
	            _shopCommonGroupListBackup.Add(root);

	        for (int i = 0; i < _shopCommonGroupList.Count; i++)
	        {
	            if(_shopCommonGroupList[i].id != "event_kingdom_conquest_shop")
	                _shopCommonGroupListBackup.Add(_shopCommonGroupList[i]);
	        }

	    }
	    // The live list is a fresh copy of the backup on each call, so a removal below leaves the
	    // backup whole and the event shop can come back later.
	    _shopCommonGroupList = new List<ShopCommonGroup>(_shopCommonGroupListBackup);
	    for (int i = 0; i < _shopCommonGroupList.Count; i++)
	    {
	        if (_shopCommonGroupList[i].id == "event_kingdom_conquest_shop")
	        {
                // The event group stays only while the server time is between RegistStartTime and
                // CloseTime inclusive and the battle is not force-closed.
                if (NetServerTime.inst.ServerTimestamp < ActivityManager.Intance.PeakednessBattle.RegistStartTime ||
                    NetServerTime.inst.ServerTimestamp > ActivityManager.Intance.PeakednessBattle.CloseTime ||
                    ActivityManager.Intance.PeakednessBattle.ForceClosed)
	            {
                    _shopCommonGroupList.Remove(_shopCommonGroupList[i]);
	            }
	        }
	    }

		// Callers receive the field itself, which the next call replaces with a new list.
		return _shopCommonGroupList;
	}
}
