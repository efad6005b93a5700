/// <summary>
/// Plain data holders: `LinkerPara` pairs a class-name string with a content string, and each
/// subclass of the empty `LPBase` carries the fields for one kind of target. Those kinds are a
/// dialog, a building zone, a march, a tile position, several focus targets, an upgrade level and a
/// named generic target. Only `LPFocusPlot` and `LPUpgrade` add logic: typed integer views over
/// fields stored as strings.
/// </summary>
public class LinkerPara
{
    public string classname;
    public string content;
}

public class LPBase 
{
}

public class LPDialog : LPBase
{
    public string dType;
    public string dParaClassName;
    public string dPara;
}

public class LPBuild:LPBase
{
    public int zone;
    public string buildingType;
}

public class LPTroop:LPBase
{
    public long marchId;
}
public class LPTile : LPBase
{
    public long k;
    public long x;
    public long y;

    public bool circle;
}
public class LPFocusPlot:LPBase
{
    public string zone;
    public string buildingType;

    /// <summary>
    /// Parses the stored string, so "3" gives 3 while an empty or non-numeric string gives 0; the
    /// setter writes back the decimal text.
    /// </summary>
    public int Zone
    {
        get {
            int z = 0;
            int.TryParse(zone, out z);
            return z;
        }
        set {
            zone = value.ToString();
        }
    }
}
public class LPFocusBuilding:LPBase
{
    public string buildingType;
    public string titleId;
}
public class LPFocusSpecificBuilding:LPBase
{
    public long id;
}
public class LPFocusConstantBuilding:LPBase
{
    public string buildingType;
    public int index;
}
public class LPFocusButton:LPBase
{
    public string buttonName;
    public int fromback;
}
public class LPFocusBlock : LPBase
{
    public int blockid;
}
public class LPUpgrade : LPBase
{
    public string buildingType;
    public string tarlvl;

    /// <summary>
    /// Same string-backed scheme as `LPFocusPlot.Zone`: "12" reads as 12, anything unparseable as
    /// 0, and assignment stores the number's text.
    /// </summary>
    public int TarLvl
    {
        get {
            int n = 0;
            int.TryParse(tarlvl, out n);
            return n;
        }
        set {
            tarlvl = value.ToString();
        }
    }
}

public class LPFocusGeneric : LPBase
{
    public string targetName;
}
