using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A raw config table whose rows become TInfo objects on first use: Get builds the row from its
/// cells the way ConfigParse does and keeps it, so later calls return the same object. The row's
/// internalId field is left to the caller.
/// </summary>
public class ConfigParseEx<TInfo> : ConfigRawData
{
    private ConfigParse _parse = new ConfigParse();
    private List<ConfigParse.ColumnBinding> _bindings;
    private Dictionary<long, TInfo> _built = new Dictionary<long, TInfo>();

    public override void Initialize(Hashtable table)
    {
        base.Initialize(table);
        _built.Clear();
        _bindings = ConfigParse.Bind(typeof(TInfo), Headers);
    }

    /// <summary>
    /// The row of that internal id, or the default (null) when the table has none.
    /// </summary>
    public TInfo Get(long internalId)
    {
        TInfo info;
        if (_built.TryGetValue(internalId, out info))
        {
            return info;
        }
        ArrayList cells = GetCells(internalId);
        if (cells == null || _bindings == null)
        {
            return default(TInfo);
        }
        info = (TInfo)_parse.CreateRow(typeof(TInfo), _bindings, cells);
        _built.Add(internalId, info);
        return info;
    }
}
