/*
 * Sets a hospital row's troop name, and its count formatted through Utils.FormatThousands.
 */
using UnityEngine;

public class StrongholdInfoHospitalItem : MonoBehaviour
{
    public UILabel mTroopName;
    public UILabel mTroopCount;

    public void SetDetails(string troopName, long troopCount)
    {
        mTroopName.text = troopName;
        mTroopCount.text = Utils.FormatThousands(troopCount.ToString());
    }
}
