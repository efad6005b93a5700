/*
 * Reusable item cell that shows an icon, a text label and a rarity frame, and can report presses
 * back to its owner. SetData either looks up an item's image by id or takes a texture path
 * directly. It then sets the content, the frame, and, when a callback is given, the toggle state
 * and button handlers.
 */
using System;
using UnityEngine;

public class GoodsSimpleItem : MonoBehaviour
{
    public UITexture Icon;
    public UILabel Content;
    public UIButton Button;
    public UIButton InfoButton;
    public UIToggle Toggle;
    public UITexture TextureFrame;

    private Action<object, int> callback;
    private object callbackData;
    private int Index;
    private long itemId;
    private readonly string framePath = "Texture/Equipment/frame_equipment_5";

    void Awake()
    {
        if (Toggle != null)
        {
            // Group 1000 puts every cell's toggle in one shared selection group.
            Toggle.group = 1000;
        }
    }

    public void SetData(long id, string content, Action<object, int> callback = null, object data = null, int index = 0, bool selected = false)
    {
        // Records itemId here; the frame and the info tip both read it later.
        var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(id);
        itemId = id;
        SetTexture(itemStaticInfo.ImagePath);
        SetContent(content);
        SetFreame();
        SetEvent(callback, data, index, selected);
    }

    /// <summary>
    /// This overload leaves itemId untouched, so the frame and the info tip use the id set last (0
    /// on a new cell). An empty path keeps the current icon.
    /// </summary>
    public void SetData(string texPath, string content, Action<object, int> callback = null, object data = null, int index = 0, bool selected = false)
    {
        if (!String.IsNullOrEmpty(texPath))
        {
            SetTexture(texPath);
        }
        SetContent(content);
        SetFreame();
        SetEvent(callback, data, index, selected);
    }

    void OnButtonPressed()
    {
        if (callback != null)
        {
            callback(callbackData, Index);
        }
    }

    void SetEvent(Action<object, int> callback, object data, int index, bool selected)
    {
        // Without a callback, no handlers are attached and any earlier callback, data and index
        // stay in place.
        if (callback == null) return;
        // Leaving the group for a moment lets the selected state be set directly, without the
        // group's one-on-at-a-time rule acting on other cells; the toggle then rejoins group 1000.
        Toggle.group = 0;
        Toggle.value = selected;
        Toggle.group = 1000;
        // Clearing before adding keeps repeated SetData calls from stacking handlers on the same
        // button.
        Button.onClick.Clear();
        EventDelegate.Add(Button.onClick, OnButtonPressed);
        InfoButton.onClick.Clear();
        EventDelegate.Add(InfoButton.onClick, ShowInfo);
        this.callback = callback;
        this.callbackData = data;
        this.Index = index;
    }

    void SetTexture(string path)
    {
        if (Icon != null)
        {
            BuilderFactory.Instance.HandyBuild(Icon, path, null, true, true, string.Empty);
        }
    }

    void SetContent(string content)
    {
        Content.text = content;
    }

    void SetFreame()
    {
        Utils.SetItemBackground(TextureFrame, this.itemId);
    }

    void ShowInfo()
    {
        Utils.ShowItemTip(this.itemId, TextureFrame.transform);
    }

    /// <summary>
    /// Resets only the icon and the text; the callback, toggle and frame keep their previous state.
    /// </summary>
    public void Clear()
    {
        Icon.mainTexture = null;
        Content.text = "";
    }
}
