/*
 * Shows a level as lit segments by enabling the first value sprites and disabling the rest. For
 * example, 3 with five sprites lights indices 0 to 2, and 0 or less lights none.
 */
using UnityEngine;
using NGUITools = NGUITools_Ext;
public class BarracksGridBar : MonoBehaviour {

    public UISprite[] sprites;

    public void SetValue(int value)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            if (i < value)
            {
                sprites[i].enabled = true;
            }
            else
            {
                sprites[i].enabled = false;
            }
        }
    }
}
