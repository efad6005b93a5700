/*
 * Writes three preformatted strings into three labels in order, as Show does for each summary
 * panel.
 */
using UnityEngine;

public class StrongholdMainPanelItem : MonoBehaviour 
{
    public UILabel mItem1;
    public UILabel mItem2;
    public UILabel mItem3;

    public void SetDetails(string item1, string item2, string item3)
    {
        mItem1.text = item1;
        mItem2.text = item2;
        mItem3.text = item3;
    }
}
