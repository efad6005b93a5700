/*
 * Fills one benefit row with the given title and degree text and an icon built from the image
 * path.
 */
using UnityEngine;

public class HeroItemBenefitRenderer : MonoBehaviour
{
    public UILabel m_Title;
    public UILabel m_Degree;
    public UITexture m_Icon;

    public void SetData(string title, string degree, string image)
    {
        m_Title.text = title;
        m_Degree.text = degree;
        BuilderFactory.Instance.HandyBuild(m_Icon, image, null);
    }
}
