using UI;

/// <summary>
/// The choose box of the building glory screens ("BuildingGlory/CommonChoosePopup"): the common
/// confirmation box with its title, message and left/right buttons, opened with a
/// ChooseConfirmationBox.Parameter.
/// </summary>
public class CommonChoosePopup : ChooseConfirmationBox
{
}
