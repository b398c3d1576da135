// Stand-in for Unity's audio classes (AudioSource, AudioClip): data holders, nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        /// <summary>Unity plays the clip from a temporary object at the point; here nothing happens.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }
}
