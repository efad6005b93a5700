/*
 * Shows a localized type name, looked up as the data name plus "_name", and hides the count label
 * when the count is zero.
 */
using UnityEngine;
using I2.Loc;

public class TypeInfo : MonoBehaviour {
    public class Data {
        public string name;
        public long count;
    }
    public UILabel name;
    public UILabel count;
    
	public void SeedData(Data d) {
		name.text = ScriptLocalization.Get(d.name + "_name");
        if (d.count == 0)
        {
            count.gameObject.SetActive(false);
        }
        else
        {
            count.gameObject.SetActive(true);
            count.text = d.count.ToString();
        }
    }
}
