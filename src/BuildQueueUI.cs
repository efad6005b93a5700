/*
 * Holds the normal and extra queue icons, initializes both, and runs each icon's StartJob
 * coroutine on this component to bind a job.
 */
using UnityEngine;

public class BuildQueueUI : MonoBehaviour
{

    public BuildQueueIcon normal;
    public BuildQueueIcon addition;

    public void Init()
    {
        normal.Init();
        addition.Init();
    }

    public void Dispose()
    {
    }

    public void StartNormalJob(JobHandle jobHandle)
    {
        StartCoroutine(normal.StartJob(jobHandle));
    }

    public void StartAdditionJob(JobHandle jobHandle)
    {
        StartCoroutine(addition.StartJob(jobHandle));
    }
}
