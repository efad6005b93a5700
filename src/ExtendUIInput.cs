/// <summary>
/// The project's text input field, an NGUI UIInput.
/// </summary>
public class ExtendUIInput : UIInput
{
}
