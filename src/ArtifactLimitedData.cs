/*
 * Holds one purchased limited-artifact record decoded from a server Hashtable: purchase index,
 * artifact id, cooldown time, end time and release count, exposed read-only. Decode fills the
 * fields through DatabaseTools.UpdateData using the Params key names. A null table returns early
 * and leaves every field unchanged.
 */
using DB;
using System.Collections;
using UnityEngine;

/// <summary>
/// my artifact purchased data
/// </summary>
public class ArtifactLimitedData
{
    public struct Params
    {
        public const string PURCHASED_INDEX = "purchased_index";
        public const string ARTIFACT_ID = "artifact_id";
        public const string CD_TIME = "cd_time";
        public const string END_TIME = "end_time";
        public const string RELEASE_COUNT = "release_count";
    }

    private long _purchasedIndex;
    private long _artifactId;
    private long _cdTime;
    private long _endTime;
    private long _releaseCount;

    public long PurchasedIndex { get { return _purchasedIndex; } }
    public long ArtifactId { get { return _artifactId; } }
    public long CDTime { get { return _cdTime; } }
    public long EndTime { get { return _endTime; } }
    public long ReleaseCount { get { return _releaseCount; } }

    /// <summary>
    /// True only when the artifact's config entry exists and its activeEffect is
    /// magic_source_stone. The config is looked up again on every read.
    /// </summary>
    public bool IsTimesLimited
    {
        get 
        { 
            ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactId);
            if(artifactInfo != null && artifactInfo.activeEffect == "magic_source_stone")
                return true;
            return false;
        }
    }

    public void Decode(Hashtable data)
    {
        if (data == null)
            return;
        DatabaseTools.UpdateData(data, Params.PURCHASED_INDEX, ref _purchasedIndex);
        DatabaseTools.UpdateData(data, Params.ARTIFACT_ID, ref _artifactId);
        DatabaseTools.UpdateData(data, Params.CD_TIME, ref _cdTime);
        DatabaseTools.UpdateData(data, Params.END_TIME, ref _endTime);
        DatabaseTools.UpdateData(data, Params.RELEASE_COUNT, ref _releaseCount);    
    }


}
