// Replacement for the NGUI widget library: UISpriteData, one sprite's name and rectangle in an atlas.
public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
}
