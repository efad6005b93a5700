/*
 * Holds one research entry's fixed fields. The name and description are fetched from
 * ScriptLocalization only once, in the constructor, using keys made from the ID plus a suffix.
 * Those stored strings are returned on every later read.
 */
using I2.Loc;

public class Tech : IGameData
{
    private long _internalID;
    private string _id;
    private string _name;
    private string _desc;
    private string _image;
    private int _tier;
    private int _row;
    private int _tree;

    public Tech(long internalID, string ID, string image, int tree, int row, int tier)
    {
        _internalID = internalID;
        _id = ID;
        _image = image;
        _tree = tree;
        _row = row;
        _tier = tier;
        // Static fields are set before any instance constructor runs, so both suffixes are ready
        // here. For example, ID "r1" gives the keys "r1_name" and "r1_discription".
        _name = ScriptLocalization.Get(ID + NameKey, true);
        _desc = ScriptLocalization.Get(ID + DescKey, true);
    }

    private static readonly string NameKey = "_name";
    private static readonly string DescKey = "_discription";

    public long InternalID { get { return _internalID; } }
    public string ID { get { return _id; } }
    public string Name { get { return _name; } }
    public string Desc { get { return _desc; } }
    public string Image { get { return _image; } }
    /// <summary>
    /// Prefixes the image name with the research-icon texture folder.
    /// </summary>
    public string IconPath { get { return "Texture/ResearchIcons/" + Image; } }
    public int tree { get { return _tree; } }
    public int Row { get { return _row; } }
    public int Tier { get { return _tier; } }
}
