/*
 * On click, opens emoji input and adds the returned text to the label, then reprocesses the label.
 */
using UnityEngine;

public class EmojiTest : MonoBehaviour
{
    public UILabel label;
    public UIInput mInput;

    public void OnClick()
    {
        EmojiManager.Instance.ShowEmojiInput(obj =>
        {
            Debug.Log(label.text);
            label.text += obj;
            EmojiManager.Instance.ProcessEmojiLabel(label);
        });
    }
}
