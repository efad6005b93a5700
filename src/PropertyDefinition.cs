/*
 * Describes how one benefit property is named, pictured and formatted, and turns raw values into
 * display strings according to its FormatType. Its values do not change after construction, except
 * the subproperty ID list, which AddSubproperty grows and Subproperties resolves lazily against
 * ConfigManager.inst.DB_Properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class PropertyDefinition
{
    public enum FormatType
    {
        Invalid = 0,
        Integer,
        Percent,
        Seconds,
        Boolean,
    }

    private long _internalID;
    private string _id;
    private string _targetImage;

    private string _image;
    private FormatType _format;
    private bool _negative;
    private int _priority;
    private string _short_key;
    private string _category;
    private static readonly string NameKey = "_name";
    private string _nameKey = string.Empty;

    private List<int> _subpropertyInternalIDs = new List<int>();
    private List<PropertyDefinition> _subpropertyDefinitions = new List<PropertyDefinition>();

    /// <summary>
    /// The localization key gets _name appended, so abc gives abc_name, which Name later looks up.
    /// </summary>
    public PropertyDefinition(long internalID, string id, FormatType format, string localizationKey, string targetImage, string image, bool negative, int priority, string shortKey, string category)
    {
        _internalID = internalID;
        _id = id;
        _format = format;
        _nameKey = localizationKey + NameKey;
        _targetImage = targetImage;
        _image = image;
        _negative = negative;
        _priority = priority;
        _short_key = shortKey;
        _category = category;
    }

    /// <summary>
    /// Matches the enum names without regard to case, so percent gives Percent; null, empty text,
    /// unknown text and Invalid itself all give Invalid.
    /// </summary>
    public static FormatType ParseFormatType(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return FormatType.Invalid;
        }
        if (value.Equals(FormatType.Percent.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return FormatType.Percent;
        }
        if (value.Equals(FormatType.Integer.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return FormatType.Integer;
        }
        if (value.Equals(FormatType.Seconds.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return FormatType.Seconds;
        }
        if (value.Equals(FormatType.Boolean.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return FormatType.Boolean;
        }
        return FormatType.Invalid;
    }

    /// <summary>
    /// Values of 0 or more get a plus, so zero shows as +0, and setColor wraps the result in the
    /// [00ff00] tag and its [-] closer. Integer casts to long before grouping thousands, but prints
    /// the raw double when not grouping, so 1234.5 shows as 1234.5. Percent uses P2, which
    /// multiplies by 100 (0.125 gives 12.50 with a percent sign), and 0 prints 0%. Seconds, Boolean
    /// and Invalid give an empty value, leaving only the sign and tags.
    /// </summary>
    public string ConvertToDisplayString(double value, bool setColor = true, bool formatThousand = true)
    {
        string preString =  string.Empty;
        if (setColor)
        {
            preString = value >= 0 ? "[00ff00]+" : "[00ff00]";
        }
        else
        {
            preString = value >= 0 ? "+" : string.Empty;
        }
        
        string valueString = string.Empty;
        
        switch (_format)
        {
            case FormatType.Integer:
                if (formatThousand)
                {
                    valueString = Utils.FormatThousands(((long)value).ToString());
                }
                else
                {
                    valueString = value.ToString();
                }
                break;
            case FormatType.Percent:
                //multipled 100 in string format
                valueString = value != 0 ? string.Format("{0:P2}", value) : "0%";
                break;
        }
        string tmpEndColor = setColor ? "[-]" : string.Empty;
        return preString + valueString + tmpEndColor;
    }
    /// <summary>
    /// Adds no sign; Integer casts to int here, so the grouped value truncates toward zero.
    /// </summary>
    public string ConvertToDisplayStringWithoutPreString(double value, bool setColor = true, bool formatThousand = true, bool isRed = true)
    {
        string preString = isRed ? "[00ff00]" : "[00ff00]";
        string valueString = string.Empty;

        switch (_format)
        {
            case FormatType.Integer:
                if (formatThousand)
                {
                    valueString = Utils.FormatThousands(((int)value).ToString());
                }
                else
                {
                    valueString = value.ToString();
                }
                break;
            case FormatType.Percent:
                //multipled 100 in string format
                valueString = value != 0 ? string.Format("{0:P2}", value) : "0%";
                break;
        }
        return preString + valueString + "[-]";
    }


    /// <summary>
    /// Returns the plain value with neither sign nor color. Integer always casts to int, so -2.7
    /// gives -2, and formats other than Integer and Percent give an empty string.
    /// </summary>
    public string ConvertToDisplayStringValue(double value, bool formatThousand = true)
    {
        string valueString = string.Empty;

        switch (_format)
        {
            case FormatType.Integer:
                if (formatThousand)
                {
                    valueString = Utils.FormatThousands(((int)value).ToString());
                }
                else
                {
                    valueString = ((int)value).ToString();
                }
                break;
            case FormatType.Percent:
                //multipled 100 in string format
                valueString = value != 0 ? string.Format("{0:P2}", value) : "0%";
                break;
        }
        return valueString;
    }

    public string ShortKey
    {
        get
        {
            return _short_key;
        }
    }

    // Read-only properties
    public long InternalID
    {
        get { return _internalID; }
    }

    public string ID
    {
        get
        {
            return _id;
        }
    }

    public string Name
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(_nameKey);
        }
    }

    public string TargetImage
    {
        get
        {
            return _targetImage;
        }
    }

    public bool IsNegative
    {
        get
        {
            return _negative;
        }
    }
    /// <summary>
    /// Image puts ui_ in front of the stored name, while ImagePath puts the name under
    /// Texture/Benefits/.
    /// </summary>
    public string Image
    {
        get
        {
            return "ui_" + _image;
        }
    }

    public string ImagePath
    {
        get
        {
            return "Texture/Benefits/"+ _image;
        }
    }

    public FormatType Format
    {
        get
        {
            return _format;
        }
    }

    public int Priority
    {
        get
        {
            return _priority;
        }
    }

    public string Category
    {
        get
        {
            return _category;
        }
    }

    /// <summary>
    /// IDs of 0 or less, and IDs already listed, are ignored.
    /// </summary>
    public void AddSubproperty(int propertyInternalID)
    {
        if (propertyInternalID > 0 && !_subpropertyInternalIDs.Contains(propertyInternalID))
        {
            _subpropertyInternalIDs.Add(propertyInternalID);
        }
    }

    public ReadOnlyCollection<PropertyDefinition> Subproperties
    {
        get
        {
            // Rebuilds when the resolved count differs from the ID count. IDs missing from
            // DB_Properties are skipped, which keeps the counts unequal and makes every later read
            // rebuild. The returned wrapper is read-only but shows later rebuilds of the same
            // list.
            if (_subpropertyInternalIDs.Count > 0 && _subpropertyInternalIDs.Count != _subpropertyDefinitions.Count)
            {
                _subpropertyDefinitions.Clear();
                for (int i = 0; i < _subpropertyInternalIDs.Count; i++)
                {
                    if (ConfigManager.inst.DB_Properties.Contains(_subpropertyInternalIDs[i]))
                    {
                        _subpropertyDefinitions.Add(ConfigManager.inst.DB_Properties[_subpropertyInternalIDs[i]]);
                    }
                }
            }
            return _subpropertyDefinitions.AsReadOnly();
        }
    }

}
