/*
 * Describes game entries with download and comment links and picks which entries to recommend for
 * the current channel. ConfigMoreGame parses rows into GameStaticInfo maps keyed by id string and
 * by int internal id. GetCurrentGame uses the server channel string directly as a row id.
 * GetCurrentData follows that row's AdvertiseId list to other rows. GameStaticInfo itself picks
 * the download link for the running platform and builds its localized text and image path.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameStaticInfo
{
    public int internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "name")]
    public string Name;

    [Config(Name = "lang")]
    public string Lang;

    [Config(Name = "game_id")]
    public int GameId;

    [Config(Name = "app_id")]
    public string AppId;

    [Config(Name = "payment_platform")]
    public string PaymentPlatform;

    [Config(Name = "package_platform")] 
    public string PackagePlatform;

    [Config(Name = "special_pkg")]
    public string SpecialPKG;

    [Config(Name = "pkg_region")]
    public string PKGRegion;

    [Config(Name = "advertise_id")] 
    public string AdvertiseId;

    [Config(Name = "description")]
    public string Desc;

    [Config(Name = "platform")]
    public string Platform;

    [Config(Name = "image")]
    public string Image;

    [Config(Name = "link_download")]
    public string DownloadLink;

    [Config(Name = "link_comment")]
    public string CommentLink;

    [Config(Name = "priority")]
    public int Priority;

    /// <summary>
    /// Picks one URL from the '|'-separated DownloadLink, using the position of the running
    /// platform in the '|'-separated PackagePlatform. With PackagePlatform "Android|iOS" and
    /// DownloadLink "a|b", an iPhone build gets "b". Every other runtime, including the editor,
    /// counts as android and gets "a".
    /// </summary>
    public string Link
    {
        get
        {
            if (string.IsNullOrEmpty(PackagePlatform))
            {
                return DownloadLink;
            }

            if (DownloadLink.IndexOf('|') < 0)
            {
                //如果只有一个，则直接返回
                return DownloadLink;
            }

            var urls = DownloadLink.Split('|');
            var platforms = PackagePlatform.Split('|');

            var platform = "android";
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                platform = "ios";
            }

            // If no platform name matches, position 0 is used, so the first URL is returned.
            int platformIndex = 0;
            for (int i = 0; i < platforms.Length; i++)
            {
                if (platforms[i].ToLower() == platform)
                {
                    platformIndex = i;
                    break;
                }
            }

            // When the URL list has no entry at the matched position, the whole unsplit
            // DownloadLink string is returned.
            if (urls.Length > platformIndex)
            {
                return urls[platformIndex];
            }
            else
            {
                return DownloadLink;
            }
        }
    }

    public string LocalName
    {
        get
        {
            // A null or empty name skips Utils.XLAT and gives an empty string; LocalDesc does the
            // same for Desc.
            if (!string.IsNullOrEmpty(Name))
            {
                return Utils.XLAT(Name);
            }
            return string.Empty;
        }
    }

    public string LocalDesc
    {
        get
        {
            if (!string.IsNullOrEmpty(Desc))
            {
                return Utils.XLAT(Desc);
            }
            return string.Empty;
        }
    }

    public string ImagePath
    {
        get
        {
            return string.Format("Texture/GUI_Textures/{0}", Image);
        }
    }

}
public class ConfigMoreGame
{
    private Dictionary<string, GameStaticInfo> datas = null;
    private Dictionary<int, GameStaticInfo> dicByUniqueId = null;
    List<System.Int32> _costItems = null;
    private ConfigParse parse = new ConfigParse();
    public void BuildDB(object res)
    {
        parse.Parse<GameStaticInfo, string>(res as Hashtable, CONFIG_NAME.ID, out datas, out dicByUniqueId);
    }

    public GameStaticInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }

        return null;
    }

    //获得static文件中通过AdvertiseId推荐的游戏
    public List<GameStaticInfo> GetCurrentData()
    {
        List<GameStaticInfo> result = new List<GameStaticInfo>();

        GameStaticInfo info = GetCurrentGame();

        // No current game, or no AdvertiseId, gives an empty list, never null.
        if (info != null && info.AdvertiseId != null)
        {
            // Ids are looked up in order and unknown ones are dropped. So "a|zz|b", with no "zz"
            // row, returns the rows for a and b in that order.
            string[] advIds = info.AdvertiseId.Split('|');
            foreach (var id in advIds)
            {
                var data = GetData(id);
                if (data != null)
                {
                    result.Add(data);
                }
            }
        }

        return result;
    }

    //从static中根据渠道返回自己的递推信息
    public GameStaticInfo GetCurrentGame()
    {
        //1 先拿当前渠道
        string sChannel = CustomDefine.GetSeverChannel();
        List<GameStaticInfo> items = new List<GameStaticInfo>();

        string tempStr = string.Empty;

        // An empty channel falls back to a fixed default id.
        if (string.IsNullOrEmpty(sChannel))
        {
            //如果母渠道没有拿到，那么就设置为koa_global
            tempStr = "koa_global";
        }
        else
        {
            tempStr = sChannel;
        }

        var info = GetData(tempStr);
        return info;
    }


    public bool CanRecommend()
    {
        var info = GetCurrentGame();

        if (info != null)
        {
            // True only when the current channel's row exists and has a non-empty CommentLink.
            return !string.IsNullOrEmpty(info.CommentLink);
        }

        return false;

    }

    int SortItem(GameStaticInfo a, GameStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    public GameStaticInfo GetData(int internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
