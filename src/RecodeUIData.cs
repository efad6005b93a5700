/*
 * Holds one entry of a wonder or tower history: its type, time, and the attacker and defender
 * names, decoded from a server Hashtable. GetContent turns the entry into localized text. It picks
 * a key from the type and from whether the entry belongs to the main wonder, then fills parameter
 * "0" with the attacker and, for the third type, "1" with the defender.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
using DB;


public class RecodeUIData
{
    /// <summary>
    /// These values are matched against the decoded "type" field, and each one selects a pair of
    /// history keys in GetContent.
    /// </summary>
    public const int TYPE_REINFORED = 1;
    public const int TYPE_OCCUPY = 2;
    public const int TYPE_ATTACK_OCCUPY = 3; 

    private int _type;
    private long _time;
    private string _attaker;
    private string _defender;

    private List<string> _attackers = new List<string>();
    private List<string> _defenders = new List<string>();

    public RecodeUIData()
    {

    }
    
    public long Time
    {
        get { return _time; }
        set { _time = value; }
    }
    
    /// <summary>
    /// Chooses between the wonder keys and the miniwonder keys.
    /// </summary>
    public bool IsWonder { get; set; }
    public int Type
    {
        get { return _type; }
        set { _type = value; }
    }

    public string Attacker
    {
        get { return _attaker; }
        set { _attaker = value; }
    }

    public string Defender
    {
        get { return _defender; }
        set { _defender = value; }
    }

    public string Name { get; set; }
    private string GetAttackerName()
    {
        return _attaker;
    }

    private string GetDefenserName()
    {
        return _defender;
    }

    public string GetContent()
    {
        string key = string.Empty;
        Dictionary<string, string> para = new Dictionary<string, string>();
        // Parameter "0" is always the attacker, whatever the type.
        para.Add("0", GetAttackerName());
        switch (_type)
        {
            case TYPE_REINFORED:
                if (IsWonder)
                {
                    key = "throne_history_wonder_assistance";
                }
                else
                {
                    key = "throne_history_miniwonder_assistance";
                }
                break;
            case TYPE_OCCUPY:
                if (IsWonder)
                {
                    key = "throne_history_wonder_occupant";
                }
                else
                {
                    key = "throne_history_miniwonder_occupant";
                }
                break;
            case TYPE_ATTACK_OCCUPY:
                if (IsWonder)
                {
                    key = "throne_history_wonder_battle";
                }
                else
                {
                    key = "throne_history_miniwonder_battle";
                }
                // Only this type needs the defender as a second parameter.
                para.Add("1", GetDefenserName());
                break;
            // Any other type leaves the key empty, while para still carries the attacker.
            default:
                
                break;

        }
        return I2.Loc.ScriptLocalization.GetWithPara(key, para, true);
    }

    public bool Decode(object sources)
    {
        // Returns false only when sources is not a Hashtable. A missing key keeps the field's
        // previous value, and an unparsable type or time becomes 0.
        Hashtable hashSource = sources as Hashtable;
        if (hashSource == null)
        {
            return false;
        }
        string str = string.Empty;
        if (hashSource.ContainsKey("type") && (hashSource["type"] != null))
        {
            str = hashSource["type"].ToString();
            int.TryParse(str, out _type);
        }
        if (hashSource.ContainsKey("time") && (hashSource["time"] != null))
        {
            str = hashSource["time"].ToString();
            long.TryParse(str, out _time);
        }
        _attackers.Clear();
        _defenders.Clear();
        if (hashSource.ContainsKey("atk") && (hashSource["atk"] != null))
        {
            _attaker = hashSource["atk"].ToString();
        }
        if (hashSource.ContainsKey("def") && (hashSource["def"] != null))
        {
            _defender = hashSource["def"].ToString();
        }
        return true;
    }
}
