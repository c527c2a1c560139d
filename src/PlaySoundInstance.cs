/*
 * Plays its clip once at its volume on the shared audio manager's first source, if both exist.
 */
using UnityEngine;

public class PlaySoundInstance : MonoBehaviour
{
    public AudioClip clip;
    public float volume;

    public void Play()
    {
        if(AudioManager.Instance != null && AudioManager.Instance.AudioSource1 != null)
        {         
            AudioManager.Instance.AudioSource1.PlayOneShot(clip,volume);
        }
    }
}
