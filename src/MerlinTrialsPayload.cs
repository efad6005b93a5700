/*
 * Central singleton for the Merlin trials feature. It supplies the coin's text and icon path, maps
 * category keys to localized labels, and wraps server requests for the leaderboard, exchanges and
 * battle logs. Initialize subscribes to the purchase-success push and asks for status once, and
 * Dispose removes that same handler. A push that names a known shop package opens the buy-success
 * popup. The nested RankData and HistoryData classes copy server hashtables into fields that the
 * rank dialog and rank slots read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class MerlinTrialsPayload
{
    private static MerlinTrialsPayload _instance;
    private static Dictionary<string, int> _selectedResource;
    private static Action _onCompleteCallback;

    /// <summary>
    /// Created on first access; every later access returns that same object.
    /// </summary>
    public static MerlinTrialsPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MerlinTrialsPayload();
            }
            return _instance;
        }
    }

    public string MerlinCoinName
    {
        get
        {
            return Utils.XLAT("merlin_coin_name");
        }
    }

    public string MerlinCoinDescription
    {
        get
        {
            return Utils.XLAT("merlin_coin_description");
        }
    }

    public string MerlinCoinImagePath
    {
        get
        {
            // A fixed resource path that reward slots and the collect effect also use to draw the
            // coin.
            return "Texture/ItemIcons/item_melin_coin";
        }
    }

    /// <summary>
    /// 获取分类标签的显示文本
    /// </summary>
    public string GetCategoryContent(string category)
    {
        // A null or unrecognized category falls through to the "--" placeholder.
        switch (category)
        {
            case "all":
                return Utils.XLAT("item_uppercase_all_title");
            case "hero":
                return Utils.XLAT("id_heroes");
            case "lord":
                return Utils.XLAT("help_lord_title");
            case "dragon":
                return Utils.XLAT("id_uppercase_dragon");
            case "speedup":
                return Utils.XLAT("id_speedups");
            default:
                return "--";
        }
    }

    /// <summary>
    /// 获取当前进度
    /// </summary>
    public void GetTrialsProgressData()
    {
        // The dialog opens only inside the callback handed to RequestMerlinStatus, so it appears
        // once that call invokes it.
        MerlinTrialsHelper.inst.RequestMerlinStatus(()=> {
            UIManager.inst.OpenDlg("MerlinTrials/MerlinTrialsProgressDlg", null, true, true, true);
        });
    }

    /// <summary>
    /// Subscribes BuyPackageSuccessPush and sends a status request with no callback. Pair each call
    /// with Dispose, because the handler is removed only there.
    /// </summary>
    public void Initialize()
    {
        //初始化事件
        MessageHub.inst.GetPortByAction("merlin_pay_success").AddEvent(BuyPackageSuccessPush);

        //初始化默认拉取一遍
        MerlinTrialsHelper.inst.RequestMerlinStatus(null);
    }

    public void Dispose()
    {
        // Removes the same method group that Initialize added, so later pushes no longer reach
        // this instance.
        MessageHub.inst.GetPortByAction("merlin_pay_success").RemoveEvent(BuyPackageSuccessPush);
    }

    /// <summary>
    /// Acts only on a Hashtable that holds package_id. A value that fails to parse leaves id 0 for
    /// the lookup. Only ids found in the specific-shop table bring up the account-bind prompt and
    /// the buy-success popup.
    /// </summary>
    private void BuyPackageSuccessPush(object data)
    {
        Hashtable ht = data as Hashtable;
        if(ht != null && ht.ContainsKey("package_id"))
        {
            //服务器推送购买成功
            long packageId = 0;
            long.TryParse(ht["package_id"].ToString(), out packageId);
            MerlinTrialsShopSpecificInfo shopInfo = ConfigManager.inst.DB_MerlinTrialsShopSpecific.Get(packageId);
            if (shopInfo != null)
            {
                AccountManager.Instance.ShowBindPop();
                UIManager.inst.OpenPopup("MerlinTrials/MerlinBuySuccessPopup", new MerlinBuySuccessPopup.Parameter
                {
                    shopInfo = shopInfo
                });
            }
        }
    }

    /// <summary>
    /// 获取排行榜
    /// </summary>
    /// <param name="type">0,今日排行，1总排行</param>
    private void GetLeaderBoard(int type, int groupId = 0 , Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();;
        // Type 0 sends the given group id as a string; any other type asks for the overall board,
        // so type 1 sends "total".
        postData.Add("groupId", type == 0 ? groupId.ToString() : "total");
        MessageHub.inst.GetPortByAction("Merlin:getLeaderBoard").SendRequest(postData, callback, true);
    }

    /// <summary>
    /// 购买
    /// </summary>
    public void ExchangeMerlinReward(MerlinTrialsShopInfo shopInfo, int amount, Action<bool, object> callback = null)
    {
        Hashtable data = new Hashtable();
        // The shop's internalId and the requested amount go to the server unchanged, and the
        // callback receives the server's result.
        data.Add("shopId", shopInfo.internalId);
        data.Add("amount", amount);
        MessageHub.inst.GetPortByAction("Merlin:buy").SendRequest(data, callback, true);
    }

    /// <summary>
    /// 获取日志
    /// </summary>
    public void GetWarLogs(Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        // Logs are requested for the current player's uid.
        postData.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("Merlin:getLogs").SendRequest(postData, callback, true);
    }

    /// <summary>
    /// 获取日志详情
    /// </summary>
    public void GetWarLog(long logId, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("logId", logId);
        MessageHub.inst.GetPortByAction("Merlin:getOneLog").SendRequest(postData, callback, true);
    }

    public class RankData
    {
        //数据库里的数据
        public long uid;
        public long worldId;
        public string name;
        public string portrait;
        public string icon;
        public long lordTitleId;
        public long power;
        //数量（通关the number or game level cleared）
        public long number;
        //败北次数
        public long lostedNumber;
        //名次
        public long rank;
        public string allianceTag;
        public string allianceName;
        public string allianceSymbolCode;

        /// <summary>
        /// A null table leaves every field at its default. Each key is copied only when present.
        /// The count comes from "number", or from "score" when the "number" update returns false.
        /// </summary>
        public RankData(Hashtable data)
		{
            if(data != null)
            {
                DatabaseTools.UpdateData(data, "uid", ref uid);
                DatabaseTools.UpdateData(data, "world_id", ref worldId);
                DatabaseTools.UpdateData(data, "name", ref name);
                DatabaseTools.UpdateData(data, "portrait", ref portrait);
                DatabaseTools.UpdateData(data, "icon", ref icon);
                DatabaseTools.UpdateData(data, "lord_title", ref lordTitleId);
                DatabaseTools.UpdateData(data, "power", ref power);
                DatabaseTools.UpdateData(data, "symbol_code", ref allianceSymbolCode);
                DatabaseTools.UpdateData(data, "tag", ref allianceTag);
                DatabaseTools.UpdateData(data, "alliance_name", ref allianceName);
                DatabaseTools.UpdateData(data, "rank", ref rank);

                if(!DatabaseTools.UpdateData(data, "number", ref number))
                {
                    DatabaseTools.UpdateData(data, "score", ref number);
                }

                DatabaseTools.UpdateData(data, "died", ref lostedNumber);

                // Hook for subclasses to read extra keys after the shared fields are filled.
                ParseOther(data);
            }
		}

        public RankData(int rank)
        {
            this.rank = rank;
            this.name = "PlayerName#" + rank;
        }

        protected virtual void ParseOther(Hashtable data) { }

        /// <summary>
        /// Tag "AB", name "Hero" and world 12 give "(AB)Hero.K12"; with no tag the result is
        /// "Hero.K12".
        /// </summary>
        public string FullName
        {
            get
            {
                if (string.IsNullOrEmpty(allianceTag))
                {
                    return string.Format("{0}.K{1}", name, worldId);
                }
                return string.Format("({0}){1}.K{2}", allianceTag, name, worldId);
            }
        }
        /// <summary>
        /// Same example in bracket form: "[AB]Hero", or just "Hero" with no tag.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(allianceTag))
                {
                    return name;
                }
                return string.Format("[{0}]{1}", allianceTag, name);
            }
        }
        public string OriginName
        {
            get
            {
                return name;
            }
        }
    }

    /// <summary>
    /// One battle log entry. The server's "now" key fills time, and winOrLost holds the result
    /// flag.
    /// </summary>
    public class HistoryData
    {
        public long logId;
        public long time;
        public long mainId;
        public bool winOrLost;
        public HistoryData(Hashtable data)
        {
            if (data != null)
            {
                DatabaseTools.UpdateData(data, "logId", ref logId);
                DatabaseTools.UpdateData(data, "now", ref time);
                DatabaseTools.UpdateData(data, "mainId", ref mainId);
                DatabaseTools.UpdateData(data, "winOrLost", ref winOrLost);
            }
        }

        public HistoryData(int logId)
        {
            this.logId = logId;
            this.winOrLost = logId % 2 == 0;
        }

        public bool WinOrLost
        {
            get
            {
                return winOrLost;
            }
        }
    }
}
