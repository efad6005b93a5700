using UnityEngine;

/// <summary>
/// One row of the lord's stats: the property's icon and name with the bonus text given; dragging
/// it scrolls the list it sits in.
/// </summary>
public class ItemSkillBenefitSlot : MonoBehaviour
{
    public UITexture icon;
    public UILabel propertyName;
    public UILabel propertyValue;

    public void SetScrollView(UIScrollView scrollView)
    {
        UIDragScrollView drag = GetComponent<UIDragScrollView>();
        if (drag == null)
            drag = gameObject.AddComponent<UIDragScrollView>();
        drag.scrollView = scrollView;
    }

    public void Setup(long propertyInternalId, string valueText)
    {
        PropertyDefinition def = ConfigManager.inst.DB_Properties[propertyInternalId];
        if (propertyName != null)
            propertyName.text = def != null ? def.Name : string.Empty;
        if (propertyValue != null)
            propertyValue.text = valueText;
        if (icon != null && def != null)
            BuilderFactory.Instance.HandyBuild(icon, def.ImagePath, null, true, false);
    }
}
