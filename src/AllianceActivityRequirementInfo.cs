/*
 * Holds one requirement row of an alliance activity and builds its localized text by filling two
 * parameters into the description key.
 */
using System.Collections.Generic;
using I2.Loc;
public class AllianceActivityRequirementInfo
{
	public long internalId;
	
    [Config(Name = "id")]
    public string ID;
    
    [Config(Name = "alliance_activity_id")]
	public long ActivityMainSubInfo_ID;
	
    [Config(Name = "priority")]
	public int Priority;
	
	[Config(Name = "requirement")]
	public string Requirement;
	
	[Config(Name = "req_param_1")]
	public int Unit;
	
	[Config(Name = "req_value_1")]
	public int ValueOneUnit;

	[Config(Name = "description")]
	public string DescriptionKey;

	public string Description
	{
		get 
		{
			// A fresh map is built on every read: parameter "1" gets Unit and "2" gets
			// ValueOneUnit, so Unit 3 and ValueOneUnit 50 fill the key with "3" and "50".
			Dictionary<string, string> paraMap = new Dictionary<string, string>();
			paraMap.Add("1", Unit.ToString());
			paraMap.Add("2", ValueOneUnit.ToString());
			return ScriptLocalization.GetWithPara(DescriptionKey, paraMap, true);
		}
	}
}
