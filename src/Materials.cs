using System.Collections.Generic;

/// <summary>
/// A material column: item internal ids with the amount needed. The cell is an object keyed by
/// the item internal ids, for example {"3001": 2}.
/// </summary>
public class Materials : ICustomParse
{
    public class MaterialElement
    {
        public long internalID;
        public int amount;
    }

    private List<MaterialElement> _materials = new List<MaterialElement>();

    public void Parse(object content)
    {
        _materials.Clear();
        foreach (KeyValuePair<string, object> entry in Reward.CellEntries(content))
        {
            MaterialElement element = new MaterialElement();
            element.internalID = ConfigParse.ToLong(entry.Key);
            element.amount = (int)ConfigParse.ToLong(entry.Value);
            _materials.Add(element);
        }
    }

    /// <summary>
    /// The materials in ascending item id order. The list is this column's own.
    /// </summary>
    public List<MaterialElement> GetMaterials()
    {
        return _materials;
    }
}
