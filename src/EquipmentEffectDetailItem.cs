/*
 * Fills one detail row with markup encoding enabled, so color tags inside the text render.
 */
using UnityEngine;

public class EquipmentEffectDetailItem : MonoBehaviour
{
    [SerializeField] private UILabel _labelDetail;

    public void SetData(string title, Color color)
    {
        _labelDetail.supportEncoding = true;
        _labelDetail.text = title;
        _labelDetail.color = color;
    }
}
