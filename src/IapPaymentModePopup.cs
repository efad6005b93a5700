using System;
using UI;

/// <summary>
/// Choosing how to pay (Alipay or WeChat) before a purchase on the China channel; Alipay is
/// offered only while the server has it on (login's "is_alipay_open"). Closing without a choice
/// answers None.
/// </summary>
public class IapPaymentModePopup : Popup
{
    public enum PaymentMode
    {
        None,
        Alipay,
        Wechat,
    }

    public class Parameter : PopupParameter
    {
        public Action<PaymentMode> Callback;
    }

    public static bool AlipayEnabled;

    public UIButton alipayBtn;
    public UIButton wechatBtn;

    private Parameter _param;
    private bool _answered;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter ?? new Parameter();
        _answered = false;
        if (alipayBtn != null)
            alipayBtn.gameObject.SetActive(AlipayEnabled);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        Answer(PaymentMode.None);
    }

    public void OnAlipayClicked()
    {
        Answer(PaymentMode.Alipay);
        Close();
    }

    public void OnWechatClicked()
    {
        Answer(PaymentMode.Wechat);
        Close();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    void Answer(PaymentMode mode)
    {
        if (_answered)
            return;
        _answered = true;
        if (_param != null && _param.Callback != null)
            _param.Callback(mode);
    }
}
