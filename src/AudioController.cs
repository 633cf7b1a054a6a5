using UnityEngine;

/// <summary>
/// Plays the interface sounds, loaded from Resources/Sounds by their SFX_ID name.
/// </summary>
public class AudioController : MonoBehaviour
{
    private static AudioSource source;

    void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
    }

    public static void PlaySfx(SFX_ID id)
    {
        source.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + id));
    }
}
