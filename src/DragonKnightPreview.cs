using UnityEngine;

/// <summary>
/// The 3D dragon knight shown in a popup (e.g. the level-up popup): holds the male and the female
/// character and shows the one of the knight's gender.
/// </summary>
public class DragonKnightPreview : MonoBehaviour
{
    public GameObject maleCharacter;
    public GameObject femaleCharacter;

    public void InitializeCharacter(DragonKnightGender gender)
    {
        bool male = gender == DragonKnightGender.Male;
        if (maleCharacter != null)
        {
            maleCharacter.SetActive(male);
        }
        if (femaleCharacter != null)
        {
            femaleCharacter.SetActive(!male);
        }
    }
}
