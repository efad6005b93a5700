/*
 * A question popup that shows either a left/right button pair or a single middle button, each
 * bound to a callback. ShowQuestion sets the description, labels and callbacks and activates the
 * object. Any click runs its callback, then clears all callbacks and hides the popup. Awake hides
 * the object so the popup starts closed.
 */
using System;
using UnityEngine;

/// <summary>
/// 功能:问答框
/// </summary>
public class QuestionDlg : UI.Popup
{
	public UIButton  leftButton;
	public UIButton  rightButton;
	public UILabel  leftLabel;
	public UILabel  rightLable;
	
	public UIButton  middleButton;
	public UILabel  middleButtonLabel;
	public UILabel description;
	
	/// <summary>
	/// Set by ShowQuestion and cleared by CleanupAndClose after every click or cancel.
	/// </summary>
	EventDelegate.Callback _leftClick = null; //当点击左边按钮
	EventDelegate.Callback _rightClick = null; //当点击右边按钮
	EventDelegate.Callback _middleClick = null;
	
	void Awake()
	{
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// 显示问句框
	/// </summary>
	/// <param name="inDescription">问题描述(NULL 表示使用当前描述）</param>
	/// <param name="inLeftButtonName">左侧思考按钮名称(为空隐藏按钮)</param>
	/// <param name="inClickLeft">点击左侧的回调</param>
	/// <param name="inRightButtonName">右侧思考名称</param>
	/// <param name="inClickRight">点击右侧的回调</param>
	public void ShowQuestion(string inDescription, 
	                         string inLeftButtonName, EventDelegate.Callback inClickLeft,
	                         string inRightButtonName, EventDelegate.Callback inClickRight)
	{                
		if (inDescription != null && description != null)
		{
			description.text = inDescription;
		}

		// With both names empty, it logs an error and returns without showing, leaving the labels
		// and callbacks as they were.
		if (String.IsNullOrEmpty(inLeftButtonName) && String.IsNullOrEmpty(inRightButtonName))
		{
			D.error("At leaset one of button need to active");
			return;
		}
        
		// With exactly one name given, the pair is hidden and that name and callback go to the
		// middle button. Example: left "OK" with an empty right name shows only the middle button
		// labelled OK, and clicking it runs inClickLeft.
		bool bOnlyShowMiddle = (String.IsNullOrEmpty(inLeftButtonName) || String.IsNullOrEmpty(inRightButtonName));
		leftButton.gameObject.SetActive(!bOnlyShowMiddle);
		rightButton.gameObject.SetActive(!bOnlyShowMiddle);
		middleButton.gameObject.SetActive(bOnlyShowMiddle);

		if (!String.IsNullOrEmpty(inLeftButtonName))
        {
			UILabel label = bOnlyShowMiddle ? middleButtonLabel : leftLabel;
            if (bOnlyShowMiddle)
            {
                _middleClick = inClickLeft;
            }
            else
            {
                _leftClick = inClickLeft;    
            }

            label.text = inLeftButtonName;
        }
        
        
        if (!String.IsNullOrEmpty(inRightButtonName))
        {
            UILabel label = bOnlyShowMiddle ? middleButtonLabel : rightLable;
            if (bOnlyShowMiddle)
            {
                _middleClick = inClickRight;
            }
            else
            {
                _rightClick = inClickRight;
            }
            label.text = inRightButtonName;            
        }

        gameObject.SetActive(true);
    }
    
    public void CancelQuestion()
    {
        CleanupAndClose();  
    }
    
    /// <summary>
    /// The callback runs before CleanupAndClose, so a callback that calls ShowQuestion again has
    /// its new callbacks cleared and the popup hidden right after.
    /// </summary>
    public void ClickLeft()
    {
		if (_leftClick != null)
		{
			_leftClick();
		}
        
        CleanupAndClose();
    }
    
    public void ClickRight()
    {
		if (_rightClick != null)
		{
			_rightClick();
		}
            
        CleanupAndClose();
    }

    public void ClickMiddle()
    {
        if (_middleClick != null)
        {
            _middleClick();
        }
        
        CleanupAndClose();
    }
    
    private void CleanupAndClose()
    {
        _leftClick = null;
        _rightClick = null;
        _middleClick = null;
        
        gameObject.SetActive(false);
    }
}
