/*
 * Attachment base; SeedData ignores its data here and is virtual.
 */
using UnityEngine;

public class CityTouchCircleBtnAttachment : MonoBehaviour
{
    public virtual void SeedData(AttachmentData ad)
    { }

    public class AttachmentData
    { }
}
