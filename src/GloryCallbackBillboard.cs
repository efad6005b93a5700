/*
 * Shows the player's own activation code with a copy button, a background texture and a countdown
 * for the callback period. Show fills the labels and, while CallbackRemainTime is positive,
 * subscribes OnProcess to Oscillator's per-second event; OnProcess rewrites the countdown and
 * switches to the normal view once time runs out. Hide, Clear and Dispose all remove that
 * subscription, and Clear also releases the background texture that Show built.
 */
using UnityEngine;
using UI;

public class GloryCallbackBillboard : MonoBehaviour, IContentView
{
    public UILabel codeDetail;
    public UILabel codeLabel;
    public UITexture backgroud;
    public UILabel remainTime;
    public UILabel desc;
    public GameObject normal;
    public GameObject remainGo;
    public GameObject timeGo;
    /// <summary>
    /// Logs the analytics event first, then puts OnlineUser.Code on the clipboard and shows a
    /// one-second toast.
    /// </summary>
    public void OnCopyCodeButtonClicked()
    {
        //复制邀请码 copy_code
        GloryCallbackActivityPayload.Instance.PushBi("glory_callback_copy_code");

        var code = GloryCallbackActivityPayload.Instance.OnlineUser.Code;
        Utils.SetClipboardText(code);
        UI.UIManager.inst.toast.Show(Utils.XLAT("toast_player_profile_copy_name_success"), null, 1f);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        codeLabel.text = Utils.XLAT("event_return_my_activation_code_name");
        codeDetail.text =GloryCallbackActivityPayload.Instance.OnlineUser.Code;

        if (backgroud != null)
        {
            BuilderFactory.Instance.Build(backgroud, "Texture/GUI_textures/glory_call_return");
        }

        var remain = GloryCallbackActivityPayload.Instance.Activity.CallbackRemainTime;

        // timeGo depends only on CallNumber: it is shown when the count is zero or below, whatever
        // the remaining time is.
        if (GloryCallbackActivityPayload.Instance.Activity.CallNumber <=0)
        {
            timeGo.gameObject.SetActive(true);
        }
        else
        {
            timeGo.gameObject.SetActive(false);
        }

        if (remain > 0)
        {
            desc.text = Utils.XLAT("event_return_code_valid_period_description");
            normal.SetActive(false);
            remainGo.SetActive(true);
            var timeString = Utils.FormatTime(remain, true, true, true);
            remainTime.text = Utils.XLAT("event_active_time_subtitle", 0, timeString);
            // Removing before adding means repeated Show calls leave exactly one OnProcess
            // subscription.
            Oscillator.Instance.secondEvent -= OnProcess;
            Oscillator.Instance.secondEvent += OnProcess;
        }
        else
        {
            desc.text = Utils.XLAT("event_return_apply_over_description");
            // With no time left the countdown is not needed, so any earlier subscription is
            // dropped and the normal view is shown.
            Oscillator.Instance.secondEvent -= OnProcess;
            normal.SetActive(true);
            remainGo.SetActive(false);
        }
    }

    void OnProcess(int time)
    {
        var remain = GloryCallbackActivityPayload.Instance.Activity.CallbackRemainTime;

        // At zero or below it unsubscribes and swaps views, but it still falls through and writes
        // the label once more with that final value.
        if (remain <= 0)
        {
            Oscillator.Instance.secondEvent -= OnProcess;
            normal.SetActive(true);
            remainGo.SetActive(false);
        }

        var timeString = Utils.FormatTime(remain, true, true, true);
        remainTime.text = Utils.XLAT("event_active_time_subtitle", 0, timeString);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        Oscillator.Instance.secondEvent -= OnProcess;
    }

    /// <summary>
    /// The release is guarded by the same null check as the Build in Show, so only a texture that
    /// was actually built is released.
    /// </summary>
    public void Clear()
    {
        Oscillator.Instance.secondEvent -= OnProcess;
        if (backgroud != null)
        {
            BuilderFactory.Instance.Release(backgroud);
        }
    }

    public void Dispose()
    {
        Oscillator.Instance.secondEvent -= OnProcess;
    }
}
