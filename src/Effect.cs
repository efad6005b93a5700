/// <summary>
/// One bonus that a research level or a VIP level gives: a property (from DB_Properties) raised
/// by Modifier, or a privilege (from DB_Privilege) granted. The source tells where it comes from;
/// the hero id and condition narrow whom it applies to (0 and all: everyone).
/// </summary>
public class Effect
{
    public enum SourceType
    {
        None,
        Research,
        VIP,
    }

    public enum ConditionType
    {
        all,
    }

    private int _propertyInternalID;
    private int _privilegeInternalID;
    private float _modifier;
    private SourceType _source;
    private long _sourceInternalID;
    private long _heroID;
    private ConditionType _condition;

    public Effect(int propertyInternalID, int privilegeInternalID, float modifier, SourceType source, long sourceInternalID, long heroID = 0, ConditionType condition = ConditionType.all)
    {
        _propertyInternalID = propertyInternalID;
        _privilegeInternalID = privilegeInternalID;
        _modifier = modifier;
        _source = source;
        _sourceInternalID = sourceInternalID;
        _heroID = heroID;
        _condition = condition;
    }

    public int PropertyInternalID
    {
        get { return _propertyInternalID; }
    }

    public int PrivilegeInternalID
    {
        get { return _privilegeInternalID; }
    }

    public float Modifier
    {
        get { return _modifier; }
    }

    /// <summary>
    /// The raised property, or null for a privilege (or an unknown property).
    /// </summary>
    public PropertyDefinition Property
    {
        get
        {
            if (_propertyInternalID <= 0 || ConfigManager.inst.DB_Properties == null)
            {
                return null;
            }
            return ConfigManager.inst.DB_Properties[_propertyInternalID];
        }
    }

    /// <summary>
    /// The granted privilege, or null for a property bonus (or an unknown privilege).
    /// </summary>
    public PrivilegeInfo Privilege
    {
        get
        {
            if (_privilegeInternalID <= 0 || ConfigManager.inst.DB_Privilege == null)
            {
                return null;
            }
            return ConfigManager.inst.DB_Privilege.GetData(_privilegeInternalID);
        }
    }

    /// <summary>
    /// The localized name of the property or privilege; empty when neither is known.
    /// </summary>
    public string Name
    {
        get
        {
            PropertyDefinition property = Property;
            if (property != null)
            {
                return property.Name;
            }
            PrivilegeInfo privilege = Privilege;
            return privilege != null ? privilege.Name : string.Empty;
        }
    }

    /// <summary>
    /// Modifier written in the property's format: a percentage with one decimal (0.125 gives
    /// "12.5 %" in the invariant culture), seconds ("30s"), a boolean ("True" when above 0), or a
    /// whole number.
    /// </summary>
    public string FormattedModifier
    {
        get
        {
            PropertyDefinition property = Property;
            PropertyDefinition.FormatType format = property != null ? property.Format : PropertyDefinition.FormatType.Integer;
            switch (format)
            {
                case PropertyDefinition.FormatType.Percent:
                    return string.Format("{0:P1}", _modifier);
                case PropertyDefinition.FormatType.Seconds:
                    return string.Format("{0}s", _modifier);
                case PropertyDefinition.FormatType.Boolean:
                    return string.Format("{0}", _modifier > 0f);
                default:
                    return string.Format("{0:0}", _modifier);
            }
        }
    }
}
