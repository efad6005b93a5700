using UnityEngine;

/// <summary>
/// The chat screen's input: the text box (a long one for the kingdom channel), the send button
/// enabled only with text, and the megaphone switch for kingdom-wide messages. SelectedIndex is the
/// input page shown (0 kingdom, 1 others).
/// </summary>
public class ChatInputContainer : MonoBehaviour
{
    public UIInput input;
    public UIInput longInput;
    public UIButton sendBtn;
    public UIToggle megaphoneToggle;
    public GameObject[] pages;

    private bool _useLong;
    private int _selectedIndex;

    UIInput Current
    {
        get { return _useLong && longInput != null ? longInput : input; }
    }

    public string InputText
    {
        get { return Current != null ? Current.value ?? string.Empty : string.Empty; }
        set
        {
            if (Current != null)
                Current.value = value;
        }
    }

    public int SelectedIndex
    {
        get { return _selectedIndex; }
        set
        {
            _selectedIndex = value;
            if (pages != null)
                for (int i = 0; i < pages.Length; i++)
                    Utils.SetActive(pages[i], i == value);
            if (value != 0 && megaphoneToggle != null)
                megaphoneToggle.value = false;
        }
    }

    public void UseLongInput(bool useLong)
    {
        string text = InputText;
        _useLong = useLong;
        if (input != null)
            Utils.SetActive(input.gameObject, !useLong || longInput == null);
        if (longInput != null)
            Utils.SetActive(longInput.gameObject, useLong);
        InputText = text;
    }

    public void Clear()
    {
        InputText = string.Empty;
        CheckBt();
    }

    /// <summary>Enables sending only when there is text.</summary>
    public void CheckBt()
    {
        if (sendBtn != null)
            sendBtn.isEnabled = InputText.Trim().Length > 0;
    }

    public bool IsUseMegahone()
    {
        return megaphoneToggle != null && megaphoneToggle.value;
    }

    /// <summary>Turns the megaphone on (kingdom page), as using a megaphone item does.</summary>
    public void OpenMegaphone()
    {
        SelectedIndex = 0;
        if (megaphoneToggle != null)
            megaphoneToggle.value = true;
    }
}
