using System.Collections.Generic;


/// <summary>
/// Static row for one dragon skill group, with flags for where the skill can be used.
/// </summary>
public class ConfigDragonSkillGroupInfo
{
    /// <summary>
    /// Internal identification name. Could be assigned at DBManager.LoadTable
    /// </summary>
    public long internalId;

    /// <summary>
    /// id
    /// </summary>
    [ConfigAttribute(Name = "id")]
    public string ID;

    /// <summary>
    /// type
    /// </summary>
    [ConfigAttribute(Name = "type")]
    public string type;

    /// <summary>
    /// learn_method
    /// </summary>
    [ConfigAttribute(Name = "learn_method")]
    public int learn_method;

    /// <summary>
    /// pve_usable
    /// </summary>
    [ConfigAttribute(Name = "pve_usable")]
    public bool pve_usable;

    /// <summary>
    /// pvp_attack_usable
    /// </summary>
    [ConfigAttribute(Name = "pvp_attack_usable")]
    public bool pvp_attack_usable;

    /// <summary>
    /// defense_usable
    /// </summary>
    [ConfigAttribute(Name = "defense_usable")]
    public bool defense_usable;

    /// <summary>
    /// gather_usable
    /// </summary>
    [ConfigAttribute(Name = "gather_usable")]
    public bool gather_usable;

    /// <summary>
    /// localization_name
    /// </summary>
    [ConfigAttribute(Name = "localization_name")]
    public string localization_name;

    /// <summary>
    /// localization_description
    /// </summary>
    [ConfigAttribute(Name = "localization_description")]
    public string localization_description;

    /// <summary>
    /// image
    /// </summary>
    [ConfigAttribute(Name = "image")]
    public string image;

    /// <summary>
    /// sort
    /// </summary>
    [ConfigAttribute(Name = "sort")]
    public int priority;

    /// <summary>
    /// no_artifact
    /// </summary>
    [ConfigAttribute(Name = "no_artifact")]
    public int no_artifact;

    /// <summary>
    /// Values compared with type, to tell dark skills from light ones.
    /// </summary>
    public static string DARK = "dark";
    public static string LIGHT = "light";
    public string IconPath
    {
        get
        {
            return "Texture/Dragon/Skill/Icon/" + image;
        }
    }

    /// <summary>
    /// Maps a usage name to its flag; any unlisted name, including null, gives false.
    /// </summary>
    public bool CanBeUsedAs(string usability)
    {
        switch (usability)
        {
            case "attack_monster": return pve_usable;
            case "attack":         return pvp_attack_usable;
            case "gather":         return gather_usable;
            case "defend":         return defense_usable;
            default:               return false;
        }
    }

    private static Dictionary<string, int> sortScoreMap;
}
