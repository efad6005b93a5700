/*
 * Plays the result of one wish: the gained amount, a critical multiplier and the resource icon.
 * SetData formats gain and critical with thousands grouping, shows the multiplier only when
 * critical is above 1, and picks the icon by type. OnFinished destroys the whole object.
 */
using UnityEngine;

public class WishWellAnimController : MonoBehaviour
{
    public UILabel m_Quantity;
    public UILabel m_Critical;
    public UITexture m_Icon;

    public void SetData(string type, long gain, long critical)
    {
        string quantity = Utils.FormatThousands(gain.ToString());
        string criticalScale = Utils.FormatThousands(critical.ToString());
        m_Quantity.text = quantity;
        // The multiplier is prefixed with x, so a critical of 3 reads x3.
        m_Critical.text = "x" + criticalScale;
        // A critical of 1 or less hides the multiplier label.
        m_Critical.gameObject.SetActive(critical > 1);
        SetTexture(type);
    }

    public void OnFinished()
    {
        Destroy(gameObject);
    }

    private void SetTexture(string type)
    {
        // Only food, wood, ore, silver and steel set an icon. Any other type leaves the texture
        // unchanged, including the empty category that WishWellPayload returns when no gain was
        // reported.
        switch(type)
        {
            case "food":
                BuilderFactory.Instance.HandyBuild(
                    m_Icon,
                    "Texture/BuildingConstruction/food_icon",
                    null,
                    true,
                    false);
                break;
            case "wood":
                BuilderFactory.Instance.HandyBuild(
                    m_Icon,
                    "Texture/BuildingConstruction/wood_icon",
                    null,
                    true,
                    false);
                break;
            case "ore":
                BuilderFactory.Instance.HandyBuild(
                    m_Icon,
                    "Texture/BuildingConstruction/ore_icon",
                    null,
                    true,
                    false);
                break;
            case "silver":
                BuilderFactory.Instance.HandyBuild(
                    m_Icon,
                    "Texture/BuildingConstruction/silver_icon",
                    null,
                    true,
                    false);
                break;
            case "steel":
                BuilderFactory.Instance.HandyBuild(
                    m_Icon,
                    "Texture/BuildingConstruction/steel_icon",
                    null,
                    true,
                    false);
                break;
        }
    }
}
