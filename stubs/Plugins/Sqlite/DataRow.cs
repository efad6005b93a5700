// Replacement for the SqliteDatabase wrapper library: one row of a query result, column name -> value
// (row["col"], TryGetValue, Keys).
using System.Collections.Generic;

public class DataRow : Dictionary<string, object>
{
}
