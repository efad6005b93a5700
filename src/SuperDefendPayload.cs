/*
 * Lazily created singleton that drives the mega-defense actions for one map tile: start, change
 * leader, and add time. A caller first chooses the tile with one of the SetData overloads, from
 * troops keyed by owner uid or from alliance fortress data. Each action then checks that the local
 * player is among them, reads the gold cost and duration from game config, and opens a
 * confirmation popup whose yes button sends a PVP request. Tile state is re-read from the live map
 * through the TileData property. Initialize and Dispose attach and detach a toast for the
 * "super_defend" push.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class SuperDefendPayload
{
    /// <summary>
    /// Fired after a successful start or leader-change request. The add-time request does not fire
    /// it.
    /// </summary>
    public Action OnRefreshHandler;

    /// <summary>
    /// Maps owner uid to march id; HasJoin reads only the keys. It is null while fortress data is
    /// the source, because each SetData overload clears the other source.
    /// </summary>
    private Dictionary<long, long> _troops;
    public bool IsSuperRally;
    public bool IsAcMarch;

    public SuperDefendPayload()
    {
    }

    /// <summary>
    /// Created on first access to Instance.
    /// </summary>
    private static SuperDefendPayload _instance = null;

    public static SuperDefendPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SuperDefendPayload();
            }

            return _instance;
        }
    }

    public void Initialize()
    {
        // Subscribes to server pushes on "super_defend"; each push shows the activation toast.
        // Dispose removes the same handler.
        MessageHub.inst.GetPortByAction("super_defend").AddEvent(OnSuperDefendPushed);
    }

    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("super_defend").RemoveEvent(OnSuperDefendPushed);
    }

    private void OnSuperDefendPushed(object data)
    {
        ShowSuperDefendToast();
    }


    public void SetData(List<long> marchIds, TileData tileData, bool isAcMarch)
    {
        // Keeps the first march for each owner. For example, marches 7 (owner A), 9 (owner A) and
        // 4 (owner B) give {A: 7, B: 4}.
        _troops = new Dictionary<long, long>();
        for (int i = 0; i < marchIds.Count; i++)
        {
            var march = DBManager.inst.DB_March.Get(marchIds[i]);
            if (!_troops.ContainsKey(march.ownerUid))
            {
                _troops.Add(march.ownerUid, march.marchId);
            }
        }

        SetData(_troops, tileData, isAcMarch);
    }


    public void SetData(Dictionary<long, long> troops, TileData tileData, bool isAcMarch = false)
    {
        this._troops = troops;
        this.TileData = tileData;
        this.Data = null;
        IsAcMarch = isAcMarch;
    }

    public void SetData(AllianceFortressData data, TileData tileData, bool isAcMarch = false)
    {
        this.Data = data;
        this.TileData = tileData;
        this._troops = null;
        IsAcMarch = isAcMarch;
    }

    /// <summary>
    /// Only the stored tile's location matters: the getter returns the map's current tile at that
    /// spot, so changes made after SetData are seen. It returns null when no tile has been set.
    /// </summary>
    private TileData TileData
    {
        get
        {
            if (_tileData != null)
            {
                return PVPMapData.MapData.GetReferenceAt(_tileData.Location);
            }

            return null;
        }
        set
        {
            _tileData = value;
        }
    }

    private AllianceFortressData Data
    {
        get; set;
    }

    private TileData _tileData;

    /// <summary>
    /// The stored end value minus the current server timestamp, cast to int. It is not clamped, so
    /// an expired defense gives a negative number. For example, an end of 1000 at time 940 gives
    /// 60.
    /// </summary>
    public int LeftTime
    {
        get
        {
            if (TileData != null)
            {
                var leftTime = 0;
                if (IsAcMarch)
                {
                    leftTime = (int)(TileData.AcSuperDefend - NetServerTime.inst.ServerTimestamp);
                }
                else
                {
                    leftTime = (int)(TileData.SuperDefend - NetServerTime.inst.ServerTimestamp);
                }
                return leftTime;
            }

            return 0;
        }
    }

    public long OwnerId
    {
        get
        {
            if (TileData != null)
            {
                // For AC marches, fortresses and temples use their AcOwnerUid, or 0 when that
                // sub-data is missing. Every other tile type falls through to OwnerID.
                if (IsAcMarch)
                {
                    switch (TileData.TileType)
                    {
                        case TileType.AllianceFortress:
                            if (TileData.FortressData != null)
                            {
                                return TileData.FortressData.AcOwnerUid;
                            }
                            return 0;
                        case TileType.AllianceTemple:
                            if (TileData.TempleData != null)
                            {
                                return TileData.TempleData.AcOwnerUid;
                            }
                            return 0;
                    }
                }
                return TileData.OwnerID;
            }

            return 0;
        }
    }

    /// <summary>
    /// Returns silently when no source or tile is set, and shows a toast when the player has not
    /// joined. A missing cost config shows int.MaxValue as the coin count, and a missing duration
    /// shows zero. callBack is handed to the popup as its not-enough-gold callback.
    /// </summary>
    public void StartDefense(bool isAcMarch = false, Action callBack = null)
    {
        if ((Data == null && _troops == null) || TileData == null)
        {
            return;
        }

        if (!HasJoin())
        {
            var loc = "toast_only_reinforcements_activate_mega_defense";
            var text = Utils.XLAT(loc);
            UIManager.inst.toast.Show(text, null, 3f, false);
            return;
        }

        var config = ConfigManager.inst.DB_GameConfig.GetData("super_defense_gold_cost");

        var gold = int.MaxValue;
        if (config != null)
        {
            gold = config.ValueInt;
        }

        var time = 0;
        config = ConfigManager.inst.DB_GameConfig.GetData("super_defense_duration");
        if (config != null)
        {
            time = config.ValueInt;
        }

        var param = new SuperDoubleButtonPopup.Parameter();
        param.title = Utils.XLAT("march_mega_defense_name");
        param.content = Utils.XLAT("march_mega_defense_spend_gold_confirm_description",
            new object[] { 0, gold, 1, Utils.FormatTime(time,false,false,true) });
        param.no = Utils.XLAT("id_uppercase_cancel");
        param.yes = Utils.XLAT("id_uppercase_confirm");
        param.showCoin = true;
        param.showTime = false;
        param.coinCount = gold;
        param.noCallback = null;
        param.yesCallback = () =>
        {
            // The request uses this method's isAcMarch argument, which is separate from the
            // IsAcMarch value stored by SetData.
            ComfirmActivtyDefense(isAcMarch);
        };
        param.notEnoughGoldCallBack = callBack;
        UIManager.inst.OpenPopup("SuperDoubleButtonPopup", param);
    }

    /// <summary>
    /// Sends the player uid, world id, tile coordinates and AC flag. A failed request triggers no
    /// refresh.
    /// </summary>
    private void ComfirmActivtyDefense(bool isAcMarch = false)
    {
        var hash = Utils.Hash("uid", PlayerData.inst.uid, "current_world_id", PlayerData.inst.userData.current_world_id, "x", TileData.Location.X, "y", TileData.Location.Y, "ac_march", isAcMarch);

        RequestManager.inst.SendRequest("PVP:startSuperDefend", hash, (bool ret, object data) =>
        {
            if (ret && OnRefreshHandler != null)
            {
                OnRefreshHandler.Invoke();
            }
        }, true);
    }

    /// <summary>
    /// Fortress data delegates the check to AllianceBuildUtils. Otherwise the player has joined
    /// only if their uid is one of the troop owners.
    /// </summary>
    private bool HasJoin()
    {
        if (Data != null)
        {
            return AllianceBuildUtils.HasJoin(Data);
        }

        if (_troops != null)
        {
            foreach (var join in _troops.Keys)
            {
                if (join == PlayerData.inst.uid)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void ReplaceDefenseLeader(bool isAcMarch = false, Action callBack = null)
    {
        if ((Data == null && _troops == null) || TileData == null)
        {
            return;
        }

        if (!HasJoin())
        {
            var loc = Utils.XLAT("toast_only_reinforcements_activate_mega_defense");
            UIManager.inst.toast.Show(loc, null, 3f, false);
            return;
        }

        // The change is refused when the player already leads. OwnerId follows the stored
        // IsAcMarch, not the argument.
        if (OwnerId == PlayerData.inst.uid)
        {
            var str = Utils.XLAT("toast_mega_defense_activated");
            UIManager.inst.toast.Show(str, null, 3f, false);
            return;
        }

        var config = ConfigManager.inst.DB_GameConfig.GetData("super_defense_captain_change_gold_cost");

        var gold = int.MaxValue;
        if (config != null)
        {
            gold = config.ValueInt;
        }

        var time = 0;
        config = ConfigManager.inst.DB_GameConfig.GetData("super_defense_captain_change_duration");
        if (config != null)
        {
            time = config.ValueInt;
        }

        var param = new SuperDoubleButtonPopup.Parameter();
        param.title = Utils.XLAT("march_mega_rally_change_leader_button");
        param.content = Utils.XLAT("march_mega_defense_leader_confirm_description", new object[] { 0, gold, 1, Utils.FormatTime(time,false,false,true) });
        param.yes = Utils.XLAT("id_uppercase_confirm");
        param.no = Utils.XLAT("id_uppercase_cancel");
        param.showCoin = true;
        param.showTime = false;
        param.coinCount = gold;
        param.yesCallback = () =>
        {
            ComfirmExchangeOwner(isAcMarch);
        };
        param.noCallback = null;
        param.notEnoughGoldCallBack = callBack;
        UIManager.inst.OpenPopup("SuperDoubleButtonPopup", param);
    }

    private void ComfirmExchangeOwner(bool isAcMarch = false)
    {
        var hash = Utils.Hash("uid", PlayerData.inst.uid, "current_world_id", PlayerData.inst.userData.current_world_id, "x", TileData.Location.X, "y", TileData.Location.Y, "ac_march", isAcMarch);

        RequestManager.inst.SendRequest("PVP:exchangeSuperDefendOwner", hash, (bool ret, object data) =>
        {
            if (ret && OnRefreshHandler != null)
            {
                OnRefreshHandler.Invoke();
            }
        }, true);
    }

    public int GetRemainTime(TileData tileData, bool isAcMarch = false)
    {
        // Replaces the argument with the live map tile at its location, so the argument itself
        // must not be null. If no tile is found, it returns 0.
        tileData = PVPMapData.MapData.GetReferenceAt(tileData.Location);
        if (tileData != null)
        {
            var leftTime = 0;
            if (isAcMarch)
            {
                leftTime = (int)(tileData.AcSuperDefend - NetServerTime.inst.ServerTimestamp);
            }
            else
            {
                leftTime = (int)(tileData.SuperDefend - NetServerTime.inst.ServerTimestamp);
            }
            return leftTime;
        }

        return 0;
    }

    /// <summary>
    /// Compares the march owner with the owner of the tile at the march's end location. AC
    /// fortresses and temples compare against AcOwnerUid instead.
    /// </summary>
    public bool IsLeader(long marchId, bool isAcMarch = false)
    {
        var march = DBManager.inst.DB_March.Get(marchId);
        if (march != null)
        {
            var os = PVPMapData.MapData.GetReferenceAt(march.endLocation);
            if (os != null)
            {
                if (isAcMarch)
                {
                    switch (os.TileType)
                    {
                        case TileType.AllianceFortress:
                            return march.ownerUid == os.FortressData.AcOwnerUid;
                        case TileType.AllianceTemple:
                            return march.ownerUid == os.TempleData.AcOwnerUid;
                    }
                }
                return march.ownerUid == os.OwnerID;
            }
        }

        return false;
    }

    public void IncreaseDefenseTime(bool isAcMarch = false, Action callBack = null)
    {
        if ((Data == null && _troops == null) || TileData == null)
        {
            return;
        }

        if (!HasJoin())
        {
            var loc = Utils.XLAT("toast_mega_defense_only_inside_add_time");
            UIManager.inst.toast.Show(loc, null, 3f, false);
            return;
        }

        // Gold and duration defaults behave as in StartDefense.
        var config = ConfigManager.inst.DB_GameConfig.GetData("super_defense_add_gold_cost");

        var gold = int.MaxValue;
        if (config != null)
        {
            gold = config.ValueInt;
        }

        var time = 0;
        config = ConfigManager.inst.DB_GameConfig.GetData("super_defense_add_duration");
        if (config != null)
        {
            time = config.ValueInt;
        }

        // A missing max config leaves maxTime at 0, so any non-negative remaining time is refused.
        var maxTime = 0;
        config = ConfigManager.inst.DB_GameConfig.GetData("super_defense_duration_max");
        if (config != null)
        {
            maxTime = config.ValueInt;
        }


        var remainTime = GetRemainTime(TileData, isAcMarch);
        // For example, with a max of 3600, a remaining 3600 shows the limit toast and a remaining
        // 3000 opens the popup. An expired, negative value always passes this check.
        if (remainTime >= maxTime)
        {
            var loc = Utils.XLAT("toast_mega_rally_increase_time_limit");
            UIManager.inst.toast.Show(loc, null, 3f, false);
            return;
        }

        var param = new SuperDoubleButtonPopup.Parameter();
        param.title = Utils.XLAT("march_mega_rally_add_time_button");
        param.content = Utils.XLAT("march_mega_defense_add_time_confirm_description", new object[] { 0, gold, 1, Utils.FormatTime(time, false, false, true) });
        param.yes = Utils.XLAT("id_uppercase_confirm");
        param.no = Utils.XLAT("id_uppercase_cancel");
        param.showCoin = true;
        // Unlike the start and leader-change dialogs, this one also shows the time.
        param.showTime = true;
        param.coinCount = gold;
        param.yesCallback = () =>
        {
            ComfirmInCreateTime(isAcMarch);
        };
        param.noCallback = null;
        param.notEnoughGoldCallBack = callBack;
        UIManager.inst.OpenPopup("SuperDoubleButtonPopup", param);
    }

    private void ComfirmInCreateTime(bool isAcMarch = false)
    {
        var hash = Utils.Hash("uid", PlayerData.inst.uid, "current_world_id", PlayerData.inst.userData.current_world_id, "x", TileData.Location.X, "y", TileData.Location.Y, "ac_march", isAcMarch);
        RequestManager.inst.SendRequest("PVP:increaseSuperDefendTime", hash, (bool ret, object data) =>
        {
            OnIncreseTimeCallBack(ret, data, isAcMarch);
        }, true);

    }

    /// <summary>
    /// On success, the "super_defend" value from the response is written to the tile returned by
    /// TileData, into the AC or normal field, so LeftTime picks it up. A value that does not parse
    /// writes 0. OnRefreshHandler is not fired here.
    /// </summary>
    private void OnIncreseTimeCallBack(bool ret, object data, bool isAcMarch)
    {
        if (ret)
        {
            var param = data as Hashtable;
            if (param != null && param.ContainsKey("super_defend"))
            {
                var remainTime = 0L;
                long.TryParse(param["super_defend"].ToString(), out remainTime);
                if (isAcMarch)
                {
                    TileData.AcSuperDefend = remainTime;
                }
                else
                {
                    TileData.SuperDefend = remainTime;
                }
            }
        }
    }

    public bool IsSuperDefendMarch(long marchId)
    {
        // An unknown march id returns false.
        var march = DBManager.inst.DB_March.Get(marchId);
        if (march != null)
        {
            return march.IsSuperDefend();
        }

        return false;
    }

    public void ShowSuperDefendToast()
    {
        UIManager.inst.toastManager.AddBasicToast(string.Empty, Utils.XLAT("toast_mega_garrison_activated"), Utils.XLAT("toast_building_mega_garrison_activated"));
    }
}
