/*
 * Describes visual effect rows and indexes them by table id and by internal id.
 * ConfigEffect.BuildDB logs an error and returns when res is not a Hashtable, leaving any earlier
 * dictionaries in place. Otherwise it parses the rows with one ConfigParse kept as a field.
 * GetOffSet turns the offset text into a Vector3.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Config;

public class EffectInfo
{
    public enum EffectTarget
    {
        SOURCE,
        TARGET
    }

	public long   internalId = 0;//缩小运行时同一引擎计算出来的

	[Config(Name="id")]
	public string ID;

	[Config(Name="effecttarget")]
	public string effectTarget;

	[Config(Name="offset")]
	public string offset;

	[Config(Name="lookattarget")]
	public int lookatTarget;

    [Config(Name = "duration")]
    public float duration;

	[Config(Name = "speedscale")]
	public float speedScale;

	[Config(Name="fxname")]
	public string fxName;

	public Vector3 GetOffSet()
	{
		// Empty parts are dropped, so later numbers shift left: "1,,2" fills x and y from "1" and
		// "2" and leaves z at 0. Any parts after the third are ignored.
		string[] strs = offset.Split(new string[]{","},System.StringSplitOptions.RemoveEmptyEntries);
	     float[] values = new float[3];
        for(int i = 0; i < 3; i++)
        {
            if (i < strs.Length)
            {
				DB.DatabaseTools.UpdateData(strs[i],ref values[i]);
            }
            else
            {
               values[i] = 0;
            }         
        }

		return new Vector3(values[0],values[1],values[2]);

	}


}

public class ConfigEffect
{
	private Dictionary<string,EffectInfo> _effectDatas;
	private Dictionary<long,EffectInfo> _internalEffectDatas;
	private ConfigParse parse = new ConfigParse();
	
    public ConfigEffect() { }


    /// <param name="res">hashtable</param>
    public void BuildDB(object res)
    {
        Hashtable hashtable = res as Hashtable;
        if (hashtable == null)
        {
			D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }
        
		parse.Parse<EffectInfo, string>(hashtable, "ID", out _effectDatas,out _internalEffectDatas);
    }
	
	public EffectInfo GetEffectInfoByInternalID(long internalID)
	{
		EffectInfo result = null;
		// TryGetValue leaves result null for a missing id. BuildDB must have succeeded first,
		// since the dictionary is not checked for null.
		_internalEffectDatas.TryGetValue(internalID,out result);
		return result;
	}
	
    public void Clear()
    {
		if(_effectDatas != null)
		{
			_effectDatas.Clear();
		}
		if(_internalEffectDatas != null)
		{
			_internalEffectDatas.Clear();
		}
    }
}
