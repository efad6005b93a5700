/*
 * Renders the equipment bonuses of a scout mail as a table with two bonuses per row. Each
 * Hashtable entry becomes a key and a float value. The list is ordered by the Priority of the
 * property definition that the key resolves to through the local benefit table. Rows are cloned
 * from element into a newly added container, showing names and display strings, and a row with
 * only one entry hides its second column. The container lays the rows out once all are added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;

public class ScoutMailEquipmentComponent : ComponentRenderBase
{
    public UnityEngine.GameObject parent;

    public UnityEngine.GameObject element;

    public UnityEngine.GameObject container;

    private class EquipmentElement
    {
        public string key;

        public float value;

        public EquipmentElement(string key, float value)
        {
            this.key = key;
            this.value = value;
        }
    }

    public override void Init()
    {
        base.Init();

        var _data = this.data as ScoutMailEquipmentComponentData;

        var equipmentTable = _data.equipmentTable;
        var elementList = new List<EquipmentElement>();
        // Keys are benefit short IDs; they are resolved to long IDs and then to property
        // definitions, both for sorting and for display.
        foreach (DictionaryEntry entry in equipmentTable)
        {
            float value = 0f;
            // The value begins at 0 and receives whatever DatabaseTools.UpdateData sets from the
            // entry's string.
            DatabaseTools.UpdateData(entry.Value.ToString(), ref value);
            elementList.Add(new EquipmentElement(entry.Key.ToString(), value));
        }

        //priority
        elementList.Sort(delegate (EquipmentElement x, EquipmentElement y)
        {
            var backendID = DBManager.inst.DB_Local_Benefit.GetLongID(x.key);
            var backendID2 = DBManager.inst.DB_Local_Benefit.GetLongID(y.key);
            var p = ConfigManager.inst.DB_Properties[backendID];
            var p2 = ConfigManager.inst.DB_Properties[backendID2];
            return p.Priority.CompareTo(p2.Priority);
        });

        // Each Init adds a new container clone under parent, and every row goes into it.
        var gameObject = NGUITools.AddChild(this.parent, this.container);

        // i advances by two, so each cloned element holds entries i and i + 1; four entries fill
        // two complete rows.
        for (int i = 0; i < elementList.Count; i += 2)
        {
            var e = NGUITools.AddChild(gameObject, this.element);
            var backendID = DB.DBManager.inst.DB_Local_Benefit.GetLongID(elementList[i].key);
            var p = ConfigManager.inst.DB_Properties[backendID];
            e.transform.Find("key0").GetComponent<UILabel>().text = p.Name;
            e.transform.Find("value0").GetComponent<UILabel>().text = p.ConvertToDisplayString(elementList[i].value, true, true);

            if (i + 1 < elementList.Count)
            {
                var backendID2 = DB.DBManager.inst.DB_Local_Benefit.GetLongID(elementList[i + 1].key);
                var p2 = ConfigManager.inst.DB_Properties[backendID2];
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

public class ScoutMailEquipmentComponentData : IComponentData
{
    public Hashtable equipmentTable;

    public ScoutMailEquipmentComponentData(Hashtable table)
    {
        this.equipmentTable = table;
    }

    public ScoutMailEquipmentComponentData()
    {
    }
}
