/*
 * Shows building benefits two to a row. Init turns each Hashtable entry into a BuildingElement by
 * parsing the value into a float. It sorts the list by the Priority of the property found through
 * DB_Local_Benefit.GetLongID, then DB_Properties. It then instantiates the container template
 * under parent and adds one element row per pair, hiding the second column when the count is odd.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using DB;

public class BuildingComponent : ComponentRenderBase
{
    public GameObject parent;
    public GameObject element;
    public GameObject container;

    public override void Init()
    {
        base.Init();
        var _tmpData = data as BuildingComponentData;
        if (null == _tmpData)
        {
            return;
        }

        var _table = _tmpData.buildingTable;
        List<BuildingElement> _list = new List<BuildingElement>();
        if (null == _list)
        {
            return;
        }

        //填充数据
        foreach (DictionaryEntry o in _table)
        {
            // Starts at 0 and is passed by ref so that DatabaseTools.UpdateData can fill it from
            // the string.
            float _val = 0;
            DB.DatabaseTools.UpdateData(o.Value.ToString(), ref _val);
            _list.Add(new BuildingElement(o.Key.ToString(), _val));
        }

        //排序
        _list.Sort((BuildingElement x, BuildingElement y) =>
        {
            string _xString = DBManager.inst.DB_Local_Benefit.GetLongID(x.key);
            string _yString = DBManager.inst.DB_Local_Benefit.GetLongID(y.key);
            var _x = ConfigManager.inst.DB_Properties[_xString];
            var _y = ConfigManager.inst.DB_Properties[_yString];
            return (_x.Priority).CompareTo(_y.Priority);

        });

        //添加到ui上去
        GameObject _skillParent = NGUITools.AddChild(parent, container);
        // Steps by two. For example, 5 entries give rows for i = 0, 2 and 4, and the last row
        // holds only key0 and value0.
        for (int i = 0; i < _list.Count; i += 2)
        {
            GameObject tmpElement = NGUITools.AddChild(_skillParent, element);
            string _tmpString = DBManager.inst.DB_Local_Benefit.GetLongID(_list[i].key);
            var _elementDefinition = ConfigManager.inst.DB_Properties[_tmpString];
           
            //key0
            tmpElement.transform.Find("key0").GetComponent<UILabel>().text = _elementDefinition.Name;
            //value0
            tmpElement.transform.Find("value0").GetComponent<UILabel>().text = _elementDefinition.ConvertToDisplayString(_list[i].value, true, true);

            //判断是否是奇数
            if (i + 1 < _list.Count)
            {
                string _tmpStringtmpString = DBManager.inst.DB_Local_Benefit.GetLongID(_list[i + 1].key);
                var _gravityWelldefinitionInfo = ConfigManager.inst.DB_Properties[_tmpStringtmpString];
                //key1
                tmpElement.transform.Find("key1").GetComponent<UILabel>().text = _gravityWelldefinitionInfo.Name;
                //value1
                tmpElement.transform.Find("value1").GetComponent<UILabel>().text = _gravityWelldefinitionInfo.ConvertToDisplayString(_list[i + 1].value, true, true);
            }
            else
            {
                // With an odd count the last row has no partner, so its second label pair is
                // hidden.
                tmpElement.transform.Find("key1").gameObject.SetActive(false);
                tmpElement.transform.Find("value1").gameObject.SetActive(false);
            }
        }

        // Lays out the rows after all of them exist.
        _skillParent.GetComponent<TableContainer>().ResetPosition();
    }

    /// <summary>
    /// Pairs a short benefit key with its parsed numeric value, for sorting and display.
    /// </summary>
    private class BuildingElement
    {
        public string key;
        public float value;
        public BuildingElement(string key, float value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
//item 数据
public class BuildingComponentData : IComponentData
{
    /// <summary>
    /// Keys are short benefit keys; values are parsed as floats when Init runs.
    /// </summary>
    public Hashtable buildingTable;
    public BuildingComponentData(Hashtable table)
    {
        this.buildingTable = table;
    }
    /// <summary>
    /// Leaves buildingTable null; callers using this constructor must assign the table before Init
    /// runs.
    /// </summary>
    public BuildingComponentData()
    {
    }
}
