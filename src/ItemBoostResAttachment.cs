/// <summary>
/// Item label on a resource building's boost button: the boost item's icon and how many the
/// player owns.
/// </summary>
public class ItemBoostResAttachment : CityTouchCircleBtnAttachment
{
    public class IBRAData : CityTouchCircleBtnAttachment.AttachmentData
    {
        /// <summary>
        /// Text of the label (the owned count).
        /// </summary>
        public string content;

        /// <summary>
        /// Sprite name of the item's icon.
        /// </summary>
        public string typename;
    }

    public UILabel content;
    public UISprite icon;

    public override void SeedData(AttachmentData ad)
    {
        IBRAData data = ad as IBRAData;
        if (data == null)
        {
            return;
        }
        if (content != null)
        {
            content.text = data.content ?? string.Empty;
        }
        if (icon != null && !string.IsNullOrEmpty(data.typename))
        {
            icon.spriteName = data.typename;
        }
    }
}
