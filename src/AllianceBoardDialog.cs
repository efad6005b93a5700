/*
 * Alliance message board dialog: on the first OnShow it loads the alliance's comments from the
 * server, decodes each into an AllianceBoardPayload and creates one row per payload, using the
 * self or other prefab according to uid. Sending posts the text and adds a local row at once,
 * without waiting for a reply. Every add schedules a deferred table sort, newest first, which
 * Update runs along with a scroll reset.
 */
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

using UnityEngine;

using UI;
using DB;


public class AllianceBoardDialog : UI.Dialog
{	
	public class Parameter : Dialog.DialogParameter
	{
		public AllianceData allianceData;
	}

	public UIInput m_Input;
    public UITable m_Table;
    public UIScrollView m_ScrollView;

    public GameObject m_OtherPrefab;
    public GameObject m_SelfPrefab;

	private Parameter m_Parameter;

    List<AllianceBoardItemRenderer> m_ItemList = new List<AllianceBoardItemRenderer>();

    int m_NeedReposition = 0;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        m_Input.onValidate = InputValidator;        
    }

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		// A non-null m_Parameter means the comments were already loaded, so later OnShow calls
		// keep the existing rows instead of adding duplicates.
		if(m_Parameter != null)
		{
			return;
		}

		m_Parameter = orgParam as Parameter;

		Hashtable postData = new Hashtable ();
		postData ["alliance_id"] = m_Parameter.allianceData.allianceId;

		MessageHub.inst.GetPortByAction( "Alliance:loadComments" ).SendRequest( postData, (bool ret, object data) =>
		{
			ArrayList list = data as ArrayList;
			for(int i=0;i<list.Count;++i)
			{
				AllianceBoardPayload payload = new AllianceBoardPayload();
				payload.Decode(list[i]);

				AddItem(payload);
			}

            Reposition();

		}, true);

    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    /// <summary>
    /// This is an NGUI input validator, and returning '\0' drops the typed character. Surrogate
    /// halves, which include both halves of characters such as emoji outside the Basic Multilingual
    /// Plane, therefore never reach the input.
    /// </summary>
    char InputValidator(string text, int charIndex, char addedChar)
    {
        if (isValidateCharacter(addedChar))
        {
            return addedChar;
        }
        return '\0';
    }

    bool isValidateCharacter(char codePoint)
    {
        return char.GetUnicodeCategory(codePoint) != UnicodeCategory.Surrogate;
    }

    public void OnSendMessage()
    {
        if(string.IsNullOrEmpty(m_Input.value))
            return;

        Hashtable postData = new Hashtable();
        postData["alliance_id"] = m_Parameter.allianceData.allianceId;
        postData["content"] = m_Input.value;

		// The request is fire-and-forget. The row below is built locally from the player's own
		// data, with the filtered text and the current server time, and its lordTitleId stays at
		// 0.
		MessageHub.inst.GetPortByAction( "Alliance:addComment" ).SendLoader( postData );

		AllianceBoardPayload payload = new AllianceBoardPayload ();
		payload.uid		= PlayerData.inst.uid;
		payload.portrait = PlayerData.inst.userData.portrait;
		payload.name	= PlayerData.inst.userData.userName;
		payload.content = IllegalWordsUtils.Filter( m_Input.value );
		payload.ctime	= NetServerTime.inst.ServerTimestamp;
		payload.icon = PlayerData.inst.userData.Icon;
		AddItem (payload);

		m_Input.value = string.Empty;

		Reposition ();
    }

	/// <summary>
	/// 这里采用一个偷懒的做法，把repos的事件延后到下一帧，
	/// 因为需要修改成自定义排序，但是这时候可能全部item都没创建出来
	/// 因此做一个延后处理，这样可以保证执行的时候items都是已经创建的。
	/// </summary>
    void Reposition()
    {
        // The value is two, not one: Update decrements it to 1 on the next frame and sorts when it
        // reaches 0 on the frame after. Calling again restarts the countdown, so a burst of adds
        // sorts only once.
        m_NeedReposition = 2;
    }

    void Update()
    {
        if (m_NeedReposition > 0)
        {
            m_NeedReposition--;
            if (m_NeedReposition == 0)
            {
                m_Table.sorting = UITable.Sorting.Custom;
                m_Table.onCustomSort = Compare;
                m_Table.Reposition();

                m_ScrollView.ResetPosition();
            }
        }
    }

    static int Compare( Transform x, Transform y )
    {
        AllianceBoardItemRenderer r0 = x.GetComponent<AllianceBoardItemRenderer>();
        AllianceBoardItemRenderer r1 = y.GetComponent<AllianceBoardItemRenderer>();
        // Rows sort by ctime in descending order: x at 100 and y at 200 gives 100, so x goes after
        // y and the newest row is on top.
        return (int)(r1.Payload.ctime - r0.Payload.ctime);
    }


    void AddItem( AllianceBoardPayload payload )
    {
        GameObject go = null;
		if( payload.uid == PlayerData.inst.uid )
		{
			// self
			go = Utils.DuplicateGOB( m_SelfPrefab, m_Table.transform );
		}
		else
		{
			//others
			go = Utils.DuplicateGOB( m_OtherPrefab, m_Table.transform );
		}

        go.SetActive( true );

        AllianceBoardItemRenderer renderer = go.GetComponent<AllianceBoardItemRenderer>();
        renderer.SetData( payload );

        m_ItemList.Add( renderer );
    }
}
