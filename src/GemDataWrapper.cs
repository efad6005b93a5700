/*
 * Pairs a gem with how many copies of it are grouped together.
 */
using UnityEngine;

public class GemDataWrapper
{
    public GemDataWrapper(DB.GemData gemData, long count)
    {
        GemData = gemData;
        GemCount = count;
    }

    public DB.GemData GemData { get; private set; }

    public long GemCount { get; set; }
}
