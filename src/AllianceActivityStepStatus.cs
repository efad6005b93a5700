/*
 * Shows one reward step's status line. While currentScore is below targetScore the text is red and
 * the normal marker shows; once it reaches the target, for example 500 of 500, the text turns
 * green and the achieved marker shows.
 */
using UnityEngine;

public class AllianceActivityStepStatus : MonoBehaviour
{
    public UILabel score;
    public GameObject normal;
    public GameObject achieved;

    public void SetData(int targetScore, long currentScore, string content)
    {
        score.text = content;
        if (currentScore < targetScore)
        {
            score.color = Color.red;
            NGUITools.SetActive(normal, true);
            NGUITools.SetActive(achieved, false);
        }
        else
        {
            score.color = Color.green;
            NGUITools.SetActive(normal, false);
            NGUITools.SetActive(achieved, true);
        }
    }
}
