using UnityEngine;

/// <summary>
/// The pointing hint shown over a world-map object (a tile, a touch-circle button). Init picks
/// which of its looks (child objects "0", "1", ...) shows.
/// </summary>
public class HintPrefab : MonoBehaviour
{
    public GameObject[] Styles;

    int m_Style;

    public int Style
    {
        get { return m_Style; }
    }

    public void Init(int style)
    {
        m_Style = style;
        if (Styles == null)
        {
            return;
        }
        for (int i = 0; i < Styles.Length; i++)
        {
            if (Styles[i] != null)
            {
                Styles[i].SetActive(i == style);
            }
        }
    }
}
