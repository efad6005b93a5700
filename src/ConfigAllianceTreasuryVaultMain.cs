/*
 * Holds a treasury vault chest row and a table that parses these rows and looks them up by
 * internal id. Type maps the raw _Type code to ChestType: 1 gives Alliance, 2 gives Personal,
 * anything else gives Invalid. LocalChestName passes ChestName to I2 Localization as a term.
 * BuildDB must run before GetData.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// <Main>
/// <id>1000</id>
/// <chest_name>Tyrant's Chest</chest_name>
/// <icon>icon_1</icon>
/// <type>232</type>
/// <duration>3600</duration>
/// <num>20</num>
/// <gold>40</gold>
/// </Main>
/// </summary>
public class AllianceTreasuryVaultMainInfo
{
    public enum ChestType : int
    {
        Invalid = 0,
        Alliance = 1,
        Personal = 2,
    }

    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "chest_name")]
    public string ChestName;
    [ConfigAttribute(Name = "icon")]
    public string Icon;
    [ConfigAttribute(Name = "type")]
    public int _Type;
    [ConfigAttribute(Name = "duration")]
    public int Duration;
    [ConfigAttribute(Name = "num")]
    public int Num;
    [ConfigAttribute(Name = "gold")]
    public long Gold;

    public ChestType Type
    {
        get
        {
            // Example: the sample row's type 232 maps to Invalid.
            switch (_Type)
            {
                case 1: return ChestType.Alliance;
                case 2: return ChestType.Personal;
                default: return ChestType.Invalid;
            }
        }
    }

    public string LocalChestName
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(ChestName, true);
        }
    }
}

public class ConfigAllianceTreasuryVaultMain
{
    private Dictionary<string, AllianceTreasuryVaultMainInfo> m_DataByUniqueID;
    private Dictionary<long, AllianceTreasuryVaultMainInfo> m_DataByInternalID;

    public ConfigAllianceTreasuryVaultMain()
    {
    }

    public void BuildDB(object res)
    {
        // A fresh parser per call; both dictionaries are replaced by the new output.
        ConfigParse parse = new ConfigParse();
        parse.Parse<AllianceTreasuryVaultMainInfo, string>(res as Hashtable, "ID", out m_DataByUniqueID, out m_DataByInternalID);
    }

    /// <summary>
    /// Empties the dictionaries but keeps them, so GetData after Clear returns null and does not
    /// throw.
    /// </summary>
    public void Clear()
    {
        if (m_DataByUniqueID != null)
        {
            m_DataByUniqueID.Clear();
        }
        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
        }
    }

    public AllianceTreasuryVaultMainInfo GetData(long internalId)
    {
        if (m_DataByInternalID.ContainsKey(internalId))
        {
            return m_DataByInternalID[internalId];
        }
        return null;
    }
}
