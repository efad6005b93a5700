/*
 * Main dragon skill dialog. It shows the dragon's name and power, the skill containers, the power
 * item, a rotatable 3D dragon model and a background matching the dragon's tendency, plus buttons
 * to reset all skills or open the config dialog. OnOpen creates and mounts the DragonView,
 * subscribes to dragon and skill data changes and to drag events, and renders once. OnClose
 * disposes the view, clears the children and unsubscribes. Data-change events only set a flag, and
 * Update rebuilds the UI on the next frame, so several changes in one frame lead to a single
 * refresh.
 */
using UnityEngine;
using DB;
using UI;

public class DragonSkillDlg : Dialog {
    public UILabel title;

    public UILabel dragonName;
    public UILabel dragonPower;
    public UITexture renameIcon;

    public SkillContainer[] container;
    public DragonPowerItem powerItem;

    public GameObject dragonRoot;
    private DragonView _dragonView;
    public UITexture dragonTexture;
    public float dragonRotateFactor = 1f;

    public GameObject nomarlBg;
    public GameObject light_01_bg;
    public GameObject light_02_bg;
    public GameObject dark_01_bg;
    public GameObject dark_02_bg;

    public GameObject resetSkillEffect;

    public UIButton resetButton;
    public UIButton assignButton;
    public DragonTendencySkilBar tendencySkillBar = null;

    /// <summary>
    /// All five backgrounds are hidden and then the one for the current tendency is shown; a
    /// tendency not listed here leaves every background hidden.
    /// </summary>
    void PlayDragonBg()
    {
        NGUITools.SetActive(nomarlBg, false);
        NGUITools.SetActive(light_01_bg, false);
        NGUITools.SetActive(light_02_bg, false);
        NGUITools.SetActive(dark_01_bg, false);
        NGUITools.SetActive(dark_02_bg, false);

        switch (PlayerData.inst.dragonData.tendency)
        {
            case DragonData.Tendency.normal:
                NGUITools.SetActive(nomarlBg, true);
                break;
            case DragonData.Tendency.pure:
                NGUITools.SetActive(light_01_bg, true);
                break;
            case DragonData.Tendency.shine:
                NGUITools.SetActive(light_02_bg, true);
                break;
            case DragonData.Tendency.swift:
                NGUITools.SetActive(dark_01_bg, true);
                break;
            case DragonData.Tendency.ferocious:
                NGUITools.SetActive(dark_02_bg, true);
                break;
        }

    }

    public override void OnOpen(UIControler.UIParameter orgParam) {
        base.OnOpen(orgParam);
        if (dragonRoot != null)
        {            
            _dragonView = new DragonView();
			_dragonView.Mount(dragonRoot.transform);
			_dragonView.SetPosition(Vector3.zero);
			_dragonView.SetRotation(Quaternion.identity);
			_dragonView.SetScale(new Vector3(400, 400, 400));
			_dragonView.SetRendererLayer("UI3D");
        }
        AddEventHandler();
        UpdateUI();
        // The guide hint on the assign button is shown once, and the flag is cleared so it does
        // not appear again; DistributeSkill removes the hint.
        if (LinkerHub.Instance.NeedGuide)
        {
            LinkerHub.Instance.MountHint(assignButton.transform, 0, null);
            LinkerHub.Instance.NeedGuide = false;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Each time the dialog is shown, the model is reloaded and returned to its idle animation.
        RefreshDragon();
    }

    public override void OnClose(UIControler.UIParameter orgParam) {
        if (_dragonView != null) {
            _dragonView.Dispose();
            // Clearing the field makes any LoadAsync callback that arrives after closing do
            // nothing, because both callbacks check for null.
            _dragonView = null;
        }
        base.OnClose(orgParam);
        Clear();
        RemoveEventHandler();
    }

    /// <summary>
    /// Set by OnDataChanged and cleared at the start of UpdateUI.
    /// </summary>
    bool needRefresh = false;
    void Update()
    {
        if (needRefresh)
        {
            UpdateUI();
        }
    }

    void UpdateUI()
    {
        needRefresh = false;
        NGUITools.SetActive(resetSkillEffect, false);
        BuilderFactory.Instance.HandyBuild(renameIcon, Utils.GetUITextPath() + "item_dragon_rename", null);
        title.text = I2.Loc.ScriptLocalization.Get("dragon_skill_title");
        dragonName.text = I2.Loc.ScriptLocalization.Get(PlayerData.inst.dragonData.Name);
        dragonPower.text = PlayerData.inst.userData.dragon_power.ToString();
        powerItem.Refresh();
        for (int i = 0; i < container.Length; i++) {
            container[i].Refresh();
        }
        powerItem.Refresh();
        if (_dragonView != null) {
            var dragondata = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData);
            _dragonView.LoadAsync(dragondata, true, (ret, asset) => {
                if(_dragonView != null && ret) {
					_dragonView.SetRendererLayer("UI3D");
                    _dragonView.Show();
                    _dragonView.SetAnimationStateTrigger("EnterUI");
                }
            });
        }

        // The reset button is enabled only when the skill database reports that a full reset is
        // possible.
        resetButton.isEnabled = DBManager.inst.DB_DragonSkill.CanResetAllSKill();

        PlayDragonBg();

        tendencySkillBar.UpdateUI();
    }

