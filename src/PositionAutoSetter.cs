/*
 * Moves the active listed nodes into the leading slots along x, in list order. Start makes an
 * invisible copy of each node's top-level ancestor under this object to record that slot's
 * position. Every frame, Update gives the k-th active node's ancestor the x of the k-th recorded
 * copy. A node outside this object's hierarchy sets an error flag that stops all updates.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 让多个节点以一种样式有规律的自动排列，适用于动态隐藏剩余节点的情况，在底板宽度随之变化的情况下更适用
/// </summary>
public class PositionAutoSetter : MonoBehaviour
{
    [SerializeField] private string _description;

    [SerializeField] private List<GameObject> _allNodes = new List<GameObject>(); 

    private bool _haveError;
    private List<Transform> _allLocalPosition = new List<Transform>(); 
    private List<Transform> _allTransform = new List<Transform>(); 

    private void Start()
    {
        RecordPosition();
    }

    private void Update()
    {
        if (_haveError)
        {
            return;
        }
        int index = 0;
        for (int i = 0; i < _allNodes.Count; i++)
        {
            GameObject node = _allNodes[i];
            // Example: nodes A, B and C have slots at x 0, 100 and 200, and B is inactive; A stays
            // at 0 and C moves to 100. Only x changes.
            if (node.activeSelf)
            {
                // The check is on the listed node itself, but the move applies to its ancestor
                // that is a direct child of this object.
                Vector3 tempPositon = _allTransform[i].localPosition;
                tempPositon.x = _allLocalPosition[index++].localPosition.x;
                _allTransform[i].localPosition = tempPositon;
            }
        }
    }

    private void RecordPosition()
    {
        _allLocalPosition.Clear();
        for (int i = 0; i < _allNodes.Count; i++)
        {
            GameObject node = _allNodes[i]; 
            Transform nodeTransform = node.transform;
            // Walks up from the node to the ancestor whose parent is this transform; reaching null
            // means the node is not below this object.
            while (nodeTransform != null)
            {
                if (nodeTransform.parent == transform)
                {
                    break;
                }
                nodeTransform = nodeTransform.parent;
            }
            if (nodeTransform == null)
            {
                _haveError = true;
                Logger.Error("PositionAutoSetter Use Error, all the nodes should be the child node of PositionAutoSetter");
                continue;
            }
            var state = nodeTransform.gameObject.activeSelf;
            // Deactivating first makes the copy start inactive; the original's active state is
            // restored at the end of the loop.
            nodeTransform.gameObject.SetActive(false);
            var root = Instantiate(nodeTransform.gameObject);
            root.transform.SetParent(nodeTransform.parent);
            root.transform.localScale = nodeTransform.localScale;
            for (int j = root.transform.childCount - 1; j >= 0; j--)
            {
                var child = root.transform.GetChild(j).gameObject;
                Object.Destroy(child);
            }
            var coms = root.GetComponents<Component>();
            foreach (var com in coms)
            {
                if (com is Transform)
                {
                    continue;
                }
                // Widgets are kept but made fully transparent so the copy draws nothing; every
                // other component except Transform is destroyed.
                if (com is UIWidget)
                {
                    var widget = com as UIWidget;
                    if (widget)
                    {
                        widget.alpha = 0;
                    }
                }
                else
                {
                    Destroy(com);
                }
            }
            
            root.SetActive(true);
            _allLocalPosition.Add(root.transform);
            _allTransform.Add(nodeTransform);
            nodeTransform.gameObject.SetActive(state);
        }
    }
}
