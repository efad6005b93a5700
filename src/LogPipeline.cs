using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Where the client's logs go: errors and exceptions, with their stack, are appended to
/// client_errors.log under persistentDataPath for reports.
/// </summary>
public static class LogPipeline
{
    const string FILE = "client_errors.log";

    public static void Log(string message, string stackTrace, LogType type)
    {
        if (type != LogType.Error && type != LogType.Exception && type != LogType.Assert)
            return;
        try
        {
            File.AppendAllText(Path.Combine(Application.persistentDataPath, FILE),
                string.Format("{0:u} {1} {2}\n{3}\n", DateTime.UtcNow, type, message, stackTrace));
        }
        catch (IOException)
        {
        }
    }
}
