/*
 * A collapsible section. The button flips isExpanded, which plays the scale tween on the area and
 * the rotation tween on the button: forward when opening and backward when closing.
 * WonderSettingDlg sets the area's height to fit its slots.
 */
using UnityEngine;


/// <summary>
/// 国王设置中缩放的一个东西
/// </summary>
public class WonderSettingExpandTool : MonoBehaviour
{
    [System.Serializable]
    protected class Panel
    {
        /// <summary>
        /// 静态区域
        /// </summary>
        public Transform staticArea;
        /// <summary>
        /// 伸缩区域
        /// </summary>
        public UIWidget expandArea;
        /// <summary>
        /// 伸缩区域的缩放
        /// </summary>
        public TweenScale expandAreaScale;
        /// <summary>
        /// 伸缩按钮
        /// </summary>
        public UIButton expandButton;
        /// <summary>
        /// 伸缩按钮的旋转
        /// </summary>
        public TweenRotation expandButtonRotate;
    }

    private bool _isExpanded = false;
    public bool isExpanded
    {
        get
        {
            return _isExpanded;
        }
        set
        {
            // Tweens play only when the value changes, so setting the same state twice does
            // nothing.
            if(_isExpanded != value)
            {
                _isExpanded = value;
                if(panel.expandAreaScale != null)
                {
                    panel.expandAreaScale.Play(_isExpanded);
                }
                if(panel.expandButtonRotate != null)
                {
                    panel.expandButtonRotate.Play(_isExpanded);
                }
            }
        }
    }

    private bool _isExpandEnable = true;
    public bool isExpandEnable
    {
        get
        {
            return _isExpandEnable;
        }
        set
        {
            _isExpandEnable = value;
            // This only disables the button component; isExpanded can still be set directly.
            panel.expandButton.enabled = value;
        }
    }

    [SerializeField]
    private Panel panel;

    public void SetDetailHeight(int height)
    {
        if (panel.expandArea != null)
        {
            panel.expandArea.height = height;
        }
    }

    public void OnExpandButtonClick()
    {
        isExpanded = !isExpanded;
    }

    public void ResetExpandArea(int height)
    {
        panel.expandArea.height = height;
        // Scale is zeroed directly before isExpanded is set to false. If it was already false, no
        // tween plays and the zero scale stays.
        panel.expandArea.transform.localScale = new Vector3(0f, 0f, 0f);
        isExpanded = false;
    }
}
