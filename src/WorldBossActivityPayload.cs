/*
 * A lazily created singleton that caches world boss stats from the server as strings, plus a ready
 * flag. RequestWorldBossData sends the boss-info request. On success, Decode resets the cache,
 * reads the known keys and raises OnRequestDataReceived. The caller's callback gets the raw result
 * either way. RequestNextActivityTime forwards successful activity replies to ActivityManager.
 * RequestData also listens for the next boss DB change to capture the boss record.
 */
using UnityEngine;
using System.Collections;
using System;
using DB;

public class WorldBossActivityPayload
{
    private static WorldBossActivityPayload instance;

    public event Action OnRequestDataReceived;

    public static WorldBossActivityPayload Instance
    {
        get
        {
            // The instance is created on first access.
            if (instance == null)
                instance = new WorldBossActivityPayload();
            return instance;
        }
    }

    private string damage;
    private string rank;
    private string totalDamage;
    private bool isPayloadNull;
    /// <summary>
    /// Non-zero means the server reported the boss info as ready; the dialog uses that to switch to
    /// the live layout.
    /// </summary>
    private long bossInfoReady;

    private KingdomBossData bossDBInfo;

    private bool needToRefreshMainDlg;

    public string Damage
    {
        get { return damage; }
    }

    public string Rank
    {
        get { return rank; }
    }

    public string TotalDamage
    {
        get { return totalDamage; }
    }

    public bool IsPayloadNull
    {
        get { return isPayloadNull; }
    }

    public long BossInfoReady
    {
        get { return bossInfoReady; }
    }

    public KingdomBossData BossDBInfo
    {
        get { return bossDBInfo; }
    }

    public bool NeedToRefreshActivityMainDlg
    {
        get { return needToRefreshMainDlg; }
        set { needToRefreshMainDlg = value; }
    }

    private void Decode(object orgData)
    {
        // The cache is cleared before the type check, so a reply that is not a Hashtable leaves an
        // empty cache and raises no event.
        ClearCachedData();

        var hash = orgData as Hashtable;
        if (hash == null)
        {
            return;
        }

        if (hash.Contains("damage") && hash["damage"] != null)
        {
            damage = hash["damage"].ToString();
        }
        else
        {
            // A missing or null damage value marks the payload as null, and the dialog then shows
            // zeros.
            isPayloadNull = true;
        }

        if (hash.Contains("rank") && hash["rank"] != null)
        {
            rank = hash["rank"].ToString();
        }

        // ClearCachedData does not reset totalDamage, so when this key is absent the previous
        // total is kept.
        if (hash.ContainsKey("total_damage") && hash["total_damage"] != null)
        {
            totalDamage = hash["total_damage"].ToString();
        }

        if (hash.Contains("ready") && hash["ready"] != null)
        {
            // The value is parsed as a long from the "ready" key.
            bossInfoReady = Utils.TryParseLong(hash, "ready");
        }

        // Raised only after a Hashtable reply has been decoded.
        if (OnRequestDataReceived != null)
        {
            OnRequestDataReceived();
        }
    }

    private void DecodeActivityTime(object data)
    {
        var hash = data as Hashtable;
        if (hash == null)
            return;
        ActivityManager.Intance.worldBoss.Decode(hash);
    }

    public void ClearCachedData()
    {
        // bossDBInfo and the refresh flag are left untouched here.
        damage = null;
        rank = null;
        isPayloadNull = false;
        bossInfoReady = 0;
    }

    private void OnDBUpdated(long bossID)
    {
        // Unsubscribes on the first change, so only the next boss record is captured; each
        // RequestData call subscribes again.
        DBManager.inst.DB_KingdomBossDB.onDataChanged -= OnDBUpdated;
        this.bossDBInfo = DBManager.inst.DB_KingdomBossDB.Get(bossID);
    }

    public void RequestData(System.Action<bool, object> callback)
    {
        DBManager.inst.DB_KingdomBossDB.onDataChanged += OnDBUpdated;
        Hashtable postData = new Hashtable();
        postData.Add("kingdom_id", PlayerData.inst.playerCityData.cityLocation.K);
        RequestWorldBossData(callback, postData);
    }

    public void RequestWorldBossData(System.Action<bool, object> callback, Hashtable param)
    {
        MessageHub.inst.GetPortByAction("worldBoss:loadBossInfo").SendRequest(param, (ret, orgData) =>
        {
            if (ret)
            {
                Decode(orgData);
            }
            // The callback runs even on failure, with ret false and the raw reply.
            if (callback != null)
            {
                callback(ret, orgData);
            }
        });
    }

    public void RequestNextActivityTime(System.Action<bool, object> callback, Hashtable param)
    {
        MessageHub.inst.GetPortByAction("WorldBoss:loadActivity").SendRequest(param, (ret, orgData) =>
        {
            // The activity time is decoded only on success; the callback still runs either way.
            if (ret)
            {
                DecodeActivityTime(orgData);
            }
            if (callback != null)
            {
                callback(ret, orgData);
            }
        });
    }
}
