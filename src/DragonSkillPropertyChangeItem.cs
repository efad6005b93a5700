/*
 * One benefit row showing the property name, the current value, the next value and a marker for
 * whether a level-up is possible. SetData takes the property definition from current and falls
 * back to next; a missing side is shown as 0, and if both are null it logs an error and leaves the
 * row unchanged.
 */
using UnityEngine;

public class DragonSkillPropertyChangeItem : MonoBehaviour {

    [SerializeField]
    UILabel _labelPropertyName;
    [SerializeField]
    UILabel _labelCurrentValue;
    [SerializeField]
    GameObject _rootCanLevelUp;
    [SerializeField]
    UILabel _labelNextValue;

    public void SetData(Benefits.BenefitValuePair current, Benefits.BenefitValuePair next,bool canLevelUp)
    {
        if (current == null && next == null)
        {
            Logger.Error("invalid inpout parameter , both null");
            return;
        }
        _rootCanLevelUp.SetActive(canLevelUp);
        PropertyDefinition pd = (current != null) ? current.propertyDefinition : next.propertyDefinition;
        _labelPropertyName.text = pd.Name;
        float currentValue = (current != null) ?  current.value : 0;
        float nextValue = (next != null) ?  next.value : 0;
        _labelCurrentValue.text = pd.ConvertToDisplayString(currentValue, false, true);
        _labelNextValue.text = pd.ConvertToDisplayString(nextValue, false, true);
    }
}
