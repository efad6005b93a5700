/*
 * Lazily created singleton that holds two flag tables filled by Parse: a set of selectable flag
 * ids, and a mapping from a source flag to the flag to show instead. ContainsSelectFlag checks the
 * set. GetMappedFlag looks up the mapping and returns its input unchanged when there is no entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

public class WonderFlagManager {
    private static WonderFlagManager _instance;
    
    /// <summary>
    /// Used as a set, with each key mapped to itself.
    /// </summary>
    private Dictionary<int, int> _selection = new Dictionary<int, int>();
    private Dictionary<long, int> _mapping = new Dictionary<long, int>();

    public static WonderFlagManager Instance {
        get {
            if(_instance == null) {
                _instance = new WonderFlagManager();
            }

            return _instance;
        }
    }

    public bool ContainsSelectFlag(int flag) {
        return _selection.ContainsKey(flag);
    }

    /// <summary>
    /// With see_flag {"12": "3"}, GetMappedFlag(12) returns 3 and GetMappedFlag(5) returns 5.
    /// </summary>
    public long GetMappedFlag(long flag) {
        int mappedFlag;
        if(_mapping.TryGetValue(flag, out mappedFlag)) {
            return mappedFlag;
        }

        return flag;
    }

    public void Parse(object orgData) {
        // Clearing first means that null or non-Hashtable input leaves both tables empty.
        Clear();
        
        Hashtable hash = orgData as Hashtable;
        if(hash == null) {
            return;
        }

        Hashtable orgSelectionData = hash["select_flag"] as Hashtable;
        if(orgSelectionData != null) {
            ArrayList flagArr = orgSelectionData["flag"] as ArrayList;
            if(flagArr != null) {
                for(int i = 0; i < flagArr.Count; ++i) {
                    int flag = 0;
                    // Values that don't parse as Int32 are skipped, and duplicates collapse into
                    // one entry.
                    if(Int32.TryParse(flagArr[i].ToString(), out flag)) {
                        _selection[flag] = flag;
                    }
                }
            }
        }

        Hashtable orgMappingData = hash["see_flag"] as Hashtable;
        if(orgMappingData != null) {
            Hashtable flagHash = orgMappingData["flag"] as Hashtable;
            if(flagHash != null) {
                var enumerator = flagHash.GetEnumerator();
                while(enumerator.MoveNext()) {
                    long sourceFlag = 0;
                    int flag = 0;
                    // An entry is kept only when both its key and its value parse, and a later key
                    // that parses to the same number overwrites the earlier one.
                    if(Int64.TryParse(enumerator.Key.ToString(), out sourceFlag) &&
                        Int32.TryParse(enumerator.Value.ToString(), out flag)) {
                        _mapping[sourceFlag] = flag;
                    }
                }
            }
        }
    }

    public void Clear() {
        _selection.Clear();
        _mapping.Clear();
    }
}
