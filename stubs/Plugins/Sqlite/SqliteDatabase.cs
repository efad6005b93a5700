// Replacement for the SqliteDatabase wrapper library (new SqliteDatabase(file), Setup, ExecuteQuery,
// ExecuteNonQuery), handed on to Microsoft.Data.Sqlite. The database file lives under
// Application.persistentDataPath (a rooted path is used as it is). A query answers with the wrapper's
// own DataTable of DataRows (column name -> value): INTEGER values come back as int (long when they do
// not fit an int), REAL as double, TEXT as string, BLOB as byte[], NULL as null.
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class SqliteDatabase
{
    private readonly string _connectionString;

    /// <summary>Readies the SQLite engine (loads it by opening a database in memory); call once at start.</summary>
    public static void Setup()
    {
        using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:"))
        {
            connection.Open();
        }
    }

    public SqliteDatabase(string dbName)
    {
        string path = Path.IsPathRooted(dbName) ? dbName : Path.Combine(Application.persistentDataPath, dbName);
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        _connectionString = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
    }

    /// <summary>Runs a statement that returns no rows (CREATE, INSERT, UPDATE, DELETE, DROP).</summary>
    public void ExecuteNonQuery(string query)
    {
        using (SqliteConnection connection = new SqliteConnection(_connectionString))
        {
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Runs a SELECT and returns all its rows.</summary>
    public DataTable ExecuteQuery(string query)
    {
        DataTable table = new DataTable();
        using (SqliteConnection connection = new SqliteConnection(_connectionString))
        {
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DataRow row = new DataRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = ToValue(reader.GetValue(i));
                        }
                        table.Rows.Add(row);
                    }
                }
            }
        }
        return table;
    }

    private static object ToValue(object value)
    {
        if (value is System.DBNull)
        {
            return null;
        }
        if (value is long whole && whole >= int.MinValue && whole <= int.MaxValue)
        {
            return (int)whole;
        }
        return value;
    }
}
