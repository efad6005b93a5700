using UnityEngine;

/// <summary>
/// A row of the stronghold's building list: the building's name and level.
/// </summary>
public class StrongholdBuildingInfoItem : MonoBehaviour
{
    public UILabel mName;
    public UILabel mLevel;

    public void SetDetails(string name, long level)
    {
        if (mName != null)
        {
            mName.text = name ?? string.Empty;
        }
        if (mLevel != null)
        {
            mLevel.text = level.ToString();
        }
    }
}
