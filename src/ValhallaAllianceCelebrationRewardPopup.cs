/*
 * Shows one celebration step chest: its title, the prestige and crystal amounts plus any item
 * rewards, and whether the player can claim it. The step index arrives through Parameter.
 * ValhallaPayload supplies the reward info and the unlocked, collected and collectable checks that
 * drive the description and the collect button. Claiming sends the step to the server; on success
 * it plays the collect effect and closes the popup. Hiding returns the reward slots to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

public class ValhallaAllianceCelebrationRewardPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public int rewardIndex;
    }

    [SerializeField]
    UILabel _labelTitle;
    [SerializeField]
    UILabel _labelDescription;
    [SerializeField]
    UIButton _buttonCollect;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UITable _table;
    [SerializeField]
    GameObject _itemPrefab;

    private ValhallaAllianceCelebrationRewardInfo _rewardInfo;
    private Dictionary<int, ValhallaCelebrationRewardSlot> _itemDict = new Dictionary<int, ValhallaCelebrationRewardSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();
    /// <summary>
    /// Stays -1 until a Parameter supplies a step; UpdateMainUI also uses it to build the title
    /// key.
    /// </summary>
    private int _rewardIndex = -1;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        // When orgParam is not a Parameter, the index and info from any earlier show are kept. On
        // a first show they stay -1 and null, so both updates return early.
        Parameter p = orgParam as Parameter;
        if (p != null)
        {
            _rewardIndex = p.rewardIndex;
            _rewardInfo = ValhallaPayload.Instance.GetCelebrationStepRewardInfo(_rewardIndex);
        }
        UpdateUI();
        UpdateMainUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        ClearData();
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    void UpdateUI()
    {
        if (_rewardInfo == null)
        {
            return;
        }

        ClearData();

        // Slots are keyed by display order: 0 is prestige, 1 is crystal, and item rewards follow
        // from 2.
        int index = 0;
        var item = GenerateSlot();
        // Amounts show as X followed by the value run through Utils.FormatThousands.
        item.SetData(ValhallaPayload.Instance.SacrificePrestigeImagePath, "X " + Utils.FormatThousands(_rewardInfo.alliancePrestige.ToString()), "Texture/Equipment/frame_equipment_5", "sacrifice_prestige");
        _itemDict.Add(index++, item);

        item = GenerateSlot();
        item.SetData(ValhallaPayload.Instance.SacrificeCrystalImagePath, "X " + Utils.FormatThousands(_rewardInfo.allianceSacrificeCrystal.ToString()), "Texture/Equipment/frame_equipment_5", "sacrifice_crystal");
        _itemDict.Add(index++, item);

        if (_rewardInfo.rewards != null)
        {
            foreach (var pair in _rewardInfo.rewards.rewards)
            {
                long itemId = 0;
                int itemCount = pair.Value;
                // Reward keys are item ids held as strings. A key that fails to parse leaves
                // itemId at 0 and, like any id of 0 or less, gets no slot.
                long.TryParse(pair.Key, out itemId);
                if (itemId > 0)
                {
                    item = GenerateSlot();
                    item.SetData(itemId, "X " + Utils.FormatThousands(itemCount.ToString()));
                    _itemDict.Add(index++, item);
                }
            }
        }
        Reposition();
    }

    void UpdateMainUI()
    {
        if (_rewardInfo == null)
        {
            return;
        }

        // There are four outcomes. A locked step shows the alliance score needed to unlock it. An
        // unlocked, collected step says it was already received. An unlocked, uncollected step
        // that is not collectable shows the personal score needed. Only the remaining case clears
        // the text and enables the collect button.
        if (ValhallaPayload.Instance.IsCelebrationRewardUnlocked(_rewardIndex))
        {
            if (ValhallaPayload.Instance.IsCelebrationRewardCollected(_rewardIndex))
            {
                _labelDescription.text = Utils.XLAT("alliance_hero_chest_already_received_description");
                _buttonCollect.isEnabled = false;
            }
            else
            {
                if (!ValhallaPayload.Instance.IsCelebrationRewardCollectable(_rewardIndex))
                {
                    Dictionary<string, string> p = new Dictionary<string, string>();
                    p.Add("0", ValhallaPayload.Instance.GetCelebrationIndividualStepScore(_rewardIndex).ToString());
                    _labelDescription.text = ScriptLocalization.GetWithPara("alliance_hero_no_contributions_description", p, true);
                    _buttonCollect.isEnabled = false;
                }
                else
                {
                    _labelDescription.text = string.Empty;
                    _buttonCollect.isEnabled = true;
                }
            }
        }
        else
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("0", ValhallaPayload.Instance.GetCelebrationStepScore(_rewardIndex).ToString());
            _labelDescription.text = ScriptLocalization.GetWithPara("alliance_hero_points_needed_unlock_description", p, true);
            _buttonCollect.isEnabled = false;
        }

        // The title key is the base key with the step index appended; for example, step 2 reads
        // id_alliance_hero_chest_name2.
        _labelTitle.text = Utils.XLAT("id_alliance_hero_chest_name" + _rewardIndex);
    }

    public void OnCollectRewardClick()
    {
        Hashtable ht = new Hashtable();
        ht.Add("uid", PlayerData.inst.uid);
        ht.Add("step_id", _rewardIndex);
        // On failure nothing happens and the popup stays open; on success the effect is shown
        // before the popup closes.
        MessageHub.inst.GetPortByAction("AllianceHallvalor:claimAllianceChest").SendRequest(ht, (bool ret, object data) =>
            {
                if (ret)
                {
                    ShowCollectEffect();
                    OnCloseClick();
                }
            }, true);
    }

    void ShowCollectEffect()
    {
        List<Item2RewardInfo.Data> items = new List<Item2RewardInfo.Data>();

        // Unlike UpdateUI, no entry is filtered here: every reward pair becomes one effect item,
        // and a key that does not parse gives item id 0.
        if (_rewardInfo != null && _rewardInfo.rewards != null && _rewardInfo.rewards.rewards != null)
        {
            foreach (var pair in _rewardInfo.rewards.rewards)
            {
                long itemId = 0;
                int itemCount = pair.Value;
                long.TryParse(pair.Key, out itemId);
                Item2RewardInfo.Data data = new Item2RewardInfo.Data();
                data.itemid = itemId;
                data.count = itemCount;
                items.Add(data);
            }
        }
        DicePayload.Instance.ShowCollectEffect(items);
    }

    void ClearData()
    {
        foreach (var pair in _itemDict)
        {
            GameObject go = pair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    ValhallaCelebrationRewardSlot GenerateSlot()
    {
        // Same pool pattern as the other views: initialise with the prefab and parent, then add an
        // active child under the table.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        var go = _itemPool.AddChild(_table.gameObject);
        go.SetActive(true);
        var item = go.GetComponent<ValhallaCelebrationRewardSlot>();
        return item;
    }
}
