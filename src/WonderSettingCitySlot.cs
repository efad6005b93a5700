/*
 * One selectable city slot: Setup stores the slot index and builds its icon texture, a click
 * reports that index through onButtonClick, and Selected and SetEnable toggle the tick and the
 * button.
 */
using System;
using UnityEngine;

public class WonderSettingCitySlot : MonoBehaviour {
    public Action<int> onButtonClick;
    public int index;
    public UITexture icon;
    public Transform checker;
    public UIButton BT_checker;

    public void SetEnable(bool enable) {
        BT_checker.isEnabled = enable;
    }

    public void Selected(bool selected = true) {
        checker.gameObject.SetActive(selected);
    }

    public void Setup(int inIndex, string iconPath) {
        index = inIndex;
        BuilderFactory.Instance.HandyBuild(icon, iconPath, null);
    }

    public void OnButtonClick() {
        if (onButtonClick != null) {
            onButtonClick(index);
        }
    }

    /// <summary>
    /// Unity calls this in the editor when the component is added or reset, and it fills the
    /// references from the children named "Building" and "Tick".
    /// </summary>
    public void Reset() {
        icon = transform.FindChild("Building").GetComponent<UITexture>();
        checker = transform.FindChild("Tick");
        BT_checker = GetComponent<UIButton>();
    }
}
