// Stand-in for UnityEngine (Unity engine): AudioClip, AudioSource and UnityEngine.Audio.AudioMixer. Not Unity's code.
// Nothing is heard: every Play/PlayOneShot reports "sound: <clip name>" to StandInHost.
// Stand-in extras (not in Unity): public constructors for AudioClip and AudioMixer; AudioClip.length
// can be set (default 0); AudioSource.played lists every clip played on that source, in order.
// isPlaying is true from Play until Stop or until clip.length seconds of game time have passed
// (always while loop is set); a one-shot keeps it true for its clip's length too.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }

        public AudioClip()
        {
        }

        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        private float volumeValue = 1f;
        // As in Unity, kept between 0 and 1.
        public float volume { get => volumeValue; set => volumeValue = System.Math.Clamp(value, 0f, 1f); }
        public float pitch = 1f;
        public bool loop;
        public List<AudioClip> played = new List<AudioClip>();

        private float playingUntil = float.NegativeInfinity;

        public bool isPlaying => Time.time < playingUntil;

        public void Play()
        {
            Record(clip);
            playingUntil = loop ? float.PositiveInfinity : Time.time + (clip != null ? clip.length : 0f);
        }

        public void Stop()
        {
            playingUntil = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            Record(clip);
            playingUntil = Mathf.Max(playingUntil, Time.time + (clip != null ? clip.length : 0f));
        }

        private void Record(AudioClip sound)
        {
            played.Add(sound);
            StandInHost.Report("sound: " + sound?.name);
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
