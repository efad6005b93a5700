/*
 * Describes one source contributing to a boost, with its title, effect and remaining time;
 * CreateFromInfo builds it from a BenefitItem and CreateRandom from random numbers.
 */
using System;
using UnityEngine;
using DB;

public class BoostItemData
{
    public enum Type
    {
        Hero,
        Research,
        Item
    }

    public string title;
    public string description;
    public float basicEffect;
    public float tempEffect;
    public long leftTime;
    public float startTime;

    public static BoostItemData CreateFromInfo(Type type, BenefitItem itemInfo)
    {
        var data = new BoostItemData();
        data.title = BoostsConst.ItemType2Title[type];
        data.description = string.Empty;
        // -1 is kept for hero and research sources and for items whose arg is not positive,
        // marking an entry without a timer.
        data.leftTime = -1;
        if (type == Type.Item && itemInfo.arg > 0)
        {
            var job = JobManager.Instance.GetJob(itemInfo.arg);
            // A job id that does not resolve gives 0 time left; startTime records Time.time at the
            // moment leftTime was read.
            data.leftTime = (job == null ? 0 : job.LeftTime());
            data.startTime = Time.time;
        }
        data.basicEffect = itemInfo.value;
        data.tempEffect = 0;
        return data;
    }

    public static BoostItemData CreateRandom()
    {
        return new BoostItemData()
        {
            title = UnityEngine.Random.Range(1f, float.MaxValue).ToString(),
            description = UnityEngine.Random.Range(1f, float.MaxValue).ToString(),
            leftTime = ((int)UnityEngine.Random.Range(1f, float.MaxValue)),
            basicEffect = (UnityEngine.Random.Range(1f, float.MaxValue)),
            tempEffect = (UnityEngine.Random.Range(1f, float.MaxValue)),
        };
    }
}
