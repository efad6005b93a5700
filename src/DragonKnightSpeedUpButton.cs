using System;
using UnityEngine;

/// <summary>
/// The dragon knight battle speed button: each press moves the battle speed to the next step the
/// player's VIP allows (x1, x2 with "dk_dungeon_speedup_2", x4 with "dk_dungeon_speedup_4").
/// Restore sets whether leaving the battle puts the speed back to x1; callback runs after a press.
/// </summary>
public class DragonKnightSpeedUpButton : MonoBehaviour
{
    public UILabel speedLabel;

    public bool Restore = true;
    public Action callback;

    private static float _speed = 1f;

    public float Speed
    {
        get { return _speed; }
    }

    private void OnEnable()
    {
        UpdateLabel();
    }

    public void OnClick()
    {
        _speed = NextSpeed(_speed);
        Time.timeScale = _speed;
        UpdateLabel();
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Shows the current battle speed again (another button may have changed it).
    /// </summary>
    public void Reset()
    {
        UpdateLabel();
    }

    private static float NextSpeed(float current)
    {
        VIP_Level_Info vipInfo = PlayerData.inst.hostPlayer.VIPLevelInfo;
        bool active = PlayerData.inst.hostPlayer.VIPActive;
        bool x2 = active && vipInfo != null && vipInfo.ContainsPrivilege("dk_dungeon_speedup_2");
        bool x4 = active && vipInfo != null && vipInfo.ContainsPrivilege("dk_dungeon_speedup_4");
        if (current < 2f && (x2 || x4))
            return x2 ? 2f : 4f;
        if (current < 4f && x4)
            return 4f;
        return 1f;
    }

    private void UpdateLabel()
    {
        if (speedLabel != null)
            speedLabel.text = "x" + (int)_speed;
    }

    private void OnDisable()
    {
        if (Restore && _speed != 1f)
        {
            _speed = 1f;
            Time.timeScale = 1f;
        }
    }
}
