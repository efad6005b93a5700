using UI;

/// <summary>Parameter of WebviewPopup: the page to show.</summary>
public class WebviewPopupParam : Popup.PopupParameter
{
    public string URL;

    public WebviewPopupParam(string url)
    {
        URL = url;
    }
}
