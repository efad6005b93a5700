/*
 * Renders one history entry: SetData first places a city model matching the entry's level under
 * kingdomtarget, then fills the table with label/value rows. The kingdom row is always present,
 * the alliance and rank rows appear only when set, and the time row comes last.
 */
using UnityEngine;
using System;

public class KingdomHistoryItem : MonoBehaviour
{
    public UITable tabel;
    public KingdomInfoItem noramlItemPrefab;
    public KingdomInfoItem hightLightItemPrefab;
    public GameObject kingdomtarget;
    KingdomHistoryPayload.KingdomHistoryData _data;

    public void SetData(KingdomHistoryPayload.KingdomHistoryData data)
    {
        _data = data;
        PreLoad();
        UpdateUI();
    }
    public void Dispose()
    {
    }
    void CreateInfo(int index, string label, string value)
    {
        KingdomInfoItem info = GetItem(index);
        info.SetData(label, value);
    }
    void UpdateUI()
    {
        // index counts the rows added so far and picks each row's prefab in GetItem.
        int index = 0;
        CreateInfo(index++,Utils.XLAT("player_profile_kingdom"), _data.KingdomName);

        if (!string.IsNullOrEmpty(_data.FullAllainceName))
        {
            CreateInfo(index++,Utils.XLAT("player_profile_alliance"), _data.FullAllainceName);
        }
        if (_data.rank > 0)
        {
            CreateInfo(index++,Utils.XLAT("player_profile_power"), _data.rank + string.Empty);
        }
        DateTime time = Utils.ServerTime2UTCDateTime(_data.time);
        // Builds year/month/day hour:minute:second, with each field zero padded.
        string timeFomart = string.Format("{5}{6}{0}{6}{1} {2}:{3}:{4}", time.Month.ToString("00"), time.Day.ToString("00"), time.Hour.ToString("00"), time.Minute.ToString("00"), time.Second.ToString("00"), time.Year.ToString("0000"), "/");
        CreateInfo(index++, _data.TimeLabel, timeFomart);

        // The table repositions once all rows are added.
        tabel.repositionNow = true;
    }
    void PreLoad()
    {
        #region preload city
        string path = string.Empty;
        // Level 1 maps to index 0, levels below 1 also map to 0, and levels past the prefab list
        // map to its last entry; the clamped index, not the level, goes to GetScale.
        long level = System.Math.Min(System.Math.Max(0, _data.level - 1), MapUtils.CityPrefabNames.Length - 1);
        path = "Prefab/Tiles/" + MapUtils.CityPrefabNames[(int)level];
        GameObject cityPrefab = AssetManager.Instance.HandyLoad(path, null) as GameObject;
        // If the prefab fails to load, no city is placed and the scale stays unchanged.
        if (cityPrefab)
        {
            GameObject city = Utils.DuplicateGOB(cityPrefab, kingdomtarget.transform);
            Vector3 scale = kingdomtarget.transform.localScale;
            scale.x = scale.y = GetScale(level);
            kingdomtarget.transform.localScale = scale;
        }
        #endregion
    }
    public KingdomInfoItem GetItem(int index)
    {
        GameObject prefab = noramlItemPrefab.gameObject;
        // Rows alternate: even indexes use the highlight prefab, so the kingdom row is
        // highlighted.
        if(index % 2 == 0)
        {
            prefab = hightLightItemPrefab.gameObject;
        }
        GameObject go = Utils.DuplicateGOB(prefab, tabel.transform);
        Utils.SetActive(go, true);
        return go.GetComponent<KingdomInfoItem>();
    }
    float GetScale(long level)
    {
        // Index 0 to 10 scales by 2, 11 to 29 by 1.6, and anything higher by 1.
        if (level <= 10)
        {
            return 2.0f;
        }
        else if (level <= 29)
        {
            return 1.6f;
        }
        return 1;
    }
}
