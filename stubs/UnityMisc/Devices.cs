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
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void PlayDelayed(float delay)
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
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
