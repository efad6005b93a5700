/*
 * Builds the cheer-up list for one type. Show clears any earlier slots, requests the supported
 * alliances from the server through MessageHub and, on success, fills one pooled slot per returned
 * alliance up to the type's limit, then adds empty slots until that limit is reached. Hide and
 * ClearData detach the slots' handlers, stop their per-second updates and return their objects to
 * the pool. Filled slots report an expand toggle through OnCheerupSlotUIUpdate, and the view
 * answers by laying out its table again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 助威界面
/// </summary>
public class PeakednessBattleCheerupView : MonoBehaviour
{
    #region setting

    [SerializeField]
    UIScrollView _scrollView = null;
    [SerializeField]
    UITable _table = null;
    [SerializeField]
    GameObject _itemPrefab = null;

    #endregion

    #region data

    PeakednessBattleCheerupData _cheerupData;
    public PeakednessBattleCheerupData CheerupData
    {
        get { return _cheerupData; }
    }

    /// <summary>
    /// Keyed by slot index, from 0 up to the type's alliance limit minus one.
    /// </summary>
    private Dictionary<long, PeakednessBattleCheerupSlot> _itemDict = new Dictionary<long, PeakednessBattleCheerupSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    #endregion

    public void Show(int type)
    {
		ClearData();
		_itemPrefab.SetActive(false);
        gameObject.SetActive(true);

        Hashtable postData = new Hashtable();
        postData.Add("type", type);
        MessageHub.inst.GetPortByAction("anniversary2:getSupportAlliance")
            .SendRequest(postData, delegate (bool ret, object data)
            {
                if (ret)
                {
                    // A failed request leaves the list empty, since the slots were already cleared
                    // at the start of Show.
                    _cheerupData = new PeakednessBattleCheerupData(data);
					int countLimitActual = PeakednessBattlePayload.Instance.GetCheerupAllianceLimitCount(type);
					int countShow = 0;
					//创建有数据的
					if (_cheerupData.allianceDataList != null)
					{
						// With a limit of 3 and 5 returned alliances, 3 filled slots are made and
						// no empty ones; with a limit of 3 and 1 alliance, slot 0 is filled and
						// slots 1 and 2 are empty.
						countShow = Mathf.Min(countLimitActual, _cheerupData.allianceDataList.Count);
						for (int index = 0; index < countShow; ++index)
						{
							PeakednessBattleCheerupSlot slot = GenerateSlot();
							slot.SetData(_cheerupData.currentPhase, type, index, _cheerupData.allianceDataList[index]);
							slot.OnCheerupSlotUIUpdate += OnCheerupSlotUIUpdate;
							_itemDict[index] = slot;
						}
					}

					//创建空的
					if (countLimitActual > countShow)
					{
						for (int index = countShow; index < countLimitActual; ++index)
						{
							PeakednessBattleCheerupSlot slot = GenerateSlot();
							// Empty slots are not subscribed to the expand callback; ClearData
							// still unsubscribes every slot, and removing a handler that was never
							// added has no effect.
							slot.SetData(_cheerupData.currentPhase, type, index, null);
							_itemDict[index] = slot;
						}
					}

					Reposition();
                }
            }, true);
    }

    public void Hide()
    {
        ClearData();
        gameObject.SetActive(false);
    }

    private void ClearData()
    {
		// Each slot is unsubscribed and stops its timer before its object is deactivated and
		// released to the pool.
		foreach (KeyValuePair<long, PeakednessBattleCheerupSlot> pair in _itemDict) {
			pair.Value.OnCheerupSlotUIUpdate -= OnCheerupSlotUIUpdate;
			pair.Value.ClearData ();
			GameObject go = pair.Value.gameObject;
			go.SetActive (false);
			_itemPool.Release (go);
		}
		_itemDict.Clear ();

        _itemPool.Clear();
    }

    private void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private PeakednessBattleCheerupSlot GenerateSlot()
    {
        // The pool is initialized with the prefab and table each time a slot is made, and the
        // prefab is kept inactive so only pooled copies show.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        _itemPrefab.SetActive(false);
        GameObject go = _itemPool.AddChild(_table.gameObject);
        go.SetActive(true);

        PeakednessBattleCheerupSlot slot = go.GetComponent<PeakednessBattleCheerupSlot>();

        return slot;
    }

    /// <summary>
    /// Unlike Reposition, this does not reset the scroll view, so the list stays where the user
    /// scrolled it when a slot expands.
    /// </summary>
    private void OnCheerupSlotUIUpdate()
    {
        _table.repositionNow = true;
        _table.Reposition();
    }

}
