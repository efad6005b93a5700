using UnityEngine;

/// <summary>
/// Tuning of the destiny seal card machine, set on its prefab: the card images the reels show and
/// the reel speeds (spin-up, full speed, slow-down to the end speed, wait before stopping).
/// </summary>
public class DestinySealMagicConfig : MonoBehaviour
{
    public string[] CardImageList = new string[]
    {
        "Texture/DestinySeal/destiny_seal_card_1",
        "Texture/DestinySeal/destiny_seal_card_2",
        "Texture/DestinySeal/destiny_seal_card_3",
        "Texture/DestinySeal/destiny_seal_card_4",
        "Texture/DestinySeal/destiny_seal_card_5",
        "Texture/DestinySeal/destiny_seal_card_6",
    };

    public float AccelerateDuration = 0.5f;
    public float MaxVelocity = 3000f;
    public float DecelerateDuration = 1.0f;
    public float EndVelocity = 300f;
    public float StopWaitPeriod = 1.0f;
}
