/// <summary>
/// The UI atlases a circle button's sprite can come from.
/// </summary>
public enum AtlasType
{
    BasicGui,
    Gui_2,
    Scene_UI
}
