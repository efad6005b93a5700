/*
 * Pairs a name and a value; PlayerProfileDetailTableElement passes both to one label row.
 */
using UnityEngine;

public class NameValuePair {
    public string nameKey;
    public string value;


    public NameValuePair(string nameKey, string value)
    {
        this.nameKey = nameKey;
        this.value = value;
    }
}
