/*
 * Lists talent bonuses two to a row. Entries of the talent Hashtable become key and float pairs.
 * These are ordered by the Priority of the matching property definition, found through the benefit
 * table's long ID, then placed into cloned element rows under a new container. Each row shows
 * property names and formatted values in key0/value0 and, while a second entry remains,
 * key1/value1. The container is repositioned once all rows exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using DB;

public class TalentComponent:ComponentRenderBase
{
    public GameObject parent;
    public GameObject element;
    public GameObject container;

    private class TalentElement
    {
        public string key;
        public float value;

        public TalentElement(string key, float value)
        {
            this.key = key;
            this.value = value;
        }
    }

    public override void Init()
    {
        base.Init();

        TalentComponentData _data = data as TalentComponentData;

        Hashtable talentTable = _data.talentTable;
        List<TalentElement> elementList = new List<TalentElement>();
        foreach (DictionaryEntry entry in talentTable)
        {
            float value = 0f;
            // Each value begins at 0, and DatabaseTools.UpdateData fills it from the entry's
            // string through the ref parameter.
            DatabaseTools.UpdateData(entry.Value.ToString(), ref value);
            elementList.Add(new TalentElement(entry.Key.ToString(), value));
        }

        //priority
        elementList.Sort(delegate (TalentElement x, TalentElement y) {
            var backendID = DBManager.inst.DB_Local_Benefit.GetLongID(x.key);
            var backendID2 = DBManager.inst.DB_Local_Benefit.GetLongID(y.key);
            var p = ConfigManager.inst.DB_Properties[backendID];
            var p2 = ConfigManager.inst.DB_Properties[backendID2];
            return p.Priority.CompareTo(p2.Priority);
        });

        UnityEngine.GameObject gameObject = NGUITools.AddChild(parent, container);
        for (int i = 0; i < elementList.Count; i += 2)
        {
            UnityEngine.GameObject e = NGUITools.AddChild(gameObject, element);
            var backendID = DBManager.inst.DB_Local_Benefit.GetLongID(elementList[i].key);
            PropertyDefinition p = ConfigManager.inst.DB_Properties[backendID];
            e.transform.Find("key0").GetComponent<UILabel>().text = p.Name;
            e.transform.Find("value0").GetComponent<UILabel>().text = p.ConvertToDisplayString(elementList[i].value, true, true);

            // With an odd count the final row has one entry, so its second key and value objects
            // are hidden; three entries give two rows, the second half empty.
            if (i + 1 < elementList.Count)
            {
                var backendID2 = DBManager.inst.DB_Local_Benefit.GetLongID(elementList[i + 1].key);
                PropertyDefinition p2 = ConfigManager.inst.DB_Properties[backendID2];
                e.transform.Find("key1").GetComponent<UILabel>().text = p2.Name;
                e.transform.Find("value1").GetComponent<UILabel>().text = p2.ConvertToDisplayString(elementList[i + 1].value, true, true);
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

public class TalentComponentData : IComponentData
{
    public Hashtable talentTable;

    public TalentComponentData(Hashtable table)
    {
        this.talentTable = table;
    }

    public TalentComponentData()
    {
    }
}
