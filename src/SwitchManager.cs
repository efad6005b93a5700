/*
 * Lazily created singleton that holds feature switches as strings and answers on/off queries. Init
 * replaces the whole set from a Hashtable, Append adds only keys that are not already present, and
 * GetSwitch turns a stored string into a bool.
 */
using System.Collections;
using System.Collections.Generic;

public class SwitchManager
{
    private static SwitchManager _instance;

    private Dictionary<string, string> _switch;    

    public static SwitchManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SwitchManager();
            }
            return _instance;
        }
    }

    public void Init(Hashtable source)
    {
        _switch = new Dictionary<string, string>();
        if (source != null)
        {
            // Null values are skipped. Keys must be strings, because the foreach casts each one to
            // string.
            foreach (string key in source.Keys)
            {
                if (!_switch.ContainsKey(key) && source[key] != null)
                {
                    _switch.Add(key, source[key].ToString());
                }
            }
        }
    }

    public void Append(Hashtable source)
    {
        if (_switch == null)
            _switch = new Dictionary<string, string>();

        if (source != null)
        {
            foreach (string key in source.Keys)
            {
                // A key that already exists keeps its old value; Append never overwrites.
                if (!_switch.ContainsKey(key) && source[key] != null)
                {
                    _switch.Add(key, source[key].ToString());
                }
            }
        }
    }

    /// <summary>
    /// Init or Append must run first, because _switch starts out null. "true" and "false" parse
    /// case-insensitively; otherwise "0" means off and any other string, such as "1" or "yes",
    /// means on. A missing key is off.
    /// </summary>
    public bool GetSwitch(string feathureName)
    {
        bool ret = false;
        if(_switch.ContainsKey(feathureName))
        {
            if (!bool.TryParse(_switch[feathureName], out ret))
            {
                string v = _switch[feathureName];
                if (v == "0")
                    ret = false;
                else
                    ret = true;
            }                
        }
        return ret;
    }
}
