/*
 * Renders one trial stage on the map: monster icon, type icon, city model, lock or defeated
 * marker, and a pop-up circle menu with view and attack buttons. Init reads the battle id and
 * owner callbacks from MerlinTrialCityItemData, builds the visuals from config, and sets the
 * markers from MerlinTrialsHelper's monster status. A city click only reports a selection to the
 * owner through the select callback; ShowCircleMenu, which opens the menu, is public. The attack
 * and view buttons open the march dialog or the detail popup and pass their results back through
 * the focus and battle-finish callbacks.
 */
using System;
using UnityEngine;
using UI;

public class MerlinTrialCityItemData : IComponentData
{
    public long battleId;
    public Action<long> onSelectAction;
    public Action<long> onFocusAction;
    public Action<long> onBattleFinishAction;
}

public class MerlinTrialCityItem : ComponentRenderBase
{
    public GameObject _circleMenuGO;
    public GameObject _groupBg;

    public UIButton _attackBtn;
    public UIButton _checkBtn;

    public GameObject _monsterGo;
    public UITexture _monsterIcon;
    public UISprite _monsterTypeIcon;
    public GameObject _monsterKilled;
    public GameObject _lockGo;
    public GameObject _cityRoot;

    public UILabel _attackLabel;
    public UILabel _viewLabel;

    public long BattleId { get; private set; }

    private bool _showCircleMenu = false;
    private Action<long> _onSelectHandler;
    private Action<long> _onFocusHandler;
    private Action<long> _onBattleFinishHandler;

    private GameObject _city;

    private const string VFX_PATH = "Prefab/VFX/MerlinTrials/fx_merlin_trial_challenged";
    /// <summary>
    /// Created on the first Init and reused by later Init calls; it is released only in Dispose.
    /// </summary>
    private IVfx _vfx;

    public override void Init()
    {
        base.Init();
        MerlinTrialCityItemData itemData = data as MerlinTrialCityItemData;
        // Each Init starts with the menu closed, whatever state the previous data left.
        _showCircleMenu = false;
        _circleMenuGO.SetActive(false);

        BattleId = itemData.battleId;
        _onSelectHandler = itemData.onSelectAction;
        _onFocusHandler = itemData.onFocusAction;
        _onBattleFinishHandler = itemData.onBattleFinishAction;

        var mainInfo = ConfigManager.inst.DB_MerlinTrialsMain.Get(BattleId);
        BuilderFactory.Instance.HandyBuild(_monsterIcon, mainInfo.IconPath, null, true, false, string.Empty);

        // The type icon comes from the group config of the trial that this battle belongs to.
        var groupInfo = ConfigManager.inst.DB_MerlinTrialsGroup.Get(mainInfo.trialId);
        _monsterTypeIcon.spriteName = groupInfo.TypeIconPath;

        var obj = AssetManager.Instance.Load(mainInfo.CityImagePath, null);
        UpdateCity(obj as UnityEngine.GameObject);

        if(null == _vfx)
        {
            _vfx = VfxManager.Instance.Create(VFX_PATH);
            NGUITools.SetLayer(_vfx.gameObject, LayerMask.NameToLayer("NGUI"));
        }

        MerlinMonsterStatus monsterStatus = MerlinTrialsHelper.inst.GetMonsterStatus(BattleId);
        // Only a defeated monster plays the challenged effect; the other two states stop it, so a
        // reused item does not keep the effect from earlier data.
        switch (monsterStatus)
        {
            case MerlinMonsterStatus.locked:
                {
                    _lockGo.SetActive(true);
                    _monsterKilled.SetActive(false);
                    _vfx.Stop();
                    break;
                }
            case MerlinMonsterStatus.defeated:
                {
                    _lockGo.SetActive(false);
                    _monsterKilled.SetActive(true);
                    _vfx.Play(transform);
                    break;
                }
            case MerlinMonsterStatus.can_attack:
                {
                    _lockGo.SetActive(false);
                    _monsterKilled.SetActive(false);
                    _vfx.Stop();
                    break;
                }
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        if(null != _vfx)
        {
            VfxManager.Instance.Delete(_vfx);
            _vfx = null;
        }
    }

    private void UpdateCity(GameObject cityPrefab)
    {
        if (_city != null)
        {
            // The old city is detached first because Destroy takes effect at the end of the frame,
            // and the old city would otherwise sit beside the new one until then.
            _city.transform.parent = null;
            UnityEngine.GameObject.Destroy(_city);
        }

        _city = UnityEngine.GameObject.Instantiate(cityPrefab);
        NGUITools.SetLayer(_city, LayerMask.NameToLayer("NGUI"));
        _city.transform.parent = _cityRoot.transform;
        // Fixed placement: 30 units up inside _cityRoot and scaled by 1.2.
        _city.transform.localPosition = new Vector3(0f, 30f, 0f);
        _city.transform.localScale = Vector3.one * 1.2f;

        // Every SpriteRenderer under _cityRoot, not only the new city's, gets a fresh material
        // with this shader.
        var renderers = _cityRoot.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0, count = renderers.Length; i < count; ++i)
        {
            renderers[i].material = new Material(Shader.Find("Unlit/Transparent Colored"));
        }
    }

