/*
 * Shows a world boss on the map: a 3D preview, level and name, stamina cost, rewards, health and
 * time left, with an attack button. OnShow takes the boss tile from the coordinate, spawns the
 * preview on the UI3D layer, fills the UI and subscribes to the one-second tick and to boss
 * removals; OnHide unsubscribes and destroys the preview. Each tick counts the time down and
 * closes the dialog when the boss record disappears or the time runs out. AttackHandler checks
 * alliance, march slots and stamina before opening the rally march dialog.
 */
using UnityEngine;
using System;
using DB;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class WorldBossDetaillDlg : Dialog
{
    public UILabel title;
    public UILabel desc;
    public UITexture monsterIcon;
    public RewardNormalItem[] rewardItems;
    public UILabel spirit;
    public UIButton attackBt;
    public UILabel remainTimeLabel;
    public PVEMonsterPreview previewPrefab;

    private Coordinate _targetLocation;
    private TileData _tileData;
    private GameObject monster;
    private PVEMonsterPreview preview;

    public UIProgressBar progress;
    public UILabel progressValue;
    private bool _open;
    /// <summary>
    /// Seconds left, computed in UpdateUI and decremented by OnSecond.
    /// </summary>
    private int remainTime = 0;
    private int totalTime = 1;
    
    public class Parameter : Dialog.DialogParameter
    {
        public Coordinate coordinate;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter resourceParam = orgParam as Parameter;

        // Without a parameter, the previous location and tile are kept.
        if (orgParam != null)
        {
            _targetLocation = resourceParam.coordinate;
            _tileData = PVPMapData.MapData.GetReferenceAt(_targetLocation);
        }
        monster = Instantiate(previewPrefab.gameObject);
        NGUITools.SetActive(monster, true);
        preview = monster.GetComponent<PVEMonsterPreview>();
        NGUITools.SetLayer(monster, LayerMask.NameToLayer("UI3D"));
        preview.InitializeCharacter(_tileData);

        UpdateUI();

        AddEventHandler();
    }

    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecond;
        DBManager.inst.DB_WorldBossDB.onDataRemoved += OnRemoveData;

    }

    /// <summary>
    /// Runs on any boss removal; the dialog closes only if the boss on this tile is the one that is
    /// gone.
    /// </summary>
    void OnRemoveData()
    {
        WorldBossData wData = DBManager.inst.DB_WorldBossDB.Get(_tileData.ResourceId);
        if (wData == null)
        {
            OnCloseHandler();
            return;
        }
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
    }


    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    void OnSecond(int serverTime)
    {
        // Counting down locally keeps the label ticking between refreshes; health and progress are
        // re-read from the boss record each second.
        remainTime--;

        WorldBossData wData = DBManager.inst.DB_WorldBossDB.Get(_tileData.ResourceId);
        if (wData == null)
        {
            RemoveEventHandler();
            OnCloseHandler();
            return;
        }

        progress.value = wData.Progress;
        progressValue.text = wData.HP + "%";

        // Once the count drops below 0, it is pinned to 0, the dialog closes and the bar is
        // emptied.
        if (remainTime < 0)
        {
            remainTime = 0;
            OnCloseHandler();
            progress.value = 0.0f;
            return;
        }

        remainTimeLabel.text = Utils.FormatTime(remainTime, false, false, true);
        
    }

    void CheckAttack()
    {
    }

    public void OnCloseHandler()
    {
        UIManager.inst.CloseDlg();
    }

    public void OnInfoHandler()
    {
        UIManager.inst.OpenPopup("InfoKingdom", new InfoKingdom.Parameter() { initIndex = 1 });
    }

    void Clear()
    {
        for (int i = 0; i < rewardItems.Length; ++i)
        {
            rewardItems[i].Clear();
        }
        Destroy(monster);
        preview = null;
    }

    void RemoveEventHandler()
    {
        // The tick source is only touched when IsAvailable reports it present; the boss DB handler
        // is removed either way.
        if(Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
        DBManager.inst.DB_WorldBossDB.onDataRemoved -= OnRemoveData;
    }

    private void UpdateUI()
    {
        if (_tileData == null)
            return;

        // Attack is enabled only when IsForeigner is false and the player's city has the same K as
        // the boss tile.
        attackBt.isEnabled = !PlayerData.inst.userData.IsForeigner && _tileData.Location.K == PlayerData.inst.playerCityData.cityLocation.K;

        WorldBossData staticBoss = DBManager.inst.DB_WorldBossDB.Get(_tileData.ResourceId);
        WorldBossStaticInfo staticInfo = staticBoss != null ? ConfigManager.inst.DB_WorldBoss.GetData(staticBoss.configId) : null;
     
        if (staticBoss != null)
        {
            // Example: a DispearTime of 3600 with a placeTime 600 seconds ago gives a remainTime
            // of 3000.
            int diff = NetServerTime.inst.ServerTimestamp - (int)staticBoss.placeTime;
            totalTime = staticInfo.DispearTime;
            remainTime = totalTime - diff;
            remainTimeLabel.text = Utils.FormatTime(remainTime, false, false, true);
            progress.value = staticBoss.Progress;
            progressValue.text = staticBoss.HP + "%";
            desc.text = staticInfo.LocalDesc;
            if (title != null)
            {
                string desText = staticInfo.LocalName;
                string textfromtable = "id_lv_num";
                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("0", staticInfo.Level.ToString());
                title.text = ScriptLocalization.GetWithPara(textfromtable, para, true) + " "+ desText;
            }
            spirit.text = staticInfo.StaminaCost.ToString();
            
            rewardItems[0].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(staticInfo.DisplayItemName_1,true), Utils.GetUITextPath() + staticInfo.DisplayItemImage_1);
            rewardItems[1].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(staticInfo.DisplayItemName_2, true), Utils.GetUITextPath() + staticInfo.DisplayItemImage_2);
            rewardItems[2].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(staticInfo.DisplayItemName_3, true), Utils.GetUITextPath() + staticInfo.DisplayItemImage_3);
            rewardItems[3].SetData(RewardNormalItem.RewardType.item, ScriptLocalization.Get(staticInfo.DisplayItemName_4, true), Utils.GetUITextPath() + staticInfo.DisplayItemImage_4);
            // The fifth slot is always a mystery box with no name; the first four come from the
            // boss config.
            rewardItems[4].SetData(RewardNormalItem.RewardType.item, string.Empty, Utils.GetUITextPath() + "item_mystery_box");
            HeroData hero = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
            
            // Red cost text warns that the hero has too little stamina; AttackHandler repeats this
            // check.
            if(hero.spirit < staticInfo.StaminaCost)
            {
                spirit.color = Color.red;
            }
            else
            {
                spirit.color = Color.white;
            }
            _open = PlayerData.inst.allianceId > 0;
        }

    }

    public void AttackHandler()
    {
        // Checks run in order: alliance membership, a free march slot, the boss still present,
        // then enough stamina. Each failure shows its message and stops, and a missing boss
        // returns silently.
        if(PlayerData.inst.allianceId <= 0)
        {
            string textfromtable = "toast_not_join_alliance";
            UIManager.inst.toast.Show(ScriptLocalization.Get(textfromtable, true));
            return;
        }
        // Slots are full when the player's own marches reach the city's marchSlot count.
        if (DBManager.inst.DB_March.marchOwner.Count >= PlayerData.inst.playerCityData.marchSlot)
        {
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
            return;
        }
        HeroData hData = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        WorldBossData staticBoss = DBManager.inst.DB_WorldBossDB.Get(_tileData.ResourceId);
        
        WorldBossStaticInfo staticInfo = staticBoss != null ? ConfigManager.inst.DB_WorldBoss.GetData(staticBoss.configId) : null;
        if (staticBoss != null)
        {
            int energyCost = staticInfo.StaminaCost;
            if (hData.spirit < energyCost)
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("monster_attack_not_enough_stamina_description", true));
                return;
            }
        }
        else
        {
            return;
        }
        // Opens the allocation dialog as a GVE rally on this location, passing the boss id and its
        // stamina cost.
        UIManager.inst.OpenDlg("MarchAllocDlg",
            new MarchAllocDlg.Parameter
            {
                location = _targetLocation,
                marchType = MarchAllocDlg.MarchType.startGveRally,
                bossIndex = staticBoss.bossId,
                energyCost = staticInfo.StaminaCost,
            }, true, true, true);
    }
    
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        // Unsubscribing here pairs with AddEventHandler in OnShow, so each show subscribes once.
        RemoveEventHandler();

        Clear();
    }

    
}
