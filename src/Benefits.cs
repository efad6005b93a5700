using System.Collections.Generic;

/// <summary>
/// A benefit column: property internal ids (see DB_Properties) with their values. The cell is an
/// object whose keys are the property internal ids and whose values are the amounts, for example
/// {"101": 0.05} (a percent property) or {"205": 1000} (a value property).
/// </summary>
public class Benefits : ICustomParse
{
    public class BenefitValuePair
    {
        public long internalID;
        public float value;
        public PropertyDefinition propertyDefinition;

        /// <summary>
        /// The property's format; Invalid when the property is unknown.
        /// </summary>
        public PropertyDefinition.FormatType type
        {
            get { return propertyDefinition != null ? propertyDefinition.Format : PropertyDefinition.FormatType.Invalid; }
        }
    }

    /// <summary>
    /// Values by property internal id (as text), in ascending id order.
    /// </summary>
    public Dictionary<string, float> benefits = new Dictionary<string, float>();

    public void Parse(object content)
    {
        benefits.Clear();
        foreach (KeyValuePair<string, object> entry in Reward.CellEntries(content))
        {
            if (!benefits.ContainsKey(entry.Key))
            {
                benefits.Add(entry.Key, (float)ConfigParse.ToDouble(entry.Value));
            }
        }
    }

    /// <summary>
    /// A new list of the benefits with their property definitions. With sortByPriority the list
    /// follows the properties' priority (then their ids); otherwise ascending property id.
    /// </summary>
    public List<BenefitValuePair> GetBenefitsPairs(bool sortByPriority = true)
    {
        List<BenefitValuePair> pairs = new List<BenefitValuePair>();
        foreach (KeyValuePair<string, float> entry in benefits)
        {
            BenefitValuePair pair = new BenefitValuePair();
            pair.internalID = ConfigParse.ToLong(entry.Key);
            pair.value = entry.Value;
            ConfigProperties properties = ConfigManager.inst.DB_Properties;
            pair.propertyDefinition = properties != null ? properties[pair.internalID] : null;
            pairs.Add(pair);
        }
        if (sortByPriority)
        {
            // List.Sort is not stable, so equal priorities fall back to the id.
            pairs.Sort((a, b) =>
            {
                int pa = a.propertyDefinition != null ? a.propertyDefinition.Priority : int.MaxValue;
                int pb = b.propertyDefinition != null ? b.propertyDefinition.Priority : int.MaxValue;
                return pa != pb ? pa.CompareTo(pb) : a.internalID.CompareTo(b.internalID);
            });
        }
        return pairs;
    }
}
