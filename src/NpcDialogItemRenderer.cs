/*
 * Renders one NPC dialog line: a speaker name, the dialog text and a portrait texture loaded
 * through BuilderFactory from the data's image path.
 */
using UnityEngine;

public class NpcDialogItemRenderer : MonoBehaviour {

	public UILabel name;
	public UILabel content;
	public UITexture image;

	private NpcDialogProxy.NpcDialogData _data = null;

	public void SetData(NpcDialogProxy.NpcDialogData data)
	{
		LoadImage (data);
		name.text = data.name;
		content.text = data.content;
	}

	/// <summary>
	/// Releases the current texture only on first use or when the image name differs from the
	/// cached data. The build request is still issued on every call.
	/// </summary>
	private void LoadImage(NpcDialogProxy.NpcDialogData data)
	{
		if(_data == null || _data.image != data.image)
		{
			_data = data;
			Clear();
		}
		BuilderFactory.Instance.Build(image, data.ImagePath, null, true, false, true, string.Empty);
	}

	private void Clear()
	{
		BuilderFactory.Instance.Release (image);
	}

	public void Dispose()
	{
		Clear ();
	}
}
