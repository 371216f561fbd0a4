// Stand-in of the Unity engine for this build (not Unity's code): AudioSource and AudioClip (no sound; playing state follows the clip length).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    // isPlaying is true after Play while looping or within the clip's length, and after PlayOneShot for that clip's length.
    public class AudioSource : Behaviour
    {
        [System.NonSerialized] float playStart = float.NegativeInfinity, oneShotEnd = float.NegativeInfinity;
        [System.NonSerialized] bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }

        public bool isPlaying => (playing && clip != null && (loop || Time.time - playStart < clip.length)) || Time.time < oneShotEnd;

        public void Play() { playing = true; playStart = Time.time; }
        public void Stop() { playing = false; oneShotEnd = float.NegativeInfinity; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) oneShotEnd = System.Math.Max(oneShotEnd, Time.time + clip.length);
        }
    }
}
