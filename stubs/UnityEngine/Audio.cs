// Stand-in for UnityEngine (Unity engine): AudioClip, AudioSource and UnityEngine.Audio.AudioMixer. Not Unity's code.
// Nothing is heard: every PlayOneShot reports "sound: <clip name>" to StandInHost.
// Stand-in extras (not in Unity): public constructors for AudioClip and AudioMixer; AudioClip.length
// can be set (default 0); AudioSource.played lists every clip played on that source, in order.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }

        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        // As in Unity, kept between 0 and 1.
        public float volume { get => volumeValue; set => volumeValue = System.Math.Clamp(value, 0f, 1f); }
        public float pitch = 1f;
        public List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            played.Add(clip);
            StandInHost.Report("sound: " + clip?.name);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return floats.TryGetValue(name, out value);
        }
    }
}
