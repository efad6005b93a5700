/*
 * Lets the player pick how many of an item to use. The slider, the text field and the plus and
 * minus buttons all go through SetUseCount; OnUse then uses that many and passes the result to the
 * caller's callback.
 */
using System;
using UI;
using UnityEngine;

public class UseItemPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public ItemStaticInfo itemStaticInfo;
        public System.Collections.Hashtable param;
        public Action<bool, object> callback;
    }

    public UILabel m_ItemName;
    public UILabel m_ItemDesc;
    public UITexture m_ItemIcon;
    public UISlider m_Slider;
    public UIInput m_Input;
    public UIButton m_UseButton;

    private long m_UseCount;

    private EventDelegate onSliderChanged;
    private EventDelegate onInputChanged;

    private Parameter m_Parameter;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;
        m_ItemName.text = m_Parameter.itemStaticInfo.LocName;
        m_ItemDesc.text = m_Parameter.itemStaticInfo.LocDescription;

        BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_Parameter.itemStaticInfo.ImagePath, null, true);

        SetUseCount(0);

        onSliderChanged = new EventDelegate(OnSliderChanged);
        onInputChanged = new EventDelegate(OnInputChanged);

        m_Input.onChange.Clear();
        m_Slider.onChange.Clear();
        m_Input.onChange.Add(onInputChanged);
        m_Slider.onChange.Add(onSliderChanged);
    }

    private void OnLeave()
    {
        OnCloseButtonClick();
    }

    /// <summary>
    /// Maps the slider position to a share of the owned total, rounded with Math.Round's default
    /// round-half-to-even rule. The handler is removed while SetUseCount writes the slider back, so
    /// that write does not re-enter it. Example: 10 owned at 0.34 gives 3, and the slider snaps to
    /// 0.3.
    /// </summary>
    public void OnSliderChanged()
    {
        long totalValue = ItemBag.Instance.GetItemCount(m_Parameter.itemStaticInfo.internalId);
        m_Slider.onChange.Clear();
        SetUseCount(System.Convert.ToInt64(Math.Round(totalValue * m_Slider.value)));
        m_Slider.onChange.Add(onSliderChanged);
    }

    /// <summary>
    /// Text that does not parse as an int becomes 0, which SetUseCount raises to 1; the handler is
    /// detached while the input is rewritten.
    /// </summary>
    public void OnInputChanged()
    {
        int value = 0;
        int.TryParse(m_Input.value, out value);

        m_Input.onChange.Clear();
        SetUseCount(value);
        m_Input.onChange.Add(onInputChanged);
    }

    public void OnSubstract()
    {
        SetUseCount(m_UseCount - 1);
    }

    public void OnAdd()
    {
        SetUseCount(m_UseCount + 1);
    }

    /// <summary>
    /// The popup closes first; the callback runs later, from the use result.
    /// </summary>
    public void OnUse()
    {
        OnCloseButtonClick();
        ItemBag.Instance.UseItem(m_Parameter.itemStaticInfo.internalId, m_UseCount, null, (ret, data) =>
        {
            if (m_Parameter.callback != null)
            {
                m_Parameter.callback(ret, data);
            }
        });
    }

    public void OnCloseButtonClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Clamps the count to at least 1 and at most the owned count, so it is 1 even when none are
    /// owned. In that case the slider shows 0 rather than dividing by zero.
    /// </summary>
    private void SetUseCount(long count)
    {
        long totalValue = ItemBag.Instance.GetItemCount(m_Parameter.itemStaticInfo.internalId);
        m_UseCount = System.Math.Max(1, System.Math.Min(count, totalValue));
        m_UseButton.isEnabled = m_UseCount > 0;
        m_Slider.value = totalValue > 0 ? m_UseCount / (float)totalValue : 0;
        m_Input.value = m_UseCount.ToString();
    }
}
