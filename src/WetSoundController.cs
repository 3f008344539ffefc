/*
 * Drives two sounds from the model's first parameter each frame: a looping wet sound whose volume
 * follows how fast that parameter changes, and a random impact clip played when the value nears
 * one end of its range. The impact rearms only after the value moves back past a slightly lower
 * threshold, so each stroke plays once. While deactivated, the wet sound is muted.
 */
using UnityEngine;
using Live2D.Cubism.Core;

public class WetSoundController : MonoBehaviour
{
    [SerializeField] CubismModel model;

    [SerializeField] AudioSource audioSourceRandomPitch;
    [SerializeField] AudioSource audioSourceWetSound;

    [SerializeField] AudioClip[] wetImpactSounds;

    bool slapSoundReady = true;
    float slapSoundVolume = 0.3f;
    [SerializeField] bool reverseSoundPoint;

    bool active = true;

    float movePrev;

    void Start()
    {
        // Seeding the previous value avoids a volume jump on the first frame.
        movePrev = model.Parameters[0].Value;
    }

	void Update()
	{
        if (active)
        {
            // Volume is the per-frame change times 30, so a step of 0.02 gives 0.6.
            audioSourceWetSound.volume = Mathf.Abs(model.Parameters[0].Value - movePrev) * 30;
            movePrev = model.Parameters[0].Value;

            if (slapSoundReady)
            {
                if (reverseSoundPoint)
                {
                    if (model.Parameters[0].Value < -0.95f)
                    {
                        slapSoundReady = false;
                        PlayRandomPitchedSound(wetImpactSounds[Random.Range(0, wetImpactSounds.Length)], slapSoundVolume);
                    }
                }
                else
                {
                    if (model.Parameters[0].Value > 0.95f)
                    {
                        slapSoundReady = false;
                        PlayRandomPitchedSound(wetImpactSounds[Random.Range(0, wetImpactSounds.Length)], slapSoundVolume);
                    }
                }
            }
            else
            {
                if (reverseSoundPoint)
                {
                    // Rearming at 0.9 instead of 0.95 keeps small jitter near the end from
                    // retriggering.
                    if (model.Parameters[0].Value > -0.9f)
                        slapSoundReady = true;
                }
                else
                {
                    if (model.Parameters[0].Value < 0.9f)
                        slapSoundReady = true;
                }
            }
        }
        else
			audioSourceWetSound.volume = 0;
    }

    void PlayRandomPitchedSound(AudioClip audioClip, float volume = 1) 
    { 
        // Each impact gets a pitch within ten percent of normal.
        audioSourceRandomPitch.pitch = Random.Range(0.9f, 1.1f); 
        audioSourceRandomPitch.PlayOneShot(audioClip, volume); 
    }

    public void Activate()
    {
        active = true;
    }

    public void Deactivate()
    {
        active = false;
    }
}
