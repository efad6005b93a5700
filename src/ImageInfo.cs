/// <summary>
/// Config row holding an internal id plus "id" and "altasName" column values.
/// </summary>
public class ImageInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "altasName")]
	public string AltasName;
}
