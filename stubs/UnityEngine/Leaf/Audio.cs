// Stand-in for Unity's AudioSource, AudioClip and UnityEngine.Audio.AudioMixer (no sound output).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    // Plays silently: isPlaying lasts for the clip's length.
    public class AudioSource : Behaviour
    {
        float startTime = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public bool isPlaying => clip != null && Time.time - startTime < clip.length;

        public void Play() => startTime = Time.time;
    }
}

namespace UnityEngine.Audio
{
    // Only the parameters the mixer exposes can be set or read.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixer(params string[] exposedParameters)
        {
            foreach (var p in exposedParameters)
                parameters[p] = 0;
        }

        public bool SetFloat(string name, float value)
        {
            if (!parameters.ContainsKey(name))
                return false;
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
