// Stand-in for UnityEngine's audio, animation and physics components (Unity engine, not available here): state only.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        bool playing;

        // The placeholder clips are silent and zero-length: a sound ends as it starts unless it loops.
        public bool isPlaying => playing && loop;

        public void Play()
        {
            playing = clip != null;
        }

        public void PlayDelayed(float delay)
        {
            Play();
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }
    }

    public class Rigidbody : Component
    {
        public void AddForce(Vector3 force)
        {
        }
    }

    public class Rigidbody2D : Component
    {
        public float rotation { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; }
    }

    public class Collision
    {
        public ContactPoint[] contacts { get; } = new ContactPoint[0];
    }
}
