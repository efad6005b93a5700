/*
 * The player's own battle HUD. It shows the portrait, health and mana bars with their numbers,
 * floating damage and heal numbers, and the buff bar. Reset reads current and maximum health and
 * mana from AttributeCalcHelper and updates the numbers and bars. Each bar jumps to its new value,
 * and a back sprite then tweens to the same width after m_Delay. DecreaseCDTime forwards to the
 * battle HUD.
 */
using System.Collections.Generic;
using UnityEngine;

public class MyPlayerHUD : MonoBehaviour, IRoundPlayerHud
{
    public UITexture m_Portrait;
    public UIProgressBar m_Health;
    public UILabel m_HealthNumber;
    public UISprite m_HealthFront;
    public UISprite m_HealthBack;
    public UIProgressBar m_Mana;
    public UILabel m_ManaNumber;
    public UISprite m_ManaFront;
    public UISprite m_ManaBack;
    public NumberController Decrease;
    public NumberController Increase;
    public MyPlayerBuffBar BuffBar;

    public float m_Delay = 0.1f;

    #region Public Methods

    public void Initialize()
    {
        BuffBar.HideAll();
    }

    public void Reset()
    {
        BuffBar.HideAll();

        // Current health in the dungeon, measured against the out-of-battle health attribute as
        // the maximum.
        int health = AttributeCalcHelper.Instance.GetCurrentAttibuteValueInDungen(DB.DragonKnightAttibute.Type.Health, 0);
        int healthMax = AttributeCalcHelper.Instance.DragonKnightOutBattleHealthAttribute;
        SetHealthNumber(health, healthMax);
        // For example, 300 of 1200 health gives a progress of 0.25.
        SetHealthProgress(health / (float)healthMax);

        int mana = AttributeCalcHelper.Instance.GetCurrentAttibuteValueInDungen(DB.DragonKnightAttibute.Type.MP, 0);
        // The mana maximum is computed through CalcDragonKnightAttribute, unlike health, which
        // reads a stored out-of-battle value.
        int manaMax = AttributeCalcHelper.Instance.CalcDragonKnightAttribute(DB.DragonKnightAttibute.Type.MP);
        SetManaNumber(mana, manaMax);
        SetManaProgress(mana / (float)manaMax);

        UpdatePortait();
    }

    void UpdatePortait()
    {
        var path = PlayerData.inst.dragonKnightData.Gender == DragonKnightGender.Male ? "dk_portrait_male" : "dk_portrait_female";
        BuilderFactory.Instance.HandyBuild(m_Portrait, "Texture/DragonKnight/Portrait/" + path, null, false, true, string.Empty);
    }

    /// <summary>
    /// 设置血ProgressBar
    /// </summary>
    public void SetHealthProgress(float progress)
    {
        m_Health.value = progress;
		// The back sprite tweens over 0.45 s to the front width times the value. A front width of
		// 200 at 0.25 gives 50, which produces a trailing bar effect.
		TweenWidth tween = TweenWidth.Begin(m_HealthBack, 0.45f, (int)(m_HealthFront.width * m_Health.value));
        // The tween starts after m_Delay, which is 0.1 s by default.
        tween.delay = m_Delay;
    }
    
    /// <summary>
    /// 设置头像血量
    /// </summary>
    public void SetHealthNumber(int health, int healthMax)
    {
        m_HealthNumber.text = string.Format("{0}/{1}", health, healthMax);
    }

    /// <summary>
    /// 设置蓝ProgressBar
    /// </summary>
    public void SetManaProgress(float progress)
    {
        m_Mana.value = progress;
		// Works the same way as the health bar, applied to the mana sprites.
		TweenWidth tween = TweenWidth.Begin(m_ManaBack, 0.45f, (int)(m_ManaFront.width * m_Mana.value));
        tween.delay = m_Delay;
    }
    
    /// <summary>
    /// 设置头像蓝量
    /// </summary>
    public void SetManaNumber(int mana, int manaMax)
    {
        m_ManaNumber.text = string.Format("{0}/{1}", mana, manaMax);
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

    public void SetBuffs(List<BattleBuff> buffs)
    {
        BuffBar.SetBuffs(buffs);
    }
    #endregion	
    public void DecreaseCDTime()
    {
        // Delegates to the battle HUD that DragonKnightSystem holds.
        DragonKnightSystem.Instance.Controller.BattleHud.DecreaseCDTime();
    }
}
