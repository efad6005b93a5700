/*
 * Draws one benefit row in the PVP comparison: the property name, this side's value, and an up or
 * down marker with a matching text color.
 */
using UnityEngine;

public class DragonKnightPVPBenefitRenderer : MonoBehaviour 
{
    public UILabel m_BenefitName;
    public UILabel m_BenefitValue;


    public GameObject Up;
    public GameObject Down;

    public void SetData(PropertyDefinition property, float source, float target)
    {
        // A non-negative source counts as up when it exceeds the target: 10 against 5 is up. A
        // negative source flips the test: -10 against -5 is also up. Equal values turn on neither
        // marker and use the third color.
        bool upDirection = source < 0 ? source < target : source > target;
        bool downDirection = source < 0 ? source > target : source < target;

        Up.SetActive(upDirection);
        Down.SetActive(downDirection);
        
        m_BenefitName.text = property.Name;
        // Only this side's value is shown. The target value only decides the direction.
        m_BenefitValue.text = Utils.GetBenefitValueString(property.Format, source);
        
        if(upDirection)
        {
            m_BenefitValue.color = new Color32(0x43, 0xE0, 0x24, 0xFF);
        }
        else if(downDirection)
        {
            m_BenefitValue.color = new Color32(0xFF, 0x26, 0x10, 0xFF);
        }
        else
        {
            m_BenefitValue.color = new Color32(0xCF, 0xCF, 0xCF, 0xFF);
        }
    }
}
