/*
 * Fills one resource building row with the building's name, its hourly production and its level.
 */
using UnityEngine;

public class StrongholdInfoResourceItem : MonoBehaviour
{
    public UILabel mResourceName;
    public UILabel mProduction;
    public UILabel mLevel;

    public void SetDetails(string name, int production, int level)
    {
        mResourceName.text = name;
        // mProduction may be unset on rows that have no production column; then only the name and
        // level are written.
        if (mProduction != null)
        {
            mProduction.text = Utils.FormatThousands(production.ToString()) + " / hr";
        }
        mLevel.text = level.ToString();
    }
}
