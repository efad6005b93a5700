using System;
using UnityEngine;

/// <summary>
/// The server's clock as the client sees it. SetServerTime fixes it at a server time (seconds);
/// from then on it runs with the engine's real time. Between StartSyncTime and StopSyncTime every
/// server reply's "time" (ms) sets it again. Before the first server time it shows the device's UTC
/// clock.
/// </summary>
public class NetServerTime
{
    private const int SECONDS_PER_DAY = 86400;

    private static NetServerTime _inst;

    private bool _hasServerTime;
    private double _serverTimeAtSet;
    private float _realtimeAtSet;
    private bool _syncing;

    public static NetServerTime inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new NetServerTime();
            }
            return _inst;
        }
    }

    /// <summary>
    /// Server time now, in seconds with fraction.
    /// </summary>
    public double UpdateTime
    {
        get
        {
            if (!_hasServerTime)
            {
                return LocalSeconds();
            }
            return _serverTimeAtSet + (Time.realtimeSinceStartup - _realtimeAtSet);
        }
    }

    /// <summary>
    /// Server time now, in whole seconds.
    /// </summary>
    public int ServerTimestamp
    {
        get { return (int)UpdateTime; }
    }

    /// <summary>
    /// The device's own UTC clock, in whole seconds.
    /// </summary>
    public long LocalTimestamp
    {
        get { return (long)LocalSeconds(); }
    }

    public void SetServerTime(double seconds)
    {
        _serverTimeAtSet = seconds;
        _realtimeAtSet = Time.realtimeSinceStartup;
        _hasServerTime = true;
    }

    public void StartSyncTime()
    {
        _syncing = true;
    }

    /// <summary>
    /// Stops following replies; the clock keeps running from the last server time.
    /// </summary>
    public void StopSyncTime()
    {
        _syncing = false;
    }

    /// <summary>
    /// A server reply's time in milliseconds.
    /// </summary>
    public void OnServerTime(long milliseconds)
    {
        if (_syncing && milliseconds > 0)
        {
            SetServerTime(milliseconds / 1000d);
        }
    }

    /// <summary>
    /// Seconds until the next UTC midnight of the server clock: 86400 in the first second of a day.
    /// </summary>
    public int TodayLeftTimeUTC()
    {
        return SECONDS_PER_DAY - ServerTimestamp % SECONDS_PER_DAY;
    }

    /// <summary>
    /// Whether a server time (seconds) falls on the server clock's current UTC day.
    /// </summary>
    public bool IsToday(double time)
    {
        return Math.Floor(time / SECONDS_PER_DAY) == Math.Floor((double)ServerTimestamp / SECONDS_PER_DAY);
    }

    private static double LocalSeconds()
    {
        return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }
}
