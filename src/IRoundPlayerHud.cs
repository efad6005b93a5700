using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a dragon knight battle player's HUD shows: health and mana bars and numbers, the floating
/// heal/damage numbers, the buffs and the skill cooldowns.
/// </summary>
public interface IRoundPlayerHud
{
    void SetHealthProgress(float progress);
    void SetHealthNumber(int health, int healthMax);
    void SetManaProgress(float progress);
    void SetManaNumber(int mana, int manaMax);
    void SetDecreaseHealth(int number, Color color);
    void SetIncreaseHealth(int number, Color color);
    void SetBuffs(List<BattleBuff> buffs);
    void DecreaseCDTime();
}
