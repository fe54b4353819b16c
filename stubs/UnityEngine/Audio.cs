// Stand-in for the Unity engine: audio. Nothing is heard; playing a clip prints
// "[audio] <clip name>", stopping a playing one "[audio] stop <clip name>".
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Plays clip (nothing happens without one) until Stop.</summary>
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            isPlaying = true;
            Console.WriteLine("[audio] " + clip.name);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }
            Console.WriteLine("[audio] " + clip.name);
        }

        public void Stop()
        {
            if (isPlaying && clip != null)
            {
                Console.WriteLine("[audio] stop " + clip.name);
            }
            isPlaying = false;
        }
    }
}
