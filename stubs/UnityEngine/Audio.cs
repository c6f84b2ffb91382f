// Stand-in of Unity's AudioSource and AudioClip: no speaker here, so a source keeps whether it is
// playing and logs each clip it plays once.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        private bool paused;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; paused = false; }

        public void Stop() { isPlaying = false; paused = false; }

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = isPlaying || paused;
            paused = false;
        }

        public void PlayOneShot(AudioClip oneShot) { Debug.Log("Sound: " + oneShot.name); }
    }
}
