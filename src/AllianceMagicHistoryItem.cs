/*
 * Shows one alliance magic history entry. SetData fills the text, shows the ally or the defense
 * background, and records that background's height. On the first Update, if the visible
 * background's height has changed since then, the item's widget takes the new height and its
 * collider is re-centred. InitCallBack is then invoked.
 */
using UnityEngine;
using System;

public class AllianceMagicHistoryItem : MonoBehaviour
{
    public UISprite normalBg;
    public UISprite defenseBg;

    public UILabel content;

    /// <summary>
    /// Set once the first Update has run, and SetData never clears it, so the height check happens
    /// only once per component.
    /// </summary>
    private bool isInit = false;
    private int initSize = 0;
    public System.Action<AllianceMagicHistoryItem> InitCallBack;

    public void SetData(IHistoryData data)
    {
        content.text = data.Content;
        NGUITools.SetActive(normalBg.gameObject, data.IsAlly);
        NGUITools.SetActive(defenseBg.gameObject, !data.IsAlly);
        initSize = normalBg.gameObject.activeSelf ? normalBg.height : defenseBg.height;
    }

    void Update()
    {
        if (!isInit)
        {
            //标题起1行的时候可以把高度减掉一半
            int txtSize = initSize;
            if (normalBg.gameObject.activeSelf)
                txtSize = normalBg.height;
            else
                txtSize = defenseBg.height;

            if (txtSize == initSize)
            {
                if (InitCallBack != null)
                    InitCallBack(this);
                isInit = true;
                return;
            }

            // The collider centre moves by half the height change, upward when the background
            // shrank. With initSize 100 and txtSize 60, val is 1, diff is 40 and centre.y becomes
            // 20; growing to 140 gives -20. Integer division drops the half on odd differences.
            int val = -1;
            if(initSize > txtSize)
            {
                val = 1;
            }

            int diff = Mathf.Abs(initSize - txtSize);

            UIWidget widget = GetComponent<UIWidget>();
            widget.height = txtSize;

            BoxCollider boxCollider = GetComponent<BoxCollider>();
            Vector3 center = boxCollider.center;
            center.y = val * (diff / 2);
            boxCollider.center = center;

            initSize = txtSize;

            if (InitCallBack != null)
                InitCallBack(this);

            isInit = true;
        }
    }
}
