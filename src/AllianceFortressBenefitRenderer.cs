/*
 * Fills one fortress benefit entry by setting the title and content labels and loading the named
 * image into the icon texture.
 */
using UnityEngine;

public class AllianceFortressBenefitRenderer : MonoBehaviour 
{
    public UILabel m_Title;
    public UILabel m_Content;
    public UITexture m_Icon;

    public void SetData(string title, string content, string image)
    {
        m_Title.text = title;
        m_Content.text = content;

        BuilderFactory.Instance.HandyBuild(m_Icon, image, null);
    }
}
