/*
 * A thin wrapper over Unity's PlayerPrefs in two forms. The plain methods use the key as given,
 * shared by every player on the device. The ByUid forms suffix the current player's uid, so each
 * player keeps a separate value.
 */
using UnityEngine;

/// <summary>
/// PlayerPrefs with per-player keys: the ...ByUid/HasUidKey forms keep one value per player uid on
/// the same device.
/// </summary>
public static class PlayerPrefsEx
{
    static string UidKey(string key)
    {
        // Key "sound" for uid 1234 becomes "sound_1234". The uid is read on each call, so the same
        // key names a different entry after the player changes.
        return key + "_" + PlayerData.inst.uid;
    }

    public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
    public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
    /// <summary>
    /// Writes pending changes to storage at once.
    /// </summary>
    public static void Save() { PlayerPrefs.Save(); }

    public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(key, defaultValue); }
    public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

    /// <summary>
    /// HasKey("key") and HasUidKey("key") check different entries.
    /// </summary>
    public static bool HasUidKey(string key) { return PlayerPrefs.HasKey(UidKey(key)); }
    public static int GetIntByUid(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(UidKey(key), defaultValue); }
    public static void SetIntByUid(string key, int value) { PlayerPrefs.SetInt(UidKey(key), value); }
    public static string GetStringByUid(string key, string defaultValue = "") { return PlayerPrefs.GetString(UidKey(key), defaultValue); }
    public static void SetStringByUid(string key, string value) { PlayerPrefs.SetString(UidKey(key), value); }
}
