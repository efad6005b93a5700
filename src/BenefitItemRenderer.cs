/*
 * Renders one benefit row: a formatted value, the property name, and an icon. With a separate
 * valueLabel, the value and the tinted name go to two labels. Without it, both are joined into
 * m_Label and tinted as one string.
 */
using UnityEngine;

public class BenefitItemRenderer : MonoBehaviour
{
    /// <summary>
    /// Defaults to true, so the icon path is TEXTURE_PATH plus the property's TargetImage. A caller
    /// sets UseTargetImage to false to load prop.ImagePath instead.
    /// </summary>
    private bool useTargetImage = true;

    public const string TEXTURE_PATH = "Texture/Benefits/";

    public static Color32 INCR_COLOR = new Color32(75, 155, 23, 0xff);
    public static Color32 DECR_COLOR = new Color32(0xff, 0, 0, 0xff);
    public static Color32 DESC_COLOR = new Color32(152, 152, 152, 152);

    public UITexture m_Icon;
    public UILabel m_Label;
    public UILabel valueLabel;

    public void SetData(double value, PropertyDefinition prop, bool reverseColor, Color32 positive, Color32 negative, Color32 tint)
    {
        if (valueLabel != null)
        {
            valueLabel.text = Utils.GetBenefitDescription(prop.Format, value, reverseColor, positive, negative);
            m_Label.text = Utils.GetColoredString(prop.Name, tint);
        }
        else
        {
            string style = Utils.GetBenefitDescription(prop.Format, value, reverseColor, positive, negative) + " " + prop.Name;
            m_Label.text = Utils.GetColoredString(style, tint);
        }
        if (useTargetImage)
        {
            BuilderFactory.Instance.HandyBuild(m_Icon, TEXTURE_PATH + prop.TargetImage, null);
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(m_Icon, prop.ImagePath, null);
        }
    }

    public bool UseTargetImage
    {
        set
        {
            useTargetImage = value;
        }
    }
}