    public void OnCityClick()
    {
        if (_showCircleMenu)
        {
            // A click while the menu is open reports -1 instead of the battle id, so a second
            // click on the same city sends a different value than the first.
            OnSelect(-1);
        }
        else
        {
            OnSelect(BattleId);
        }
    }

    public void ShowCircleMenu(bool show)
    {
        _showCircleMenu = show;
        _circleMenuGO.SetActive(_showCircleMenu);

        if (_showCircleMenu)
        {
            _viewLabel.text = Utils.XLAT("id_details");
            _attackLabel.text = Utils.XLAT("id_challenge");

            PlayButtonAnimation();

            AudioManager.Instance.PlaySound("sfx_kingdom_map_click_city", false);
        }
    }

    private void PlayButtonAnimation()
    {
        CircleAnimation(0f);
        // iTween calls CircleAnimation and OnComplete by name, so renaming either method breaks
        // the animation. easeInOutBack overshoots, so the scale briefly passes outside 0 to 1
        // during the 0.1 s run.
        System.Collections.Hashtable hash = iTween.Hash("from", 0f,
            "to", 1f,
            "time", 0.1f,
            "easetype", iTween.EaseType.easeInOutBack,
            "onupdate", "CircleAnimation",
            "oncomplete", "OnComplete");
        iTween.ValueTo(gameObject, hash);

    }

    private void CircleAnimation(float value)
    {
        _circleMenuGO.transform.localScale = new Vector3(1f, 1f, 1f) * value;
    }

    private void OnComplete()
    {
        // Pins the scale at exactly 1 after the easing overshoot.
        CircleAnimation(1f);
    }

    public void OnAttackClick()
    {
        // The checks run in order: a closed day is reported before a locked stage, and only an
        // open, unlocked stage opens the march dialog.
        if(!MerlinTrialsHelper.inst.IsOpenDay(BattleId))
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_trial_not_open"), null, 3f, false);
            return;
        }
        
        var monsterStatus = MerlinTrialsHelper.inst.GetMonsterStatus(BattleId);
        if(monsterStatus == MerlinMonsterStatus.locked)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_trial_complete_previous_challenge"), null, 3f, false);
            return;
        }

        // When the dialog reports the battle's end, the owner's battle-finish callback receives
        // the battle id through OnBattleFinished.
        UIManager.inst.OpenDlg("MerlinTrials/MerlinTrialsMarchAllocDlg", new MerlinTrialsMarchAllocDialog.Parameter()
        {
            battleId = BattleId,
            onBattleFinishCallback = OnBattleFinished
        },
        true, true, true);
    }

    public void OnViewClick()
    {
        // The detail popup gets the same battle-finish forwarding, plus OnFocus, which passes its
        // battle id on to the owner's focus callback.
        UIManager.inst.OpenPopup("MerlinTrials/MonsterDetailPopup", new MerlinTrialsMonsterDetailPopup.Parameter()
        {
            battleId = BattleId,
            onFocus = OnFocus,
            onBattleFinished = OnBattleFinished
        });
    }

    private void OnFocus(long battleId)
    {
        if(null != _onFocusHandler)
        {
            _onFocusHandler(battleId);
        }
    }

    /// <summary>
    /// Each forwarder does nothing when the owner supplied no callback.
    /// </summary>
    private void OnSelect(long battleId)
    {
        if(null != _onSelectHandler)
        {
            _onSelectHandler(battleId);
        }
    }

    private void OnBattleFinished(long battleId)
    {
        if (null != _onBattleFinishHandler)
        {
            _onBattleFinishHandler(battleId);
        }
    }
}