    void RefreshDragon()
    {
        if (_dragonView != null) {
            var dragondata = DragonUtils.GetDragonViewData(PlayerData.inst.dragonData);
            _dragonView.LoadAsync(dragondata, true, (ret, asset) => {
                if(_dragonView != null && ret) {
					_dragonView.SetRendererLayer("UI3D");
                    _dragonView.PlayAnimation("idle", 0.0f);
                }
            });
        }
    }

    void Clear() {
        for (int i = 0; i < container.Length; i++) {
            container[i].Clear();
        }
        powerItem.Clear();
        BuilderFactory.Instance.Release(renameIcon);
    }

    void ResetEffect()
    {
        if (resetSkillEffect != null)
        {
            NGUITools.SetActive(resetSkillEffect,false);
            // Turning the effect off and then on again makes it play again even when it is already
            // showing.
            NGUITools.SetActive(resetSkillEffect, true);
        }
    }

    public void ResetSkill()
    {
        // A full reset goes through the use-or-buy item popup; UseItemCallBack plays the effect
        // and sound only when that succeeds.
        var info = ConfigManager.inst.DB_Shop.GetShopData("shopitem_dragon_skill_reset_all");
        var param = new UseOrBuyAndUseItemPopup.Parameter();
        param.itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
        param.callback = UseItemCallBack;
        param.titleText = Utils.XLAT("dragon_skill_reset_skill_title");
        param.btnText = Utils.XLAT("dragon_skill_reset_skill_button");
        UIManager.inst.OpenPopup("UseOrBuyAndUseItemPopup", param);
    }

    void UseItemCallBack(bool success, object result)
    {
        if (success)
        {
            ResetEffect();
            AudioManager.Instance.PlaySound("sfx_city_dragon_skill_reset_all", false);
        }
    }

    public void OnHelpBtClick()
    {
        UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter() { id = "help_dragon_skill" });
    }

    public void DistributeSkill()
    {
        LinkerHub.Instance.DisposeHint(assignButton.transform);
        UIManager.inst.OpenDlg("Dragon/DragonSkillConfigDialog", null, true);
    }

    void AddEventHandler()
    {
        DBManager.inst.DB_Dragon.onDataChanged += OnDataChanged;
        DBManager.inst.DB_DragonSkill.onDataChanged += OnDataChanged;
        UICamera.onDrag += OnDragEvent;
    }

    void OnDataChanged(long id)
    {
        // Change events for any id other than the local player's are ignored.
        if (id == PlayerData.inst.uid)
        {
            needRefresh = true;
        }
    }

    void RemoveEventHandler()
    {
        UICamera.onDrag -= OnDragEvent;
        DBManager.inst.DB_Dragon.onDataChanged -= OnDataChanged;
        DBManager.inst.DB_DragonSkill.onDataChanged -= OnDataChanged;
    }

    void OnDragEvent(GameObject go, Vector2 delta)
    {
        // Only drags on the dragon texture rotate the model.
        if (go != dragonTexture.gameObject)
        {
            return;
        }
        // The rotation is in degrees around the vertical axis. For example, with a factor of 1, a
        // 30-pixel drag to the right turns the model by -30 degrees; a larger factor slows the
        // rotation down.
        dragonRoot.transform.Rotate(Vector3.up, -delta.x / dragonRotateFactor);
    }

    public void ChangeDragonName()
    {
        UIManager.inst.OpenPopup("Dragon/DragonRenamePopup", null);
    }
}
