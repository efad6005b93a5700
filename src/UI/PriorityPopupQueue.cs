/*
 * Keeps the popups it opens in a list ordered from highest to lowest priority and shows only the
 * head, hiding the rest until the ones ahead of them close. Each popup's onPriorityClose points
 * back to OnClose, so closing a popup removes it and shows the next one. The UI manager's blocking
 * depth is kept one below the head popup's panel depth.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UI
{
    public class PriorityPopupQueue
    {
        private class Record
        {
            public int Priority;
            public Popup Popup;
        }

        private List<Record> m_Queue = new List<Record>();

        public void OpenPopup(string popupType, Popup.PopupParameter param = null, int priority = 0)
        {
            // The new record goes before the first record with lower or equal priority, so equal
            // priorities open newest first: with [5,3,1], a new 3 lands at index 1, giving
            // [5,3new,3,1].
            int index = 0;
            for (; index < m_Queue.Count; index++)
            {
                var item = m_Queue[index];
                if (priority >= item.Priority)
                {
                    break;
                }
            }

            var record = new Record();
            record.Priority     = priority;
            record.Popup        = UIManager.inst.OpenPopup(popupType, param);
            // If the manager opens nothing, no record is added, but the current head is still
            // shown again.
            if (record.Popup)
            {
                // 如果要插入队头，先关闭之前队头的窗口
                if (index == 0 && m_Queue.Count > 0)
                {
                    m_Queue[0].Popup.gameObject.SetActive(false);
                }

                record.Popup.onPriorityClose = OnClose;
                // Only a popup placed at the head stays visible.
                record.Popup.gameObject.SetActive(index == 0);
                m_Queue.Insert(index, record);
            }
            if (m_Queue.Count > 0)
            {
                m_Queue[0].Popup.gameObject.SetActive(true);
                UIManager.inst.popupZBlockDepth = m_Queue[0].Popup.basePanelDepth - 1;
            }
        }
        private void OnClose(Popup popup)
        {
            for (int i = 0; i < m_Queue.Count; i++)
            {
                if (object.ReferenceEquals(m_Queue[i].Popup, popup))
                {
                    popup.onPriorityClose = null;
                    m_Queue.RemoveAt(i);
                    break;
                }
            }
            if (m_Queue.Count > 0)
            {
                m_Queue[0].Popup.gameObject.SetActive(true);
                UIManager.inst.popupZBlockDepth = m_Queue[0].Popup.basePanelDepth - 1;
            }
        }
    }
}
