/*
 * Settings toggles for notifications and sound, each wired to a click handler that switches one
 * sprite's game object between active and inactive. NotificationContent holds seven such sprites
 * and SoundContent holds two. Every handler reads activeSelf and sets the opposite value, so two
 * clicks restore the starting state. The sprites' visibility is the only state these handlers
 * change; nothing here reads, stores or sends the settings.
 */
using UnityEngine;

public class NotificationContent : MonoBehaviour
{
    /// <summary>
    /// Each sprite field must be assigned in the inspector, because its handler reaches its
    /// gameObject without a null check.
    /// </summary>
    public UISprite allianceOnOff;
    public UISprite battleOnOff;
    public UISprite constructOnOff;
    public UISprite trainOnOff;
    public UISprite researchOnOff;
    public UISprite reinforceOnOff;
    public UISprite tradeOnOff;

    public void OnAllianceSliderClicked()
    {
        // activeSelf reflects only this object's own flag, so the toggle still flips while a
        // parent object is inactive.
        if (allianceOnOff.gameObject.activeSelf)
        {
            allianceOnOff.gameObject.SetActive(false);
        }
        else
        {
            allianceOnOff.gameObject.SetActive(true);
        }
    }

    public void OnBattleSliderClicked()
    {
        if (battleOnOff.gameObject.activeSelf)
        {
            battleOnOff.gameObject.SetActive(false);
        }
        else
        {
            battleOnOff.gameObject.SetActive(true);
        }
    }

    public void OnConstructSliderClicked()
    {
        if (constructOnOff.gameObject.activeSelf)
        {
            constructOnOff.gameObject.SetActive(false);
        }
        else
        {
            constructOnOff.gameObject.SetActive(true);
        }
    }

    public void OnTrainSliderClicked()
    {
        if (trainOnOff.gameObject.activeSelf)
        {
            trainOnOff.gameObject.SetActive(false);
        }
        else
        {
            trainOnOff.gameObject.SetActive(true);
        }
    }

    public void OnResearchSliderClicked()
    {
        if (researchOnOff.gameObject.activeSelf)
        {
            researchOnOff.gameObject.SetActive(false);
        }
        else
        {
            researchOnOff.gameObject.SetActive(true);
        }
    }

    public void OnReinforceSliderClicked()
    {
        if (reinforceOnOff.gameObject.activeSelf)
        {
            reinforceOnOff.gameObject.SetActive(false);
        }
        else
        {
            reinforceOnOff.gameObject.SetActive(true);
        }
    }

    public void OnTradeSliderClicked()
    {
        if (tradeOnOff.gameObject.activeSelf)
        {
            tradeOnOff.gameObject.SetActive(false);
        }
        else
        {
            tradeOnOff.gameObject.SetActive(true);
        }
    }
}

/// <summary>
/// Uses the same flip pattern as NotificationContent, here for the music and sound-effect sprites.
/// </summary>
public class SoundContent : MonoBehaviour
{
    public UISprite musicOnOff;
    public UISprite sfxOnOff;

    public void OnMusicClicked()
    {
        if (musicOnOff.gameObject.activeSelf)
        {
            musicOnOff.gameObject.SetActive(false);
        }
        else
        {
            musicOnOff.gameObject.SetActive(true);
        }
    }

    public void OnSFXClicked()
    {
        if (sfxOnOff.gameObject.activeSelf)
        {
            sfxOnOff.gameObject.SetActive(false);
        }
        else
        {
            sfxOnOff.gameObject.SetActive(true);
        }
    }
}
