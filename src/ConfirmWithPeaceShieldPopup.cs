/// <summary>
/// Two-button confirmation popup that also shows an image; the image path comes from its own
/// Parameter on open, and the texture is released on close.
/// </summary>
public class ConfirmWithPeaceShieldPopup : DoubleButtonPopup
{
    public UITexture icon;

    public new class Parameter : DoubleButtonPopup.Parameter
    {
        public string image;
    }

    public override void OnOpen(UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter param = orgParam as Parameter;
        BuilderFactory.Instance.Build(icon, param.image);
    }

    public override void OnClose(UIParameter orgParam)
    {
        base.OnClose(orgParam);
        BuilderFactory.Instance.Release(icon);
    }
}
