using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A config table kept in its raw form: the header row and each row's cells by internal id.
/// Cells are converted only when read, one column at a time (GetFieldIndex, TryGetRecordField)
/// or one whole row at a time (ConfigParseEx). Rows are listed in ascending internal id order, and
/// the "id" column maps a row's text id to its internal id.
/// </summary>
public class ConfigRawData
{
    public const string ID_COLUMN = "id";

    private ArrayList _headers = new ArrayList();
    private Dictionary<string, int> _columns = new Dictionary<string, int>();
    private Dictionary<int, ArrayList> _rows = new Dictionary<int, ArrayList>();
    private Dictionary<string, int> _idToInternalId = new Dictionary<string, int>();
    private List<int> _internalIds = new List<int>();

    /// <summary>
    /// Takes the table a data file holds ("headers" plus one ArrayList per internal id) and
    /// replaces whatever this held before. The table itself is not changed.
    /// </summary>
    public virtual void Initialize(Hashtable table)
    {
        _headers = new ArrayList();
        _columns.Clear();
        _rows.Clear();
        _idToInternalId.Clear();
        _internalIds.Clear();

        if (table == null)
        {
            Debug.LogError(string.Format("{0}: no table to read", GetType().Name));
            return;
        }
        ArrayList headers = table[ConfigParse.HEADERS] as ArrayList;
        if (headers == null)
        {
            Debug.LogError(string.Format("{0}: the table has no headers", GetType().Name));
            return;
        }
        _headers = headers;
        for (int i = 0; i < headers.Count; i++)
        {
            string name = ConfigParse.ToText(headers[i]);
            if (!_columns.ContainsKey(name))
            {
                _columns.Add(name, i);
            }
        }

        int idColumn = GetFieldIndex(ID_COLUMN);
        foreach (KeyValuePair<long, ArrayList> row in ConfigParse.SortedRows(table))
        {
            int internalId = (int)row.Key;
            if (_rows.ContainsKey(internalId))
            {
                continue;
            }
            _rows.Add(internalId, row.Value);
            _internalIds.Add(internalId);
            if (idColumn >= 0)
            {
                string id = ConfigParse.ToText(ConfigManager.GetRawData(row.Value, idColumn));
                if (id.Length > 0 && !_idToInternalId.ContainsKey(id))
                {
                    _idToInternalId.Add(id, internalId);
                }
            }
        }
    }

    /// <summary>
    /// The internal ids of all rows, ascending. The list is the table's own; do not change it.
    /// </summary>
    public List<int> InternalIds
    {
        get { return _internalIds; }
    }

    protected ArrayList Headers
    {
        get { return _headers; }
    }

    /// <summary>
    /// The position of a column, or -1 when the table has no such column.
    /// </summary>
    public int GetFieldIndex(string key)
    {
        int index;
        if (key != null && _columns.TryGetValue(key, out index))
        {
            return index;
        }
        return -1;
    }

    /// <summary>
    /// Reads one cell converted to type; false when the row or the column does not exist.
    /// </summary>
    public bool TryGetRecordField(Type type, int internalId, int index, out object value)
    {
        value = null;
        ArrayList cells;
        if (index < 0 || !_rows.TryGetValue(internalId, out cells) || index >= cells.Count)
        {
            return false;
        }
        value = ConfigParse.ConvertTo(cells[index], type);
        return true;
    }

    /// <summary>
    /// The internal id of the row whose "id" column holds id, or 0 when there is none.
    /// </summary>
    public int s2i(string id)
    {
        int internalId;
        if (id != null && _idToInternalId.TryGetValue(id, out internalId))
        {
            return internalId;
        }
        return 0;
    }

    public bool Contains(string id)
    {
        return id != null && _idToInternalId.ContainsKey(id);
    }

    public bool Contains(int internalId)
    {
        return _rows.ContainsKey(internalId);
    }

    protected ArrayList GetCells(long internalId)
    {
        ArrayList cells;
        if (internalId < int.MinValue || internalId > int.MaxValue || !_rows.TryGetValue((int)internalId, out cells))
        {
            return null;
        }
        return cells;
    }
}
