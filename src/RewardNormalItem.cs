using UnityEngine;

/// <summary>
/// One reward entry of a reward list: an item with its name and image, or a plain value
/// (RewardType.none) shown as a number.
/// </summary>
public class RewardNormalItem : MonoBehaviour
{
    public enum RewardType
    {
        none,
        item
    }

    public UITexture icon;
    public UILabel nameLabel;
    public UILabel valueLabel;

    private RewardType _type = RewardType.none;

    public RewardType Type
    {
        get { return _type; }
    }

    public void SetData(RewardType type, string name, string imagePath)
    {
        _type = type;
        NGUITools.SetActive(gameObject, true);
        nameLabel.text = name;
        valueLabel.text = string.Empty;
        BuilderFactory.Instance.Build(icon, imagePath, null, true, false, true, string.Empty);
    }

    public void SetData(long value, RewardType type)
    {
        _type = type;
        NGUITools.SetActive(gameObject, true);
        valueLabel.text = Utils.FormatThousands(value.ToString());
    }

    /// <summary>
    /// Empties the entry, gives its image back and hides it.
    /// </summary>
    public void Clear()
    {
        _type = RewardType.none;
        nameLabel.text = string.Empty;
        valueLabel.text = string.Empty;
        BuilderFactory.Instance.Release(icon);
        NGUITools.SetActive(gameObject, false);
    }
}
