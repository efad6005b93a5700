using UnityEngine;

/// <summary>One game of the "more games" list: its image, name and text; tapping opens its store link.</summary>
public class GameItemRenderer : MonoBehaviour
{
    public UITexture image;
    public UILabel nameLabel;
    public UILabel descLabel;

    private GameStaticInfo _data;

    public void SetData(GameStaticInfo data)
    {
        _data = data;
        if (nameLabel != null)
            nameLabel.text = data.LocalName;
        if (descLabel != null)
            descLabel.text = data.LocalDesc;
        if (image != null)
            BuilderFactory.Instance.HandyBuild(image, data.ImagePath, null);
    }

    public void OnClick()
    {
        if (_data != null && !string.IsNullOrEmpty(_data.Link))
            Application.OpenURL(_data.Link);
    }

    public void Dispose()
    {
        if (image != null)
            BuilderFactory.Instance.Release(image);
        _data = null;
    }
}
