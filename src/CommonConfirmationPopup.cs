/// <summary>
/// Display types of the common confirmation box that CommonBlocker shows (its displayType).
/// </summary>
public class CommonConfirmationPopup
{
    public enum CommonConfirmationPopupType
    {
        /// <summary>
        /// Title, text and one centred button; the value the exception boxes of the code use.
        /// </summary>
        Normal = CommonBlocker.TypeOfDisplay.TYPE_CONFIRMATION_BOTH
    }
}
