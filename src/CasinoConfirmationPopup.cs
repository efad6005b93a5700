/// <summary>
/// Names the fortune teller's confirmation: its parameter carries the kind (0 share the chest's
/// cards, 1 give the chest up). The screen itself is ConfirmationPopup ("Casino/ConfirmationPopup").
/// </summary>
public class CasinoConfirmationPopup : ConfirmationPopup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public int type;
    }
}
