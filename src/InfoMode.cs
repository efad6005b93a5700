/*
 * Fills two banner textures from fixed texture paths when SeedData is called, and the passed param
 * is not read.
 */
using UnityEngine;

public class InfoMode : MonoBehaviour, INPCMode
{
	public UITexture banner1;
	public UITexture banner2;

	public void SeedData(object param)
	{
		BuilderFactory.Instance.HandyBuild (banner1, "Texture/baner_1", null, false, false, string.Empty);
		BuilderFactory.Instance.HandyBuild (banner2, "Texture/baner_2", null, false, false, string.Empty);
	}
}
