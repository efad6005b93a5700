using System.Collections;
using UnityEngine;

/// <summary>
/// The lord's portrait on the main HUD with its level; a click opens the profile. PlayAnimation
/// pulses it when experience or power arrives; spiritController floats the spent spirit (energy)
/// above it.
/// </summary>
public class HeroMiniDlg : MonoBehaviour
{
    public UITexture portrait;
    public UILabel levelLabel;
    public SpiritDecreaseController spiritController;

    private const float PULSE_TIME = 0.3f;
    private const float PULSE_SCALE = 1.2f;

    private Coroutine _pulse;

    void OnEnable()
    {
        ForceRefresh();
    }

    /// <summary>
    /// Draws the portrait (the uploaded picture when the player has one) and the level again.
    /// </summary>
    public void ForceRefresh()
    {
        if (PlayerData.inst == null || PlayerData.inst.userData == null)
        {
            return;
        }
        DB.UserData user = PlayerData.inst.userData;
        CustomIconLoader.Instance.requestCustomIcon(portrait, user.PortraitIconPath, user.Icon, true);
        if (PlayerData.inst.heroData != null)
        {
            levelLabel.text = PlayerData.inst.heroData.level.ToString();
        }
    }

    public void PlayAnimation()
    {
        ForceRefresh();
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (_pulse != null)
        {
            StopCoroutine(_pulse);
        }
        _pulse = StartCoroutine(Pulse());
    }

    private IEnumerator Pulse()
    {
        Transform target = portrait.transform;
        for (float t = 0f; t < PULSE_TIME; t += Time.deltaTime)
        {
            float k = Mathf.Sin(t / PULSE_TIME * Mathf.PI);
            target.localScale = Vector3.one * (1f + (PULSE_SCALE - 1f) * k);
            yield return null;
        }
        target.localScale = Vector3.one;
        _pulse = null;
    }

    public void OnClick()
    {
        UI.UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlg", null, true, true, true);
    }
}
