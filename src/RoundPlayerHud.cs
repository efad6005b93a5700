/*
 * A combatant's HUD in the 3D round view. It shows a health bar with trailing background, floating
 * numbers, a turn arrow, buffs, and an optional lord icon. The foreground bar moves first, and its
 * tween-finished callback brings the background to the same progress. The number and mana setters
 * and DecreaseCDTime exist for IRoundPlayerHud and do nothing here.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoundPlayerHud : MonoBehaviour, IRoundPlayerHud
{
    public DragonKnightScrollBar Foreground;
    public DragonKnightScrollBar Background;
    public NumberController Decrease;
    public NumberController Increase;
    public GameObject Arrow;
    public RoundPlayerBuffBar BuffBar;

    public MeshRenderer LordIcon;
    public GameObject LordInfo;

    #region Public Methods
    public void Initialize()
    {
        // This callback wiring has to exist before SetHealthProgress is called, or the background
        // bar never catches up.
        Foreground.OnTweenFinished = OnTweenFinished;
        BuffBar.HideAll();
        Foreground.Reset();
        SetArrow(false);
    }

    private void OnTweenFinished()
    {
        // Brings the background up to the foreground's final progress once the foreground tween
        // ends.
        Background.SetProgress(Foreground.GetProgress());
    }

    /// <summary>
    /// 设置血ProgressBar
    /// </summary>
    public void SetHealthProgress(float progress)
    {
        // Only the foreground moves here. The background follows in OnTweenFinished.
        Foreground.SetProgress(progress);
    }
    
    /// <summary>
    /// 设置头像血量
    /// </summary>
    public void SetHealthNumber(int health, int healthMax)
    {
    }

    /// <summary>
    /// 设置蓝ProgressBar
    /// </summary>
    public void SetManaProgress(float progress)
    {
    }
    
    /// <summary>
    /// 设置头像蓝量
    /// </summary>
    public void SetManaNumber(int mana, int manaMax)
    {
    }

    public void SetLordInfo(DB.UserData userData)
    {
        // Null hides the lord info and skips loading the icon.
        LordInfo.SetActive(userData != null);

        if(null != userData)
        {
            CustomIconLoader.Instance.requestCustomIcon(LordIcon.material, userData.PortraitIconPath, userData.Icon);
        }
    }
    /// <summary>
    /// 设置头像扣血
    /// </summary>
    public void SetDecreaseHealth(int number, Color color)
    {
        Decrease.Play(number.ToString(), color);
    }

    public void SetIncreaseHealth(int number, Color color)
    {
        Increase.Play(number.ToString(), color);
    }

    public void SetArrow(bool active)
    {
        Arrow.SetActive(active);
    }

    public void SetBuffs(List<BattleBuff> buffs)
    {
        BuffBar.SetBuffs(buffs);
    }
    #endregion	
    public void DecreaseCDTime()
    {
    }
}
