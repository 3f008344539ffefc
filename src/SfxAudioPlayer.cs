using UnityEngine;

/// <summary>
/// A one-shot sound placed in the world: SetAudioClip plays the clip on this object's AudioSource
/// and removes the object once the clip has finished.
/// </summary>
public class SfxAudioPlayer : MonoBehaviour
{
    public void SetAudioClip(AudioClip audioClip, bool randomPitch)
    {
        AudioSource audioSource = GetComponent<AudioSource>();

        // A pitch between 0.9 and 1.1 keeps repeated copies of the same sound from sounding alike.
        if (randomPitch)
        {
            audioSource.pitch = Random.Range(0.9f, 1.1f);
        }

        audioSource.PlayOneShot(audioClip);

        // A lower pitch plays the clip slower, so the clip lasts its length divided by the pitch.
        Destroy(gameObject, audioClip.length / audioSource.pitch);
    }
}
