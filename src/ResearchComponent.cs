/*
 * Shows research bonuses as a two-column table. The Hashtable in ResearchComponentData maps short
 * benefit keys to values, and Init turns each entry into a key and a float. It sorts them by the
 * Priority of the property definition reached through the benefit's long ID. It then clones one
 * element row per pair of entries under a fresh container, filling key0/value0 and key1/value1
 * with the property name and its display string, and repositions the container at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;

public class ResearchComponent : ComponentRenderBase
{
	public UnityEngine.GameObject parent;
	public UnityEngine.GameObject element;
	public UnityEngine.GameObject container;

	private class ReaearchElement
	{
		public string key;
		public float value;
		
		public ReaearchElement(string key, float value)
		{
			this.key = key;
			this.value = value;
		}
	}

	public override void Init ()
	{
		base.Init ();

		ResearchComponentData _data = data as ResearchComponentData;
		
		Hashtable researchTable = _data.researchTable;
		List<ReaearchElement> elementList = new List<ReaearchElement>();
		foreach (DictionaryEntry entry in researchTable)
		{
			float value = 0f;
			// The value starts at 0 and keeps whatever DatabaseTools.UpdateData writes into it
			// from the entry's string.
			DatabaseTools.UpdateData (entry.Value.ToString (), ref value);
			elementList.Add(new ReaearchElement(entry.Key.ToString(), value));
		}

		//priority
		elementList.Sort(delegate(ReaearchElement x, ReaearchElement y) {
			string backendID = DBManager.inst.DB_Local_Benefit.GetLongID (x.key);
			string backendID2 = DBManager.inst.DB_Local_Benefit.GetLongID (y.key);
			PropertyDefinition p = ConfigManager.inst.DB_Properties[backendID];
			PropertyDefinition p2 = ConfigManager.inst.DB_Properties[backendID2];
			return p.Priority.CompareTo(p2.Priority);
		});

		UnityEngine.GameObject gameObject = NGUITools.AddChild (parent, container);
		// Two entries per row: five entries give rows at i = 0, 2 and 4, and the last row has only
		// its first column filled.
		for (int i = 0; i < elementList.Count; i+=2)
		{
			UnityEngine.GameObject e = NGUITools.AddChild(gameObject,element);
			string backendID = DBManager.inst.DB_Local_Benefit.GetLongID (elementList[i].key);
			PropertyDefinition p = ConfigManager.inst.DB_Properties[backendID];
			e.transform.Find("key0").GetComponent<UILabel>().text = p.Name;
			e.transform.Find("value0").GetComponent<UILabel>().text = p.ConvertToDisplayString (elementList[i].value, true, true);

			if( i + 1 < elementList.Count)
			{
				string backendID2 = DBManager.inst.DB_Local_Benefit.GetLongID (elementList[i+1].key);
				PropertyDefinition p2 = ConfigManager.inst.DB_Properties[backendID2];
				e.transform.Find("key1").GetComponent<UILabel>().text = p2.Name;
				e.transform.Find("value1").GetComponent<UILabel>().text = p2.ConvertToDisplayString (elementList[i+1].value, true, true);
			}
			else
			{
				e.transform.Find("key1").gameObject.SetActive(false);
				e.transform.Find("value1").gameObject.SetActive(false);
			}
		}
		gameObject.GetComponent<TableContainer>().ResetPosition();
	}
}

public class ResearchComponentData : IComponentData
{
	public Hashtable researchTable;

	public ResearchComponentData(Hashtable table)
	{
		this.researchTable = table;
	}

	public ResearchComponentData()
	{
	}
}
