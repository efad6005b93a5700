/*
 * Runs the dragon skill enhancement dialog. It lists the light or dark skill groups, lets the
 * player pick an unlocked skill, shows that skill's current and next star bonus with the item
 * cost, and sends the star upgrade request. Rebuilding the list is deferred: UpdateAll and the
 * type handlers only set _listDirty, and the next Update rebuilds the rows once. Each row reports
 * clicks, icon taps and resets back through delegates, and those handlers refresh the detail
 * panel, the power display and the reset-all button. The 3D dragon model is created on show,
 * disposed on hide, and turned by dragging over its texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Database;
using DB;
using I2.Loc;
using UI;

public class DragonSkillEnhanceDlg : Dialog
{
    /// <summary>
    /// Inactive template row. OnOpen hides it, and CreateSkillStarLevelUpItem clones and activates
    /// it for each skill group.
    /// </summary>
    [SerializeField] DragonSkillEnhanceItem _skillStarLevelUpItemTempalte;
    [SerializeField] UITable _table;
    [SerializeField] UIScrollView _scrollView;

    [SerializeField] GameObject _rootCurrentSelectInfo;
    [SerializeField] GameObject _rootCanStarLevelUp;
    [SerializeField] GameObject _rootMaxStarLevel;

    [SerializeField] UILabel _labelCurrentBonus;
    [SerializeField] UILabel _labelNextBounus;

    [SerializeField] UITexture _textureCostItemIcon;
    [SerializeField] UILabel _labelCostItemCount;

    [SerializeField] UIButton _buttonEnhance;
    [SerializeField] UIButton _buttonResetAll;

    [SerializeField] UIToggle _toggleLight;
    [SerializeField] UIToggle _toggleDark;

    [SerializeField] DragonSkillTipItem         _tipItem;

    [SerializeField] GameObject         _dragonRoot;
    [SerializeField] UITexture          _dragonTexture;
    [SerializeField] DragonPowerItem _dragonPowerItem;
    [SerializeField] UILabel _labelCostItemName;


    DragonView _dragonView;

    /// <summary>
    /// Selects which group list UpdateSkillList loads. OnOpen resets the selection but not this
    /// field.
    /// </summary>
    string _skillType = ConfigDragonSkillGroupInfo.DARK;
    /// <summary>
    /// Zero means nothing is selected. When it is zero, UpdateSkillList fills it with the skill of
    /// the first unlocked group in list order.
    /// </summary>
    long _currentSelectSkillId;
    /// <summary>
    /// Set by UpdateCurrentSelectSkill only when a next star level exists.
    /// OnButtonEnhanceSkillClicked checks it together with a nonzero selection.
    /// </summary>
    bool _canEnhance;
    /// <summary>
    /// Deferred rebuild flag. Several callers can set it in one frame, and Update then rebuilds the
    /// list only once.
    /// </summary>
    bool _listDirty;

    /// <summary>
    /// Rows that currently exist. DestoryAllSkillStarLevelUpItem destroys and clears them before
    /// every rebuild.
    /// </summary>
    List<DragonSkillEnhanceItem> _allStarLevelUpItem = new List<DragonSkillEnhanceItem>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Paired with the removal in OnClose, so the handler is attached once for each open and
        // close.
        UICamera.onDrag += OnDragEvent;

        // Cleared so the next list rebuild picks the first unlocked skill as the default
        // selection.
        _currentSelectSkillId       = 0;
        _skillStarLevelUpItemTempalte.gameObject.SetActive(false);
        _tipItem.Hide();
        // The list itself is built on the next Update. The detail panel, power and model refresh
        // right away.
        UpdateAll();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Recreated on every show and disposed in OnHide, so a model never outlives the visible
        // dialog.
        CreateDragonView();

        DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        DestoryDragonView();

        DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;
    }

    protected void OnDragonDataChanged(long dragonId)
    {
        // Dragon records are keyed by player uid here, so changes to any other id are ignored.
        if(PlayerData.inst.uid == dragonId){
            UpdateAll();
        }
    }

    protected void UpdateDragonView()
    {
        if (null != _dragonView)
        {
            DragonViewData _dragonViewData = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData, 1);
            // The load is asynchronous. The callback checks _dragonView again because
            // DestoryDragonView may have disposed and nulled it before loading finished.
            _dragonView.LoadAsync(_dragonViewData, true, (ret, asset) => {
                if (null != _dragonView && ret)
                {
                    _dragonView.SetRendererLayer("UI3D");
                    _dragonView.Show();
                    _dragonView.SetAnimationStateTrigger("EnterUI");
                }
            });
        }
    }

    protected void UpdateAll()
    {
        // Only marks the list. Update performs the rebuild, and the calls below refresh the other
        // parts immediately.
        _listDirty = true;

        UpdateCurrentSelectSkill();
        UpdateDragonDetail();
        UpdateDragonView();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        UICamera.onDrag -= OnDragEvent;
    }

    protected void UpdateDragonDetail() 
    {
        _dragonPowerItem.Refresh();
    }

    protected void CreateDragonView()
    {
        if(_dragonView != null)
        {
            // Disposes any previous model before mounting a new one under the same root.
            DestoryDragonView();
        }
        _dragonView = new DragonView();
        _dragonView.Mount(_dragonRoot.transform);
        _dragonView.SetPosition(Vector3.zero);
        _dragonView.SetRotation(Quaternion.identity);
        // Places the model at the root's origin with no rotation and a uniform scale of 400.
        // OnDragEvent later turns the root, not the model.
        _dragonView.SetScale(new Vector3(400, 400, 400));

        DragonViewData _dragonViewData = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData, 1);
        _dragonView.LoadAsync(_dragonViewData, true, (ret, asset) => {
            if (null != _dragonView && ret)
            {
                _dragonView.SetRendererLayer("UI3D");
                _dragonView.Show();
                _dragonView.SetAnimationStateTrigger("EnterUI");
            }
        });
    }

    protected void DestoryDragonView()
    {
        if (_dragonView != null)
        {
            _dragonView.Dispose();
            _dragonView = null;
        }
    } 

    public void OnToggleChanged()
    {
        // Gets the active toggle of toggle group 2. If it is neither of this dialog's toggles,
        // nothing changes.
        var toogled = UIToggle.GetActiveToggle(2);

        if (toogled == _toggleLight)
        {
            OnButtonLightClicked();
        }
        if (toogled == _toggleDark)
        {
            OnButtonDarkClicked();
        }
    }

    public void Update()
    {
        if(_listDirty)
        {
            // The flag is cleared before rebuilding. If UpdateSkillList returns early for missing
            // dragon data, nothing retries until something sets the flag again.
            _listDirty = false;
            UpdateSkillList();
        }
        
    }

    public void OnButtonLightClicked()
    {
        _skillType = ConfigDragonSkillGroupInfo.LIGHT;
        // Clearing the selection lets the rebuild choose the first unlocked skill of the new type.
        _currentSelectSkillId = 0;
        _listDirty = true;
    }

    public void OnButtonDarkClicked()
    {
        _skillType = ConfigDragonSkillGroupInfo.DARK;
        _currentSelectSkillId = 0;
        _listDirty = true;
    }

    public void OnSkillIconClicked(DragonSkillEnhanceItem item)
    {
        //找到点击的那个item位置
        _tipItem.SetSkillId(item.SkillId);
        // Keeps the tip's x and z and copies only the clicked row's world y, so the tip lines up
        // beside that row.
        Vector3 pos = _tipItem.transform.position;
        pos.y = item.transform.position.y;
        _tipItem.transform.position = pos;
        _tipItem.Show();
    }

    public void OnSkillReseted(DragonSkillEnhanceItem item)
    {
        // A single reset changes star levels, so the bonus panel, power and reset-all state are
        // reread. The list itself is not rebuilt.
        UpdateCurrentSelectSkill();
        UpdateDragonDetail();
        UpdateResetAllButtonState();
    }

    public void OnSkillLevelUpItemClicked(DragonSkillEnhanceItem item)
    {
       ConfigDragonSkillMainInfo skillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(item.SkillId);
       bool unlock = ConfigManager.inst.DB_ConfigDragonSkillGroup.CheckDragonSkillGroupIsUnLock(skillMainInfo.group_id);
       // Locked groups can't be selected, and the current selection stays as it was.
       if(!unlock)
       {
            return;
       }

        // Returns null when the previous id has no row, for example when it is zero, so the
        // deselect step is skipped.
        DragonSkillEnhanceItem lastItem = GetSkillStarLevelUpItemById(_currentSelectSkillId);
        if(lastItem!=null)
        {
            lastItem.SetSelected(false);
        }
        item.SetSelected(true);
        _currentSelectSkillId = item.SkillId;
        UpdateCurrentSelectSkill();
    }

    public void UpdateCurrentSelectSkill()
    {
        // Disabled first and enabled again below only when a next star level exists and enough
        // items are held.
        _buttonEnhance.isEnabled = false;
        if(0 == _currentSelectSkillId)
        {
            _rootCurrentSelectInfo.SetActive(false);
            return;
        }

        _rootCurrentSelectInfo.SetActive(true);
        _rootCanStarLevelUp.SetActive(false);
        _rootMaxStarLevel.SetActive(false);

        var dragonData = PlayerData.inst.dragonData;
        if (dragonData != null)
        {
            // The star level belongs to the skill's group, so every skill level in one group
            // shares it.
            int currentStarLevel = dragonData.GetSkillGroupStarLevelBySkillId(_currentSelectSkillId);
            DragonSkillEnhanceInfo currentStarLevelInfo = ConfigManager.inst.DB_DragonSkillEnhance.GetByStarLevel(currentStarLevel);
            // A missing entry for the next level means the group is at max star, and only the
            // current bonus is shown.
            DragonSkillEnhanceInfo nextStarLevelInfo = ConfigManager.inst.DB_DragonSkillEnhance.GetByStarLevel(currentStarLevel + 1);
            // When the current level has no table entry, for example star 0, the bonus shows as
            // 0%.
            float currentEnhanceEffect = currentStarLevelInfo != null ? currentStarLevelInfo.EnhanceEffect : 0;
            if(nextStarLevelInfo == null)
            {
                _rootMaxStarLevel.SetActive(true);
                // EnhanceEffect is a fraction. For example, 0.25 times 100 is shown as "25%".
                _labelCurrentBonus.text = string.Format("{0}%", currentEnhanceEffect * 100);
            }
            else
            {
                float nextEnhanceEffect = nextStarLevelInfo.EnhanceEffect;
                _labelCurrentBonus.text = string.Format("{0}%", currentEnhanceEffect * 100);
                _labelNextBounus.text = string.Format("{0}%", nextEnhanceEffect * 100);

                _rootCanStarLevelUp.SetActive(true);

                ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(nextStarLevelInfo.ItemId);
                if (item != null)
                {
                    Dictionary<string, string> param = new Dictionary<string, string> {
                        {"0", item.LocName},
                    };
                    _labelCostItemName.text = ScriptLocalization.GetWithPara("dragon_skill_enhance_items_needed", param);
                    BuilderFactory.Instance.HandyBuild(_textureCostItemIcon, item.ImagePath);
                }
                 
                ConsumableItemData data = DBManager.inst.DB_Item.Get(nextStarLevelInfo.ItemId);
                // Having no inventory record counts as holding zero items.
                long itemCount = null != data ? data.quantity : 0;
                // Example: holding 3 of 5 needed shows a red "3/5", sets _canEnhance to false and
                // disables the enhance button.
                if(itemCount < nextStarLevelInfo.ItemCount)
                {
                    _canEnhance = false;
                    // Bracketed hex codes are NGUI color tags. Only the held count is tinted red.
                    _labelCostItemCount.text = string.Format("[ff0000ff]{0}[ffffffff]/{1}", itemCount, nextStarLevelInfo.ItemCount);
                }
                else
                {
                    _canEnhance = true;
                    _labelCostItemCount.text = string.Format("[ffffffff]{0}/{1}", itemCount, nextStarLevelInfo.ItemCount);
                }

                _buttonEnhance.isEnabled = _canEnhance;
            }
        }
    }

    int CompareDragon(DragonInfo a, DragonInfo b)
    {
        return a.level.CompareTo(b.level);
    }

    protected void UpdateResetAllButtonState()
    {
        var dragonData = PlayerData.inst.dragonData;
        if (dragonData == null)
        {
            return;
        }

        // Enabled while any group has a star enhancement. With no dragon data the button keeps its
        // previous state.
        _buttonResetAll.isEnabled = dragonData.HaveSkillGroupEnhanced();
    }

    public void UpdateSkillList()
    {
        var dragonData = PlayerData.inst.dragonData;
        if (dragonData == null)
        {
            return;
        }

        // Old rows are removed before new ones are created, so each group appears only once.
        DestoryAllSkillStarLevelUpItem();
        bool haveEnhancedSkill = false;
        List<ConfigDragonSkillGroupInfo> list = null; ;
        if (_skillType == ConfigDragonSkillGroupInfo.LIGHT)
        {
            list = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetLightDragonSkillGroupInfo();
        }
        else
        {
            list = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDarkDragonSkillGroupInfo();
        }
        foreach (ConfigDragonSkillGroupInfo info in list)
        {
            DragonSkillEnhanceItem item = CreateSkillStarLevelUpItem();
            // Locked groups show their lowest-level skill. Unlocked groups switch to their
            // highest-level skill below.
            ConfigDragonSkillMainInfo skillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetCurrentMinLevSkillByGrounpId(info.internalId);
            if (ConfigManager.inst.DB_ConfigDragonSkillGroup.CheckDragonSkillGroupIsUnLock(info.internalId))
            {
                skillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetCurrentMaxLevSkillByGrounpId(info.internalId);
                if (_currentSelectSkillId == 0)
                {
                    _currentSelectSkillId = skillMainInfo.internalId;
                }
            }
            item.SetSkillId(skillMainInfo.internalId);
            item.SetSelected(skillMainInfo.internalId == _currentSelectSkillId);
            // Handlers attach to freshly created rows only. Old rows are destroyed on each
            // rebuild, so handlers never stack.
            item.OnClicked += OnSkillLevelUpItemClicked;
            item.OnSkillIconClicked += OnSkillIconClicked;
            item.OnSkillReseted += OnSkillReseted;

            int starLevel = dragonData.GetSkillGroupStarLevel(info.internalId);
            if (starLevel > 0)
            {
                haveEnhancedSkill = true;
            }
        }

        // Lays out the new rows. Then movement is briefly unrestricted while the scroll view is
        // reset to its start and its momentum cleared, before it is set back to vertical.
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.movement = UIScrollView.Movement.Unrestricted;
        _scrollView.ResetPosition();
        _scrollView.currentMomentum = Vector3.zero;
        _scrollView.movement = UIScrollView.Movement.Vertical;
        // The rebuild may have changed the selection, so the detail panel and reset-all button are
        // refreshed afterwards.
        UpdateCurrentSelectSkill();
        UpdateResetAllButtonState();
    }

    protected DragonSkillEnhanceItem GetSkillStarLevelUpItemById(long skillId)
    {
        // Returns the first row whose SkillId matches, or null if none does.
        return _allStarLevelUpItem.Find(p => { return p.SkillId == skillId; } );
    }

    protected void DestoryAllSkillStarLevelUpItem()
    {
        foreach(var i in _allStarLevelUpItem)
        {
            // DestroyImmediate removes rows this frame, so the Reposition call in the same rebuild
            // doesn't lay out stale children.
            DestroyImmediate(i.gameObject);
        }
        _allStarLevelUpItem.Clear();
    }

    protected DragonSkillEnhanceItem CreateSkillStarLevelUpItem()
    {
        GameObject go = GameObject.Instantiate(_skillStarLevelUpItemTempalte.gameObject);
        go.SetActive(true);
        // SetParent keeps world position and scale by default, so the local scale is reset to one
        // afterwards.
        go.transform.SetParent(_table.transform);
        go.transform.localScale = Vector3.one;
        DragonSkillEnhanceItem item = go.GetComponent<DragonSkillEnhanceItem>();
        _allStarLevelUpItem.Add(item);
        return item;
    }

    public void OnButtonEnhanceSkillClicked()
    {
        // Needs both a selection and enough items, as computed by the last
        // UpdateCurrentSelectSkill.
        if (_currentSelectSkillId != 0 && _canEnhance)
        {
            Hashtable reqData = new Hashtable();
            reqData.Add("skill_id", _currentSelectSkillId);
            // The server performs the upgrade. OnEnhanceSkillCallback updates the view only when
            // the result is successful.
            RequestManager.inst.SendRequest("Dragon:upgradeSkillStar", reqData, OnEnhanceSkillCallback, true);
        }
    }

    protected void OnEnhanceSkillCallback(bool result, object data) 
    {
        if(result)
        {
            DragonSkillEnhanceItem item = GetSkillStarLevelUpItemById(_currentSelectSkillId);
            if(item)
            {
                // Setting the same id again rereads the new star level, which PlayEnhancedEffect
                // uses to place its effect on the newest star.
                item.SetSkillId(_currentSelectSkillId);
                item.PlayEnhancedEffect();
            }
            UpdateCurrentSelectSkill();
            UpdateDragonDetail();
            UpdateResetAllButtonState();
        }
    }

    public void OnButtonResetAllSkillsClicked()
    {
        // Reset-all is paid through the shop entry's item, shown in a use-or-buy popup. The popup
        // result comes back to OnResetAllSkillsCallback.
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData("shopitem_dragon_skill_enhance_reset_all");
        if(info!=null){
            UseOrBuyAndUseItemPopup.Parameter param = new UseOrBuyAndUseItemPopup.Parameter();
            param.itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
            param.callback = OnResetAllSkillsCallback;
            param.titleText = Utils.XLAT("dragon_skill_enhance_reset_title");
            param.btnText = Utils.XLAT("id_uppercase_confirm");

            UIManager.inst.OpenPopup("UseOrBuyAndUseItemPopup", param);
        }
        else
        {
            D.error("can not find shop item: shopitem_dragon_skill_enhance_reset_all");
        }
    }


    protected void OnResetAllSkillsCallback(bool result, object data)
    {
        if(result)
        {
            // Every group may have changed, so the whole list is marked for rebuilding along with
            // the other panels.
            UpdateAll();
        }
    }

     void OnDragEvent(GameObject go, Vector2 delta)
    {
        // Ignores drags that start on any object other than the dragon texture.
        if (go != _dragonTexture.gameObject)
        {
            return;
        }

        float scale = 1.0f;
        // Turns the root around its up axis by minus the horizontal drag. With scale 1, dragging
        // 30 pixels right gives minus 30 degrees.
        _dragonRoot.transform.Rotate(Vector3.up, -delta.x / scale);
    }
}
