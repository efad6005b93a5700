/*
 * A research-tree line segment that tints itself normal or grey through GreyUtility whenever its
 * highlighted flag changes.
 */
using UnityEngine;

public class SlotLine : MonoBehaviour
{
    public Vector2 position;
    /// <summary>
    /// Starts true, so setting true on a new line changes nothing and only setting false greys it.
    /// </summary>
    private bool highLighted = true;

    public override string ToString()
    {
        return position.ToString();
    }

    public bool HighLighted
    {
        get
        {
            return highLighted;
        }
        set
        {
            if (value != highLighted)
            {
                highLighted = value;
                if (highLighted)
                    GreyUtility.Normal(gameObject);
                else
                    GreyUtility.Grey(gameObject); 
            }
        }
    }
}
