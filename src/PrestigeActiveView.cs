/*
 * Tab for entering an activation code. UpdateUI shows either the code input or the
 * already-activated view, and enables the button only when text has been entered. A successful
 * activation request sets _dirty, and the next Update frame rebuilds the UI from the payload.
 */
using UnityEngine;
using UI;

public class PrestigeActiveView : MonoBehaviour, IContentView
{
    [SerializeField]
    protected GameObject _rootCanActive;
    [SerializeField]
    protected GameObject _rootAlreadyActived;
    [SerializeField]
    protected UIButton _buttonActive;
    [SerializeField]
    protected UIInput _inputCode;

    /// <summary>
    /// Set from the request callback, then read and cleared in Update so that the rebuild runs in
    /// the normal update loop.
    /// </summary>
    protected bool _dirty;

    public void Show()
    {
        UpdateUI();
    }

    public void Hide()
    {
    }

    public void Clear()
    {
    }

    public void Dispose()
    {
    }

    protected void Update()
    {
        if(_dirty)
        {
            _dirty = false;
            UpdateUI();
        }
    }

    protected void UpdateUI()
    {
        _inputCode.defaultText = I2.Loc.ScriptLocalization.Get("event_enter_activation_code_description");
        GloryCallbackActivityPayload.GloryCallbackUserData user = GloryCallbackActivityPayload.Instance.CallbackUser;
        if (user == null)
        {
            Logger.Error("call back user data should not be null.");
            return;
        }

        bool haveActived = user.HaveActived();

        _rootCanActive.SetActive(!haveActived);
        _rootAlreadyActived.SetActive(haveActived);

        // Re-evaluates the button for the current input text.
        OnInputChagned();
    }

    public void OnButtonActiveClicked()
    {
        Logger.Log("OnButtonActiveClicked");
        // No request is sent once the callback window has run out; a toast explains why instead.
        if(GloryCallbackActivityPayload.Instance.Activity.CallbackRemainTime <= 0)
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("event_return_code_valid_period_description"));
            return;
        }

        GloryCallbackActivityPayload.Instance.ActiveCallballCode(_inputCode.value, () =>
        {
            _dirty = true;
        });

    }

    public void OnInputChagned()
    {
        _buttonActive.isEnabled = !string.IsNullOrEmpty(_inputCode.value);
    }

}
