/*
 * Gives animation clips a set of index-based actions on three inspector-filled arrays: play or
 * stop a particle system, turn a game object on or off, and play or stop an audio source. Each
 * public method takes one int, the shape a Unity animation event can call. Each method first asks
 * the matching IsNullCheck overload whether the slot can be used, and does nothing if it cannot,
 * so a wrong index or empty slot in a clip is ignored.
 */
using UnityEngine;

public class AnimationEvents  : MonoBehaviour
{
    public ParticleSystem[] particles;
    public GameObject[] gameObjects;
    public AudioSource[] audioSources;

    /// <summary>
    /// Returns true when the slot cannot be used: the array is null, the index is past its end, or
    /// the element is null (Unity's overloaded null test also treats destroyed objects as null).
    /// For example, index 3 on a three-element array returns true.
    /// </summary>
    private bool IsNullCheck(ParticleSystem[] particleArray, int index)
    {
        if(particleArray != null && particleArray.Length > index && particleArray[index] != null)
        {
            return false;
        }

        return true;
    }

    private bool IsNullCheck(GameObject[] gameObjectArray, int index)
    {    
        if (gameObjectArray != null && gameObjectArray.Length > index && gameObjectArray[index] != null)
        {
            return false;
        }

        return true;
    }

    private bool IsNullCheck(AudioSource[] audioSourceArray, int index)
    {
        if (audioSourceArray != null && audioSourceArray.Length > index && audioSourceArray[index] != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The result is inverted, so the particle system plays only when the slot holds a live
    /// component.
    /// </summary>
    public void PlayParticleSystem(int particleIndex)
    {
        if(!IsNullCheck(particles, particleIndex))
        {
            particles[particleIndex].Play();
        }
    }

    public void StopParticleSystem(int particleIndex)
    {
        if (!IsNullCheck(particles, particleIndex))
        {
            particles[particleIndex].Stop();
        }
    }

    public void SetActiveGameObject(int gameObjectIndex)
    {
        if (!IsNullCheck(gameObjects, gameObjectIndex))
        {
            gameObjects[gameObjectIndex].SetActive(true);
        }
    }

    public void SetInActiveGameObject(int gameObjectIndex)
    {
        if (!IsNullCheck(gameObjects, gameObjectIndex))
        {
            gameObjects[gameObjectIndex].SetActive(false);
        }
    }

    public void PlayAudioClip(int audioIndex)
    {
        if (!IsNullCheck(audioSources, audioIndex))
        {
            audioSources[audioIndex].Play();
        }
    }

    public void StopAudioClip(int audioIndex)
    {
        if (!IsNullCheck(audioSources, audioIndex))
        {
            audioSources[audioIndex].Stop();
        }
    }
}
