/*
 * Shows one reward as a count label and an icon. The icon comes from the item id when that id is
 * positive, and from an image path otherwise.
 */
using UnityEngine;
public class Item2RewardInfo : MonoBehaviour
{
    public class Data
    {
        public long itemid;
        public float count;
        public string image;
    }

    public ItemIconRenderer icon;
    public UILabel enhance;
    public void SeedData(Data d)
    {
        if(null != enhance)
        {
            // The float count prints as is, for example 3 as "x3" and 2.5 as "x2.5".
            enhance.text = "x" + d.count;
        }
        // A zero count hides the label, when a label is set.
        if(d.count==0 && null != enhance)
        {
            enhance.gameObject.SetActive(false);
        }
        if (null != icon)
        {
            if(d.itemid > 0)
            {
                icon.SetData(d.itemid);
            }
            else
            {
                icon.SetData(d.image,string.Empty);
            }           
        }        
    }
}
