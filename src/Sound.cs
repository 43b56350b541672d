/*
 * Plays effect sounds through one AudioSource, reached through the static instance.
 */
using UnityEngine;

public class Sound : MonoBehaviour
{
    public static Sound instance;

    public enum Others { Match3, Thunder, Bomb, Lightning, CollectStar, NotSwap, Complete, Fail }

    public AudioSource audioSource;
    public AudioClip[] others;

    void Awake()
    {
        instance = this;
    }

    public void Play(Others type)
    {
        // The clip array must follow the enum's order, as SceneBuilder builds it.
        audioSource.PlayOneShot(others[(int)type]);
    }
}
