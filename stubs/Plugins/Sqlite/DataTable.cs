// Replacement for the SqliteDatabase wrapper library: the result of SqliteDatabase.ExecuteQuery
// (the wrapper's own table type, not System.Data's): the rows in query order.
using System.Collections.Generic;

public class DataTable
{
    public List<DataRow> Rows { get; private set; }

    public DataTable()
    {
        Rows = new List<DataRow>();
    }
}
