/// <summary>
/// A config column type that reads its own cell. ConfigParse creates the column's CustomType and
/// hands it the raw cell (a Hashtable, ArrayList, string or number, as the data file holds it).
/// </summary>
public interface ICustomParse
{
    void Parse(object content);
}
