/*
 * Button handlers are wired once in OnCreate, after clearing any already set, and each opening
 * resets the label to the original text. The label shows sourceText, but the copy button copies
 * str, which can differ. Translate switches the label between the two texts without a request.
 * Report sends the target uid and closes, as copy does.
 */
using System.Collections;
using UnityEngine;
using UI;

/// <summary>
/// Opened on a chat or mail text: copies it to the clipboard, switches between the original and
/// the machine translation, and (reportAble) reports the sender's custom portrait.
/// </summary>
public class ClipboardPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public string str;
        public long uid;
        public bool reportAble;
        public string sourceText;
        public string machineTargetText;
        public string sourceLanguage;
        public string targetLanguage;
    }

    public UILabel contentLabel;
    public UIButton copyButton;
    public UIButton translateButton;
    public UIButton reportButton;
    public UIButton closeButton;

    private Parameter _param;

    private bool _showingTranslation;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        // Cleared first so that only these handlers run, once each.
        copyButton.onClick.Clear();
        EventDelegate.Add(copyButton.onClick, OnCopyPressed);
        translateButton.onClick.Clear();
        EventDelegate.Add(translateButton.onClick, OnTranslatePressed);
        reportButton.onClick.Clear();
        EventDelegate.Add(reportButton.onClick, OnReportPressed);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnClosePressed);
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        // A missing parameter gives empty defaults, so the handlers still have an object to read.
        _param = orgParam as Parameter;
        if (_param == null)
        {
            _param = new Parameter();
        }
        _showingTranslation = false;
        contentLabel.text = _param.sourceText;
        // Translating only makes sense when a translation exists and the languages differ.
        bool canTranslate = !string.IsNullOrEmpty(_param.machineTargetText) && _param.sourceLanguage != _param.targetLanguage;
        NGUITools.SetActive(translateButton.gameObject, canTranslate);
        // Report shows only when the opener set reportAble.
        NGUITools.SetActive(reportButton.gameObject, _param.reportAble);
    }

    public void OnCopyPressed()
    {
        Utils.SetClipboardText(_param.str);
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnTranslatePressed()
    {
        // Each press switches: the first shows machineTargetText, the next goes back to
        // sourceText.
        _showingTranslation = !_showingTranslation;
        contentLabel.text = _showingTranslation ? _param.machineTargetText : _param.sourceText;
    }

    public void OnReportPressed()
    {
        Hashtable postData = Utils.Hash("uid", PlayerData.inst.uid, "target_uid", _param.uid);
        // No callback is given, so the popup closes without waiting for the reply.
        MessageHub.inst.GetPortByAction("Player:reportIcon").SendRequest(postData, null, true);
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
