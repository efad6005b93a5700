/*
 * Junction marker for the research tree that shows exactly one of two sprites: On when Enable is
 * set true, and Off otherwise.
 */
using UnityEngine;

public class SlotCircle : MonoBehaviour
{
    public Vector2 position;
    public UISprite On;
    public UISprite Off;

    public override string ToString()
    {
        return position.ToString();
    }

    public bool Enable
    {
        set
        {
            if (value)
            {
                On.enabled = true;
                Off.enabled = false;
            }
            else
            {
                On.enabled = false;
                Off.enabled = true;
            }
        }
    }
}
