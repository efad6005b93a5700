/*
 * Popup that steps through a queue of NPC dialog lines held by the NpcDialogProxy singleton and
 * closes itself when the queue runs out. OnOpen maps direction 1 to the left renderer and -1 to
 * the right one, fills the proxy from the parameter's ids, starts the looping arrow animation and
 * shows the first line. Each click then advances one line. When the popup closes, the caller's
 * handler runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UI;


public class NpcDialogPopup : Popup 
{

	public class Parameter : PopupParameter
	{
		public List<long> dialogIds;
		public Action onCloseHandler;
	}

	private Parameter _param;


	public NpcDialogItemRenderer left;
	public NpcDialogItemRenderer right;
	public GameObject arrow;

	private Dictionary<long,NpcDialogItemRenderer> _contents = new Dictionary<long, NpcDialogItemRenderer> ();




	private void UpdateUI()
	{
		iTween.MoveTo (arrow, Utils.Hash ("easeType",iTween.EaseType.linear,"loopType","loop","time",1f,"y",-241f,"islocal",true));
		NextDialog ();
	}

	public void OnClickHandler()
	{
		NextDialog ();
	}

	private void NextDialog ()
	{
		NpcDialogProxy.NpcDialogData o = NpcDialogProxy.Instance.Next ();
		if(o != null)
		{
			Dictionary<long,NpcDialogItemRenderer>.Enumerator enumerator = _contents.GetEnumerator ();
			while(enumerator.MoveNext())
			{
				// A line with direction 1 shows only the left renderer, and -1 shows only the
				// right. Any other direction value hides both.
				if(enumerator.Current.Key == o.direction)
				{
					enumerator.Current.Value.SetData(o);
					enumerator.Current.Value.gameObject.SetActive(true);
				}
				else
				{
					enumerator.Current.Value.gameObject.SetActive(false);
				}

			}
		}
		else
		{
			UIManager.inst.ClosePopup (this.ID);
		}
	}

	public override void OnOpen (UIControler.UIParameter orgParam = null)
	{
		base.OnOpen (orgParam);

		_param = orgParam as Parameter;
		_contents.Add (1, left);
		_contents.Add (-1, right);
		NpcDialogProxy.Instance.Setup (_param.dialogIds);
		UpdateUI ();
	}

	public override void OnClose (UIControler.UIParameter orgParam = null)
	{
		base.OnClose (orgParam);

		InvokeCloseHandler ();
	}

	private void InvokeCloseHandler()
	{
		if (_param != null && _param.onCloseHandler != null) {
			_param.onCloseHandler ();
			// Cleared after the call so the handler runs at most once, even if OnClose is reached
			// again.
			_param = null;
		}
	}
}
