using UnityEngine;

/// <summary>
/// A three-column row of the stronghold information: a name (or level) and two values, e.g. a
/// stronghold level with its life and attack bonus, or a resource building with its production and
/// level.
/// </summary>
public class BuildInfoResourceStatItem : MonoBehaviour
{
    public UILabel mName;
    public UILabel mValue1;
    public UILabel mValue2;

    public void SetDetails(string name, int value1, long value2)
    {
        if (mName != null)
        {
            mName.text = Utils.XLAT(name);
        }
        if (mValue1 != null)
        {
            mValue1.text = value1 < 0 ? "-" : Utils.FormatThousands(value1.ToString());
        }
        if (mValue2 != null)
        {
            mValue2.text = Utils.FormatThousands(value2.ToString());
        }
    }
}
