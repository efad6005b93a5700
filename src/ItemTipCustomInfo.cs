/*
 * Shows a tooltip from caller-supplied text and image paths rather than item config. ItemTipData
 * carries the strings. SetData copies the three texts into labels and loads the icon and frame
 * textures.
 */
using UnityEngine;

public class ItemTipCustomInfo : MonoBehaviour
{
    public class ItemTipData
    {
        /// <summary>
        /// framePath is optional; leaving it null clears the frame image.
        /// </summary>
        public ItemTipData(string tipText, string tipName, string tipDesc, string iconPath, string framePath = null)
        {
            this.tipText = tipText;
            this.tipName = tipName;
            this.tipDesc = tipDesc;
            this.iconPath = iconPath;
            this.framePath = framePath;
        }

        public string tipText;
        public string tipName;
        public string tipDesc;
        public string iconPath;
        public string framePath;
    }

    [SerializeField]
    private UILabel _labelTipText;
    [SerializeField]
    private UILabel _labelTipName;
    [SerializeField]
    private UILabel _labelTipDesc;
    [SerializeField]
    private UITexture _textureIcon;
    [SerializeField]
    private UITexture _textureFrame;

    public void SetData(ItemTipData itemTipData)
    {
        // A null argument leaves every label and texture as it was.
        if (itemTipData == null)
        {
            return;
        }
        _labelTipText.text = itemTipData.tipText;
        _labelTipName.text = itemTipData.tipName;
        _labelTipDesc.text = itemTipData.tipDesc;
        // A null or empty path clears the texture instead of loading one, so a reused tooltip
        // doesn't keep an old image.
        if (string.IsNullOrEmpty(itemTipData.iconPath))
        {
            _textureIcon.mainTexture = null;
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(_textureIcon, itemTipData.iconPath, null, true, true, string.Empty);
        }
        if (string.IsNullOrEmpty(itemTipData.framePath))
        {
            _textureFrame.mainTexture = null;
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(_textureFrame, itemTipData.framePath, null, true, true, string.Empty);
        }
    }
}
