using System.Collections;

/// <summary>
/// What the anniversary battle replay shows: the attacking dragon and troops and the defending
/// city (name, level, alliance symbol; -1 for none).
/// </summary>
public class AttackShowPara
{
    public DB.DragonInfo dragon;
    public Hashtable troops;
    public string targetName;
    public int targetLevel;
    public int targetAllianceCode;
}
