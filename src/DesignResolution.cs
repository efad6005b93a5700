/*
 * Scales this object once, in Awake, so UI laid out for a 1920 by 1080 ratio fits narrower
 * screens.
 */
using UnityEngine;

public class DesignResolution : MonoBehaviour
{
    private const float DEFAULT_DESIGN_RATIO = 1920F / 1080F;

    private float m_DesignResolutionRatio = DEFAULT_DESIGN_RATIO;

    private void Awake()
    {
        AdjustResolution();
    }

    private void AdjustResolution()
    {
        // Example: a 1024x768 screen has ratio 1.333, and 1.333 / 1.778 gives a scale of 0.75.
        // Screens as wide as the design ratio or wider keep scale 1.
        float screenRatio = Screen.width * 1f / Screen.height;
        float scaleFactor = screenRatio / m_DesignResolutionRatio;

        //按窗口高度等比压缩横向分辨率 width1 / width2 = height1 / height2 ,当前高度分辨率height1为设计时ui高度
        if( screenRatio >= m_DesignResolutionRatio)     //use width1 = width2
        {
            scaleFactor = 1;
        }
        if (scaleFactor != transform.localScale.x || scaleFactor != transform.localScale.y)
        {
            gameObject.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }
    }
}
