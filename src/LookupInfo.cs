/*
 * Read-only record for one lookup entry, with its display name resolved from localization at
 * construction and a placeholder image used for empty values. TryParseLookupType maps the sheet's
 * type text onto the Type enum.
 */
using System;
using UnityEngine;
using I2.Loc;

public class LookupInfo
{
    public enum Type
    {
        /// <summary>
        /// Invalid marks missing or unrecognised type text, distinct from None, which the sheet
        /// states explicitly as "none".
        /// </summary>
        Invalid = -1,
        None = 0,
        Resource = 1,
        UnitClass = 2,
        BuildingClass = 3,
        Property = 4,
    }
    public const string RESOURCE_FOOD = "food";
    public const string RESOURCE_WOOD = "wood";
    public const string RESOURCE_ORE = "ore";
    public const string RESOURCE_SILVER = "silver";
    public const string HERO_XP = "xp";
    public const string PLAYER_CURRENCY = "currency";

    private long _internalID;
    private string _ID;
    private string _name;
    private string _image;
    private LookupInfo.Type _type;
    
    public LookupInfo(int internalID, string ID, LookupInfo.Type type, string locID, string image)
    {
        // The int internal ID is widened to long to match the InternalID property.
        _internalID = internalID;
        _ID = ID;
        _type = type;
        // The name is looked up once and cached: locID "food" reads the key "food_name", and an
        // empty locID gives an empty name.
        _name = (locID == null || locID.Length == 0) ? string.Empty : I2.Loc.ScriptLocalization.Get(locID + "_name");
        _image = (image == null || image.Length == 0) ? "icon_missing" : image;
    }

    public long InternalID
    {
        get { return _internalID; }
    }

    public string ID
    {
        get { return _ID;  }
    }

    public LookupInfo.Type type
    {
        get { return _type;  }
    }

    public string Name
    {
        get { return _name;  }
    }

    public string Image
    {
        get { return _image;  }
    }

    public static LookupInfo.Type TryParseLookupType(string type)
    {
        if (type == null || type.Length <= 0)
            return LookupInfo.Type.Invalid;
        // Matching is exact and case-sensitive, so "Resource" yields Invalid.
        switch (type)
        {
            case "none":
                return LookupInfo.Type.None;
            case "resource":
                return LookupInfo.Type.Resource;
            case "unit_class":
                return LookupInfo.Type.UnitClass;
            case "building_class":
                return LookupInfo.Type.BuildingClass;
            case "property":
                return LookupInfo.Type.Property;
            default:
                return LookupInfo.Type.Invalid;
        }
    }
}
