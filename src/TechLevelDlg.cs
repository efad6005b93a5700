using UnityEngine;

/// <summary>
/// tech level dlg.
/// </summary>
public class TechLevelDlg : MonoBehaviour
{
    /// <summary>
    /// the title of the level
    /// </summary>
    public UILabel Title;

    /// <summary>
    /// the description of the level
    /// </summary>
    public UILabel Description;

    /// <summary>
    /// The effect .
    /// </summary>
    public UILabel Effect;
    public UILabel NextEffect;

    /// <summary>
    /// The requirements.
    /// </summary>
    public UILabel[] Requirements;

    /// <summary>
    /// The image.
    /// </summary>
    public UISprite Image;

    /// <summary>
    /// The rank of tech .
    /// </summary>
    public UILabel RankLabel;

    /// <summary>
    /// The next effect label.
    /// </summary>
    public UILabel NextEffectLabel;

    /// <summary>
    /// The requirements' Description label.
    /// </summary>
    public UILabel RequirementsLabel;

    /// <summary>
    /// The research button.
    /// </summary>
    public UIButton researchButton;

    /// <summary>
    /// The next level of the TechLevel.
    /// </summary>
    TechLevel _nextTechLevel;

    [HideInInspector]
    public string tech;

    void Start()
    {
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Closing only hides the dialog; the object stays for the next Show.
    /// </summary>
    public void OnCloseButtonPressed()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Raises the research button pressed event.
    /// set the tech level to be in progress
    /// </summary>
    public void OnResearchButtonPressed()
    {
        // With no next level set, the press does nothing.
        if (_nextTechLevel != null)
        {
            // The button is disabled before the state change so a second press cannot start the
            // same research again.
            researchButton.enabled = false;
            _nextTechLevel.State = TechLevel.ResearchState.InProgress;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Show the specified tech.
    /// </summary>
    public void Show(string tech)
    {
        // The next level is reset so a level from a previously shown tech is not reused.
        this.tech = tech;

        _nextTechLevel = null;

        UpdateUI();
    }

    /// <summary>
    /// Updates the UI.
    /// </summary>
    void UpdateUI()
    {
    }
}
